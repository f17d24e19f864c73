/*
 * Drives scene switches. ShowScene records the pending scene and either starts the loading screen
 * or switches at once. HandleSceneSwitch retires the current scene and, after a short timeout,
 * ExecuteSceneSwitch loads the pending prefab and shows it. The new scene later calls
 * OnSceneReady, which destroys any kept old scene, marks readiness and leads to
 * OnSceneTransitionComplete, which runs the one-shot caller callback. PendingScene, sceneToDestroy
 * and the two flags carry state between these steps.
 */
using UnityEngine;
using System.Collections.Generic;

public class SceneManager : MonoBehaviour
{
	protected string PendingScene;
	protected GameObject sceneToDestroy;

	public string ActiveScene
	{
		get;
		set;
	}

	public string PreviousScene
	{
		get;
		set;
	}

	public Dictionary<string, GameObject> Scenes = new Dictionary<string, GameObject>();

	public bool IsActiveSceneReady;
	public bool IsSceneTransitioning;
	public TimeoutHandler OnSceneTransitionCompleteCallback;

	private void InitScene(string sceneName)
	{
		GameObject obj = null;

		obj = ServiceLocator.ResourceCache.FetchPrefabFromDisk(sceneName);
		obj.name = sceneName; //persist name change from clone

		Scenes[sceneName] = obj;
	}

	public void ShowScene(string sceneName, bool showClouds = true, bool doZoom = true, TimeoutHandler sceneTransitionCompleteCallback = null)
	{
		IsActiveSceneReady = false;
		IsSceneTransitioning = true;
		PendingScene = sceneName;
		OnSceneTransitionCompleteCallback = sceneTransitionCompleteCallback;
		sceneToDestroy = null;

		// With a loading screen, only BeginShow is started here and HandleSceneSwitch is not
		// called. Without one, the switch runs immediately.
		if(ServiceLocator.LoadingScreen != null)
		{
			ServiceLocator.LoadingScreen.BeginShow(OnSceneTransitionComplete, true, showClouds, true, doZoom, false);

			if(ServiceLocator.PlatformGamingNetworkManager == null)
			{
				ServiceLocator.PlatformGamingNetworkManager = new PlatformGamingNetworkManager();
			}
		}
		else
		{
			if(ServiceLocator.PlatformGamingNetworkManager == null)
			{
				ServiceLocator.PlatformGamingNetworkManager = new PlatformGamingNetworkManager();
			}

			HandleSceneSwitch();
		}
	}

	public void HandleSceneSwitch(bool removePrevious = true)
	{
		if(ActiveScene != null)
		{
			ServiceLocator.UIHookManager.TryEndOnSceneChange();
			ServiceLocator.UIManager.Underlay.GetComponent<Underlay>().OnSceneSwitch();

			//get rid of active scene
			PreviousScene = ActiveScene;

			// With removePrevious false, the old scene object stays alive in sceneToDestroy until
			// OnSceneReady destroys it after the new scene reports ready.
			if(removePrevious)
			{
				Scenes[PreviousScene].GetComponent<BaseScene>().OnHide();
				RemoveScene(PreviousScene);
			}
			else
			{
				sceneToDestroy = Scenes[PreviousScene];
			}

			ActiveScene = null;
			
			// wait a bit to garbage collect before loading scene
			ServiceLocator.CoroutineEngine.SetTimeout(0.1f, ServiceLocator.SceneManager.ExecuteSceneSwitch);
		}
		else
		{
			ExecuteSceneSwitch();
		}
	}

	/// <summary>
	/// This relies on PendingScene having been set by ShowScene. InitScene overwrites any existing
	/// Scenes entry for that name with a newly fetched prefab, so reloading the current scene
	/// replaces its dictionary entry.
	/// </summary>
	public void ExecuteSceneSwitch()
	{
		ServiceLocator.ResourceCache.DoExpensiveCleanup();

		//new scene info
		ActiveScene = PendingScene;
		
		//load scene object into active position
		InitScene(ActiveScene);
		Scenes[ActiveScene].SetActive(true);
		Scenes[ActiveScene].GetComponent<BaseScene>().OnShow();
		Scenes[ActiveScene].GetComponent<BaseScene>().OnLoadingScreenHide();
		ServiceLocator.Stats.Count("Scene.Open", ActiveScene);
	}

	public void RemoveScene(string sceneName)
	{
		ServiceLocator.Stats.Count("Scene.Close", sceneName);

		if(Scenes.ContainsKey(sceneName))
		{
			Destroy(Scenes[sceneName]);
			Scenes.Remove(sceneName);
		}
	}

	public bool HasActiveScene
	{
		get
		{
			return !string.IsNullOrEmpty(ActiveScene);
		}
	}

	public BaseScene GetScene(string sceneName)
	{
		if(!string.IsNullOrEmpty(sceneName) && Scenes.ContainsKey(sceneName))
		{
			return Scenes[sceneName].GetComponent<BaseScene>();
		}

		return null;
	}

	public BaseScene GetActiveScene()
	{
		return GetScene(ActiveScene);
	}

	//called by active scene when its contents are ready
	public void OnSceneReady()
	{
		// IsActiveSceneReady makes repeated calls during one transition do nothing; ShowScene
		// clears it again.
		if(!IsActiveSceneReady)
		{
			if(sceneToDestroy != null)
			{
				sceneToDestroy.GetComponent<BaseScene>().OnHide();
				ServiceLocator.Stats.Count("Scene.Close", PreviousScene);
				Destroy(sceneToDestroy);

				// When the same scene was reloaded, PreviousScene equals ActiveScene and its entry
				// already points at the new object, so removing it would lose the live scene.
				if(PreviousScene != ActiveScene && Scenes.ContainsKey(PreviousScene))
				{
					Scenes.Remove(PreviousScene);
				}

				sceneToDestroy = null;
			}

			IsActiveSceneReady = true;

			if(ServiceLocator.LoadingScreen != null)
			{
                ServiceLocator.LoadingScreen.BeginHide();
			}
			else
			{
				OnSceneTransitionComplete();
			}

			Scenes[ActiveScene].GetComponent<BaseScene>().OnSceneReady();
		}
	}

	public void OnSceneIsAboutToBeShown()
	{
		Scenes[ActiveScene].GetComponent<BaseScene>().OnSceneIsAboutToBeShown();
	}

	public void OnSceneTransitionComplete()
	{
		IsSceneTransitioning = false;

		if(OnSceneTransitionCompleteCallback != null)
		{
			// The callback is cleared before it runs, so a callback that starts another ShowScene
			// keeps the new callback it registers.
			TimeoutHandler sst = OnSceneTransitionCompleteCallback;
			OnSceneTransitionCompleteCallback =  null;
			sst();
		}

		Scenes[ActiveScene].GetComponent<BaseScene>().OnSceneTransitionComplete();
	}
}
