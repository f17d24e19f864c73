/*
 * Renders one leaderboard row for a guild with its name, member count, honor, sigil and rank, and
 * passes itself to the caller's handler when clicked.
 */
using UnityEngine;

public delegate void GuildLeaderItemClickHandler(GuildLeaderboardItem item);

public class GuildLeaderboardItem : MonoBehaviour
{
	public GuildLeaderItemClickHandler ClickCallback;
	
	public GuildDigest Digest;
	public GameObject BannerRoot;
	public UILabel GuildNameLabel;
	public UILabel MembersLabel;
	public UILabel MembersCountLabel;
	public UILabel TotalHonorLabel;
	public GuildSigil Sigil;
	public GameObject GoldBanner;
	public GameObject SilverBanner;
	public GameObject BronzeBanner;
	public GameObject YouBanner;
	public UILabel RankLabel;
	
	public void Setup(GuildDigest digest, int rank, GuildLeaderItemClickHandler onClicked)
	{
		ClickCallback = onClicked;
		Digest = digest;
		GuildNameLabel.text = digest.GuildName;
		MembersLabel.text = JB.Loc("guild_members_label");
		MembersCountLabel.text = digest.MemberCount.ToString("N0")+"/"+digest.Capacity.ToString("N0");
		TotalHonorLabel.text = digest.TotalHonor.ToString("N0");
		// A sigil left from an earlier Setup is destroyed so that reusing the row does not stack
		// sigils.
		if (Sigil != null) {
			Destroy(Sigil.gameObject);
		}
		Sigil = GuildSigil.Render(BannerRoot, digest, 25);
		// Rank is zero-based, so rank 0 shows as 1 and gets the gold banner, rank 1 gets silver
		// and rank 2 gets bronze.
		RankLabel.text = (rank+1).ToString("N0");
		GoldBanner.SetActive(false);
		SilverBanner.SetActive(false);
		BronzeBanner.SetActive(false);
		if (rank == 0) {
			GoldBanner.SetActive(true);
		}
		if (rank == 1) {
			SilverBanner.SetActive(true);
		}
		if (rank == 2) {
			BronzeBanner.SetActive(true);
		}
		if (rank > 2) {
			RankLabel.color = Color.white;
		}
		if (GameState.Player.Guild != null) {
			if (digest.GuildId == GameState.Player.Guild.GuildId) {
				YouBanner.SetActive(true);
				// Below third place, the player's own guild shows its rank in yellow instead of
				// white.
				if (rank > 2) {
					RankLabel.color = Color.yellow;
				}
			}
		}
	}
	
	public void OnItemClicked()
	{
		if (ClickCallback != null) {
			ClickCallback(this);
		}
	}
}
