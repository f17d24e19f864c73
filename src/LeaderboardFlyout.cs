/*
 * Fills the flyout from the rank passed in and one PlayerSocial record, shows numbers with
 * thousands separators (N0), then tells UIManager the popup is ready.
 */
using UnityEngine;

/// <summary>
/// Details of a player picked on the PvP leaderboard: rank, name, guild, level, power, trophies
/// and wins.
/// </summary>
public class LeaderboardFlyout : PopupBehavior
{
	public UILabel PlayerName;

	public UILabel RankLabel;

	public UILabel GuildLabel;

	public UILabel LevelLabel;

	public UILabel PowerLabel;

	public UILabel TrophyLabel;

	public UILabel AttacksLabel;

	public UILabel DefensesLabel;

	public GameObject GuildRoot;

	public GameObject GuildBannerRoot;

	public void Setup(int rank, PlayerSocial data)
	{
		PlayerName.text = data.ScreenName;
		RankLabel.text = rank.ToString("N0");
		LevelLabel.text = JB.LocWithParams("level_label", Hash.Create("level", data.Level.ToString("N0")));
		PowerLabel.text = JB.LocWithParams("lb_power", Hash.Create("amount", data.Power.ToString("N0")));
		TrophyLabel.text = data.Trophies.ToString("N0");
		AttacksLabel.text = JB.LocWithParams("lb_attacks", Hash.Create("amount", data.PVPAttackWins.ToString("N0")));
		DefensesLabel.text = JB.LocWithParams("lb_defenses", Hash.Create("amount", data.PVPDefenseWins.ToString("N0")));

		// A null or empty GuildId means no guild: the guild section is hidden, its label is
		// blanked and the banner is left untouched.
		bool hasGuild = !string.IsNullOrEmpty(data.GuildId);
		GuildRoot.SetActive(hasGuild);
		GuildLabel.text = hasGuild ? data.GuildName : string.Empty;
		if (hasGuild)
		{
			// Clearing first keeps a banner from an earlier Setup call from stacking under the new
			// one.
			GuildBannerRoot.DestroyAllChildren();
			GuildSigil.Render(GuildBannerRoot, data, 5);
		}

		// Comes last, once every label is filled.
		ServiceLocator.UIManager.OnPopupReady(this);
	}
}
