/*
 * Drives the title and loading screen. OnShow creates the UI manager, loads and scales the
 * background and loading UI, locates its labels and hooks the main dependency executor's progress
 * and completion events. Progress updates fill the bar and the percent label and never move
 * backwards. Tips rotate on a SetTimeout chain, and OnUpdate flags when downloads are active. On
 * completion it either goes to the map scene for players past the PVP tutorial, or records install
 * stats and plays the intro cutscene.
 */
using System.Collections.Generic;
using UnityEngine;

public class TitleScene : BaseScene
{
	public const int MAX_TOOLTIPS = 43;

	public bool EnableTipRotation = true;

    List<string> m_loadingTooltips;

    protected int LastRoll = -1;

	public GameObject LoadingUI;

	public UIProgressBar ProgressBar;

	public UIWidget DownloadingContainer;
	public UILabel DownloadLabel;
	public UILabel ProgressLabel;

	protected double m_progress;
	protected string m_statusTextLabel;

	public bool IsDownloading;
	public int periodCount;
	public UILabel LoadingTipText;

	public GameObject LoadingBackgroundGO;

   	public override bool HUDEnabled
	{
		get { return false; }
	}

	public override void OnShow()
	{
		ServiceLocator.UIManager = new UIManager();
		ServiceLocator.TitleScene = this;

		ServiceLocator.LoadingScreen = ServiceLocator.RootScreen.LoadingScreen.GetComponent<LoadingScreen>();

		gameObject.SetActive(true);		
		GameObject logo = GameObject.Find("Logo");

        if (logo != null)
        {
            Destroy(logo);
        }

		LoadingBackgroundGO = ServiceLocator.ResourceCache.FetchPrefabFromDisk ("TitleScreenBackground");

		// Scales relative to a 1280x720 reference: a 1920x1080 screen gives 1.5 on each axis, and
		// 1024x768 gives 0.8 and about 1.067.
		float scaleX = GameConstants.SCREEN_WIDTH / 1280f;
		float scaleY = GameConstants.SCREEN_HEIGHT / 720f;

		LoadingBackgroundGO.transform.localScale = new Vector3 (scaleX, scaleY, 1);

		LoadingUI = ServiceLocator.ResourceCache.FetchPrefabFromDisk("LoadingUI");

		GameObject uiRoot = GameObject.Find("UI Root (HUD)");
		uiRoot.AddChild(LoadingUI);
		LoadingUI.transform.localPosition = Vector3.zero;
		LoadingUI.transform.localScale = Vector3.one;

		ServiceLocator.MainGame.MainDependencyExecutor.DepedenciesUpdate += MainDependencyExecutor_DepedenciesUpdate;
		ServiceLocator.MainGame.MainDependencyExecutor.DependenciesComplete += MainDependencyExecutor_DependenciesComplete;

		// Position the tooltip
		GameObject tipContainer = GameObject.Find("TipContainer");
		// Tip height steps with screen height: 206 by default, 228 from 768 to 799, and 235 at 800
		// and above.
		float tipPosition = 206;

		if(GameConstants.SCREEN_HEIGHT >= 800)
		{
			tipPosition = 235;
		}
		else if(GameConstants.SCREEN_HEIGHT >= 768)
		{
			tipPosition = 228;
		}

		tipContainer.transform.localPosition = new Vector3(tipContainer.transform.localPosition.x, tipPosition, tipContainer.transform.localPosition.z);

		GameObject progressBarObj = GameObject.Find("LoadingProgressBar");
		ProgressBar = progressBarObj.GetComponent<UIProgressBar>();

		GameObject progressLabelObj = GameObject.Find("LoadingProgressLabel");
		ProgressLabel = progressLabelObj.GetComponent<UILabel>();
		ProgressLabel.text = 0 + "%";

		ProgressBar.value = 0;

		LoadingTipText = GameObject.Find("Tips").GetComponent<UILabel>();

		// Version
		GameObject pVersionLabel = GameObject.Find("VersionLabel");
		// The dev environment also shows the app version next to the release version.
		if (GameConstants.ENVIRONMENT == "dev") {
			pVersionLabel.GetComponent<UILabel>().text = GameConstants.RELEASE_VERSION + " | " + GameConstants.APP_VERSION;
		} else {
			pVersionLabel.GetComponent<UILabel>().text = GameConstants.RELEASE_VERSION;
		}

		DownloadingContainer = GameObject.Find("DownloadingContainer").GetComponent<UIWidget>();
		DownloadLabel = GameObject.Find("DownloadProgressLabel").GetComponent<UILabel>();

		RollTipText ();
		PulseDownloadText();

		DownloadLabel.text = "Loading...";

	}

	public void PulseDownloadText()
	{
		// The this != null check ends the SetTimeout chain once the Unity object is destroyed,
		// since Unity overloads == for destroyed objects.
		if (this != null && DownloadLabel != null) {
			if (IsDownloading) {
				string temp = "Loading Latest Content";
				for (int i = 0; i < periodCount; i++) {
					temp += ".";
				}
				periodCount++;

				periodCount = periodCount % 4;
			}

			this.SetTimeout (1.0f, PulseDownloadText);
		}
	}

