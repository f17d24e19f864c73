/*
 * Records raffle tickets for milestone levels when set up. On open, it loads the level's reward
 * template, builds one reward item per grant and reveals the items one at a time through fade-in
 * callbacks. OnItemRootFadedIn allows closing and starts the reveal. Each OnItemFadedIn activates
 * the next item until the list runs out, and the popup then closes itself 1.5 s later. With no
 * rewards, closing is allowed at once and the popup closes after 5 s.
 */
using System.Collections.Generic;
using UnityEngine;

public class InfluenceLevelUpPopup : PopupBehavior
{
	public GameObject RewardRootGO;

	public UILabel Level;

	public int CurrentLevel;

	public int CurrentItemIndex;

	public List<LevelUpRewardItem> Rewards;

	public bool PumpingDone;

	protected EventDelegate eDel;

	protected bool CanClose;

	public void Setup(int level)
	{
		Rewards = new List<LevelUpRewardItem>();
		// Thresholds add up: level 12 records both the level 5 and level 10 tickets.
		if (level >= 5)
		{
			ServiceLocator.Raffle.RecordRaffleTicket("Reached Level 5", 3);
		}
		if (level >= 10)
		{
			ServiceLocator.Raffle.RecordRaffleTicket("Reached Level 10", 10);
		}
		if (level >= 15)
		{
			ServiceLocator.Raffle.RecordRaffleTicket("Reached Level 15", 15);
		}
		Level.text = level.ToString("N0");
		CurrentLevel = level;
		if (!PlayerPrefs.HasKey("ShouldPlatformAuth"))
		{
			PlayerPrefs.SetString("ShouldPlatformAuth", "TRUE");
		}
		ServiceLocator.UIManager.OnPopupReady(this);
		ServiceLocator.EventManager.Track("level_up", 1);
		ServiceLocator.Stats.Count("xp", "level_" + level);
	}

	public override void OnOpen()
	{
		base.OnOpen();
		ServiceLocator.SoundManager.PlayClip("GM_XP_level_up_shield_01");
		string text = CurrentLevel.ToString();
		// Template names use two digits: level 7 looks up e_level_up_07 and level 12 looks up
		// e_level_up_12.
		if (CurrentLevel < 10)
		{
			text = "0" + text;
		}
		GameObject entityTemplateByName = ServiceLocator.EntityTemplates.getEntityTemplateByName("e_level_up_" + text, suppressError: true);
		if (entityTemplateByName != null)
		{
			TriggerComponent component = entityTemplateByName.GetComponent<TriggerComponent>();

			Dictionary<string, double> grants = ServiceLocator.TriggerManager.GetGrants(component.GetTriggersByKey("OnStart"));
			foreach (KeyValuePair<string, double> kvp in grants)
			{
				InfluenceLevelUpPopup levelupPopup = this;
				LevelUpRewardItem component2 = ServiceLocator.ResourceCache.FetchPrefabFromDisk("InfluenceLevelUpRewardItem").GetComponent<LevelUpRewardItem>();
				component2.Setup(levelupPopup, (int)kvp.Value, kvp.Key);
				Rewards.Add(component2);
			}
			if (grants.ContainsKey("e_resource_premium"))
			{
				ServiceLocator.Stats.Purchase("e_resource_premium", "level_up", 1, (int)grants["e_resource_premium"], "level_up", text);
			}
			// The OnStart triggers run after their grants have been read to build the display
			// items.
			ServiceLocator.TriggerManager.HandleTrigger(entityTemplateByName, "OnStart");
		}
		if (Rewards.Count > 0)
		{
			float num = 90f;
			int num2 = 0;
			// Items sit 90 apart, centred on x 0: for three rewards the offset is 90, so they land
			// at -90, 0 and 90.
			float num3 = (float)(Rewards.Count - 1) * num / 2f;
			foreach (LevelUpRewardItem reward in Rewards)
			{
				RewardRootGO.AddChild(reward.gameObject);
				reward.gameObject.transform.localPosition = new Vector3((float)num2 * num - num3, -13f, 0f);
				num2++;
			}
			RewardRootGO.SetActive(value: true);
		}
		else
		{
			PumpingDone = true;
			CanClose = true;
			ServiceLocator.CoroutineEngine.SetTimeout(5f, delegate
			{
				// The popup may be destroyed before the timeout fires; Unity's null check on this
				// skips Close in that case.
				if (this != null)
				{
					Close();
				}
			});
		}
	}

	public override void Close()
	{
		ServiceLocator.QuestManager.RecalculateNumberOfAvailableQuests();
		base.Close();
	}

	public void PumpNextItem()
	{
		if (CurrentItemIndex < Rewards.Count)
		{
			Rewards[CurrentItemIndex].gameObject.SetActive(value: true);
			CurrentItemIndex++;
		}
		else
		{
			PumpingDone = true;
			ServiceLocator.CoroutineEngine.SetTimeout(1.5f, delegate
			{
				if (this != null)
				{
					Close();
				}
			});
		}
	}

	public override void OnInterceptorClick()
	{
		// Interceptor clicks close the popup only after the reward root has faded in, or at once
		// when there are no rewards.
		if (CanClose)
		{
			base.OnInterceptorClick();
		}
	}

	public void OnItemRootFadedIn()
	{
		CanClose = true;
		PumpNextItem();
	}

	public void OnItemFadedIn()
	{
		PumpNextItem();
	}
}
