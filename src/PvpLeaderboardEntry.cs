/*
 * Fills one row of the PvP leaderboard from a PlayerSocial record and opens a details flyout for
 * that player when the row is tapped. Setup must run before OnEntryClick, because the click
 * handler reuses the rank, data and self flag that Setup stores.
 */
using UnityEngine;

public class PvpLeaderboardEntry : MonoBehaviour
{
	public GameObject GoldBanner;
	
	public GameObject SilverBanner;
	
	public GameObject BronzeBanner;
	
	public GameObject YouBanner;
	
	public GameObject GuildBannerRoot;

	public UILabel PlayerGuildName;

	public UILabel PlayerName;

	public UILabel PlayerRank;

	public UILabel PowerLabel;

	public UILabel AttacksLabel;

	public UILabel DefensesLabel;

	public UILabel TrophyLabel;

	public float PowerPositionWithNoGuild = -10f;

	public float PowerPositionWithGuild = -26f;

	protected bool IsSelf;
	
	protected string PlayerId;
	
	protected int Rank;
	
	protected PlayerSocial Data;
	
	/// <summary>
	/// Setup takes a zero-based rank, but both the label and the stored Rank are one-based, so rank
	/// 0 displays as "1" and Rank becomes 1.
	/// </summary>
	public void Setup( int rank, PlayerSocial data ) 
	{
		Data = data;
		
		PlayerName.text = data.ScreenName;
		
		PlayerRank.text = ( rank + 1 ).ToString( "N0" );
		
		Rank = rank + 1;
		
		// check to see if this is the local player, if so paint themself a special color
		if( data.PlayerId == GameState.Authentication.PlatformUserId )
		{
			YouBanner.SetActive( true );
			PlayerName.color = Color.yellow;
			IsSelf = true;
		}
		else
		{
			IsSelf = false;
		}
		
		
		PlayerId = data.PlayerId;
		
		// All three medal banners are cleared first so that only the one chosen below is active,
		// even when Setup runs again on the same row; only zero-based ranks 0, 1 and 2 turn a
		// banner on.
		GoldBanner.SetActive( false );
		
		SilverBanner.SetActive( false );
		
		BronzeBanner.SetActive( false );
		
		if( rank == 0 )
		{
			GoldBanner.SetActive( true );
		}
		
		if( rank == 1 )
		{
			SilverBanner.SetActive( true );
		}
		
		if( rank == 2 )
		{
			BronzeBanner.SetActive( true );
		}

		// Only rows from fourth place down have their rank text set to white; the top three keep
		// the label's prefab color.
		if (rank > 2) {
			PlayerRank.color = Color.white;
		}
		
		// A nonempty GuildId moves the power label to PowerPositionWithGuild (-26 by default) to
		// make room for the guild name. Otherwise it goes to PowerPositionWithNoGuild (-10) and
		// the guild name is hidden.
		if ( !string.IsNullOrEmpty( data.GuildId ) )
		{
			PowerLabel.gameObject.transform.localPosition = new Vector3( PowerLabel.gameObject.transform.localPosition.x, PowerPositionWithGuild, PowerLabel.gameObject.transform.localPosition.z );
			
			// When the row's guild is the local player's own guild, the sigil is drawn from the
			// player's guild object; any other guild is drawn from the row's PlayerSocial. Both
			// branches show the same guild name.
			if ( GameState.Player.Guild != null && GameState.Player.Guild.GuildId == data.GuildId )
			{
				GuildSigil.Render( GuildBannerRoot, GameState.Player.Guild );
				
				PlayerGuildName.gameObject.SetActive( true );
				
				PlayerGuildName.text = data.GuildName;
			}
			else
			{
				GuildSigil.Render( GuildBannerRoot, data );
				
				PlayerGuildName.gameObject.SetActive( true );
				
				PlayerGuildName.text = data.GuildName;
			}
		}
		else
		{
			PowerLabel.gameObject.transform.localPosition = new Vector3( PowerLabel.gameObject.transform.localPosition.x, PowerPositionWithNoGuild, PowerLabel.gameObject.transform.localPosition.z );
			
			PlayerGuildName.gameObject.SetActive( false );
		}
		
		// "N0" adds group separators and drops decimals, so a power of 12345 prints as "12,345" in
		// an English culture.
		PowerLabel.text = JB.LocWithParams( "lb_power", Hash.Create( "amount", data.Power.ToString( "N0" ) ) );
		
		AttacksLabel.text = JB.LocWithParams( "lb_attacks", Hash.Create( "amount", data.PVPAttackWins.ToString( "N0" ) ) );
		
		DefensesLabel.text = JB.LocWithParams( "lb_defenses", Hash.Create( "amount", data.PVPDefenseWins.ToString( "N0" ) ) );
		
		TrophyLabel.text = data.Trophies.ToString( "N0" );
	}

    public void OnEntryClick() {
        // Tapping your own row does nothing; any other row opens the flyout with the one-based
        // Rank stored by Setup.
        if (!IsSelf) {
            LeaderboardFlyout window = ServiceLocator.UIManager.OpenPopupImmediate<LeaderboardFlyout>("PlayerDetailsInterior", true, false);
            window.Setup(Rank, Data);
        }
    }
}
