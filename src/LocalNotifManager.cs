/*
 * Schedules Android local notifications through EtceteraAndroid. ReallyScheduleAllNotifs first
 * cancels earlier notifications, using ids persisted under "AndroidLNIDs". It then gathers
 * candidate timers into a table bucketed by priority 1 to 10: reactivation reminders, quests,
 * building upgrades, recruitment, processing, war college, research, guild rentals, crypts,
 * harvest caps, shield expiry, events, treasure chests and subscriptions. FlushPendingNotifs
 * submits the table, thinning lower priorities with tuning floors, and the returned ids are
 * persisted for the next cancel. Queuing does nothing while PlayerPreferences.NotifsOn is off.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Prime31;
using UnityEngine;

public class LocalNotifManager
{
	/// <summary>
	/// Gate for ScheduleAllNotifs; ReallyScheduleAllNotifs ignores it.
	/// </summary>
	public bool UseOnDemand = false;
	
	public LocalNotifManager()
	{
	}

	public void LocalNotifImmediate(string title, string body, string ticker) {
		// Check if the player allows notifications.
		if (!PlayerPreferences.NotifsOn)
			return;
		// Passes 0 as the delay where FlushPendingNotifs passes a delay, and the returned id is
		// not added to notificationIds, so CancelLocalNotifs does not cover this notification.
		EtceteraAndroid.scheduleNotification(new AndroidNotificationConfiguration(0, title, body, ticker));
	}
	
	/// <summary>
	/// Ids returned by the platform for scheduled notifications; they are joined and persisted
	/// after each full scheduling run.
	/// </summary>
	private List<int> notificationIds = new List<int>();
	/// <summary>
	/// Index is priority minus one, so priorities must be 1 to 10.
	/// </summary>
	private List<NotifItem>[] notifTable = new List<NotifItem>[10];
	/// <summary>
	/// Counts items queued by ScheduleLocalNotif; the fixture loop stops visiting fixtures once it
	/// reaches 5.
	/// </summary>
	private int notifCount = 0;
	/// <summary>
	/// Counts lower-priority items at or under the time floor that have been let through. Neither
	/// flushing nor cancelling resets it, so that quota spans every flush of this instance.
	/// </summary>
	private int floorCount = 0;
	private class NotifItem
	{
		public string notifString;
		public int timeToNotif;
	}
	
	private void ScheduleLocalNotif(int timeToNotif, string notifString, int notifPriority, bool parseForPlatform = true)
	{
		// Check if the player allows notifications.
		if (!PlayerPreferences.NotifsOn)
			return;

		// Zero or negative delays are dropped, so timers already past due, such as a remaining
		// time of -30 s, queue nothing.
		if(timeToNotif <= 0) {
			return;
		}

		// Priority maps to index priority-1, for example 1 maps to 0; a priority outside 1 to 10
		// throws on this ElementAt call.
		if(notifTable.ElementAt(notifPriority - 1) == null)
		{
			notifTable[notifPriority-1] =  new List<NotifItem>();
		}
		NotifItem notifItem = new NotifItem();
		notifItem.notifString = notifString;
		notifItem.timeToNotif = timeToNotif;
		notifTable[notifPriority-1].Add(notifItem);
		notifCount++;
	}
	
	public void FlushPendingNotifs()
	{
		int timeFloor= System.Convert.ToInt32(MasterTuningComponent.Instance.LNTimeFloor);
		int quantityFloor =  System.Convert.ToInt32(MasterTuningComponent.Instance.LNQuantityFloor);
		// For all priorities
		for(int n = 0; n < notifTable.Length; n++)
		{
			if(notifTable.ElementAt(n) == null)
			{
				continue;
			}

			foreach(NotifItem item in notifTable[n])
			{
				// Priority 1 (n == 0) is always scheduled. Other priorities are scheduled when
				// they fire later than timeFloor, or while floorCount is still under
				// quantityFloor. For example, with floor 600 s and quantity 2, a priority-5 item
				// at 300 s passes only while floorCount < 2, and one at 900 s always passes.
				if(n == 0 || item.timeToNotif > timeFloor || floorCount < quantityFloor)
				{
					if(n > 0 && item.timeToNotif <= timeFloor)
					{
						floorCount++;
					}
					
					// A failure on one item is logged, its id is not recorded, and the remaining
					// items still go out.
					try
					{
						var notificationId = EtceteraAndroid.scheduleNotification( new AndroidNotificationConfiguration(item.timeToNotif, JB.Loc("GAME_TITLE", "General"), item.notifString, item.notifString) );
						notificationIds.Add( notificationId );
					}
					catch
					{
						GameLog.warn("Failed to queue android notif");
					}
				}
			}
		}

		// Clear the table.
		notifTable = new List<NotifItem>[10];
	}

	public void TestLocalNotif(int timeToNotif, string notifString, bool parseForPlatform = true)
	{
		// Uses priority 1, so test notifications bypass the floors in FlushPendingNotifs.
		ScheduleLocalNotif(timeToNotif, notifString, 1, parseForPlatform);
	}

	public void ScheduleAllNotifs () {
		if(UseOnDemand) {
			ReallyScheduleAllNotifs();
		}
	}
	
	public void ReallyScheduleAllNotifs () {
		// Cancelling first clears the persisted ids and notificationIds, so only this run's ids
		// get saved at the end.
		CancelLocalNotifs();

		// Day offsets for reactivation reminders; the message key cycles through suffixes 1, 2, 3
		// via i % 3.
		int[] days = new int[] { 1, 2, 3, 5, 7, 10, 14, 17, 20, 24, 27, 30, 35, 42, 50, 60, 70, 80, 90 };

		for(int i = 0; i < days.Length; ++i) {
			// For example, day 3 gives 3 * 86400 = 259200 seconds; the largest offset, 90 days,
			// still fits in int arithmetic.
			double seconds = days[i] * 24 * 60 * 60;
			
			if(seconds > 0) {
				ServiceLocator.LocalNotifManager.ScheduleLocalNotif((int)seconds, JB.Loc("pn_reactivation_body_" + ((i % 3) + 1)), 1, false);
			}
		}

		// Quests
		int timeTilNextQuest = ServiceLocator.QuestManager.GetTimeTilNextComplete();

		if(timeTilNextQuest > 0) {
			string questName = JB.Loc(ServiceLocator.QuestManager.GetNextCompleteName(), "Quests");
			ServiceLocator.LocalNotifManager.ScheduleLocalNotif(timeTilNextQuest, JB.LocWithParams("pn_quest_body", Hash.Create(new object[] { "quest_name", questName })), 2, false);
		}

		// Reset so that only fixture items count toward the cap of 5. Because the cap is checked
		// once per fixture, a single fixture can push the count past 5.
		notifCount = 0;
		MapScene ms = ServiceLocator.SceneManager.GetActiveScene() as MapScene;
		if(ms != null) {
			Dictionary<string, int> harvestTimes = new Dictionary<string, int>();
			// Stays at Double.MinValue when no fixture has productions; otherwise each such
			// fixture overwrites it, so the last one visited decides.
			double minComplete = Double.MinValue;
			bool multiple = false;
			foreach(InteractionController ic in ms.FixtureControllers) {
				if(notifCount >= 5) {
					break;
				}
				
				if(ic == null || !GameState.Map.Fixtures.ContainsKey(ic.EntityId)) {
					continue;
				}
				
				EntityPersistentData ep = GameState.Map.Fixtures[ic.EntityId];
				// Upgrading
				if(ic.IsUpgrading()) {
					// Remaining seconds are the completion time minus projected server time,
					// converted from milliseconds to seconds.
					int remainingDuration = (int)(ep.Upgrade.UpgradeCompleteTime - ServiceLocator.time.projectedServerTimeInMilliseconds / 1000d);
					if(remainingDuration > 0) {
						// Level 0 sends the "complete" message; higher levels announce the next
						// level, for example level 2 is announced as level 3.
						if(ep.Upgrade.UpgradeLevel == 0) {
							ScheduleLocalNotif(remainingDuration, JB.LocWithParams("pn_building_complete", Hash.Create(new object[] { "building", JB.Loc(ep.EntityTemplateId + "_title", "Buildings") })), 1);
						} else {
							ScheduleLocalNotif(remainingDuration, JB.LocWithParams("pn_building_upgraded", Hash.Create(new object[] { "building", JB.Loc(ep.EntityTemplateId + "_title", "Buildings"), "level", (ep.Upgrade.UpgradeLevel + 1).ToString() })), 1);
						}
					}
				}

				// Hero summons
				if(ep.Recruitment != null && ep.Recruitment.HeroResult != null && !string.IsNullOrEmpty(ep.Recruitment.HeroResult.EntityTemplateId)) {
					GameObject go = ServiceLocator.EntityTemplates.getEntityTemplateByName(ep.Recruitment.HeroResult.EntityTemplateId);
					// Ends at RecruitmentTime after the start time; if that is already past, the
					// negative delay is dropped.
					double remSeconds = (go.GetComponent<StatisticsComponent>().RecruitmentTime + ep.Recruitment.RecruitmentStartTime) - ServiceLocator.time.projectedServerTimeInMilliseconds / 1000d;
					ScheduleLocalNotif((int)remSeconds, JB.Loc("pn_recruit_complete"), 3);
				}

				// Hero Processing
				if(ep.Processing != null && ep.Processing.Residents != null && ep.Processing.Residents.Count > 0) {
					// Only the first resident and its first start time are considered.
					EntityPersistentData heroData = ep.Processing.Residents[0];
					GameObject go = ServiceLocator.EntityTemplates.getEntityTemplateByName(heroData.EntityTemplateId);
					double remSeconds = (go.GetComponent<StatisticsComponent>().OathTime + ep.Processing.ProcessingStartTime[0]) - ServiceLocator.time.projectedServerTimeInMilliseconds / 1000d;
					ScheduleLocalNotif((int)remSeconds, JB.LocWithParams("pn_process_complete", Hash.Create(new object[] { "hero", JB.Loc(heroData.EntityTemplateId, "Classes") })) , 5);
				}

				// War college
				if(ep.PvpCrafting != null && ep.PvpCrafting.CurrentProductions != null && ep.PvpCrafting.CurrentProductions.Count > 0) {
					double sum = 0;
					// Adds up the time left on every unfinished production; for example, 100 s and
					// 250 s remaining give 350 s. multiple becomes true only when more than one
					// production exists and one is still running.
					for(int i = 0; i < ep.PvpCrafting.CurrentProductions.Count; ++i) {
						if(ep.PvpCrafting.CurrentProductions[i] == null) {
							continue;
						}
						GameObject go = ServiceLocator.EntityTemplates.getEntityTemplateByName(ep.PvpCrafting.CurrentProductions[i].ItemName);
						double endsSecond = go.GetComponent<ShopComponent>().ProcessTime
							 + ep.PvpCrafting.CurrentProductions[i].SortTime;
						if (ServiceLocator.time.projectedServerTimeInMilliseconds / 1000d < endsSecond) {
							sum += (endsSecond - ServiceLocator.time.projectedServerTimeInMilliseconds / 1000d);
							if (ep.PvpCrafting.CurrentProductions.Count > 1)
								multiple = true;
						}
								
					}
					minComplete = sum;
				}
				
				// Researching
				if(ep.Research != null && ep.Research.ActiveResearch != null) {
					int maxDur = 0;
					foreach(KeyValuePair<string, int> pair in ep.Research.ActiveResearch) {
						ResearchComponent rc = ServiceLocator.EntityTemplates.getEntityTemplateByName(pair.Key).GetComponent<ResearchComponent>();
						// Each unfinished research entry overwrites maxDur, so the last one
						// enumerated decides it. Research with 300 s or less left is not
						// scheduled.
						if(rc.DurationSeconds + pair.Value > ServiceLocator.time.projectedServerTimeInMilliseconds / 1000d) {
							maxDur = rc.DurationSeconds + pair.Value - (int)(ServiceLocator.time.projectedServerTimeInMilliseconds / 1000d);
						}
					}
					if(maxDur > 300) {
						ScheduleLocalNotif(maxDur, JB.Loc("pn_lab_ready"), 10);
					}
				}

				// Rent a hero
				if (GameState.Player.GuildMembership != null && GameState.Player.GuildMembership.GuildHeroes != null) {
					int mostLongDur = 0;
					foreach(KeyValuePair<string, GuildHeroDigest> pair in GameState.Player.GuildMembership.GuildHeroes) {
						// For each hero whose rental period has passed, the delay is the time
						// since it expired (now minus StorageTime plus MaxRentalTime); the last
						// such hero decides.
						if(pair.Value.StorageTime + MasterTuningComponent.Instance.MaxRentalTime < ServiceLocator.time.projectedServerTimeInMilliseconds / 1000d) {
							mostLongDur = (int)(ServiceLocator.time.projectedServerTimeInMilliseconds / 1000d - (pair.Value.StorageTime + MasterTuningComponent.Instance.MaxRentalTime));
						}
					}
					if (mostLongDur > 0) {
						ScheduleLocalNotif(mostLongDur, JB.Loc("pn_rent_a_hero"), 6);
					}
				}

				// Crypts
				if (ep.BuildingEnergy != null && ep.BuildingEnergy.CompletionTime > ServiceLocator.time.projectedServerTimeInMilliseconds / 1000d) {
					ScheduleLocalNotif((int)(ep.BuildingEnergy.CompletionTime - ServiceLocator.time.projectedServerTimeInMilliseconds / 1000d), JB.Loc("pn_crypt_ready"), 9);
				}

				// Untapped resources
				if(ic.gameObject.HasComponent<HarvestInteraction>()) {
					GameObject forge = ServiceLocator.EntityTemplates.getEntityTemplateByName(ic.EntityTemplateId);
					HarvestComponent hc = forge.GetComponent<HarvestComponent>();
					double currentHarvest = hc.GetCurrentHarvestValue(ep);
					// Time to fill is the floor of the remaining capacity divided by the harvest
					// rate. For example, capacity 1000, current 400 and rate 2 give 300 s. Only
					// the smallest time per resource is kept across fixtures.
					if(currentHarvest < hc.HarvestCapacity) {
						if(!harvestTimes.ContainsKey(hc.HarvestResource)) {
							// Seeded with Int32.MaxValue so the first fixture's time always
							// replaces it.
							harvestTimes[hc.HarvestResource] = Int32.MaxValue;
						}

						int currentTime = harvestTimes[hc.HarvestResource];
						double timePerUnit = hc.GetCurrentHarvestRate(ep);
						int leftOverResourceCap = (int)(hc.HarvestCapacity - currentHarvest);
						if(leftOverResourceCap > 0) {
							int thisChestTime = (int)Mathf.Floor(leftOverResourceCap / (float)timePerUnit);
							if(thisChestTime < currentTime) {
								harvestTimes[hc.HarvestResource] = thisChestTime;
							}
						}
					}					
				}
			}
			// Skips the war college notification when no fixture had productions or none had time
			// left.
			if(minComplete > 0 && minComplete < Double.MaxValue) {
				if(multiple) {
					ScheduleLocalNotif((int)minComplete, JB.Loc("pn_war_college_ready_plural"), 4);
				} else {
					ScheduleLocalNotif((int)minComplete, JB.Loc("pn_war_college_ready"), 4);
				}
			}

			// Shield expiring
			if(GameConstants.SUPPORT_SHIELD_LN && GameState.Player != null && GameState.Player.ShieldTimeRemaining > (3600 - 900)) {
				int justNotifAtFifteen = GameState.Player.ShieldTimeRemaining - (15 * 60);
				ScheduleLocalNotif(justNotifAtFifteen, JB.Loc("pn_shield_running_out"), 1);
			}

			// Events
			ScheduleEventLocalNotifs();

			ScheduleTreasureChestNotifs();
			ScheduleSubscriptionNotifs();

			// Harvest
			// Coins
			if(harvestTimes.ContainsKey("e_resource_coin")) {
				ScheduleLocalNotif(harvestTimes["e_resource_coin"], JB.Loc("pn_collect_coins"), 7);
			}

			// Fragments
			if(harvestTimes.ContainsKey("e_resource_upgradematerials")) {
				ScheduleLocalNotif(harvestTimes["e_resource_upgradematerials"], JB.Loc("pn_collect_mines"), 8);
			}

			// Food
			if(harvestTimes.ContainsKey("e_resource_food")) {
				ScheduleLocalNotif(harvestTimes["e_resource_food"], JB.Loc("pn_collect_food"), 10);
			}
		}

		// Submits everything queued above, including reactivation and quest items queued before
		// the fixture loop.
		FlushPendingNotifs();

		// Ids are joined with underscores, for example 12_15_20, which is the format
		// CancelLocalNotifs splits.
		string allIDs = string.Empty;
		foreach(int id in notificationIds) {
			if(allIDs == string.Empty) {
				allIDs = id.ToString();
			} else {
				allIDs += "_" + id;
			}
		}
		
		ServiceLocator.persistence.setProperty("AndroidLNIDs", allIDs);
		ServiceLocator.persistence.saveAll();
	}

	protected void ScheduleTreasureChestNotifs()
	{
		ScheduleTreasureChestNotif("e_shop_collection_01");
		ScheduleTreasureChestNotif("e_shop_collection_02");
	}

	protected void ScheduleTreasureChestNotif(string etid)
	{
		// Only chests below their maximum are considered; the tick time in milliseconds is divided
		// down to whole seconds, and anything 600 s or less is skipped.
		if(GameState.Player.GetResourceValue(etid) < GameState.Player.GetMaxValue(etid)) {
			int timeUntilTick = GameState.Player.GetTimeUntilNextTick(etid);
			int totalSeconds = timeUntilTick / 1000;

			if(totalSeconds > 600) {
				ScheduleLocalNotif(totalSeconds, JB.Loc("pn_collect_treasure"), 1);
			}
		}
	}
	
	protected void ScheduleSubscriptionNotifs() {
		foreach(Subscription s in GameState.Player.Subscriptions) {
			// Entries without a subscription id are skipped.
			if(string.IsNullOrEmpty(s.SubscriptionId)) {
				continue;
			}
			GameObject subGO = ServiceLocator.EntityTemplates.getEntityTemplateByName(s.EntityTemplateId);
			SubscriptionComponent subComp = subGO.GetComponent<SubscriptionComponent>();

			double nextTime = s.LastClaimTime + subComp.Interval;
			double endTime = s.StartTime + subComp.Duration;

			// Only a next claim that falls before the subscription ends is queued; a next claim
			// already past gives a negative delay and is dropped.
			if(nextTime < endTime) {

				double sec = nextTime - (ServiceLocator.time.projectedServerTimeInMilliseconds / 1000d);

				ScheduleLocalNotif((int)sec, JB.Loc("pn_" + s.EntityTemplateId), 1);
			}
		}
	}

	public void ScheduleEventLocalNotifs()
	{
		List<string> currentEvents = ServiceLocator.EventManager.GetActiveEvents();
		foreach(string eventId in currentEvents) {
			GameObject goEvent = ServiceLocator.EntityTemplates.getEntityTemplateByName(eventId);
			EventComponent eventComp = goEvent.GetComponent<EventComponent>();
			string eventPlayerKey = ServiceLocator.EventManager.GetEventPlayerKey(eventId);
			string resource = eventComp.Resource;
			double pResource = GameState.Player.GetEventResourceValue(resource, eventPlayerKey);
			
			// Only events in which the player holds some of the event resource get notifications.
			if(pResource > 0) {
				double seconds = eventComp.EventEndTime - ServiceLocator.time.projectedServerTimeInMilliseconds / 1000d;

				string eventTitle = (String.IsNullOrEmpty(eventComp.EventTitleOverride)) ? JB.Loc(eventId + "_title") : eventComp.EventTitleOverride;

				// Milestone for the end of an event.
				if(seconds > 900) { // If less than 15 minutes, just don't register.
					ScheduleLocalNotif((int)seconds, JB.LocWithParams("pn_event_ended", Hash.Create(new object[] { "eventName", eventTitle })), 1);
				}
				// Last hour let you know items are about to expire.
				if(seconds > 21600) {
					// Events with more than 6 hours left also get a reminder one hour before they
					// end.
					ScheduleLocalNotif((int)seconds - 3600, JB.LocWithParams("pn_event_ends_soon", Hash.Create(new object[] { "eventName", eventTitle })), 1);
				}
			}
		}
	}
	
	public void CancelLocalNotifs() {

		if(ServiceLocator.persistence.hasProperty("AndroidLNIDs")) {
			string androidNotifIDs = ServiceLocator.persistence.getProperty("AndroidLNIDs");
			if(androidNotifIDs != string.Empty) {
				// Each part is parsed with Convert.ToInt32, which throws on a part that is not a
				// number.
				string[] idsToCancel = androidNotifIDs.Split(new char[] { '_' });
				
				foreach(string id in idsToCancel) {
					EtceteraAndroid.cancelNotification(Convert.ToInt32(id));
				}
			}
			
			// Cleared and saved so a later cancel does not repeat the same ids.
			ServiceLocator.persistence.setProperty("AndroidLNIDs", string.Empty);
			ServiceLocator.persistence.saveAll();
		}

		// In-memory ids and the queue counter reset even when nothing was persisted.
		notificationIds = new List<int>();
		notifCount = 0;

	}
	
	public void CancelLocalNotif(int id) {
		// Cancels a single id and leaves the persisted "AndroidLNIDs" list unchanged.
		EtceteraAndroid.cancelNotification( id );
	}
	
}
