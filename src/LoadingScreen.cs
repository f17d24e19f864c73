using System.Collections;
using UnityEngine;

/// <summary>
/// The cover shown over a scene switch (and over waits such as matchmaking). BeginShow brings it
/// up and, for a scene switch, lets SceneManager swap the scenes once it covers the screen;
/// BeginHide uncovers the new scene and runs the callback handed to BeginShow once it is gone.
/// </summary>
public class LoadingScreen : MonoBehaviour
{
	public float ShowDuration = 0.5f;
	public float HideDuration = 0.5f;

	// Zoom of the loading camera at the end of the hide, when the show asked for a zoom.
	public float ZoomScale = 1.5f;

	public GameObject Clouds;
	public GameObject SearchBar;
	public GameObject InputBlocker;

	/// <summary>
	/// Run once when the next hide begins, then cleared.
	/// </summary>
	public TimeoutHandler HideBeginCallback;

	protected TimeoutHandler onHidden;
	protected bool switchScenePending;
	protected bool sceneWasSwitched;
	protected bool zoomOnHide;
	protected bool isShowing;
	protected bool isHiding;
	protected int transitionId;

	/// <summary>
	/// True from BeginShow until the hide has finished.
	/// </summary>
	public bool IsShown
	{
		get;
		protected set;
	}

	/// <summary>
	/// Covers the screen. onHiddenCallback runs when the following hide has finished; switchScene
	/// makes SceneManager switch to its pending scene once the screen is covered.
	/// </summary>
	public void BeginShow(TimeoutHandler onHiddenCallback, bool blockInput, bool showClouds, bool switchScene, bool doZoom, bool showSearchBar)
	{
		onHidden = onHiddenCallback;
		zoomOnHide = doZoom;
		isHiding = false;
		transitionId++;

		InputBlocker.SetActive(blockInput);
		Clouds.SetActive(showClouds);
		SearchBar.SetActive(showSearchBar);
		ServiceLocator.LoadingScreenCamera.zoomScale = 1f;

		bool alreadyCovering = IsShown && !isShowing;
		gameObject.SetActive(true);
		IsShown = true;

		if (switchScene)
		{
			switchScenePending = true;
		}

		if (alreadyCovering)
		{
			// Already covering the screen (a queued scene change): the switch can go ahead now.
			OnShowComplete();
		}
		else
		{
			isShowing = true;
			StartCoroutine(ShowRoutine(transitionId));
		}
	}

	protected IEnumerator ShowRoutine(int id)
	{
		TweenUtil.FadeIn(gameObject, ShowDuration);
		yield return new WaitForSeconds(ShowDuration);

		if (id == transitionId)
		{
			isShowing = false;
			OnShowComplete();
		}
	}

	protected void OnShowComplete()
	{
		if (switchScenePending)
		{
			switchScenePending = false;
			sceneWasSwitched = true;
			ServiceLocator.SceneManager.HandleSceneSwitch();
		}
	}

	/// <summary>
	/// Uncovers the screen; runs HideBeginCallback now and the BeginShow callback once hidden.
	/// </summary>
	public void BeginHide()
	{
		if (!IsShown || isHiding)
		{
			return;
		}

		isHiding = true;
		isShowing = false;
		switchScenePending = false;
		transitionId++;

		if (HideBeginCallback != null)
		{
			TimeoutHandler hideBegin = HideBeginCallback;
			HideBeginCallback = null;
			hideBegin();
		}

		if (sceneWasSwitched)
		{
			sceneWasSwitched = false;
			if (ServiceLocator.SceneManager.HasActiveScene)
			{
				ServiceLocator.SceneManager.OnSceneIsAboutToBeShown();
			}
		}

		StartCoroutine(HideRoutine(transitionId));
	}

	protected IEnumerator HideRoutine(int id)
	{
		TweenUtil.FadeOut(gameObject, HideDuration);

		float elapsed = 0f;
		while (elapsed < HideDuration)
		{
			if (zoomOnHide)
			{
				ServiceLocator.LoadingScreenCamera.zoomScale = Mathf.Lerp(1f, ZoomScale, elapsed / HideDuration);
			}
			yield return null;
			elapsed += Time.deltaTime;
		}

		if (id != transitionId)
		{
			yield break;
		}

		ServiceLocator.LoadingScreenCamera.zoomScale = 1f;

		isHiding = false;
		IsShown = false;
		gameObject.SetActive(false);

		if (onHidden != null)
		{
			TimeoutHandler done = onHidden;
			onHidden = null;
			done();
		}
	}
}
