/*
 * Row in the guild member roster. Setup shows one member's name, stats, role and rank, with
 * banners for the top three zero-based ranks and a marker when the row is the local player.
 * OnViewClicked passes the stored Member back through ClickCallback.
 */
using UnityEngine;

public class GuildMemberItem : MonoBehaviour 
{
	[System.NonSerialized]
	public GuildMember Member = null;
	public GuildMemberItemClickHandler ClickCallback = null;

	public UILabel NameLabel;
	public UILabel LevelLabel;
	public UILabel PowerLabel;
	public UILabel HonorLabel;

	public UISprite FirstPlaceBanner;
	public UISprite SecondPlaceBanner;
	public UISprite ThirdPlaceBanner;

	public UILabel RankLabel;
	public UILabel RoleLabel;
	
	public UISprite RankIcon;

	public GameObject YouBannerGO;
	public UILabel YouBannerLabel;

	public void Setup(GuildMember member, int rank, GuildMemberItemClickHandler onClicked)
	{
		ClickCallback = onClicked;
		Member = member;
		NameLabel.text = member.ScreenName;
		PowerLabel.text = JB.LocWithParams("power_label", Hash.Create("power", member.Power.ToString("N0")));
		LevelLabel.text = JB.LocWithParams("level_label", Hash.Create("level", member.PlayerLevel.ToString("N0")));
		// Honor shows as a bare number here, unlike the localized power and level labels.
		HonorLabel.text = member.TrophyCount.ToString("N0");

		FirstPlaceBanner.gameObject.SetActive(false);
		SecondPlaceBanner.gameObject.SetActive(false);
		ThirdPlaceBanner.gameObject.SetActive(false);
		if (rank == 0)
		{
			FirstPlaceBanner.gameObject.SetActive(true);
		}
		else if (rank == 1)
		{
			SecondPlaceBanner.gameObject.SetActive(true);
		}
		else if (rank == 2)
		{
			ThirdPlaceBanner.gameObject.SetActive(true);
		}
		else
		{
			RankLabel.color = Color.white;
		}

		// rank is zero-based, so rank 0 displays as 1.
		int deScoot = rank + 1;
		RankLabel.text = deScoot.ToString("N0"); 

		RoleLabel.text = JB.Loc("guild_role_" + member.Role);

		if (member.UserId == GameState.Authentication.PlatformUserId)
		{
			YouBannerGO.SetActive(true);
			YouBannerLabel.text = JB.Loc("you_label");
		}
		
		RankIcon.spriteName = ServiceLocator.Guilds.GetSpriteForRole(member.Role);
	}

	public void OnViewClicked()
	{
		if (ClickCallback != null)
		{
			ClickCallback(Member);
		}
	}

}
