/*
 * Keeps the player's quest instances in GameState.Player.Quests, keyed by entity id. It works out
 * which quest templates are visible, creates instances for them, records task progress, and
 * starts, rushes and completes quests before paying out rewards. Timed quests compare
 * Quest.StartTime (server seconds, 0 meaning not running) plus QuestDuration against the current
 * server time. Completion runs CompleteQuest or RushQuest, then GrantQuestHeroes and
 * GrantQuestCreatures, then HandleQuestCompleteResults. That step may defer until SuccessLevel is
 * set, then shows a rewards popup or calls GrantQuestRewards, which removes the instance and
 * rescans visible quests. Init must run before GetSuccessRateForLevel, since it loads the success
 * curve.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


public class QuestManager
{
	/// <summary>
	/// Per-level success rates, indexed directly by level in GetSuccessRateForLevel; filled by Init
	/// from the e_quest_successdata template.
	/// </summary>
	protected QuestSuccessElement[] SuccessCurve;
	/// <summary>
	/// Instance most recently started, completed or rush-completed; ApplyMacros reads its hero
	/// slots.
	/// </summary>
	protected EntityPersistentData lastActionedQuest = null;
	/// <summary>
	/// Entity id, not template id, of the last quest completed through CompleteQuest or an
	/// auto-completing rush.
	/// </summary>
	protected string lastCompletedQuest = null;
	/// <summary>
	/// Entity id of the instance most recently started by StartQuest.
	/// </summary>
	protected string lastStartedQuest = null;

	/// <summary>
	/// Entity id of a quest whose results are waiting for a SuccessLevel; set by
	/// HandleQuestCompleteResults and cleared by CheckForDeferredComplete.
	/// </summary>
	private string deferringComplete = null;
	/// <summary>
	/// Cached result of NumberOfAvailableQuests, with -1 meaning not yet computed. The getter only
	/// trusts values above zero, so a cached 0 is recomputed on every read.
	/// </summary>
	protected int m_NumberOfAvailableQuests = -1;

	public QuestManager()
	{
	}

	/// <summary>
	/// Loads the success curve from the e_quest_successdata template and logs a fatal error if that
	/// template lacks a QuestSuccessComponent.
	/// </summary>
	public void Init()
	{
		GameObject questSuccessEntity = ServiceLocator.EntityTemplates.getEntityTemplateByName("e_quest_successdata");
		if (!questSuccessEntity.HasComponent<QuestSuccessComponent>())
			GameLog.fatal("Quest success rate curve not found!");

		// Drops any cached available-quest count so the next read of NumberOfAvailableQuests
		// recomputes it.
		m_NumberOfAvailableQuests = -1;
		SuccessCurve = questSuccessEntity.GetComponent<QuestSuccessComponent>().SuccessCurve;		
	}

	public EntityPersistentData LastActionedQuest
	{
		get {return lastActionedQuest;}
	}

	public string LastCompletedQuestID
	{
		get {return lastCompletedQuest;}
	}

	public string LastStartedQuestID
	{
		get {return lastStartedQuest;}
	}

	/// <summary>
	/// Creates an instance for every visible quest id that has none yet, then pushes the available
	/// count to the town HUD when one exists.
	/// </summary>
	public void CheckAndInitAvailableQuests()
	{
		TimeTracker.StartTime("Exec.ProcessQuests");

		bool anyNewQuests = false;
		List<string> availableIDs = GetAvailableQuests();
		foreach (String questID in availableIDs)
		{
			// Only ids with no existing instance reach InitQuest; InitQuest would also return an
			// existing instance untouched.
			if (!IsQuestActive( questID ))
			{
				anyNewQuests = true;
				InitQuest(questID);	
			}
		}

		TimeTracker.DeltaTime("Exec.ProcessQuests");

		// Reads the count through the property, which may return a cached value rather than one
		// that reflects the quests just created.
		if( ServiceLocator.UIManager.TownHUD != null ) {
			ServiceLocator.UIManager.TownHUD.ShowQuestAvailableCount(ServiceLocator.QuestManager.NumberOfAvailableQuests);
		}
	}

	/// <summary>
	/// Activates every mission template whose SpecialFlag is "event" and whose "Activate"
	/// requirements pass, then refreshes the available count if any mission was activated.
	/// </summary>
	public void ActivateEventMissions()
	{
		List<GameObject> missions = ServiceLocator.EntityTemplates.Index.GetEntitiesByTag("mission");
		bool anyNewMissions = false;
		foreach (GameObject missionEntity in missions)
		{
			MissionComponent missionComponent = missionEntity.GetComponent<MissionComponent>();
			if (missionComponent != null)
			{
				string missionEtID = missionEntity.GetEntityTemplateId();
				// The flag comparison runs before the requirement check, so requirements are
				// evaluated only for event missions.
				if (missionComponent.SpecialFlag == "event" && missionComponent.Requirements.Check("Activate").Success)
				{
					missionComponent.Activate();
					anyNewMissions = true;
				}
			}
		}

		if (anyNewMissions)
			RecalculateNumberOfAvailableQuests();
	}

	/// <summary>
	/// Forces a fresh count by clearing the cache before reading the property, and returns that
	/// count.
	/// </summary>
	public int RecalculateNumberOfAvailableQuests()
	{
		m_NumberOfAvailableQuests = -1;
		int answer = NumberOfAvailableQuests;
		return answer;
	}

	/// <summary>
	/// Counts visible quests that are neither repeat, campaign nor HideEverything, adds the repeat
	/// quest ids, and subtracts running timed quests. For example, 3 such quests, 2 repeat ids and
	/// 1 quest in progress give 3 + 2 - 1 = 4.
	/// </summary>
	public int NumberOfAvailableQuests
	{
		get
		{
			if (m_NumberOfAvailableQuests > 0)
				return m_NumberOfAvailableQuests;

			List<GameObject> quests = ServiceLocator.EntityTemplates.Index.GetEntitiesByTag("quest");
			int answer = 0;
			foreach (GameObject questEntity in quests)
			{
				if (questEntity.HasComponent<QuestComponent>())
				{
					QuestComponent quest = questEntity.GetComponent<QuestComponent>();
					if (quest.QuestCategory == "QuestRepeat")
						continue;

					// A quest is visible when its "Visible" requirements pass, or when the player
					// already holds an instance of it and it is not HideEverything.
					if (quest.Requirements.Check("Visible").Success ||
						(IsQuestActive(questEntity.GetEntityTemplateId()) && quest.HideEverything == false) )
					{
						// Campaign quests pass the visibility test but are left out of this count,
						// unlike GetAvailableQuests, which lists them.
						if (!quest.IsCampaign && !quest.HideEverything)
							answer++;
					}
				}
			}

			// Goes through AvailableRepeatQuestIds, which may draw random repeat ids, so this term
			// is not just the repeat instances the player holds.
			int numberOfRepeatQuests = AvailableRepeatQuestIds().Count;
			answer += numberOfRepeatQuests;

			// The subtraction is skipped when nothing was counted, so an empty count stays at 0.
			if (answer > 0)
				answer -= NumberQuestsInProgress;

			m_NumberOfAvailableQuests = answer;
			return answer;
		}
	}

	/// <summary>
	/// Returns template ids of visible quests, using the same visibility rule as
	/// NumberOfAvailableQuests, followed by repeat quest ids.
	/// </summary>
	public List<string> GetAvailableQuests()
	{
		List<GameObject> quests = ServiceLocator.EntityTemplates.Index.GetEntitiesByTag("quest");
		List<string> answer = new List<string>();
		foreach (GameObject questEntity in quests)
		{
			if (questEntity.HasComponent<QuestComponent>())
			{
				QuestComponent quest = questEntity.GetComponent<QuestComponent>();
				if (quest.QuestCategory == "QuestRepeat")
					continue;

				if ( quest.Requirements.Check("Visible").Success  ||
					( IsQuestActive(questEntity.GetEntityTemplateId()) && quest.HideEverything == false) )
				{
					// Each campaign quest is inserted at the front, so campaign quests end up in
					// reverse index order ahead of the rest. For example, campaign A, plain B and
					// campaign C give [C, A, B].
					if (quest.IsCampaign)
						answer.Insert(0, questEntity.GetEntityTemplateId());
					else	
						answer.Add(questEntity.GetEntityTemplateId());
				}
			}
		}

		// Can remove repeat instances from the player and can add random repeat ids, so calling
		// this method changes player state.
		answer = AppendRepeatQuestIds (answer);

		return answer;
	}

	/// <summary>
	/// Removes every repeat instance while the "repeat_quests_unlocked" flag is unseen, then, when
	/// the collection allows any concurrent quests, calls Util.DoOnce with that flag name and
	/// merges in repeat ids.
	/// </summary>
	private List<string> AppendRepeatQuestIds(List<string> questIds)
	{
		if (!GameState.Player.HasSeenFlag ("repeat_quests_unlocked"))
		{
			RemoveAllRepeatQuestIds ();
		}

		if (ServiceLocator.QuestCollectionManager.MaxConcurrentQuests > 0)
		{
			Util.DoOnce ("repeat_quests_unlocked");
			// LINQ Union keeps first-seen order and drops duplicates, so a repeat id already in
			// the list is not added twice.
			questIds = questIds.Union (AvailableRepeatQuestIds ()).ToList ();
		}

		if (questIds == null) {
			GameLog.debug ("QUESTMANAGER:AppendRepeatQuestIds - questIds == null");
		}

		return questIds;
	}

	/// <summary>
	/// Deletes every player quest instance whose template counts as a repeat quest.
	/// </summary>
	private void RemoveAllRepeatQuestIds()
	{
		List<string> repeatQuestIds = new List<string> ();
		// Keys are gathered first and removed afterwards, because removing from a Dictionary while
		// enumerating it throws.
		foreach (KeyValuePair<string, EntityPersistentData> currentQuest in GameState.Player.Quests)
		{
			if (IsQuestRepeat (currentQuest.Value.EntityTemplateId))
			{
				// Quests is keyed by EntityId, as InitQuest stores it, so the entity id is the key
				// to remove.
				repeatQuestIds.Add (currentQuest.Value.EntityId);
			}
		}

		foreach (string repeatQuestId in repeatQuestIds)
		{
			GameState.Player.Quests.Remove (repeatQuestId);
		}
	}

	/// <summary>
	/// Lists template ids of repeat instances the player already holds, then tops the list up with
	/// random collection ids until MaxConcurrentQuests is reached.
	/// </summary>
	private List<string> AvailableRepeatQuestIds()
	{
		List<string> repeatQuestIds = new List<string> ();

		int addedQuests = 0;
		
		foreach (KeyValuePair<string, EntityPersistentData> currentQuest in GameState.Player.Quests)
		{
			if (!IsQuestRepeat (currentQuest.Value.EntityTemplateId)) {
				continue;
			}
			// Held repeat quests count toward the cap even when there are already more of them
			// than MaxConcurrentQuests.
			repeatQuestIds.Add (currentQuest.Value.EntityTemplateId);
			addedQuests++;
		}

		// note this is a slightly hacky way to not have the game just hang in some edge cases,
		// where an amount of repeat quests are cooling down and will come into play later
		int protectionIndex = 0;
		// Makes at most 50 draws. For example, with a cap of 3 and one held repeat quest, it keeps
		// drawing until two new ids that are not cooling down and not already listed are found, or
		// the draws run out. A null draw stops it at once.
		while (addedQuests < ServiceLocator.QuestCollectionManager.MaxConcurrentQuests && protectionIndex < 50)
		{
			string repeatId = ServiceLocator.QuestCollectionManager.RandomQuestEtID();
			if (repeatId == null)
				break;
			if (!IsQuestOnCoolDown (repeatId) && !repeatQuestIds.Contains(repeatId)) {
				repeatQuestIds.Add(repeatId);
				addedQuests++;
			}

			protectionIndex++;
		}
		return repeatQuestIds;
	}

	/// <summary>
	/// Returns seconds until the soonest running timed quest ends, or -1 when none is running. For
	/// example, StartTime 1000, duration 600 and now 1300 give 300.
	/// </summary>
	public int GetTimeTilNextComplete()
	{
		int shortestTime = int.MaxValue;
		
		foreach (KeyValuePair<string, EntityPersistentData> currentQuest in GameState.Player.Quests)
		{
			GameObject currentQuestEntity = ServiceLocator.EntityTemplates.getEntityTemplateByName( currentQuest.Value.EntityTemplateId );
			if ( currentQuestEntity == null || !currentQuestEntity.HasComponent<QuestComponent>())
				continue;
			QuestComponent quest = currentQuestEntity.GetComponent<QuestComponent>();
			
			// Projected server time is converted from milliseconds to whole seconds to match
			// StartTime and QuestDuration.
			int currentTime = (int)(ServiceLocator.time.projectedServerTimeInMilliseconds / 1000);
			
			// Untimed quests have no end time, so they are ignored.
			if (quest.QuestDuration == 0)
				continue;
			
			// StartTime 0 marks a quest that is not running; a quest rushed without auto-complete
			// has StartTime 1, so its end time is already past and it is skipped too.
			if (currentQuest.Value.Quest.StartTime > 0 &&                                                        /* HACK! */
				currentQuest.Value.Quest.StartTime + quest.QuestDuration > currentTime )
			{
				shortestTime = Math.Min(shortestTime, currentQuest.Value.Quest.StartTime + quest.QuestDuration - currentTime);
			}
		}
		
		if (shortestTime == int.MaxValue)
			return -1;
		
		return shortestTime;
	}

	/// <summary>
	/// Uses the same scan as GetTimeTilNextComplete but returns the template id of the
	/// soonest-ending quest, or an empty string when none is running.
	/// </summary>
	public string GetNextCompleteName()
	{
		int shortestTime = int.MaxValue;
		string questEtID = string.Empty;

		foreach (KeyValuePair<string, EntityPersistentData> currentQuest in GameState.Player.Quests)
		{
			GameObject currentQuestEntity = ServiceLocator.EntityTemplates.getEntityTemplateByName( currentQuest.Value.EntityTemplateId );
			if ( currentQuestEntity == null || !currentQuestEntity.HasComponent<QuestComponent>())
				continue;
			QuestComponent quest = currentQuestEntity.GetComponent<QuestComponent>();
			
			int currentTime = (int)(ServiceLocator.time.projectedServerTimeInMilliseconds / 1000);

			if (quest.QuestDuration == 0)
				continue;

			if (currentQuest.Value.Quest.StartTime > 0 &&                                                        /* HACK! */
				currentQuest.Value.Quest.StartTime + quest.QuestDuration > currentTime )
			{
				int remainingTime = currentQuest.Value.Quest.StartTime + quest.QuestDuration - currentTime;
				// A strict less-than keeps the first quest found when two end at the same moment.
				if (remainingTime < shortestTime)
				{
					shortestTime = remainingTime;
					questEtID = currentQuest.Value.EntityTemplateId;
				}
			}
		}

		return questEtID;
	}

	/// <summary>
	/// Returns the elapsed fraction of the soonest-ending running quest, or 0 when none is running.
	/// For example, duration 600 with 150 seconds left gives (600 - 150) / 600 = 0.75.
	/// </summary>
	public float GetNextCompletePercentDone()
	{
		int shortestTime = int.MaxValue;
		float percentDone = 0.0f;

		foreach (KeyValuePair<string, EntityPersistentData> currentQuest in GameState.Player.Quests)
		{
			GameObject currentQuestEntity = ServiceLocator.EntityTemplates.getEntityTemplateByName( currentQuest.Value.EntityTemplateId );
			if ( currentQuestEntity == null || !currentQuestEntity.HasComponent<QuestComponent>())
				continue;
			QuestComponent quest = currentQuestEntity.GetComponent<QuestComponent>();
			
			int currentTime = (int)(ServiceLocator.time.projectedServerTimeInMilliseconds / 1000);



			if (quest.QuestDuration == 0)
				continue;
			
			if (currentQuest.Value.Quest.StartTime > 0 &&                                                        /* HACK! */
				currentQuest.Value.Quest.StartTime + quest.QuestDuration > currentTime )
			{
				shortestTime = Math.Min(shortestTime, currentQuest.Value.Quest.StartTime + quest.QuestDuration - currentTime);
				// After Math.Min, equality means this quest is the current minimum, so a later
				// quest tying the minimum overwrites the fraction.
				if (shortestTime == currentQuest.Value.Quest.StartTime + quest.QuestDuration - currentTime)
					percentDone = (float)(quest.QuestDuration - shortestTime) / (float)quest.QuestDuration;
			}
		}
				
		
		if (shortestTime == int.MaxValue)
			return 0.0f;
		
		return percentDone;
	}

	/// <summary>
	/// Counts instances of timed quests that have started and whose end time is still in the
	/// future.
	/// </summary>
	public int NumberQuestsInProgress
	{
		get
		{
			int numberInProgress = 0;
			foreach (KeyValuePair<string, EntityPersistentData> currentQuest in GameState.Player.Quests)
			{
				GameObject currentQuestEntity = ServiceLocator.EntityTemplates.getEntityTemplateByName( currentQuest.Value.EntityTemplateId );
				if ( currentQuestEntity == null || !currentQuestEntity.HasComponent<QuestComponent>())
					continue;
				QuestComponent quest = currentQuestEntity.GetComponent<QuestComponent>();

				if (quest.QuestDuration == 0)
					continue;
				
				if (currentQuest.Value.Quest.StartTime > 0 &&                                                        /* HACK! */
					currentQuest.Value.Quest.StartTime + quest.QuestDuration > ServiceLocator.time.projectedServerTimeInMilliseconds / 1000 )
				{
					numberInProgress += 1;
				}
			}
			return numberInProgress;
		}
	}

	public bool HasQuestInProgress()
	{
		return NumberQuestsInProgress > 0;
	}

	/// <summary>
	/// True as soon as any instance whose template has a QuestComponent passes IsQuestComplete.
	/// </summary>
	public bool HasQuestComplete()
	{
		Dictionary<string, EntityPersistentData> quests = GameState.Player.Quests;
		foreach (KeyValuePair<string, EntityPersistentData> currentData in quests)
		{
			GameObject questEntity = ServiceLocator.EntityTemplates.getEntityTemplateByName(currentData.Value.EntityTemplateId, true);
			if ( questEntity == null || !questEntity.HasComponent<QuestComponent>())
				continue;

			if (IsQuestComplete(currentData.Value.EntityTemplateId))
				return true;
		}

		return false;
	}

	/// <summary>
	/// True when any instance exists for the template, whether or not it has been started.
	/// </summary>
	public bool IsQuestActive(string entityTemplateId)
	{
		foreach (KeyValuePair<string, EntityPersistentData> currentData in GameState.Player.Quests)
		{
			if (currentData.Value.EntityTemplateId == entityTemplateId)
				return true;
		}

		return false;
	}

	/// <summary>
	/// A quest is a repeat quest if its category is "QuestRepeat" or the quest collection contains
	/// it; a missing template or one without a QuestComponent gives false.
	/// </summary>
	public bool IsQuestRepeat(string entityTemplateId)
	{
		bool isRepeat = false;
		GameObject questEntity = ServiceLocator.EntityTemplates.getEntityTemplateByName( entityTemplateId );
		if ( questEntity != null && questEntity.HasComponent<QuestComponent>())
		{
			QuestComponent quest = questEntity.GetComponent<QuestComponent>();
			isRepeat = (quest.QuestCategory == "QuestRepeat" || 
			            ServiceLocator.QuestCollectionManager.ContainsQuest(entityTemplateId));
		}

		return isRepeat;
	}

	/// <summary>
	/// Cooling lasts while the last completion time plus the cooldown is at or after now. For
	/// example, completed at 5000 with cooldown 3600 is cooling at 8000, since 8600 &gt;= 8000. A
	/// zero cooldown, or no recorded completion, means not cooling.
	/// </summary>
	public bool IsQuestOnCoolDown(string entityTemplateId)
	{
		bool isCooling = false;
		int cd = ServiceLocator.QuestCollectionManager.CoolDownForQuestEtID(entityTemplateId);
		// This counter is written by GrantQuestRewards on every non-failed completion.
		double lastCompleteTime = GameState.Player.GetCounterValue( entityTemplateId + "_completetime");
		if (cd > 0 && lastCompleteTime > 0)
		{
			isCooling = (lastCompleteTime + cd >= (ServiceLocator.time.projectedServerTimeInMilliseconds / 1000));
		}

		return isCooling;
	}

	/// <summary>
	/// Looks at the first instance of the template: untimed quests are never in progress, and timed
	/// ones are in progress from a positive StartTime until the end time passes.
	/// </summary>
	public bool IsQuestInProgress(string entityTemplateId)
	{
		foreach (KeyValuePair<string, EntityPersistentData> currentData in GameState.Player.Quests)
		{
			if (currentData.Value.EntityTemplateId == entityTemplateId)
			{
				GameObject currentQuestEntity = ServiceLocator.EntityTemplates.getEntityTemplateByName( entityTemplateId );
				if ( currentQuestEntity == null || !currentQuestEntity.HasComponent<QuestComponent>())
					continue;
				QuestComponent currentQuest = currentQuestEntity.GetComponent<QuestComponent>();
				
				if ( currentQuest.QuestDuration == 0)
					return false;
				
				if (currentData.Value.Quest.StartTime > 0 &&                                                        /* HACK! */
					currentData.Value.Quest.StartTime + currentQuest.QuestDuration > ServiceLocator.time.projectedServerTimeInMilliseconds / 1000)
					return true;
				else
					return false;
			}
		}

		return false;

	}

	/// <summary>
	/// Untimed quests are complete when every task passes. Timed quests are complete once a
	/// positive StartTime plus the duration is at or before now.
	/// </summary>
	public bool IsQuestComplete(string entityTemplateId)
	{
		foreach (KeyValuePair<string, EntityPersistentData> currentData in GameState.Player.Quests)
		{
			if (currentData.Value.EntityTemplateId == entityTemplateId)
			{
				GameObject currentQuestEntity = ServiceLocator.EntityTemplates.getEntityTemplateByName( entityTemplateId );
				if ( currentQuestEntity == null || !currentQuestEntity.HasComponent<QuestComponent>())
					continue;
				QuestComponent currentQuest = currentQuestEntity.GetComponent<QuestComponent>();

				
				// a quest IS COMPLETE if and only if
				// all of it's quest tasks are complete
				if (currentQuest.QuestDuration == 0)
				{
					bool result = true;
					
					// Task progress is stored in QuestProgress under the task's index as a string,
					// for example "0", "1".
					for (int i = 0; i < currentQuest.QuestTasks.Requirements.Length; i++)
					{
						Requirement current = currentQuest.QuestTasks.Requirements[i];
						// These task types are checked against the player's current state, with no
						// stored progress.
						if (current.Type == "RosterRequirement" ||
							current.Type == "RosterPromoteRequirement" ||
							current.Type == "ResourceRequirement" ||
							current.Type == "CounterRequirement" )
						{
							result = result && current.Check();
						}
						else if (current.Type == "SendRecruiterRequirement" ||
								 current.Type == "UpgradeBuildingRequirement" ||
								 current.Type == "BuildingsOwnedRequirement" ||
								 current.Type == "HeroAttackRequirement" ||
								 current.Type == "DeltaCounterRequirement" ||
								 current.Type == "HeroDefendRequirement" ||
								 current.Type == "CreatureOwnedRequirement" ||
								 current.Type == "DeltaResourceRequirement" ||  
								 current.Type == "CombatRequirement" )
						{						
							// Progress-based types get the stored progress for this index, or 0
							// when none is recorded, in the check context.
							Dictionary<string, object> context = new Dictionary<string, object>();
							if (currentData.Value.Quest.QuestProgress.ContainsKey(i.ToString()))
								context["Progress"] = currentData.Value.Quest.QuestProgress[i.ToString()];
							else 
								context["Progress"] = 0;
							
							bool taskResult = current.Check(context);
							result = result && taskResult;
						}
						else if ( !currentData.Value.Quest.QuestProgress.ContainsKey(i.ToString()) || 
						          currentData.Value.Quest.QuestProgress[i.ToString()] != current.Value)
						{
							result = false;
						}
					}
					
					// A failing untimed instance does not return false here; the loop goes on to
					// any other instance of the same template.
					if (result)
						return true;
				}
				else
				{
					if (currentData.Value.Quest.StartTime > 0 &&                                                       
					    	currentData.Value.Quest.StartTime + currentQuest.QuestDuration <= ServiceLocator.time.projectedServerTimeInMilliseconds / 1000)
						return true;
					else
						return false;
					
				}		
			}	
		}
		return false;
	}

	/// <summary>
	/// A quest counts as claimed once its completions counter, raised only on non-failed
	/// completions in GrantQuestRewards, is above zero.
	/// </summary>
	public bool IsQuestClaimed(string entityTemplateId)
	{
		bool isClaimed = false;
		double counterValue = GameState.Player.GetCounterValue(entityTemplateId + "_completions");
		if (counterValue > 0)
			isClaimed = true;

		return isClaimed;
	}

	/// <summary>
	/// level indexes SuccessCurve directly, so it must be within the array bounds; an unrecognised
	/// difficulty returns 0.
	/// </summary>
	public int GetSuccessRateForLevel(int level, string difficulty)
	{
		if (difficulty == "Easy")
			return SuccessCurve[level].Easy;
		else if (difficulty == "Medium")
			return SuccessCurve[level].Medium;
		else if (difficulty == "Hard")
			return SuccessCurve[level].Hard;
		else if (difficulty == "VeryHard")
			return SuccessCurve[level].VeryHard;
		else if (difficulty == "Extreme")
			return SuccessCurve[level].Extreme;
		return 0;
	}

	/// <summary>
	/// Returns the player's existing instance of the template, or creates, stores and announces a
	/// new one; returns null when the template is missing or has no QuestComponent.
	/// </summary>
	public EntityPersistentData InitQuest(string questEtID, bool showOnLoad = true)
	{
		GameObject questEntity = ServiceLocator.EntityTemplates.getEntityTemplateByName(questEtID);
		if ( questEntity == null || !questEntity.HasComponent<QuestComponent>())
			return null;

		QuestComponent quest = questEntity.GetComponent<QuestComponent>();
		

		// if there is an instance of this quest active in the player
		EntityPersistentData questInstance = GameState.Player.GetQuestByEntityTemplateId(questEtID);
		if (questInstance == null)
		{
			GameLog.debug("--- STARTING QUEST: " + questEtID);
			
			questInstance = ServiceLocator.EntityTemplates.createEntityByName(questEtID).GetData();
			questInstance.Quest.QuestHeroes = new List<string>();
			// Gives the new instance one empty hero slot per HeroRequirement task; StartQuest
			// later replaces the list with the chosen heroes.
			for (int i = 0; i < quest.QuestTasks.Requirements.Length; i++)
			{
				Requirement current = quest.QuestTasks.Requirements[i];
				if (current.Type == "HeroRequirement")
					questInstance.Quest.QuestHeroes.Add( string.Empty );
			}

			// Loot-roll decisions are parsed for each of the six trigger keys, from OnLoad through
			// OnCriticalSuccess, when the instance is created.
			ServiceLocator.TriggerManager.ParseDecisionsForLootRolls(
				questEntity.GetComponent<TriggerComponent>().GetTriggersByKey("OnLoad") );
			
			ServiceLocator.TriggerManager.ParseDecisionsForLootRolls(
				questEntity.GetComponent<TriggerComponent>().GetTriggersByKey("OnStart"));
			
			ServiceLocator.TriggerManager.ParseDecisionsForLootRolls(
				questEntity.GetComponent<TriggerComponent>().GetTriggersByKey("OnFail"));
			
			ServiceLocator.TriggerManager.ParseDecisionsForLootRolls(
				questEntity.GetComponent<TriggerComponent>().GetTriggersByKey("OnSuccess"));
			
			ServiceLocator.TriggerManager.ParseDecisionsForLootRolls(
				questEntity.GetComponent<TriggerComponent>().GetTriggersByKey("OnGreatSuccess"));
			
			ServiceLocator.TriggerManager.ParseDecisionsForLootRolls(
				questEntity.GetComponent<TriggerComponent>().GetTriggersByKey("OnCriticalSuccess"));



			// The new instance is stored under its entity id before the OnLoad trigger, the popup
			// and the init transaction are issued.
			GameState.Player.Quests[questInstance.EntityId] = questInstance;
			
			// GrantQuestRewards passes false when it re-creates a failed quest, so that path
			// queues the details popup instead of firing OnLoad.
			if (showOnLoad)
			{
				ServiceLocator.TriggerManager.HandleTrigger(questEntity, "OnLoad");
			}
			else
			{
				QuestDetailsPopup	popup	= ServiceLocator.UIManager.QueuePopup<QuestDetailsPopup>("QuestDetailsNew");
									popup.Init( questEtID );
			}

			// prefetch icon & decisions quest grants
			AssetComponent assets = questEntity.GetComponent<AssetComponent>();
			if (assets != null) {
				ServiceLocator.ResourceCache.Prefetch (assets.Icon);
			}

			// Prefetches icons for the resources the OnSuccess triggers grant, so they are cached
			// before a reward screen needs them.
			Dictionary <string,double> rewards = ServiceLocator.TriggerManager.GetGrants(
				questEntity.GetComponent<TriggerComponent>().GetTriggersByKey("OnSuccess"), null);
			foreach (KeyValuePair<string, double> entry in rewards)
			{
				GameObject rewardEntity = ServiceLocator.EntityTemplates.getEntityTemplateByName( entry.Key );
				AssetComponent rewardAssets = rewardEntity.GetComponent<AssetComponent>();
				if (rewardAssets != null) {
					ServiceLocator.ResourceCache.Prefetch (rewardAssets.Icon);
				}
			}

			// The server is told about the new instance only on creation; an existing instance
			// returns without a transaction.
			QuestInitTransaction questInitTransaction = new QuestInitTransaction(questEtID, questInstance.EntityId);
			questInitTransaction.queue();		
		}		// END 	if (questInstance == null)

		return questInstance;
	}

	/// <summary>
	/// Adds value to the progress of matching tasks in every available quest and returns the
	/// template ids of the quests that changed, each listed once.
	/// </summary>
	public List<string> HandleRequirementHook(string reqType, string key, int value = 1)
	{
		List<string> availableIDs = GetAvailableQuests();
		List<string> touchedQuests = new List<string>();
		foreach (String questID in availableIDs)
		{

			GameObject questEntity = ServiceLocator.EntityTemplates.getEntityTemplateByName(questID);
			EntityPersistentData instance = null;
			string touchedQuest = null;
			
			// may break things
			if ( questEntity == null || !questEntity.HasComponent<QuestComponent>())
				continue;
			QuestComponent quest = questEntity.GetComponent<QuestComponent>();

			// Goes through InitQuest, so a visible quest with no instance is created (and its
			// transaction queued) before progress is added.
			instance = InitQuest( questID );
			if (instance == null)
				continue;
		
			for (int i = 0; i < quest.QuestTasks.Requirements.Length; i++)
			{
				Requirement current = quest.QuestTasks.Requirements[i];
				// A task matches when its type equals reqType and CheckForProgress accepts the
				// key. For example, value 1 on task "2" holding 3 leaves 4; a missing entry starts
				// from 0.
				if (current.Type == reqType && current.CheckForProgress(key))
				{
					if (!instance.Quest.QuestProgress.ContainsKey(i.ToString()))
						instance.Quest.QuestProgress[i.ToString()] = 0;
					instance.Quest.QuestProgress[i.ToString()] += value;
					touchedQuest = questID;
				}
			}
			// Stores the instance again under its entity id, for every quest visited, whether or
			// not anything changed.
			GameState.Player.Quests[instance.EntityId] = instance;
			if (touchedQuest != null)
			{
				touchedQuests.Add(touchedQuest);
			}
		}
		return touchedQuests;
	}

	/// <summary>
	/// For each matching task, counts the given heroes that pass RunHeroCheck against the task's
	/// StringValue, and adds value to its progress when at least NumChecks heroes match. For
	/// example, 2 matches with NumChecks 2 add 1.
	/// </summary>
	public void HandleHeroRequirementHook(string reqType, List<string> heroIds, int value = 1)
	{
		List<string> availableIDs = GetAvailableQuests();		
		foreach (String questID in availableIDs)
		{
			GameObject questEntity = ServiceLocator.EntityTemplates.getEntityTemplateByName(questID);
			EntityPersistentData instance = null;
			
			// may break things
			if ( questEntity == null || !questEntity.HasComponent<QuestComponent>())
				continue;
			QuestComponent quest = questEntity.GetComponent<QuestComponent>();
			
			instance = InitQuest( questID );
			if (instance == null)
				continue;
			
			for (int i = 0; i < quest.QuestTasks.Requirements.Length; i++)
			{
				Requirement current = quest.QuestTasks.Requirements[i];
				if (current.Type == reqType)
				{
					int matchingHeroes = 0;
					foreach (string heroId in heroIds)
					{
						if (Requirement.RunHeroCheck(GameState.Player.Heroes[heroId], current.StringValue))
						{
							matchingHeroes++;
						}
					}
					if (matchingHeroes >= current.NumChecks)
					{
						if (!instance.Quest.QuestProgress.ContainsKey(i.ToString()))
							instance.Quest.QuestProgress[i.ToString()] = 0;
						instance.Quest.QuestProgress[i.ToString()] += value;
					}
				}
			}
			GameState.Player.Quests[instance.EntityId] = instance;
		}
	}

	/// <summary>
	/// A quest with no instance returns false.
	/// </summary>
	public bool CheckProgress(string entityTemplateId, int taskIndex, Requirement task)
	{
		// Also returns false for a missing template, a null progress map or an index with no
		// entry; otherwise compares stored progress with the task's Value cast to int.
		GameObject questEntity = ServiceLocator.EntityTemplates.getEntityTemplateByName(entityTemplateId);
		
		if ( questEntity == null || !questEntity.HasComponent<QuestComponent>())
			return false;

		EntityPersistentData instance = GameState.Player.GetQuestByEntityTemplateId(entityTemplateId);

		if(instance != null && instance.Quest.QuestProgress != null && instance.Quest.QuestProgress.ContainsKey(taskIndex.ToString()) &&
		                    instance.Quest.QuestProgress[taskIndex.ToString()] >= (int)task.Value)
		{
			return true;
		}

		return false;
	}

	/// <summary>
	/// If the task's Check passes, runs its Process and records the task's Value as its progress,
	/// marking the task done for CheckProgress and IsQuestComplete, then queues a progress
	/// transaction.
	/// </summary>
	public bool RegisterProgress(string entityTemplateId, int taskIndex, Requirement task)
	{
		GameObject questEntity = ServiceLocator.EntityTemplates.getEntityTemplateByName(entityTemplateId);
		
		if ( questEntity == null || !questEntity.HasComponent<QuestComponent>())
			return false;
		QuestComponent quest = questEntity.GetComponent<QuestComponent>();

		EntityPersistentData instance = GameState.Player.GetQuestByEntityTemplateId(entityTemplateId);
		
		// Builds the instance directly rather than through InitQuest, so no triggers fire and no
		// init transaction is queued here.
		if (instance == null)
		{
			instance = ServiceLocator.EntityTemplates.createEntityByName(entityTemplateId).GetData();
			instance.Quest.QuestHeroes = new List<string>();
			for (int i = 0; i < quest.QuestTasks.Requirements.Length; i++)
			{
				Requirement current = quest.QuestTasks.Requirements[i];
				if (current.Type == "HeroRequirement")
					instance.Quest.QuestHeroes.Add( string.Empty );
			}
		}
		
		
		// On failure it returns before storing, so an instance built just above is discarded.
		if (task.Check())
		{
			task.Process();

			// Progress is set to the target, not incremented: a task with Value 500 ends with
			// progress 500.
			instance.Quest.QuestProgress[taskIndex.ToString()] = (int)task.Value;
		}
		else
		{
			return false;
		}

		GameState.Player.Quests[instance.EntityId] = instance;
		
		QuestProgressTransaction progress = new QuestProgressTransaction(entityTemplateId, instance.EntityId, taskIndex.ToString());
		progress.queue();
		
		return true;
	}

	/// <summary>
	/// Checks hero availability and every task, then stamps StartTime, assigns heroes and fires
	/// OnStart; only timed quests also queue a start transaction and refresh defense, stats and
	/// notifications.
	/// </summary>
	public bool StartQuest(string entityTemplateId, string[] heroes )
	{
		GameLog.SessionLog("Starting Quest " + entityTemplateId);

		GameObject questEntity = ServiceLocator.EntityTemplates.getEntityTemplateByName(entityTemplateId);
		JB.QuestStartMilestone(entityTemplateId);

		if ( questEntity == null || !questEntity.HasComponent<QuestComponent>())
			return false;
		QuestComponent quest = questEntity.GetComponent<QuestComponent>();
		
		// Check if player has the heroes in the list
		foreach (string heroId in heroes)
		{
			// Empty hero ids are unfilled slots and skip the availability check.
			if (!string.IsNullOrEmpty(heroId) && !GameState.Player.IsHeroAvailable(heroId))	
			{
				return false;
			}
		}

		EntityPersistentData instance = GameState.Player.GetQuestByEntityTemplateId(entityTemplateId);
		
		if (instance == null)
		{
			instance = ServiceLocator.EntityTemplates.createEntityByName(entityTemplateId).GetData();
		}

		int heroCount = 0;
		for (int i = 0; i < quest.QuestTasks.Requirements.Length; i++)
		{
			Dictionary<string, object> context = new Dictionary<string, object>();
			Requirement current = quest.QuestTasks.Requirements[i];
			// Can only check heroes req when they're assigned, 
			// whereas the others can be checked here
			if (current.Type == "HeroRequirement")
			{
				// Heroes are taken in order, one per HeroRequirement, so heroes needs at least as
				// many entries as there are such tasks.
				context["HeroID"] = heroes[heroCount];
				heroCount++;
			}
			else if (current.Type != "RosterRequirement" &&
				current.Type != "RosterPromoteRequirement")
			{
				// The stored progress for this index is read without a ContainsKey check, so an
				// entry is expected to exist for every non-hero, non-roster task.
				context["Progress"] = Convert.ToDouble(instance.Quest.QuestProgress[i.ToString()]);
			}

			if (current.Type != "ConsumeResourceRequirement" &&
				!current.Check(context))
			{
				return false;
			}
			
			// ConsumeResourceRequirement skips Check and instead needs stored progress exactly
			// equal to its Value.
			if (current.Type == "ConsumeResourceRequirement" && 
			   instance.Quest.QuestProgress[i.ToString()] != current.Value)
			{
				return false;
			}
		}

		// START QUEST!
		instance.Quest.StartTime = (int)(ServiceLocator.time.projectedServerTimeInMilliseconds / 1000);
		// The chosen heroes replace the placeholder slots, so QuestHeroes[i] lines up with
		// InjuryLevels[i] in HandleQuestCompleteResults and with {QuestTask_i} in ApplyMacros.
		instance.Quest.QuestHeroes = new List<string>();
		instance.Quest.QuestHeroes.AddRange(heroes);

		GameState.Player.Quests[instance.EntityId] = instance;

		lastStartedQuest = instance.EntityId;
		lastActionedQuest = instance;
		ServiceLocator.TriggerManager.HandleTrigger(questEntity, "OnStart");

		// The details popup is queued only when the template has an OnStart trigger list.
		if (questEntity.HasComponent<TriggerComponent>() &&
		    questEntity.GetComponent<TriggerComponent>().GetTriggersByKey("OnStart") != null)
		{
			QuestDetailsPopup	popup	= ServiceLocator.UIManager.QueuePopup<QuestDetailsPopup>("QuestDetailsNew");
								popup.Init( entityTemplateId );
		}

		if (quest.QuestDuration > 0)
		{
			QuestStartTransaction questStart = new QuestStartTransaction(entityTemplateId, instance.EntityId, heroes);
			questStart.queue();

			ServiceLocator.PvpManager.SyncDefense();

			ServiceLocator.Stats.Count("quest", "start", null, entityTemplateId);
			ServiceLocator.LocalNotifManager.ScheduleAllNotifs();
		}

		return true;
	}

	/// <summary>
	/// Completes an instance by entity id, after the guards below, then queues the completion
	/// transaction, updates its mission, returns heroes and creatures to town and hands on to
	/// HandleQuestCompleteResults with injuries off.
	/// </summary>
	public bool CompleteQuest( string entityId
							 , bool showCompletePopup = true
							 , bool heroAccepted = false
							 , QuestDetailsPopup qdp = null
							 )
	{
		GameLog.SessionLog("Completing Quest " + entityId);

		if (!GameState.Player.Quests.ContainsKey(entityId) ) {
			GameLog.warn("Could not find quest ID'd by " + entityId);
			return false;
		}

		EntityPersistentData instance = GameState.Player.Quests[entityId];

		string entityTemplateId = instance.EntityTemplateId;
		GameObject questEntity = ServiceLocator.EntityTemplates.getEntityTemplateByName( entityTemplateId );
		QuestComponent quest = questEntity.GetComponent<QuestComponent>();

		if (!IsQuestActive(questEntity.GetEntityTemplateId()))
        {
            GameLog.warn("Quest is no longer visible or active, possible double completion");
            return false;
        }

		// Rejects a timed quest before its end. For example, StartTime 1000, duration 600 and now
		// 1500 give 1600 > 1500, so false; untimed quests skip this test.
		if (instance.Quest.StartTime + quest.QuestDuration > ServiceLocator.time.projectedServerTimeInMilliseconds / 1000 && quest.QuestDuration != 0) {
			GameLog.warn("Quest not yet completed: " + entityId);
			return false;
		}

		// Hero results that need a home but have no processing building found show a flyup message
		// and block completion.
		if (instance.Quest.HeroResults != null && instance.Quest.HeroResults.Count > 0 && string.IsNullOrEmpty(GetHeroQuestGrantProcessingId(entityId)))
		{
			ServiceLocator.UIManager.ShowFlyupText(JB.Loc("quest_clear_oathstone"), FlyupTextBehavior.DEFAULT, "FlyupText");
			return false;
		}

		// Until the player has accepted the recruited heroes, completion stops at the recruit
		// popup, which is set up with this quest id.
		if (!heroAccepted && instance.Quest.HeroResults != null && instance.Quest.HeroResults.Count > 0)
		{
			RecruitSuccessPopup popup =
				ServiceLocator.UIManager.OpenPopupImmediate<RecruitSuccessPopup>("RecruitSuccessPopup", true, true);
			popup.SetupQuestClaim(entityId, false, qdp);
			return false;
		}

		lastCompletedQuest = entityId;
		lastActionedQuest = instance;
		// StartTime 0 stops the in-progress and next-complete scans from counting this instance
		// before GrantQuestRewards removes it.
		instance.Quest.StartTime = 0;
		ServiceLocator.LocalNotifManager.ScheduleAllNotifs();

		// Building ids come from the same first-building-found lookups that GrantQuestHeroes and
		// GrantQuestCreatures use below.
		QuestCompleteTransaction questComplete = new QuestCompleteTransaction(entityTemplateId, entityId, GetHeroQuestGrantProcessingId(entityId), GetCreatureQuestGrantProcessingId(entityId));
		questComplete.queue();

		if (quest.Mission != null && quest.Mission != string.Empty) {
            GameObject missionEntity = ServiceLocator.EntityTemplates.getEntityTemplateByName(quest.Mission);
			if (missionEntity != null) {
				MissionComponent mcomponent = missionEntity.GetComponent<MissionComponent>();
				if (mcomponent != null) {
					mcomponent.CheckForAllComplete();
				} else {
					GameLog.warn ("Quest " + entityId + " referenced an entity template that as not a mission");
				}
			} else {
				GameLog.warn ("Quest " + entityId + " referenced a non existent mission");
			}
		}

		// grant the quest heroes back into the town
		GrantQuestHeroes(entityId);

		// grant the quest creatures back into the town
		GrantQuestCreatures(entityId);

		ServiceLocator.QuestManager.HandleQuestCompleteResults(entityId, false, showCompletePopup);

		return true;
	}


	/// <summary>
	/// Pays the "Rush" requirements to finish a running quest early; isOOR is set when those
	/// requirements fail. With autoComplete the quest is also completed; otherwise it is only
	/// marked as finished.
	/// </summary>
	public bool RushQuest(string entityId, bool autoComplete, bool heroAccepted, QuestDetailsPopup qdp, out bool isOOR)
	{
		isOOR = false;
		if (!GameState.Player.Quests.ContainsKey(entityId) ) {
			GameLog.warn("Could not find quest ID'd by " + entityId);
			return false;
		}
		
		EntityPersistentData instance = GameState.Player.Quests[entityId];
		
		string entityTemplateId = instance.EntityTemplateId;
		GameObject questEntity = ServiceLocator.EntityTemplates.getEntityTemplateByName( entityTemplateId );
		QuestComponent quest = questEntity.GetComponent<QuestComponent>();
		
		Dictionary<string, object> context = new Dictionary<string, object> ();
		// The remaining time is placed in the context so that the check, the consume amounts and
		// Process below all use the same value.
		context["timeRemaining"] = quest.GetTimeRemaining(instance);
		
		if ( ! quest.Requirements.Check("Rush", null, context).Success) {
			isOOR = true;
			return false;
		}
		if (instance.Quest.HeroResults != null && instance.Quest.HeroResults.Count > 0 && string.IsNullOrEmpty(GetHeroQuestGrantProcessingId(entityId)))
		{
			ServiceLocator.UIManager.ShowFlyupText(JB.Loc("quest_clear_oathstone"), FlyupTextBehavior.DEFAULT, "FlyupText");
			return false;
		}

		if (!heroAccepted && instance.Quest.HeroResults != null && instance.Quest.HeroResults.Count > 0)
		{
			RecruitSuccessPopup popup =
				ServiceLocator.UIManager.OpenPopupImmediate<RecruitSuccessPopup>("RecruitSuccessPopup", true, true);
			popup.SetupQuestClaim(entityId, true, qdp);
			return false;
		}
				
		// Consume amounts are read before Process so the premium cost can be reported; a rush
		// costing anything other than e_resource_premium is logged as an error.
		Dictionary<string, int> consumes = quest.Requirements.GetConsumeAmounts ("Rush", context);
		if (consumes.ContainsKey ("e_resource_premium"))
		{
			ServiceLocator.Stats.Purchase("e_resource_time_seconds", "e_resource_premium", 
			                              consumes ["e_resource_premium"], (int)context ["timeRemaining"], "quest", "rush", entityTemplateId);
		} 
		else {
			GameLog.error ("Quest " + entityTemplateId + " rushed for a non gem value");
		}

		quest.Requirements.Process ("Rush", null, context);

		if (autoComplete)
		{
			lastCompletedQuest = entityId;
			lastActionedQuest = instance;
			instance.Quest.StartTime = 0;
		}
		else
		{
			// StartTime 1 places the end time at duration plus one second, which any later server
			// time passes, so IsQuestComplete turns true and CompleteQuest will accept the quest
			// later.
			instance.Quest.StartTime = 1;
		}

		ServiceLocator.LocalNotifManager.ScheduleAllNotifs();

		QuestRushTransaction questRush = new QuestRushTransaction(entityTemplateId, entityId, autoComplete, GetHeroQuestGrantProcessingId(entityId), GetCreatureQuestGrantProcessingId(entityId));
		questRush.queue();

		// Without autoComplete, heroes, creatures and results wait for a later CompleteQuest call.
		if (autoComplete)
		{
			// grant the quest heroes back into the town
			GrantQuestHeroes (entityId);
			
			// grant the quest creatures back into the town
			GrantQuestCreatures (entityId);

			ServiceLocator.QuestManager.HandleQuestCompleteResults(entityId, false, true);	
		}

		return true;
	}

	/// <summary>
	/// Replays HandleQuestCompleteResults, showing the popup and with injuries off, only for the
	/// quest recorded as deferred, then clears the record.
	/// </summary>
	public void CheckForDeferredComplete(string questId)
	{
		if (deferringComplete != questId)
			return;

			HandleQuestCompleteResults(questId, false, true);
			deferringComplete = null;
	}

	/// <summary>
	/// Picks grants by SuccessLevel, adds mission grants when this completion finishes the mission,
	/// applies buffs and optional injuries, then shows the rewards popup or grants directly.
	/// </summary>
	public void HandleQuestCompleteResults(string questId, bool canInjure = false, bool showCompletePopup = true)
	{
		string entityTemplateId = GameState.Player.Quests[questId].EntityTemplateId;
		GameObject questEntity = ServiceLocator.EntityTemplates.getEntityTemplateByName( entityTemplateId );
		TriggerComponent trigger = questEntity.GetComponent<TriggerComponent>();
		
		string successLevel = GameState.Player.Quests[questId].Quest.SuccessLevel;

		// prevents error where roll is still null when result shown
		if (successLevel == null)
		{
			// With no SuccessLevel yet, the quest is remembered and nothing else happens until
			// CheckForDeferredComplete is called with its id.
			deferringComplete = questId;
			return;
		}

		// Analytics 
		if (successLevel != "Fail")
		{
			ServiceLocator.Stats.Count("quest", "complete", null, entityTemplateId, successLevel);
		}
		else
		{
			ServiceLocator.Stats.Count("quest", "fail", null, entityTemplateId);
		}

		Dictionary <string,double> grants = null;
		Dictionary <string,double> missionGrants = null;

		if (successLevel != null && trigger != null)
		{
			// Fail, Success, GreatSuccess and CriticalSuccess map to the matching On* trigger key;
			// any other level leaves grants null.
			if (successLevel == "Fail")
				grants = ServiceLocator.TriggerManager.GetGrants(trigger.GetTriggersByKey("OnFail"), null);
			else if (successLevel == "Success")
				grants = ServiceLocator.TriggerManager.GetGrants(trigger.GetTriggersByKey("OnSuccess"), null);
			else if (successLevel == "GreatSuccess")
				grants = ServiceLocator.TriggerManager.GetGrants(trigger.GetTriggersByKey("OnGreatSuccess"), null);
			else if (successLevel == "CriticalSuccess")
				grants = ServiceLocator.TriggerManager.GetGrants(trigger.GetTriggersByKey("OnCriticalSuccess"), null);
		}
		
		QuestComponent quest = questEntity.GetComponent<QuestComponent>();
		
		if (!string.IsNullOrEmpty(quest.Mission))
		{
			GameObject missionEntity = ServiceLocator.EntityTemplates.getEntityTemplateByName( quest.Mission );
			if (missionEntity != null)
			{
				MissionComponent mission = missionEntity.GetComponent<MissionComponent>();
				bool missionComplete = true;
				// The mission counts as complete when every other quest in it has a completion
				// counter above zero and this quest did not fail; this quest's own counter is not
				// raised until GrantQuestRewards.
				foreach(string q in mission.Quests)
				{
					if (q != entityTemplateId && GameState.Player.GetCounterValue(q + "_completions") == 0)
					{
						missionComplete = false;
					}
					if (q == entityTemplateId && successLevel == "Fail")
                    {
                        missionComplete = false;
                    }
				}
				
				if (missionComplete  && missionEntity.GetComponent<TriggerComponent>() != null)
				{
					missionGrants = ServiceLocator.TriggerManager.GetGrants(missionEntity.GetComponent<TriggerComponent>().GetTriggersByKey("OnComplete"), null);
				}
			}
		}
		
		// BUFFING HERE
		grants = quest.GetBuffedGrants(GameState.Player.Quests[questId].Quest, grants);
		missionGrants = quest.GetBuffedGrants(GameState.Player.Quests[questId].Quest, missionGrants);
		
		
		// Both callers in this class pass canInjure false, so this block runs only for callers
		// that request it.
		if (GameState.Player.Quests[questId].Quest.InjuryLevels != null && canInjure)
		{
			for (int i = 0; i < GameState.Player.Quests[questId].Quest.InjuryLevels.Count; i++)
			{
				// Injury entry i applies to the hero in slot i; an empty entry means that hero is
				// not injured.
				string injuryLevel = GameState.Player.Quests[questId].Quest.InjuryLevels[i].ToString();
				if (!string.IsNullOrEmpty(injuryLevel))
				{

					string heroId = GameState.Player.Quests[questId].Quest.QuestHeroes[i];
					EntityPersistentData heroInstance = GameState.Player.Heroes[heroId];
					heroInstance.Stats.InjurySeverity = injuryLevel;
					heroInstance.Stats.InjuryTime = ServiceLocator.time.projectedServerTimeInMilliseconds / 1000;
					heroInstance.Stats.InjuryDuration = Convert.ToDouble(ServiceLocator.GameTuningManager.GetInjuryTimeBySeverity(heroInstance.Stats.InjurySeverity));
				}
			}
		}

		if (showCompletePopup) 
		{
			QuestRewardsPopup.ShowPopup(questId,                            // instnace
			                            successLevel,                       // successLevel
			                            GameState.Player.Quests[questId].Quest.LootRolls,   // Loot rolls
			                            GameState.Player.Quests[questId].Quest.MissionLootRolls,
			                            grants,
			                            missionGrants);
		} 
		else 
		{
			// Without the popup, rewards are granted at once, and the instance is removed by
			// GrantQuestRewards.
			ServiceLocator.QuestManager.GrantQuestRewards(questId);
		}
	}

	/// <summary>
	/// Returns the first processing building found for any non-null hero result, or an empty string
	/// when there are no results or no building is found.
	/// </summary>
	public string GetHeroQuestGrantProcessingId(string questId) {
		string questEntityId = GameState.Player.Quests[questId].EntityTemplateId;
		GameObject questEntity = ServiceLocator.EntityTemplates.getEntityTemplateByName(questEntityId);
		MapScene scene = ServiceLocator.SceneManager.GetActiveScene() as MapScene;

		if (GameState.Player.Quests[questId].Quest.HeroResults != null)
		{
			foreach (KeyValuePair<string, EntityPersistentData> currentData in GameState.Player.Quests[questId].Quest.HeroResults)
			{
				if (currentData.Value != null) {
					List<string> processingBuildings = scene.FindProcessingBuildingsForEntity(currentData.Value);
					if (processingBuildings.Count > 0) {
						return processingBuildings [0];
					}
				}
			}
		}
		return "";
	}

	/// <summary>
	/// Same search as GetHeroQuestGrantProcessingId, over creature results and PvP crafting
	/// buildings.
	/// </summary>
	public string GetCreatureQuestGrantProcessingId(string questId) {
		string questEntityId = GameState.Player.Quests[questId].EntityTemplateId;
		GameObject questEntity = ServiceLocator.EntityTemplates.getEntityTemplateByName(questEntityId);
		MapScene scene = ServiceLocator.SceneManager.GetActiveScene() as MapScene;
		
		if (GameState.Player.Quests[questId].Quest.CreatureResults != null)
		{
			foreach (KeyValuePair<string, EntityPersistentData> currentData in GameState.Player.Quests[questId].Quest.CreatureResults)
			{
				if (currentData.Value != null) {
					List<string> processingBuildings = scene.FindPvpCraftingBuildingsForEntity(currentData.Value);
					if (processingBuildings.Count > 0) {
						return processingBuildings [0];
					}
				}
			}
		}
		return "";
	}

	/// <summary>
	/// Stores each non-null hero result in the first processing building found for it; a hero with
	/// no building found is not stored. The guards in CompleteQuest and RushQuest only require one
	/// hero result to have a building.
	/// </summary>
	public void GrantQuestHeroes(string questId) {
		string questEntityId = GameState.Player.Quests [questId].EntityTemplateId;
		GameObject questEntity = ServiceLocator.EntityTemplates.getEntityTemplateByName (questEntityId);
		MapScene scene = ServiceLocator.SceneManager.GetActiveScene () as MapScene;
		
		// Store the heroes in the town
		
		if (GameState.Player.Quests [questId].Quest.HeroResults != null) {
			foreach (KeyValuePair<string, EntityPersistentData> currentData in GameState.Player.Quests[questId].Quest.HeroResults) {
				if (currentData.Value != null) {
					List<string> processingBuildings = scene.FindProcessingBuildingsForEntity (currentData.Value);
					if (processingBuildings.Count > 0) {
						GameObject processingBuildingEntity = ServiceLocator.EntityTemplates.getEntityTemplateByName (GameState.Map.Fixtures [processingBuildings [0]].EntityTemplateId);
						ProcessingComponent processingComponent = processingBuildingEntity.GetComponent<ProcessingComponent> ();
						processingComponent.StoreHero (GameState.Map.Fixtures [processingBuildings [0]], "", currentData.Value, true);
					}
				}
			}
		}
	}

	/// <summary>
	/// Writes each non-null creature result into the first PvP crafting building's StoredUnits
	/// under its result key, replacing any unit already under that key.
	/// </summary>
	public void GrantQuestCreatures(string questId) {
		string questEntityId = GameState.Player.Quests[questId].EntityTemplateId;
		GameObject questEntity = ServiceLocator.EntityTemplates.getEntityTemplateByName(questEntityId);
		MapScene scene = ServiceLocator.SceneManager.GetActiveScene() as MapScene;
		
		// Store the creature in the town
		if (GameState.Player.Quests[questId].Quest.CreatureResults != null)
		{
			foreach (KeyValuePair<string, EntityPersistentData> currentData in GameState.Player.Quests[questId].Quest.CreatureResults)
			{
				if (currentData.Value != null) {
					List<string> processingBuildings = scene.FindPvpCraftingBuildingsForEntity(currentData.Value);
					if (processingBuildings.Count > 0) {
						GameState.Map.Fixtures[processingBuildings [0]].PvpCrafting.StoredUnits[currentData.Key] = currentData.Value;
					}
				}
			}
		}
	}

	/// <summary>
	/// Fires the success-level trigger with buff factors, updates completion counters, fires the
	/// mission OnComplete when every mission quest has a completion, grants rolled loot, removes
	/// the instance and rescans available quests.
	/// </summary>
	public void GrantQuestRewards(string questId)
	{
		GameLog.debug("--- ENDING QUEST " + questId);

		string entityTemplateId = GameState.Player.Quests[questId].EntityTemplateId;
		GameObject questEntity = ServiceLocator.EntityTemplates.getEntityTemplateByName(entityTemplateId);
		TriggerComponent trigger = questEntity.GetComponent<TriggerComponent>();
		QuestComponent quest = questEntity.GetComponent<QuestComponent>();
		string successLevel = GameState.Player.Quests[questId].Quest.SuccessLevel;
		if (successLevel != null)
		{
			Dictionary<string, object> buffs = quest.GetBuffFactors(GameState.Player.Quests[questId].Quest);
			if (trigger != null) 
			{ 
				if (successLevel == "Fail")
					ServiceLocator.TriggerManager.HandleTrigger(questEntity, "OnFail", buffs);
				else if (successLevel == "Success")
					ServiceLocator.TriggerManager.HandleTrigger(questEntity, "OnSuccess", buffs);
				else if (successLevel == "GreatSuccess")
					ServiceLocator.TriggerManager.HandleTrigger(questEntity, "OnGreatSuccess", buffs);
				else if (successLevel == "CriticalSuccess")
					ServiceLocator.TriggerManager.HandleTrigger(questEntity, "OnCriticalSuccess", buffs);
			}

			// Failures do not count as completions, so they do not set a cooldown or mark the
			// quest claimed.
			if (successLevel != "Fail")
			{
				// HACKY! because achievements expect a completion count
				if (entityTemplateId == "e_quest_014_mq03_02" ||
				    entityTemplateId == "e_quest_020_mq04_04" ||
				    entityTemplateId == "e_quest_018_mq05_03")
				{
					ServiceLocator.AchievementManager.UpdateAchievementProgress( entityTemplateId + "_completions", 1, 0);
				}

				// The completions counter feeds IsQuestClaimed and mission checks, and the
				// completetime counter feeds IsQuestOnCoolDown.
				GameState.Player.incrementCounter( entityTemplateId + "_completions", 1);
				GameState.Player.SetCounterValue( entityTemplateId + "_completetime", (ServiceLocator.time.projectedServerTimeInMilliseconds / 1000));
			}

			if (!string.IsNullOrEmpty(quest.Mission))
			{
				GameObject missionEntity = ServiceLocator.EntityTemplates.getEntityTemplateByName( quest.Mission );
				if (missionEntity != null)
				{
					MissionComponent mission = missionEntity.GetComponent<MissionComponent>();
					bool missionComplete = true;
					foreach(string q in mission.Quests)
					{
						if (GameState.Player.GetCounterValue(q + "_completions") == 0)
						{
							missionComplete = false;
						}
					}
					
					// This fires on every reward grant where all mission quests have a completion,
					// not only the first.
					if (missionComplete)
					{
						ServiceLocator.TriggerManager.HandleTrigger(missionEntity, "OnComplete", buffs);
					}
				}
			}
		}

		// Loot rolls are granted as resources by key, and empty keys are skipped.
		if (GameState.Player.Quests[questId].Quest.LootRolls != null)
		{
			foreach (KeyValuePair<string, int> currentData in GameState.Player.Quests[questId].Quest.LootRolls)
			{
				if (!string.IsNullOrEmpty(currentData.Key))
				{
					GameState.Player.GrantResource(currentData.Key, currentData.Value);
					ServiceLocator.EventManager.Track(currentData.Key, currentData.Value, "QuestComplete");
					// SF-419 -- HACK! Extra logic to make bonus premium claims show up in analytics
					if (currentData.Key == "e_resource_premium")
					{
						ServiceLocator.Stats.Purchase("e_resource_premium", "quest_complete", 1, 
                                                      currentData.Value, "quest_complete", GameState.Player.Quests[questId].EntityTemplateId);
					}
				}
			}
		}

		if (GameState.Player.Quests[questId].Quest.MissionLootRolls != null)
		{
			foreach (KeyValuePair<string, int> currentData in GameState.Player.Quests[questId].Quest.MissionLootRolls)
			{
				if (!string.IsNullOrEmpty(currentData.Key))
				{
					GameState.Player.GrantResource(currentData.Key, currentData.Value);
                    ServiceLocator.EventManager.Track(currentData.Key, currentData.Value, "MissionComplete");
					// SF-419 -- HACK! Extra logic to make bonus premium claims show up in analytics
					if (currentData.Key == "e_resource_premium")
					{
						ServiceLocator.Stats.Purchase("e_resource_premium", "mission_complete", 1, 
                                                      currentData.Value, "mission_complete", quest.Mission);
					}
				}
			}
                }

		// Removal comes before InitQuest below, which only builds a new instance when none exists
		// for the template.
		GameState.Player.Quests.Remove(questId);

		// Reactivate fail quests
		if (successLevel == "Fail")
		{
			// A failed quest is re-created at once, with the details popup instead of the OnLoad
			// trigger.
			InitQuest(entityTemplateId, false);
		}

		// Rescans visibility, so quests unlocked by these rewards get instances and the HUD count
		// is refreshed.
		CheckAndInitAvailableQuests();
	}

	/// <summary>
	/// After the general string macros, replaces each "{QuestTask_i}" with the name label of the
	/// hero in slot i of the last actioned quest. For example, "{QuestTask_1}" becomes the name of
	/// QuestHeroes[1]; placeholders for empty slots are left as they are.
	/// </summary>
	public string ApplyMacros(string str)
	{
		str = str.ApplyMacros();
		if (LastActionedQuest != null)
		{
			EntityPersistentData data = LastActionedQuest as EntityPersistentData;
			for (int i = 0; i < data.Quest.QuestHeroes.Count; i++)
			{
				string heroId = data.Quest.QuestHeroes[i];
				if (!string.IsNullOrEmpty(heroId))
				{
					EntityPersistentData heroData = GameState.Player.Heroes[heroId]; 
					str = str.Replace("{QuestTask_" + i + "}", heroData.GetNameLabel());
				}
			}
		}
		
		return str;
	}
}