  	public void RollTipText()
   	{
   		GameState.UpdateInteractive (false);
		if (this != null && LoadingTipText != null) {
			// When rotation is off, the chain stops here and the current tip text stays.
			if (!EnableTipRotation) { 
				return; 
			}

			// Range with int bounds excludes the maximum, so tips 1 through NUM_LOADING_TIPS - 1
			// are chosen. A repeat of the last tip re-rolls after 0.1 seconds instead of being
			// shown.
			int newRandom = UnityEngine.Random.Range(1, GameConstants.NUM_LOADING_TIPS);

			if (newRandom == LastRoll)
			{
				this.SetTimeout(0.1f, RollTipText);
				return;
			}

			LastRoll = newRandom;
			LoadingTipText.text = JB.Loc("loading_tip_"+ newRandom, "System");

			this.SetTimeout(5.0f, RollTipText);
		}
	}

	private void MainDependencyExecutor_DependenciesComplete()
	{
    	TimeTracker.DeltaTime("Total.Init", true);
		GameState.IsRestarting = false;

		m_statusTextLabel = "Done!";
		m_progress = 1.0f; 

 		Dictionary<string, object> parms = new Dictionary<string, object>();

		// A player whose PVP tutorial counter is above zero goes straight to the map scene, and
		// the loading UI is destroyed when the loading screen begins hiding. Everyone else gets
		// install stats and the intro cutscene.
		if (GameState.Player != null && GameState.Player.GetCounterValue("e_uxscript_PVP_tutorial_complete_completions") > 0)
		{
			ServiceLocator.LoadingScreen.HideBeginCallback = () => {
				Destroy(LoadingUI);
				Destroy(LoadingBackgroundGO);
			};
			ServiceLocator.SceneManager.ShowScene("MapScene", false, true);
		}
		else
		{
			bool trackVersion = false;
			string statKey = "Install.";

			if (Application.platform == RuntimePlatform.Android)
			{
				if (SystemInfo.deviceModel.Contains("Amazon"))
				{
					ServiceLocator.Stats.Count("Install.Amazon");
				}
				else
				{
					ServiceLocator.Stats.Count("Install.Android");
				}
				// statKey gains a platform and device-model suffix, such as
				// Install.Android.<model>. On other platforms it stays Install. and is counted
				// under UnknownOS.
				statKey += "Android." + SystemInfo.deviceModel;
				trackVersion = true;
			}
			if (Application.platform == RuntimePlatform.IPhonePlayer)
			{
				ServiceLocator.Stats.Count("Install.iOS");
				statKey += "iOS." + SystemInfo.deviceModel;
				trackVersion = true;
			}

			if (GameConstants.CURRENT_QUALITY_LEVEL == "Fastest")
			{
				ServiceLocator.Stats.Count("Install.Fidelity.SD");
			}
			else
			{
				ServiceLocator.Stats.Count("Install.Fidelity.HD");
			}

			if (trackVersion == false)
			{
				ServiceLocator.Stats.Count(statKey + "UnknownOS");
				ServiceLocator.Stats.Count(statKey + "UnknownOS." + SystemInfo.deviceModel);
			}
			else
			{
				ServiceLocator.Stats.Count(statKey);
			}

			CutscenePopup cutscene = ServiceLocator.UIManager.OpenPopupImmediate<CutscenePopup>("GenericCutscenePopup", false, true);
			JB.Milestone("comicbook", "start");
			cutscene.Init ("intro_cutscene");
			Destroy(LoadingUI);
			Destroy(LoadingBackgroundGO);
		}
	}
	
	private void MainDependencyExecutor_DepedenciesUpdate(double progress, string currentlyActive)
	{
		// Progress is kept monotonic: a lower report still redraws the label, but with the stored
		// higher value. For example, 0.456 shows as 45%.
		if (progress > m_progress)
		{
			m_progress = progress;
		}

		ProgressLabel.text = (Mathf.Floor(100 * (float)m_progress))+"%";
        ProgressBar.value = (float)m_progress;
	}
	
	public override void OnUpdate()
	{
		DownloadStatus downloadStatus = DownloadStatus.Instance.Update();
		// IsDownloading turns on when downloads are in progress or fewer are in progress than
		// complete. It is cleared, together with the dot count, only while the container exists.
		if (downloadStatus.DownloadsInProgress > 0 || downloadStatus.DownloadsInProgress < downloadStatus.DownloadsComplete) {
			if (DownloadingContainer != null) {
				DownloadingContainer.alpha = 1;
			}
			IsDownloading = true;
		} else {
			if (DownloadingContainer != null) {
				IsDownloading = false;
				periodCount = 0;
			}
		}
	}

	public override bool ShowChat()
	{
		return false;
	}

	public override void OnHide()
	{

	}
}
