/*
 * Drives one row of the quest sidebar, set up either for a single quest through InitWithQuest or
 * for a whole mission through InitWithMission. Both colour the row and then call the shared Init,
 * which loads the icon and resets the timer bars. A stored mission id makes IsCampaign true;
 * Update and Refresh then return early, and OnNotifyParent calls DisplayCampaign instead of
 * DisplayQuest. For a quest, Unity calls Update every frame to show the time left, on the large
 * bar while the row is selected and on the small bar otherwise, and Update calls Refresh once the
 * time runs out. Refresh and OnNotifyParent clear the selection and completion frames before
 * turning one of them on.
 */
using UnityEngine;

public class QuestSidebarItem : MonoBehaviour
{
	public UISprite DefaultSprite;
	public UISprite SelectedSprite;
	public UISprite CompleteSelectedSprite;
	public UIButton DefaultButton;

	public GameObject IconFrame;
	public GameObject SelectedFrame;
	public GameObject CompleteFrame;
	public GameObject CompleteSelectedFrame;

	public UILabel CompleteLabel;
	public UILabel TimerLabel;
	public UILabel CampaignLabel;
	public UILabel MissionLabel;
	public UIProgressBar TimerBar;
	public UIProgressBar LargeTimerBar;
	
	/// <summary>
	/// Set only by InitWithQuest; it stays null on campaign rows.
	/// </summary>
	protected string questTemplateId;
	/// <summary>
	/// Set only by InitWithMission; a non-null value is what makes IsCampaign true.
	/// </summary>
	protected string missionTemplateId;
	/// <summary>
	/// Set for QuestRepeat quests; QuestSidebar's sort reads IsRepeat to place those rows below the
	/// other quests.
	/// </summary>
	protected bool isRepeat;
	protected QuestDetailsPopup parent;
	/// <summary>
	/// Holds the loaded icon once the asynchronous load finishes; it is null until then.
	/// </summary>
	protected GameObject Icon;
	/// <summary>
	/// Row tints. MAINQUEST, SIDEQUEST and REPEATQUEST hold the same value, so rows of those
	/// categories look alike.
	/// </summary>
	protected Color CAMPAIGN = new Color(0.32156864f,0.105882354f,0.023529412f);
	protected Color BOSS = new Color(0.32156864f,0.32156864f,0.32156864f);
	protected Color SIDEQUEST = new Color(0.160784319f,0.294117659f,0.40784314f);
	protected Color MAINQUEST = new Color(0.160784319f,0.294117659f,0.40784314f);
	protected Color TASK = new Color(0.3137255f, 0.27450982f, 0.34901962f);
	protected Color REPEATQUEST = new Color(0.160784319f,0.294117659f,0.40784314f);

	public void InitWithQuest(string entityTemplateId, QuestDetailsPopup parent)
	{
		this.questTemplateId = entityTemplateId;
		this.CompleteLabel.EnableButtonStateColoration = false;
		this.TimerLabel.EnableButtonStateColoration = false;
		this.MissionLabel.EnableButtonStateColoration = false;
		GameObject questObj = ServiceLocator.EntityTemplates.getEntityTemplateByName(entityTemplateId, false);
		QuestComponent quest = questObj.GetComponent<QuestComponent>();
		// A missing or unrecognised category falls back to the side-quest tint.
		if (!string.IsNullOrEmpty(quest.QuestCategory))
		{
			switch (quest.QuestCategory)
			{
				case "QuestMain":
					this.setColor(MAINQUEST);
					break;
				case "QuestTask":
					this.setColor(TASK);
					break;
				case "QuestSide":
					this.setColor(SIDEQUEST);
					break;
				case "QuestRepeat":
					// QuestRepeat always needs to sort at the very bottom
					isRepeat = true;
					this.setColor(REPEATQUEST);
					break;
				default:
					this.setColor(SIDEQUEST);
					break;
			}
		}
		else
		{
			this.setColor(SIDEQUEST);
		}

		if (string.IsNullOrEmpty(quest.Mission))
		{
			this.MissionLabel.text = string.Empty;
		}
		else
		{
			GameObject campaignObj = ServiceLocator.EntityTemplates.getEntityTemplateByName(quest.Mission, false);
			MissionComponent mission = campaignObj.GetComponent<MissionComponent>();

			// Position of this quest in its mission's list. Example: the third of five quests
			// gives "3/5". A quest that is not in the list gets an empty label.
			int missionIndex = -1;
			for(int i = 0; i < mission.Quests.Length; i++)
			{
				if(mission.Quests[i] == entityTemplateId)
				{
					missionIndex = i;
					break;
				}
			}

			if (missionIndex >= 0)
			{
				this.MissionLabel.text = (missionIndex + 1) + "/" + mission.Quests.Length;
			}
			else
			{
				this.MissionLabel.text = string.Empty;
			}
		}

		// Init zeroes both bar values after calling Update itself, so Update runs again here to
		// restore the real progress, and the bars are synced again afterwards.
		this.Init(entityTemplateId, parent);
		this.Update();

		this.LargeTimerBar.SyncDisplayValue();
		this.TimerBar.SyncDisplayValue();
	}

