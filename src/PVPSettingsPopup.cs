/*
 * Gives a developer cheat menu during a PVP battle. Setup must get the HUD before doSetup pauses
 * combat and the HUD timer, sizes the scroll area and reports the popup ready. Option rows are
 * built from GetDeveloperOptions only after the intro tween completes. Close resumes combat and
 * the timer, turns scene touch input back on, and then closes the base popup.
 */
using System.Collections.Generic;
using UnityEngine;

public class PVPSettingsPopup : PopupBehavior
{
	public static PVPSettingsPopup Instance = null;
	public UIGrid ScrollPanel;
	public UIPanel ScrollContainer;
	
	protected PvpCombatHUD CombatHUD;
	/// <summary>
	/// RenderOptions checks this flag so that no rows are built before OnIntroTweenComplete.
	/// </summary>
	protected bool tweenComplete = false;
	protected float ExitCombatSpeed = 1.0f;
	protected float ExitTimeScale = 1.0f;
	
	protected PvpMapScene Scene;
	
	protected static int spawnCount;
	
	public void Setup(PvpCombatHUD HUD)
	{
		CombatHUD = HUD;		
		doSetup();
	}

	protected void doSetup()
	{		
		PvpMapScene scene = ServiceLocator.SceneManager.GetActiveScene() as PvpMapScene;
		Scene = scene;
		ServiceLocator.CombatManager.Pause(true);
		
		Camera hudCamera = NGUITools.FindCameraForLayer(GameConstants.HUD_LAYER);
	
		CombatHUD.PauseTimer();
		// The container is as wide as the active UI and 500 high, with x at half that width, so a
		// 1024-wide UI gives x=512 and width 1024.
		ScrollContainer.SetRect(ServiceLocator.UIManager.ActiveWidth/2, 50, ServiceLocator.UIManager.ActiveWidth, 500);
		
		ServiceLocator.UIManager.OnPopupReady(this);
	}
	
	/// <summary>
	/// Each key matches the name of a method on this class, and in each array index 0 is the row's
	/// label and index 1 its description, as passed to DeveloperItemEntry.Init.
	/// </summary>
	public Dictionary<string,string[]> GetDeveloperOptions()
	{
		//List of developer options to render in scroll view
		return new Dictionary<string,string[]>
		{
			//FIELD NAME			DISPLAY NAME					DESCRIPTION
			{"DoWin", 				new string[]{	"Win", 			"Beat this encounter by destroying the gate and defenders"}},
			{"AbilityCharge", 		new string[]{	"Charge Abils",	"Charge all abilities"}},
			{"ImmortalKombat", 		new string[]{	"Immortal Kombat",			"No units take any damage"}},
			{"SlowMo", 				new string[]{	"Slow motion",		"Continue this encounter at 50% speed"}},
			{"FastMo", 				new string[]{	"Fast motion",		"Continue this encounter at 2x speed"}},
			{"SuddenDeath", 		new string[]{	"Sudden Death",		"Set All Defenders to 1 HP"}},
			{"SuddenDOOM", 			new string[]{	"Sudden Doom",		"Welcome to you're DOOOM\nSet All Attackers to 1 HP"}}
		};
	}
	
	public void AbilityCharge()
	{			
		//charge up all abilities
		foreach(string abilityET in ServiceLocator.CombatManager.CombatHUD.ActiveAbilities.Keys)
		{
			// The meter is set in the round state and the HUD ability is updated with a full fill
			// of 1.0, so both show the maximum energy.
			ServiceLocator.CombatManager.round.SetMeter(abilityET, (int)MasterTuningComponent.Instance.ENERGYMax);
			ServiceLocator.CombatManager.CombatHUD.ActiveAbilities[abilityET].UpdateAbility(1.0f, (int)MasterTuningComponent.Instance.ENERGYMax);
		}
		
		//exit this popup
		Close();
	}	
	
