/*
 * Row in a guild event leaderboard. Setup fills in one member's stats, a medal banner or a plain
 * rank number, a role icon, a marker for the local player and the member's score for the given
 * event. It then requests the event's resource icon through ResourceCache. The row keeps Member
 * and ClickCallback so OnViewClicked can hand the member back to whoever built the list.
 */
using UnityEngine;

public class GuildMemberEventItem : MonoBehaviour 
{
	/// <summary>
	/// NonSerialized keeps Unity from serializing this runtime-only reference.
	/// </summary>
	[System.NonSerialized]
	public GuildMember Member = null;
	public GuildMemberItemClickHandler ClickCallback = null;
	
	public UILabel NameLabel;
	public UILabel LevelLabel;
	public UILabel PowerLabel;
	public UILabel HonorLabel;

	public GameObject EventResourceIcon;
	public UILabel EventResourceLabel;

	public UISprite FirstPlaceBanner;
	public UISprite SecondPlaceBanner;
	public UISprite ThirdPlaceBanner;
	
	public UILabel RankLabel;
	public UILabel RoleLabel;
	
	public UISprite RankIcon;

	public GameObject YouBannerGO;
	public UILabel YouBannerLabel;

	public void Setup(GuildMember member, PlayerSocial social, int rank, string eventEntityTemplateId, GuildMemberItemClickHandler onClicked)
	{
		ClickCallback = onClicked;
		Member = member;
		NameLabel.text = member.ScreenName;
		PowerLabel.text = JB.LocWithParams("power_label", Hash.Create("power", member.Power.ToString("N0")));
		LevelLabel.text = JB.LocWithParams("level_label", Hash.Create("level", member.PlayerLevel.ToString("N0")));
		HonorLabel.text = JB.LocWithParams("honor_label", Hash.Create("honor", member.TrophyCount.ToString("N0")));

		FirstPlaceBanner.gameObject.SetActive(false);
		SecondPlaceBanner.gameObject.SetActive(false);
		ThirdPlaceBanner.gameObject.SetActive(false);
		// rank is zero-based: 0, 1 and 2 light the first, second and third banners. Any other rank
		// turns the rank label white instead.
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

		// The displayed rank is one higher, so rank 4 shows as 5.
		int deScoot = rank + 1;
		RankLabel.text = deScoot.ToString("N0");

		RoleLabel.text = JB.Loc("guild_role_" + member.Role);

		if (member.UserId == GameState.Authentication.PlatformUserId)
		{
			YouBannerGO.SetActive(true);
			YouBannerLabel.text = JB.Loc("you_label");
		}
		else
		{
			YouBannerGO.SetActive(false);
		}

		RankIcon.spriteName = ServiceLocator.Guilds.GetSpriteForRole(member.Role);

		// Render the resource icon and current amount
		GameObject eventEntityTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(eventEntityTemplateId);
		
		// Missing social data, a missing score table or no entry under the event's member key all
		// show 0.
		if (social == null || social.EventScores == null || !social.EventScores.ContainsKey(ServiceLocator.EventManager.GetEventGuildMemberKey(eventEntityTemplateId)))
		{
			EventResourceLabel.text = "0";
		}
		else
		{
			EventResourceLabel.text = social.EventScores[ServiceLocator.EventManager.GetEventGuildMemberKey(eventEntityTemplateId)].ToString("N0");
		}
		
		// The event template's EventComponent names a resource template, and that template's
		// AssetComponent icon is created through ResourceCache. The callback parents the icon
		// under EventResourceIcon, centers it and sets its depth to 3.
		EventComponent ec = eventEntityTemplate.GetComponent<EventComponent>();
		GameObject resourceIconGo = ServiceLocator.EntityTemplates.getEntityTemplateByName(ec.Resource);
		ServiceLocator.ResourceCache.Create(resourceIconGo.GetComponent<AssetComponent>().Icon, EventResourceIcon, delegate(GameObject go) {
			EventResourceIcon.AddChild(go);
			go.transform.localPosition = Vector3.zero;
			go.GetComponent<UIWidget>().depth = 3;});
	}

	public void OnViewClicked()
	{
		if (ClickCallback != null)
		{
			ClickCallback(Member);
		}
	}
	
}
