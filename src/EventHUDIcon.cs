/*
 * Shows a countdown and icon for one event, taken from the event's entity template. Setup must run
 * first: it stores the template id, picks the guild or single header and loads the icon
 * asynchronously. UpdateTimer then reads that same template each time it is called. OnEventClicked
 * opens the leaderboard for the stored event.
 */
using UnityEngine;

public class EventHUDIcon : MonoBehaviour
{

	public UILabel EventTimeLabel;
	public GameObject EventIconContainer;
	public GameObject SingleEventHeader;
	public GameObject GuildEventHeader;

	protected string eventEtId;
	protected bool eventOver = false;
	
	public void Setup(string eventEtId)
	{
		this.eventEtId = eventEtId;
		eventOver = false;
		
		GameObject eventET = ServiceLocator.EntityTemplates.getEntityTemplateByName(this.eventEtId);
		EventComponent ec = eventET.GetComponent<EventComponent>();
		
		if (ec.IsGuildEvent)
		{
			SingleEventHeader.SetActive(false);
			GuildEventHeader.SetActive(true);
		}
		else
		{
			SingleEventHeader.SetActive(true);
			GuildEventHeader.SetActive(false);
		}
		
		AssetComponent assetComponent = eventET.GetComponent<AssetComponent>();
		
		// The icon arrives through a callback, so it is parented and sized only when loading
		// finishes, and a null result leaves the container empty.
		ServiceLocator.ResourceCache.Create(assetComponent.Icon, EventIconContainer, delegate(GameObject go){
			if (go != null)
			{
				
				EventIconContainer.AddChild(go);
				// Depth 10 draws the icon above the other widgets in the container.
				go.GetComponent<UIWidget>().depth = 10;
				go.transform.localPosition = Vector3.zero;
				go.transform.localScale = Vector3.one;			
			}
		});
	}

	public void UpdateTimer()
	{
		if (!eventOver)
		{			
			GameObject eventET = ServiceLocator.EntityTemplates.getEntityTemplateByName(eventEtId);
			EventComponent ec = eventET.GetComponent<EventComponent>();	
			
			// EventEndTime is in seconds and server time is in milliseconds, so the server time is
			// divided by 1000. For example, an end of 1000 and a server time of 940000 ms gives 60
			// seconds left.
			double time = ec.EventEndTime - (double)ServiceLocator.time.projectedServerTimeInMilliseconds / 1000.0;				
			if (time > 0)
			{
				EventTimeLabel.text = Util.FormatTime(time);
			}	
			else
			{
				// eventOver stops later calls from doing any work, so the leaderboard is marked
				// dirty only once per Setup.
				eventOver = true;
				ServiceLocator.EventManager.LeaderboardDirty = true;
				EventTimeLabel.text = JB.Loc("event_over");
			}
		}	
	}
	
	public void OnEventClicked()
	{
		EventLeaderboardPopup p = ServiceLocator.UIManager.OpenPopupImmediate<EventLeaderboardPopup>("EventsPopup", true, true);
		p.Init(eventEtId);
	}
}