	public void ImmortalKombat()
	{
		GameConstants.IMMORTAL_KOMBAT = true;
		// With the timer's completion callback set to null, nothing runs when the timer completes.
		ServiceLocator.CombatManager.CombatHUD.Timer.GetComponent<TimerDisplay>().OnCompleteCallback = null;
		Close();
	}	
	
	public void DoWin()
	{			
		//exit this popup
		Close();
		
		// By the time AutoWin runs, Close has already resumed combat and the timer.
		ServiceLocator.CombatManager.AutoWin();
	}	
	
	public void SuddenDeath()
	{			
		// Unlike most options, this one leaves the popup open. Health is set both in the round
		// state and on each defender's bar, and the bar is then synced.
		foreach(string defenderET in ServiceLocator.CombatManager.Defense.ActiveHeroes)
		{
			ServiceLocator.CombatManager.CurrentRound.SetHealth(defenderET, 1);
			ServiceLocator.CombatManager.Defense.HealthBars[defenderET].GetComponent<HealthBar>().CurrentValue = 1;
			ServiceLocator.CombatManager.Defense.HealthBars[defenderET].GetComponent<HealthBar>().SyncValue();
		}
	}
	
	public void SuddenDOOM()
	{			
		foreach(string attackerET in ServiceLocator.CombatManager.Offense.ActiveHeroes)
		{
			ServiceLocator.CombatManager.CurrentRound.SetHealth(attackerET, 1);
			ServiceLocator.CombatManager.Offense.HealthBars[attackerET].GetComponent<HealthBar>().CurrentValue = 1;
			ServiceLocator.CombatManager.Offense.HealthBars[attackerET].GetComponent<HealthBar>().SyncValue();
		}
	}
	
	public void SlowMo()
	{
		ExitCombatSpeed = 0.5f;
		Close();
	}	
	
	public void FastMo()
	{
		ExitCombatSpeed = 2.0f;
		Close();
	}	
	
	public void Restart()
	{
		// CleanUp resumes combat first, then the current fight is exited and a new one is started
		// with the same combat template and an empty hero list.
		CleanUp();
		
		string templateId = ServiceLocator.PvpManager.CombatEntityTemplateId;
		List<string> heroIds = ServiceLocator.PvpManager.startingHeroIds;
		ServiceLocator.PvpManager.DoExitCombat(false);
		ServiceLocator.PvpManager.StartCombat(templateId, new List<string>(), null, null, 0, false);
		Close();
	}

	public void CleanUp()
	{
		// Sets the static Instance to null and undoes the pause that doSetup put on combat and the
		// HUD timer.
		Instance = null;
		ServiceLocator.CombatManager.Resume();
		CombatHUD.ResumeTimer();
	}
	
	public void OnIntroTweenComplete()
	{
		tweenComplete = true;
		RenderOptions();
	}

	protected void RenderOptions()
	{
		if(!tweenComplete)
		{
			return;
		}	
		
		Dictionary<string,string[]> options = GetDeveloperOptions();		
		
		//Iterate through each option and render a DeveloperItem
		foreach(KeyValuePair<string,string[]> option in options)
		{
			string optionID = option.Key;
			
			//load prefab var
			GameObject itemPrefab = ServiceLocator.ResourceCache.FetchPrefabFromDisk("DeveloperItem"); 
			itemPrefab.GetComponent<DeveloperItemEntry>().Init(base.gameObject, optionID, option.Value[0], option.Value[1]);			
			itemPrefab.name = "Dev_" + optionID;
			
			// Each row goes under the grid with its scale reset to one, and Reposition lays out
			// all the rows once after the loop.
			ScrollPanel.gameObject.AddChild(itemPrefab);
			itemPrefab.transform.localScale = Vector3.one;
		}
		
		ScrollPanel.Reposition();
		ServiceLocator.UIHookManager.PumpScriptedUI();
	}

	public override void Close()
	{
		CleanUp();
		
		Scene.EnableAllTouchInteractions();		
		
		base.Close();
	}
}
