/*
 * Row for one pending guild request. Setup shows the member's name and stats and stores two
 * handlers. The yes and no buttons pass this row, not just its member, to the matching handler
 * when one is set.
 */
using UnityEngine;

public class GuildPendingInviteItem : MonoBehaviour 
{
	public GuildPendingItemClickHandler IgnoreCallback = null;
	public GuildPendingItemClickHandler ClickCallback = null;

	public GuildMember Member = null;

	public UILabel NameLabel;
	public UILabel LevelLabel;
	public UILabel PowerLabel;
	public UILabel HonorLabel;

	public void Setup(GuildMember member, GuildPendingItemClickHandler onClicked, GuildPendingItemClickHandler onIgnoreCallback)
	{
		ClickCallback = onClicked;
		IgnoreCallback = onIgnoreCallback;
		Member = member;
		NameLabel.text = member.ScreenName;
		PowerLabel.text = JB.LocWithParams("power_label", Hash.Create("power", member.Power.ToString("N0")));
		LevelLabel.text = JB.LocWithParams("level_label", Hash.Create("level", member.PlayerLevel.ToString("N0")));
		HonorLabel.text = member.TrophyCount.ToString("N0");
	}

	public void OnNoClicked()
	{
		if (IgnoreCallback != null)
		{
			IgnoreCallback(this);
		}
	}

	public void OnYesClicked()
	{
		if (ClickCallback != null)
		{
			ClickCallback(this);
		}
	}
	
}
