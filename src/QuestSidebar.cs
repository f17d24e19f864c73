using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Left-hand list of available quests, with one entry per campaign instead of one per quest in it.
/// </summary>
public class QuestSidebar : MonoBehaviour
{
	public UIGrid ScrollPanel;
	public UIScrollView ScrollView;
	protected List<QuestSidebarItem> items = new List<QuestSidebarItem>();
	protected List<string> campaignEtIds = new List<string>();
	protected bool CampaignComplete = false;

	/// <summary>
	/// entityTemplateId, when given, names the quest to select first.
	/// </summary>
	public void Init(QuestDetailsPopup parent, string entityTemplateId = null)
	{
		List<string> quests = ServiceLocator.QuestManager.GetAvailableQuests();
		QuestSidebarItem selectedItem = null;

		foreach (string questEntityTemplateId in quests)
		{
			GameObject questObj = ServiceLocator.EntityTemplates.getEntityTemplateByName(questEntityTemplateId, false);
			QuestComponent quest = questObj.GetComponent<QuestComponent>();

			bool isCampaign = false;

			// see if we've already added a UI item for this item's campaign
			if (!string.IsNullOrEmpty(quest.Mission))
			{
				GameObject missionObj = ServiceLocator.EntityTemplates.getEntityTemplateByName(quest.Mission, false);
				MissionComponent mission = missionObj.GetComponent<MissionComponent>();

				if (!string.IsNullOrEmpty(mission.SpecialFlag))
				{
					// if the mission has a requirement that isn't met, don't show it
					if (mission.Requirements.HasRequirements("Visible"))
					{
						RequirementCheckResult err = mission.Requirements.Check("Visible");
						if (!err.Success)
						{
							continue;
						}
					}

					if (this.campaignEtIds.Contains(quest.Mission))
					{
						// A later quest of an already added campaign adds no second entry.
						continue;
					}

					bool allComplete = true;
					foreach (string q in mission.Quests)
					{
						allComplete = allComplete && ServiceLocator.QuestManager.IsQuestClaimed(q);
					}

					if (allComplete)
					{
						// Set if any listed campaign has every quest claimed; never reset within
						// this object.
						this.CampaignComplete = true;		
					}

					this.campaignEtIds.Add(quest.Mission);
					isCampaign = true;					
				}
			}

			GameObject itemObj = ServiceLocator.ResourceCache.FetchPrefabFromDisk("QuestSidebarItem");
			itemObj.name = "quest_item_"+questEntityTemplateId;

			UIDragScrollView dsv = itemObj.GetComponent<UIDragScrollView>();
			dsv.scrollView = this.ScrollView;

			QuestSidebarItem sidebarItem = itemObj.GetComponent<QuestSidebarItem>();

			if (isCampaign)
			{
				sidebarItem.InitWithMission(quest.Mission, parent);
			}
			else
			{
				sidebarItem.InitWithQuest(questEntityTemplateId, parent);
			}

			this.items.Add(sidebarItem);

			this.ScrollPanel.gameObject.AddChild(itemObj);

			// the prefabs have an incorrect scale set... so reset the scale to 1
			itemObj.transform.localScale = Vector3.one;

			// An explicit match always wins; the last engaged campaign is taken only if nothing
			// was picked yet, and a later completed quest can override either.
			if ((questEntityTemplateId == entityTemplateId) || 
			    ((GameState.LastCampaignEngaged != null) && (quest.Mission == GameState.LastCampaignEngaged) && (selectedItem == null)))
			{
				selectedItem = sidebarItem;
			}
			else if (ServiceLocator.QuestManager.IsQuestComplete(questEntityTemplateId))
			{
				// override a selected item only with a completed quest.
				selectedItem = sidebarItem;
			}
		}

		RefreshChildren();
		// The sort needs Refresh to have run first, and it reads completion state directly from
		// the quest manager.
		this.ScrollPanel.onCustomSort = ScrollViewComparison;
		this.ScrollPanel.Reposition();

		// If we don't currently have an assigned selectedItem to show, pick the first
		// item in the list on the assumption it's a quest to be selected
		if (selectedItem == null) 
		{
			// With nothing picked the first sorted child is used, or the second if the first is a
			// locked campaign. An empty list, or only one locked entry, throws here.
			GameObject firstChild = this.ScrollPanel.GetChild(0).gameObject;
			selectedItem = firstChild.GetComponent<QuestSidebarItem>();
			if(selectedItem.IsLocked)
			{
				GameObject secondChild = this.ScrollPanel.GetChild(1).gameObject;
				selectedItem = secondChild.GetComponent<QuestSidebarItem>();
			}
		}

		selectedItem.OnNotifyParent();
	}

	public static int ScrollViewComparison(Transform t1, Transform t2)
	{
		QuestSidebarItem item1 = t1.gameObject.GetComponent<QuestSidebarItem>();
		QuestSidebarItem item2 = t2.gameObject.GetComponent<QuestSidebarItem>();
		bool complete1 = ServiceLocator.QuestManager.IsQuestComplete(item1.QuestEntityTemplateId);
		bool complete2 = ServiceLocator.QuestManager.IsQuestComplete(item2.QuestEntityTemplateId);
		bool inprogress1 = ServiceLocator.QuestManager.IsQuestInProgress(item1.QuestEntityTemplateId);
		bool inprogress2 = ServiceLocator.QuestManager.IsQuestInProgress(item2.QuestEntityTemplateId);
		
		// Campaigns & Bosses always top
		if (item1.IsCampaign && !item2.IsCampaign) return -1;
		if (item2.IsCampaign && !item1.IsCampaign) return 1;
		
		// Completed quests go to the top over in-progress
		if (complete1 && !complete2) return -1;
		if (complete2 && !complete1) return 1;
		
		// In progress quests go to the top over not-started
		if (inprogress1 && !inprogress2) return -1;
		if (inprogress2 && !inprogress1) return 1;
		
		// Repeat always under intro quests.
		if (item1.IsRepeat && !item2.IsRepeat) return 1;
		if (item2.IsRepeat && !item1.IsRepeat) return -1;
		
		// All the rest sorted alphabetically
		return string.Compare(item1.QuestEntityTemplateId, item2.QuestEntityTemplateId);
	}
	
	public void RefreshChildren()
	{
		foreach (var item in this.items)
		{
			item.Refresh();
		}
	}

	public void Darken()
	{
		foreach (QuestSidebarItem item in this.items)
		{
			item.Darken();
		}
	}
	
	public void Lighten()
	{
		foreach (QuestSidebarItem item in this.items)
		{
			item.Lighten();
		}
	}
}
