/*
 * Shows the outcome of a finished quest: a result label, the influence earned, one icon per reward
 * slot and at most one mission reward. ShowPopup queues the popup and calls Init. Init merges the
 * roll results into the grant tables, fills the slots and builds a PumpQueue that reveals the
 * slots, the influence block and the done button one after another. OnOpen starts that queue and
 * Close destroys it. The quest's rewards are granted through the quest manager in Cleanup, after
 * the popup has closed.
 */
using UnityEngine;
using System.Collections.Generic;

public class QuestRewardsPopup : PopupBehavior
{
	public GameObject DoneButton;
	public UILabel FailLabel;
	public UILabel SuccessLabel;
	public UILabel GreatLabel;
	public UILabel CritLabel;

	public UILabel InfluenceLabel;
	public GameObject InfluenceRoot;

	public GameObject[] RewardSlots;
	public UILabel[] RewardLabels;
	public GameObject[] RewardGearNotifs;

	public GameObject MissionReward;
	public UILabel MissionRewardLabel;
	public GameObject MissionRewardGearNotif;
	
	/// <summary>
	/// Key into GameState.Player.Quests, also handed to GrantQuestRewards in Cleanup.
	/// </summary>
	protected string QuestId;
	private bool canInteract;
	/// <summary>
	/// Created in Init and started in OnOpen, so Init must run before the popup opens or OnOpen
	/// meets a null queue.
	/// </summary>
	protected PumpQueue displayPump;
	private string SuccessLevel = "Success";
	