	public void InitWithMission(string entityTemplateId, QuestDetailsPopup parent)
	{
		this.missionTemplateId = entityTemplateId;
		this.CompleteLabel.EnableButtonStateColoration = false;
		this.CampaignLabel.EnableButtonStateColoration = false;
		this.TimerLabel.EnableButtonStateColoration = false;

		this.MissionLabel.text = string.Empty;

		GameObject missionObj = ServiceLocator.EntityTemplates.getEntityTemplateByName(this.MissionEntityTemplateId, false);
		MissionComponent mission = missionObj.GetComponent<MissionComponent>();

		// An event mission whose id contains BOSS in any letter case gets the boss tint and label,
		// other event missions get the task tint, and non-event missions get the campaign tint.
		if (mission.SpecialFlag == "event")
		{
			if (this.missionTemplateId.ToUpper().Contains("BOSS")) 
			{
				setColor(BOSS);
				this.CampaignLabel.text = JB.Loc("event_boss_battle");
			}
			else
			{
				setColor(TASK);
				this.CampaignLabel.text = JB.Loc("quest_campaign_event_label");
			}
		}
		else
		{
			setColor(CAMPAIGN);
			this.CampaignLabel.text = JB.Loc("quest_campaign_label");
		}
		// The id passed on here is the mission's, so Init loads the mission template's icon.
		this.Init(entityTemplateId, parent);
		this.CampaignLabel.gameObject.SetActive(true);
		if (mission.SpecialFlag == "event")
		{
			if (this.missionTemplateId.ToUpper().Contains("BOSS"))
			{
				// Overwrites the quest_item_ name that QuestSidebar gave the row before calling
				// InitWithMission.
				this.gameObject.name = "CampaignBoss";
			}
			else
			{
				this.gameObject.name = "CampaignEvent";
			}
		}
	}
	
	/// <summary>
	/// Shared setup for both kinds of row, run after the tint is set; the template and its icon are
	/// looked up from the id argument.
	/// </summary>
	protected void Init (string entityTemplateId, QuestDetailsPopup parent)
	{
		this.parent = parent;
		TimerLabel.text = string.Empty;
		this.TimerBar.gameObject.SetActive(false);
		this.LargeTimerBar.gameObject.SetActive(false);
		this.MissionLabel.gameObject.SetActive(true);
		GameObject questObj = ServiceLocator.EntityTemplates.getEntityTemplateByName(entityTemplateId, false);
		AssetComponent asset = questObj.GetComponent<AssetComponent>();
		
		// The callback may run after the row has been torn down, so it checks go and IconFrame
		// before attaching. The icon then fades in over 0.3 seconds at a fixed depth of 16.
		ServiceLocator.ResourceCache.Create(asset.Icon, IconFrame, (GameObject go) => 
		{
			if (go != null && IconFrame != null)
			{
				IconFrame.AddChild(go);
				go.transform.localPosition = new Vector3(0f,2f,0f);
				go.transform.localScale = Vector3.one;
			
				go.GetComponent<UIWidget>().depth = 16;

				TweenAlpha tweenAlpha = go.AddComponent<TweenAlpha>();
				tweenAlpha.from = 0f;
				tweenAlpha.to = 1f;
				tweenAlpha.duration = 0.3f;
				tweenAlpha.PlayForward();
				
				this.Icon = go;
			}
		}, false);
		
		// On campaign rows Update returns at once, so both bars end at zero and stay hidden.
		this.Update();
		this.TimerBar.value = 0;
		this.LargeTimerBar.value = 0;
		this.TimerBar.SyncDisplayValue();
		this.LargeTimerBar.SyncDisplayValue();
	}

