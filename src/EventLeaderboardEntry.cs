/*
 * Fills one row of a player event leaderboard from a player's social record: rank, screen name,
 * guild sigil and name, medal banner, event score and the icon of the event's resource. It follows
 * the guild row's layout. It marks the local player by comparing the record's player id with the
 * platform user id, and it reads the score under the event's player key. IsSelf, PlayerId and the
 * one-based Rank are kept on the row.
 */
using UnityEngine;

public class EventLeaderboardEntry : MonoBehaviour
{
	public GameObject GoldBanner;
	public GameObject SilverBanner;
	public GameObject BronzeBanner;
    public GameObject YouBanner;
	
    protected bool IsSelf;
    protected string PlayerId;
	protected int Rank;
	
	public UILabel PlayerName;
	public UILabel PlayerRank;
	
	public UILabel ResourceLabel;
	public GameObject IconContainer;
	
	public GameObject GuildBannerRoot;
	public UILabel PlayerGuildName;

	public void Setup(int rank, string eventEntityTemplateId, PlayerSocial data)
	{
		PlayerName.text = data.ScreenName;
		PlayerRank.text = (rank + 1).ToString("N0");
		Rank = rank + 1;
	    
        // A match turns on the You banner, makes the name yellow and sets IsSelf; the rank color
        // is not changed here.
        if (data.PlayerId == GameState.Authentication.PlatformUserId)
        {
            YouBanner.SetActive(true);
            PlayerName.color = Color.yellow;
            IsSelf = true;
        }
        else
        {
            IsSelf = false;
        }
		
        PlayerId = data.PlayerId;
        
		// Medals are cleared first so that a reused row keeps no stale banner; only zero-based
		// ranks 0 to 2 get one.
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
		
		if (rank > 2)
		{
			PlayerRank.color = Color.white;
		} else
		{
			PlayerRank.color = Color.black;
		}
        
		// A row without a guild id hides the guild name label and renders no sigil.
		if (!string.IsNullOrEmpty(data.GuildId))
        {
			//If it's the current player, use their sigil packed string
            if (GameState.Player.Guild != null && GameState.Player.Guild.GuildId == data.GuildId)
			{
				GuildSigil.Render(GuildBannerRoot, GameState.Player.Guild, -1);
             	PlayerGuildName.gameObject.SetActive(true);
            	PlayerGuildName.text = data.GuildName;
			}
			//Otherwise it's a guild member list, so the digest will have the sigil' packed string
            else
			{
				GuildSigil.Render(GuildBannerRoot, data, -1);
                PlayerGuildName.gameObject.SetActive(true);
                PlayerGuildName.text = data.GuildName;
			}
        }
        else
        {
            PlayerGuildName.gameObject.SetActive(false);
        }

		// Set up the resource
		GameObject eventEntity = ServiceLocator.EntityTemplates.getEntityTemplateByName(eventEntityTemplateId, false);
		// If scores are missing, or there is no entry under this event's player key, the label
		// shows 0.
		if (data.EventScores == null || !data.EventScores.ContainsKey(ServiceLocator.EventManager.GetEventPlayerKey(eventEntityTemplateId)))
		{
			ResourceLabel.text = "0";
		} else
		{
			ResourceLabel.text = data.EventScores[ServiceLocator.EventManager.GetEventPlayerKey(eventEntityTemplateId)].ToString("N0");
		}
		
		EventComponent eventComponent = eventEntity.GetComponent<EventComponent>();
		GameObject resourceEt = ServiceLocator.EntityTemplates.getEntityTemplateByName(eventComponent.Resource, false);

		// Once the icon is created, it is parented, centered and drawn at depth 3.
		ServiceLocator.ResourceCache.Create(resourceEt.GetComponent<AssetComponent>().Icon, IconContainer, delegate(GameObject go)
        {
			IconContainer.AddChild(go); 
			go.transform.localPosition = Vector3.zero;
			go.GetComponent<UIWidget>().depth = 3;
		}, false);
	}

	public void OnClick()
	{
	}
}