	public void Init(
		string entityId, 
		string successLevel,
		Dictionary<string, int> rolls,
		Dictionary<string, int> missionRolls,
		Dictionary<string, double> grants,
		Dictionary<string, double> missionGrants
		)
	{
		this.RefocusOnBuilding = false;
		this.QuestId = entityId;
		
		// First, turn off all visible complete text blocks
		this.FailLabel.text = string.Empty;
		this.GreatLabel.text = string.Empty;
		this.CritLabel.text = string.Empty;
		this.SuccessLabel.text = string.Empty;
		
		// Failure gets its own sound; every other level, including any unrecognised string, plays
		// the success stinger.
		if (successLevel == "Fail")
		{
			ServiceLocator.SoundManager.PlayClip("streak_rewards_fail_evil_laugh_01");
		}
		else
		{
			ServiceLocator.SoundManager.PlayClip("GM_Quest_Success_Screen_Stinger_02");
		}
		
		// start the pump queue
		this.displayPump = new PumpQueue(); 
		this.displayPump.Delay = 0.2f;

		EntityPersistentData questPersist = GameState.Player.Quests[this.QuestId];

		// If the player just completed Irvingford's quest... yay raffle!
		if (questPersist.EntityTemplateId == "e_quest_014_mq03_02")
		{
			ServiceLocator.Raffle.RecordRaffleTicket("Beat Count Irvingford", 15);
		}

		// Set the earned success amount message
		SuccessLevel = successLevel;
		// Only these four levels light a label; any other string leaves all four labels cleared.
		switch (successLevel)
		{
			case "Fail":
				this.FailLabel.text = JB.Loc("result_"+successLevel);
				this.FailLabel.gameObject.SetActive(true);
				break;
				
			case "Success":
				this.SuccessLabel.text = JB.Loc("result_"+successLevel);
				this.SuccessLabel.gameObject.SetActive(true);
				break;
				
			case "GreatSuccess":
				this.GreatLabel.text = JB.Loc("result_"+successLevel);
				this.GreatLabel.gameObject.SetActive(true);
				break;
				
			case "CriticalSuccess":
				this.CritLabel.text = JB.Loc("result_"+successLevel);
				this.CritLabel.gameObject.SetActive(true);
				break;
		}
		
		int influence = 0;
		// Instead of trying to play nice with the existing code, this is a separate version
		// of the data setup, based on the info available here.
		if (rolls != null)
		{
			// Adds each roll onto the matching grant, creating the table if none was passed.
			// Example: grants {gold: 100} and rolls {gold: 20, gem: 1} become {gold: 120, gem: 1}.
			foreach (KeyValuePair<string, int> kvp in rolls)
			{
				if (grants == null)
				{
					grants = new Dictionary<string, double>();
				}

				if (grants.ContainsKey(kvp.Key))
				{
					grants[kvp.Key] +=  kvp.Value;
				}
				else
				{
					grants[kvp.Key] =  kvp.Value;
				}
			}
		}

		if (missionRolls != null)
		{
			// The same merge, applied to the mission rolls and the mission grant table.
			foreach (KeyValuePair<string, int> kvp in missionRolls)
			{
				if (missionGrants == null)
				{
					missionGrants = new Dictionary<string, double>();
				}

				if (missionGrants.ContainsKey(kvp.Key))
				{
					missionGrants[kvp.Key] +=  kvp.Value;
				}
				else
				{
					missionGrants[kvp.Key] =  kvp.Value;
				}
			}
		}


		// When grants and rolls are both null nothing in this block runs, so no slot is filled or
		// shifted and the influence label keeps its prefab text.
		if (grants != null)
		{
			if (grants.ContainsKey("e_resource_accountxp"))
			{
				// Account XP is shown as influence, truncated to int; N0 adds group separators,
				// e.g. 12500 becomes "12,500" in an English culture.
				influence += (int)grants["e_resource_accountxp"];
			}

			this.InfluenceLabel.text = influence.ToString("N0");

			int rewardSlotIndex = 0;
			foreach (KeyValuePair<string, double> kvp in grants)
			{
				// Slots fill in dictionary enumeration order and grants beyond the last slot are
				// dropped; the account XP entry is skipped without using a slot.
				if (rewardSlotIndex >= this.RewardSlots.Length) break;
				if (kvp.Key == "e_resource_accountxp") continue;

				GameObject slot = RewardSlots[rewardSlotIndex];
				UILabel label = this.RewardLabels[rewardSlotIndex];

				GameObject item = ServiceLocator.EntityTemplates.getEntityTemplateByName(kvp.Key, false);
				double grantAmount = kvp.Value;
				if (item != null)
				{
					AssetComponent asset = item.GetComponent<AssetComponent>();
					
					if (asset != null)
					{
						// The icon loads asynchronously and the amount text is written only in the
						// callback. Because slot, label and grantAmount are declared inside the
						// loop, each callback writes to its own slot. A template with no
						// AssetComponent leaves the slot without an icon or amount, but the slot
						// is still revealed.
						ServiceLocator.ResourceCache.Create(asset.FramedIcon, slot,
						                                    (GameObject go) => 
						{
							slot.AddChild(go);
							go.transform.localPosition = Vector3.zero;
							go.transform.localScale = Vector3.one;

							// Draws the icon one depth above the slot frame so the frame does not
							// cover it.
							go.GetComponent<UIWidget>().depth = slot.GetComponent<UIWidget>().depth + 1;

							label.text = "<" + grantAmount.ToString();
						}, false);
					}
				}
				// Turns the slot's gear badge on or off depending on whether the player can use
				// the granted item; null badge entries are skipped.
				if (GameState.Player.CanUseGear(kvp.Key))
				{
					if (this.RewardGearNotifs[rewardSlotIndex] != null)
					{
						this.RewardGearNotifs[rewardSlotIndex].SetActive(true);
					}
				}
				else
				{
					if (this.RewardGearNotifs[rewardSlotIndex] != null)
					{
						this.RewardGearNotifs[rewardSlotIndex].SetActive(false);
					}
				}

				displayPump.AddShow(slot);
				displayPump.AddPause(0.1f);
				
				rewardSlotIndex++;
			}

			int totalRewards = grants.Count;

			// Mission rewards appear only when the result is not Fail, and the break at the end of
			// the loop means that only the first entry of missionGrants is shown.
			if ((missionGrants != null) && (SuccessLevel != "Fail"))
			{
				foreach(KeyValuePair<string, double> kvp in missionGrants)
				{
					UILabel label = this.MissionRewardLabel;

					GameObject item = ServiceLocator.EntityTemplates.getEntityTemplateByName(kvp.Key, false);
					double grantAmount = kvp.Value;
					if (item != null)
					{
						AssetComponent asset = item.GetComponent<AssetComponent>();
						
						if (asset != null)
						{
							ServiceLocator.ResourceCache.Create(asset.FramedIcon, this.MissionReward,
							                                    (GameObject go) => 
							{
								this.MissionReward.AddChild(go);
								go.transform.localPosition = new Vector3(10f, 20f, 0f);
								go.transform.localScale = Vector3.one;

								go.GetComponent<UIWidget>().depth = MissionReward.GetComponent<UIWidget>().depth + 1;

								label.text = "<" + grantAmount.ToString();
							}, false);
						}
					}
					if (GameState.Player.CanUseGear(kvp.Key))
					{
						if (this.MissionRewardGearNotif != null)
						{
							this.MissionRewardGearNotif.SetActive(true);
						}
					}
					else
					{
						if (this.MissionRewardGearNotif != null)
						{
							this.MissionRewardGearNotif.SetActive(false);
						}
					}
					
					this.displayPump.AddShow(this.MissionReward);
					this.displayPump.AddPause(0.15f);

					totalRewards++;

					break;
				}
			}

			// Now shift over the reward panels so that if any are unused, they don't overlap
			foreach (GameObject gobj in this.RewardSlots)
			{
				// Every slot, used or not, moves by the same amount. Example: four filled slots
				// give (6 - 4) * 45 = 90 added to each slot's x.
				float shift = (6-rewardSlotIndex)*45f;
				gobj.transform.setLocalX(gobj.transform.localPosition.x + shift);
			}

		}
		
		// display parts in specific order
		displayPump.AddShow(this.InfluenceRoot);
		// The influence block and the done button are queued after all the reward slots, so the
		// done button appears last.
		displayPump.AddPause(0.25f);
		displayPump.AddShow(this.DoneButton);
		
		ServiceLocator.UIManager.OnPopupReady(this);
	}

