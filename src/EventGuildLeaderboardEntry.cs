/*
 * Fills one row of a guild event leaderboard from a guild digest: rank, name, member count, sigil,
 * medal banner, event score and the icon of the event's resource. The incoming rank is zero-based
 * and is shown and stored plus one. A row for the player's own guild gets the You banner and,
 * outside the top three, a yellow rank.
 */
using UnityEngine;

public class EventGuildLeaderboardEntry : MonoBehaviour
{
	public GameObject GoldBanner;
	public GameObject SilverBanner;
	public GameObject BronzeBanner;
    public GameObject YouBanner;
	
    protected string GuildId;
	protected int Rank;
	
	public UILabel GuildName;
	public UILabel Power;
	public UILabel Members;
	public UILabel GuildRank;
	
	public UILabel ResourceLabel;
	public GameObject IconContainer;
	
	public GameObject GuildBannerRoot;

	public void Setup(int rank, string eventEntityTemplateId, GuildDigest data)
	{
		// Stored one-based; for example, rank 0 is shown and stored as 1.
		Rank = rank + 1;
        GuildId = data.GuildId;
		GuildRank.text = (rank + 1).ToString("N0");
		
		GuildName.text = data.GuildName;
		Members.text = JB.Loc("guild_members_label") + ": " + data.MemberCount.ToString("N0") + "/" + data.Capacity.ToString("N0");

		GuildSigil.Render(GuildBannerRoot, data, -1);
		
		// All medals are cleared first, and only zero-based ranks 0, 1 and 2 turn one back on.
		GoldBanner.SetActive(false);
		SilverBanner.SetActive(false);
		BronzeBanner.SetActive(false);
		if (rank == 0)
		{
			GoldBanner.SetActive(true);
		}
		if (rank == 1)
		{
			SilverBanner.SetActive(true);
		}
		if (rank == 2)
		{
			BronzeBanner.SetActive(true);
		}
		
		// Medal ranks get black text and the rest white; the own-guild check below can then change
		// this to yellow.
		if (rank > 2)
		{
			GuildRank.color = Color.white;
		} else
		{
			GuildRank.color = Color.black;
		}
        
        if (GameState.Player.Guild != null && data.GuildId == GameState.Player.Guild.GuildId)
        {
            YouBanner.SetActive(true);
            if (rank > 2)
            {
                GuildRank.color = Color.yellow;
            }
        }

		// Set up the resource
		GameObject eventEntity = ServiceLocator.EntityTemplates.getEntityTemplateByName(eventEntityTemplateId, false);
		// If the score map is missing, or has no key for this event, the label shows 0 instead of
		// throwing.
		if (data.EventScores == null || !data.EventScores.ContainsKey(ServiceLocator.EventManager.GetEventGuildKey(eventEntityTemplateId)))
		{
			ResourceLabel.text = "0";
		} else
		{
			ResourceLabel.text = data.EventScores[ServiceLocator.EventManager.GetEventGuildKey(eventEntityTemplateId)].ToString("N0");
		}
		
		EventComponent eventComponent = eventEntity.GetComponent<EventComponent>();
		GameObject resourceEt = ServiceLocator.EntityTemplates.getEntityTemplateByName(eventComponent.Resource, false);

		// Once the icon is created, the callback parents it, centers it and sets its depth to 3.
		ServiceLocator.ResourceCache.Create(resourceEt.GetComponent<AssetComponent>().Icon, IconContainer, delegate(GameObject go)
        {
			IconContainer.AddChild(go); 
			go.transform.localPosition = Vector3.zero;
			go.GetComponent<UIWidget>().depth = 3;
		}, false);
	}
}
