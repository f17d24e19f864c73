/*
 * Answers queries over entity templates tagged "jobgroup" and "job", and builds a cached list of
 * item names that job loot tables can roll. It also runs the client side of starting a job: it
 * checks remaining daily tries and the forge's votive energy, deducts the cost, records history,
 * queues a StartJobTransaction and opens a JobCompletePopup. HandleJobResult later grants the
 * rolled item and passes it to that same popup, so it depends on a prior StartJob. It also routes
 * to the forge fixture's popup and to the premium-currency flow for resetting tries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Hashtable = System.Collections.Hashtable;


public class JobManager {

	///////////////////////////////////////
	// Properties
	///////////////////////////////////////
	
	#region Properties

	protected JobCompletePopup resultPop;
	/// <summary>
	/// Set by StartJob and handed to the result popup, which receives the jobs popup it was opened
	/// from.
	/// </summary>
	protected JobsPopup jobPop;

	#endregion

	///////////////////////////////////////
	// Lifecycle
	///////////////////////////////////////
	#region Lifecycle
	protected List<string> ForgeableItems;
	public JobManager () { }
	
	/// <summary>
	/// Builds the forgeable list eagerly; IsForgeable also builds it lazily if it is still null.
	/// </summary>
	public void Init() {

		initForgeableItems();
	}
	#endregion

	///////////////////////////////////////
	// Logic
	///////////////////////////////////////
	#region Logic

	public List<string> GetVisibleJobGroups() {
		List<UnityEngine.GameObject> s = ServiceLocator.EntityTemplates.Index.GetEntitiesByTag("jobgroup");
		List<string> ret = new List<string>();
		
		foreach(UnityEngine.GameObject go in s) {
			if(go.HasComponent<JobGroupComponent>()) {
				JobGroupComponent jgc = go.GetComponent<JobGroupComponent>();
				
				// A group is visible only if its "Visible" requirement check succeeds; tagged
				// templates without a JobGroupComponent are skipped silently.
				if(jgc.Requirements.Check("Visible").Success) {
					ret.Add(go.GetEntityTemplateId());
				}
			}
		}


		return ret;
	}

	public List<string> GetActiveJobGroups() {
		List<UnityEngine.GameObject> s = ServiceLocator.EntityTemplates.Index.GetEntitiesByTag("jobgroup");
		List<string> ret = new List<string>();
		
		foreach(UnityEngine.GameObject go in s) {
			if(go.HasComponent<JobGroupComponent>()) {
				JobGroupComponent jgc = go.GetComponent<JobGroupComponent>();
				
				// A group is active when it defines no "Locked" requirements at all, or when those
				// requirements pass.
				if(!jgc.Requirements.HasRequirements("Locked") || jgc.Requirements.Check("Locked").Success) {
					ret.Add(go.GetEntityTemplateId());
				}
			}
		}

		return ret;
	}
	
	public List<string> GetAllJobs() {
		List<UnityEngine.GameObject> s = ServiceLocator.EntityTemplates.Index.GetEntitiesByTag("job");
		List<string> ret = new List<string>();

		// Returns every job template id in the tag index's order, with no filtering.
		for(int i = 0; i < s.Count; i++) {
			ret.Add(s[i].GetEntityTemplateId());
		}

		return ret;
	}
	#endregion

	///////////////////////////////////////
	// Tools
	///////////////////////////////////////
	#region Tools
	
	public bool IsForgeable(string itemName) {
		// Lazy build covers calls made before Init.
		if(ForgeableItems == null) {
			initForgeableItems();
		}
		// Linear search; duplicate names from several loot tables do not affect the result.
		return ForgeableItems.Contains(itemName);
	}
	
	public void initForgeableItems() {
		// Each call discards the previous list and rebuilds it from all jobs.
		ForgeableItems = new List<string>();
		List<string> allJobs = GetAllJobs();
		foreach(string jobEtId in allJobs) {
			GameObject jobEt = ServiceLocator.EntityTemplates.getEntityTemplateByName(jobEtId);
			JobComponent jc = jobEt.GetComponent<JobComponent>();
			
			GameObject tableEt = ServiceLocator.EntityTemplates.getEntityTemplateByName(jc.LootTable);
			// A job whose loot table lacks a RollComponent is logged, and its rewards never count
			// as forgeable.
			if(!tableEt.HasComponent<RollComponent>()) {
				GameLog.warn("ET: " + jobEtId + " doesnt have a RollComponent");
				continue;
			}
			RollComponent rc = tableEt.GetComponent<RollComponent>();
			List<string> rewardNames = rc.GetRewardNames();
			ForgeableItems.AddRange(rewardNames);
		}
	}
	
	public bool ShowJobsPopup(string targetJob, bool closeAll = true) {
		// Check for crypt and state before continuing.
		MapScene ms = ServiceLocator.SceneManager.GetActiveScene() as MapScene;
		
		// Only the first fixture with a ForgeInteraction is considered, and true is returned only
		// when its popup is actually shown.
		if(ms != null) {
			foreach(InteractionController ic in ms.FixtureControllers) {
				if(ic != null && ic.gameObject.HasComponent<ForgeInteraction>()) {
					// An upgrading forge blocks the popup and shows an error flyup instead.
					if(ic.IsUpgrading()) {
						ServiceLocator.UIManager.ShowFlyupText(JB.Loc("error_find_gear_upgrading"), FlyupTextBehavior.ERROR, "FlyupText", 0);
						return false;
					}
					if (closeAll)
						ServiceLocator.UIManager.CloseAllPopups();
					ic.gameObject.GetComponent<ForgeInteraction>().ShowPopup(targetJob);
					return true;
				}
			}
		}

		// Reached when the active scene is not a MapScene or it has no forge fixture.
		ServiceLocator.UIManager.ShowFlyupText(JB.Loc("gear_link_no_crypt"), FlyupTextBehavior.DEFAULT, "FlyupText", 0);
		return false;
	}

	public double CostToResetJob(string jobEtId) {
		GameObject masterTuningGo = ServiceLocator.EntityTemplates.getEntityTemplateByName("e_master_tuning");
		// The cost is read from the e_master_tuning template's RefillJobCost, so this method
		// returns the same value for every job id.
		double ret = masterTuningGo.GetComponent<MasterTuningComponent>().RefillJobCost;
		return ret;
	}

	public void ResetJobTries(string eId, string jobEtId, double gemCost, EventDelegate successDel) {
		// Has three outcomes. If the player cannot afford the cost, the out-of-resource UI shows
		// the gem amount. If no confirmation is needed, successDel runs at once. Otherwise a
		// confirmation popup carries successDel. No gems are deducted in this method itself.
		if (!PurchaseUtil.CanAffordPremiumPurchase (gemCost)) {
			// The int cast truncates, for example 12.7 gems becomes 12.
			Dictionary<string, int> resources = new Dictionary<string, int> () {
				{ "e_resource_premium", (int)gemCost }
			};
			ServiceLocator.UIManager.ShowOutOfResource(resources, "job", jobEtId, successDel);
			return;
		}

		if (!PurchaseUtil.ShouldShowPurchaseConfirmation (gemCost)) {
			successDel.Execute ();
			return;
		}

		PurchaseUtil.ShowConfirmPremiumSpendPopup (JB.Loc("crypt_refresh_confirm_title"), JB.Loc("crypt_refresh_confirm_body"), gemCost, successDel);
	}
	
	public void StartJob(string eId, string jobEtId, JobsPopup pop, bool isRepeat) {
		jobPop = pop;
		JobComponent jc = ServiceLocator.EntityTemplates.getEntityTemplateByName(jobEtId).GetComponent<JobComponent>();

		// Tries left is DailyCap minus the recorded history count; for example, cap 3 with history
		// 3 gives 0, and the call returns with no feedback.
		int leftTries = jc.DailyCap - GameState.Player.CheckJobHistory(jobEtId);
		if(leftTries <= 0) {
			return;
		}

		// The dictionary indexer throws KeyNotFoundException if eId is not a known fixture.
		EntityPersistentData ep = GameState.Map.Fixtures[eId];
		GameObject forge = ServiceLocator.EntityTemplates.getEntityTemplateByName(ep.EntityTemplateId);
		BuildingEnergyComponent bec = forge.GetComponent<BuildingEnergyComponent>();

		double currentVotive = bec.GetCurrentValue(ep);
		
		// For example, a cost of 20 with 15 votive returns silently, and nothing is deducted.
		if(jc.MaterialCost > currentVotive) {
			return;
		}

		// Take votive.
		bec.GrantEnergy(ep, -1 * jc.MaterialCost);
		// Tracked as a negative amount, truncated to int.
		ServiceLocator.EventManager.Track("e_resource_votive", (int)(-1 * jc.MaterialCost), "Jobs");

		// Increment job history.
		GameState.Player.IncrementJobHistory(jobEtId);

		// Perform server transaction.
		StartJobTransaction sjt = new StartJobTransaction(eId, jobEtId);
		// Votive and job history are already changed locally before the server transaction is
		// queued.
		sjt.queue();

		// Open result popup.
		resultPop = ServiceLocator.UIManager.OpenPopupImmediate<JobCompletePopup>("JobCompletePopup");
		if(isRepeat) {
			// Repeat runs open the result popup without its opening animation.
			resultPop.SkipOpenAnimation = true;
		}
		resultPop.Init(jobPop, eId, jobEtId);
	}

	public void HandleJobResult(string resultId) {
		// Grants one unit and tracks it, then forwards the id to the popup opened by the last
		// StartJob; resultPop is null if no StartJob has reached the popup step.
		GameState.Player.GrantResource(resultId, 1);
		ServiceLocator.EventManager.Track(resultId, 1, "Jobs");
		resultPop.GetResult(resultId);
	}

	#endregion
}