	public void OnDoneClicked()
	{
		// close window
		ServiceLocator.PvpManager.SyncDefense(false);
		this.Close();
	}
	
	public override void Close() 
	{
		// The queue is destroyed before the base close so no pending reveal runs on the closing
		// popup.
		displayPump.Destroy();
		
		// Ensure the quest badge count refreshes!
		ServiceLocator.QuestManager.RecalculateNumberOfAvailableQuests();
		
		base.Close();
	}
	
	public override void Cleanup() 
	{
		// Rewards are granted at teardown rather than when the done button is clicked; QuestId
		// still holds the id passed to Init.
		ServiceLocator.QuestManager.GrantQuestRewards(this.QuestId);

		base.Cleanup();
	}

	/// <summary>
	/// Left empty, so the escape input does not close this popup.
	/// </summary>
	public override void HandleEscapeIntent()
	{
		
	}

	public override void OnOpen()
	{
		//start the delayed append
		displayPump.Start();
	}
	
	// this popup type is created by the quest manager, which sends
	// the parent entity (i.e. quest) template ID
	public static void ShowPopup(
		string questId,
		string successLevel,
		Dictionary<string, int> rolls,
		Dictionary<string, int> missionRolls,
		Dictionary<string, double> grants,
		Dictionary<string, double> missionGrants)
	{
		// A Fail result loads the QuestDefeatPopup prefab, but that prefab is still set up through
		// this class's Init.
		string PopupType = "QuestRewardsPopup";

		if(successLevel == "Fail")
		{
			PopupType = "QuestDefeatPopup";
		}

		// Init runs right after the popup is queued; OnOpen relies on it having built the display
		// queue.
		QuestRewardsPopup popup = ServiceLocator.UIManager.QueuePopup<QuestRewardsPopup>(PopupType, true, true, -1);
		popup.Init(questId, successLevel, rolls, missionRolls, grants, missionGrants);
	}

	public override void OnInterceptorClick()
	{
		// Clicks outside the popup are ignored until the done button is active, so those clicks
		// cannot close it while the rewards are still being revealed.
		if (this.DoneButton != null && this.DoneButton.activeSelf)
		{
			base.OnInterceptorClick ();
		}
	}
}