	public string QuestEntityTemplateId 
	{
		get {
			return this.questTemplateId;
		}
	}
	
	public string MissionEntityTemplateId 
	{
		get {
			return this.missionTemplateId;
		}
	}

	public bool IsCampaign 
	{
		get {
			return this.MissionEntityTemplateId != null;
		}
	}

	public bool IsRepeat
	{
		get {
			return this.isRepeat;
		}
	}

	public bool IsLocked
	{
		get {
			// Quest rows and missions with no Locked requirement are never locked; otherwise the
			// row is locked when the Locked check fails. QuestSidebar uses this to skip a locked
			// first row when it picks a default selection.
			if (!this.IsCampaign)
			{
				return false;
			}

			GameObject missionObj = ServiceLocator.EntityTemplates.getEntityTemplateByName(this.MissionEntityTemplateId, false);
			MissionComponent mission = missionObj.GetComponent<MissionComponent>();

			if (!mission.Requirements.HasRequirements("Locked"))
			{
				return false;
			}

			RequirementCheckResult err = mission.Requirements.Check("Locked");
			return !err.Success;
		}
	}
	
	public void Update()
	{
		if (this.IsCampaign)
		{
			return;
		}

		EntityPersistentData questData = GameState.Player.GetQuestByEntityTemplateId(this.questTemplateId);

		// Nothing changes unless the quest has persistent data and a positive StartTime.
		if ((questData != null) && (questData.Quest.StartTime > 0))
		{
			GameObject questObj = ServiceLocator.EntityTemplates.getEntityTemplateByName(this.questTemplateId, false);
			QuestComponent quest = questObj.GetComponent<QuestComponent>();

			// The end time is in seconds and the server time is converted from milliseconds.
			// Example: start 1000, duration 600 and server time 1300000 ms give 300 seconds left
			// and a bar value of 1 - 300/600 = 0.5.
			double questEndTime = questData.Quest.StartTime + quest.QuestDuration;
			
			double timeRemaining = (questEndTime - (ServiceLocator.time.projectedServerTimeInMilliseconds / 1000d));

			// Quest is done, don't update anymore
			if (timeRemaining <= 0)
			{
				// When the time is up the timers are hidden, the mission label comes back and
				// Refresh redraws the frames.
				this.TimerLabel.text = string.Empty;
				this.TimerBar.gameObject.SetActive(false);
				LargeTimerBar.gameObject.SetActive(false);
				this.MissionLabel.gameObject.SetActive(true);
				this.Refresh();
				return;
			}
			else if (this.SelectedFrame.gameObject.activeSelf)
			{
				// The selected row uses the large bar and other rows use the small bar; the
				// mission label is hidden while a timer is shown.
				if(!this.LargeTimerBar.gameObject.activeSelf)
				{
					this.LargeTimerBar.gameObject.SetActive(true);
				}
				this.TimerLabel.text = Util.FormatTime(timeRemaining, true, false);
				this.LargeTimerBar.value = (1f - (float)timeRemaining/quest.QuestDuration);
				this.MissionLabel.gameObject.SetActive(false);
			}
			else
			{	
				if(!this.TimerBar.gameObject.activeSelf)
				{
					this.TimerBar.gameObject.SetActive(true);
				}
				this.TimerLabel.text = Util.FormatTime(timeRemaining, true, false);
				this.TimerBar.value = (1f - (float)timeRemaining/quest.QuestDuration);
				this.MissionLabel.gameObject.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Darken and Lighten have empty bodies, so QuestSidebar's calls to them change nothing.
	/// </summary>
	public void Darken()
	{
	}
	
	public void Lighten()
	{
	}
	
	/// <summary>
	/// Applies one tint to the sprites and to every button state, so hovering or pressing shows no
	/// colour change; the mission label is always reset to white.
	/// </summary>
	protected void setColor(Color color) {
		this.DefaultSprite.color = color;
		this.SelectedSprite.color = color;
		this.DefaultButton.defaultColor = color;
		this.DefaultButton.hover = color;
		this.DefaultButton.pressed = color;
		this.CompleteSelectedSprite.color = color;
		this.MissionLabel.color = Color.white;
	}
	
	public void Refresh()
	{
		// Clears every frame and the completed text first so that at most one state shows;
		// campaign rows are left cleared.
		this.SelectedFrame.SetActive(false);
		this.CompleteFrame.SetActive(false);
		this.CompleteSelectedFrame.SetActive(false);
		this.CompleteLabel.text = string.Empty;
		
		if (this.IsCampaign)
		{
			return;
		}
		// If this is the current quest
		if(this.questTemplateId == this.parent.CurrentQuestEntityTemplateID)
		{
			// If it's also complete, show the complete indicator on the selected quest
			if (ServiceLocator.QuestManager.IsQuestComplete(this.questTemplateId))
			{
				this.CompleteSelectedFrame.SetActive(true);
				this.CompleteLabel.text = JB.Loc("quest_label_completed");
			}
			// Otherwise just show the selected indicator as normal
			else
			{
				this.SelectedFrame.SetActive(true);
			}
		}
		
		// lastly, if this quest is complete, show the complete indicator at least
		else if (ServiceLocator.QuestManager.IsQuestComplete(this.questTemplateId))
		{
			this.CompleteFrame.SetActive(true);
			this.CompleteLabel.text = JB.Loc("quest_label_completed");
		}
	}
	
	public void OnNotifyParent() 
	{
		// Selecting a row: an unlocked campaign opens through DisplayCampaign, and a locked one
		// shows the Locked requirement's message as an error flyup without opening. A quest opens
		// through DisplayQuest and is marked either as selected or as completed and selected.
		this.SelectedFrame.SetActive(false);
		this.CompleteFrame.SetActive(false);
		this.CompleteSelectedFrame.SetActive(false);
		this.CompleteLabel.text = string.Empty;
		
		if (this.IsCampaign)
		{
			GameObject missionObj = ServiceLocator.EntityTemplates.getEntityTemplateByName(this.MissionEntityTemplateId, false);
			MissionComponent mission = missionObj.GetComponent<MissionComponent>();

			if (!mission.Requirements.HasRequirements("Locked") || mission.Requirements.Check("Locked").Success)
			{
				this.parent.DisplayCampaign(this.missionTemplateId);
				this.SelectedFrame.SetActive(true);
			}
			else
			{
				ServiceLocator.UIManager.ShowFlyupText(mission.Requirements.GetLocalizedMessage("Locked"), FlyupTextBehavior.ERROR, "FlyupText", 0);
			}
		}
		else
		{
			this.parent.DisplayQuest(this.questTemplateId, false);

			if (ServiceLocator.QuestManager.IsQuestComplete(this.questTemplateId)) 
			{
				this.CompleteSelectedFrame.SetActive(true);
				this.CompleteLabel.text = JB.Loc("quest_label_completed");
			} 
			else 
			{
				this.SelectedFrame.SetActive(true);
			}
		}
	
		// Runs on every path, including the locked-campaign case.
		ServiceLocator.UIHookManager.PumpScriptedUI();
	}
}
