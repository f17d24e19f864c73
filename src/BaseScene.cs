using UnityEngine;

/// <summary>
/// Base of every scene prefab that SceneManager shows: SceneManager calls OnShow when the scene
/// is loaded, OnHide before it is destroyed, and the transition hooks around the loading screen.
/// </summary>
public class BaseScene : MonoBehaviour
{
	/// <summary>
	/// Whether the town HUD belongs on screen while this scene is active.
	/// </summary>
	public virtual bool HUDEnabled
	{
		get { return false; }
	}

	public virtual void OnShow()
	{
		gameObject.SetActive(true);
	}

	public virtual void OnHide()
	{
	}

	/// <summary>
	/// Runs once a frame while the scene is active.
	/// </summary>
	public virtual void OnUpdate()
	{
	}

	private void Update()
	{
		OnUpdate();
	}

	/// <summary>
	/// Whether the chat view is shown in this scene; scenes with a HUD show it.
	/// </summary>
	public virtual bool ShowChat()
	{
		return HUDEnabled;
	}

	/// <summary>
	/// Called by SceneManager once the scene has reported that its contents are ready.
	/// </summary>
	public virtual void OnSceneReady()
	{
	}

	/// <summary>
	/// Called when a scene change is queued (the loading screen is coming up over this scene).
	/// </summary>
	public virtual void OnQueueSceneChange()
	{
	}

	/// <summary>
	/// Called when a queued scene change is called off and this scene stays.
	/// </summary>
	public virtual void OnCancelSceneChange()
	{
	}

	/// <summary>
	/// Called when the loading screen has gone and the switch to this scene is complete.
	/// </summary>
	public virtual void OnSceneTransitionComplete()
	{
	}

	/// <summary>
	/// Called just before the loading screen starts to uncover this scene.
	/// </summary>
	public virtual void OnSceneIsAboutToBeShown()
	{
	}

	/// <summary>
	/// Called right after OnShow, when the scene is in place behind the loading screen.
	/// </summary>
	public virtual void OnLoadingScreenHide()
	{
	}
}
