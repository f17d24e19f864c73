/*
 * Shows another player's map read-only, reusing MapScene but taking the map, player and rank from
 * GameState's view fields. OnShow builds the map, the camera and a hidden HUD, creates the rigs
 * manager and loads every fixture of the viewed map. It records the fixture count in
 * requestedFixtures so that storage sync waits for all of them. The HUD fades in only after the
 * scene transition completes, and the fixture-interaction and movement-arrow overrides do nothing.
 */
using System.Collections.Generic;
using UnityEngine;

public class ViewPlayerScene : MapScene
{
	protected GameObject ViewPlayerHUD;
    
	#region implemented abstract members of MapScene

	public override void OnShow()
	{
		isReadOnly = true;
		GameState.IsViewingAnotherPlayer = true;
		
		InitMap();
		InitCamera();
		
		InitHUD();
		
		MapRigsManager = new MapRigsManager(this, GameState.ViewMap, GameState.ViewPlayer, true);
		OnRigsLoaded();
		
		// Both resource lists are created before fixtures load, since SyncStorageFixtures reads
		// both keys.
		ResourceStorageFixtures["e_resource_coin"] = new List<InteractionController>();
		ResourceStorageFixtures["e_resource_upgradematerials"] = new List<InteractionController>();

		// Set before loading begins so that the loadedFixtures < requestedFixtures check holds
		// until the fixtures are counted in; an empty map gives 0 and lets sync run at once.
		requestedFixtures = GameState.ViewMap.Fixtures.Count;

		foreach(KeyValuePair<string, EntityPersistentData> kvp in GameState.ViewMap.Fixtures)
		{
			GameObject prefab = ServiceLocator.EntityTemplates.getEntityTemplateByName(kvp.Value.EntityTemplateId);
			FixtureComponent fc = prefab.GetComponent<FixtureComponent>();
			AssetComponent ac = prefab.GetComponent<AssetComponent>();
			
			LoadFixture(fc, ac, kvp.Value, false, false);
		}
	}

	public override void OnSceneTransitionComplete()
	{
		MapRigsManager.RefreshHeroes();
	}
	
	public override void OnSceneIsAboutToBeShown()
	{
		
	}
	
	protected override void InitHUD()
	{
		ViewPlayerHUD = ServiceLocator.ResourceCache.FetchPrefabFromDisk("ViewPlayerHUD");
		ServiceLocator.HUDUIRoot.AddChild(ViewPlayerHUD);
		ViewPlayerHUD.transform.localPosition = new Vector3(0, 0, -5);
		ViewPlayerHUD.transform.localScale = Vector3.one;
		
		ViewPlayerHUD.GetComponent<ViewPlayerHUD>().Setup(GameState.ViewPlayer, GameState.ViewMap, GameState.ViewRank);

		// Kept hidden until the transition callback set in OnSceneReady shows it and fades it in.
		ViewPlayerHUD.SetActive(false);
	}
	
	
	public override void SyncStorageFixtures()
	{
		// Skips while PVP combat runs or fixtures are still loading. Resource totals are truncated
		// to int before being passed to SyncStorageForResource.
		if (ServiceLocator.PvpManager.IsCombatRunning || loadedFixtures < requestedFixtures)
		{
			return;
		}
		
		int totalResCoins = (int)GameState.ViewPlayer.GetResourceValue("e_resource_coin");
		List< InteractionController > targetControllers = ResourceStorageFixtures["e_resource_coin"];
		SyncStorageForResource(targetControllers, totalResCoins, "e_resource_coin");
		
		int totalMatCoins = (int)GameState.ViewPlayer.GetResourceValue("e_resource_upgradematerials");
		List< InteractionController > targetControllers2 = ResourceStorageFixtures["e_resource_upgradematerials"];
		SyncStorageForResource(targetControllers2, totalMatCoins, "e_resource_upgradematerials");
	}
	
	public override void OnSceneReady()
	{
		ServiceLocator.SoundManager.AddBackgroundMusic("TownTheme", true);
		ServiceLocator.SoundManager.EnableAmbience();

		// Touch input is enabled only once the transition ends.
		ServiceLocator.SceneManager.OnSceneTransitionCompleteCallback += () => {
			InitEasyTouch();
			ViewPlayerHUD.SetActive(true);
			TweenUtil.FadeIn(ViewPlayerHUD, 0.15f);
		};
	}
	
	public override void OnQueueSceneChange()
	{
		if (ViewPlayerHUD != null)
		{
			TweenUtil.FadeOut(ViewPlayerHUD, 0.15f);
		}
	}
	
	void OnDestroy()
	{
		DisableAllTouchInteractions();
		
		if (ViewPlayerHUD != null)
		{
			Destroy(ViewPlayerHUD);
		}
	}

	public override void OnFinishedLoading()
	{
		SyncStorageFixtures();
		StartInteractionCheck();
		ServiceLocator.SceneManager.OnSceneReady();
	}

	public override void EnableAllFixtureInteractions () {}
	
	public override void DisableAllFixtureInteractions() {}
	
	public override void RefreshAllInteractions() {}
	
	public override void ShowMovementArrows() {}
	public override void AnimateMovementArrows() {}
	public override void DisableMovementArrows() {}
	public override void UpdateMovementArrows(FixtureComponent fc, int x, int y) {}

	#endregion
}
