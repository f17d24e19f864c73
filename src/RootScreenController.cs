/*
 * Root of the screen flow. Awake instantiates the MainGame prefab if none is registered, and
 * OnStart sets the session and sound flags and shows the title scene. Pause, focus and quit events
 * switch the app between idle and active. Going idle schedules local notifications and, for PVP
 * players, queues an idle transaction. Resuming cancels the notifications, refreshes timers and
 * polls online. A self-rescheduling coroutine keeps the connected field current.
 */
using System.Collections;
using UnityEngine;

public class RootScreenController : BaseScreenController 
{
	public bool connected = false;

	public bool MapEditorMode;

	public bool PlaySoundsInEditor;
	public bool EnableSessionLog;
	public bool DoubleLocalizedText;

	public string DebugID;

	protected bool IsIdle;

	public GameObject LoadingScreen;
	public GameObject PanicPopup;

	private bool thereIsConnection = false;

	// Set once the polling coroutine runs; it reschedules itself, so it is started only once.
	private bool isTestingConnection = false;

	private void Awake()
	{
		if (ServiceLocator.MainGame == null)
		{
			GameObject temp = (GameObject) Instantiate(Resources.Load("MainGame"));
			temp.transform.parent = this.gameObject.transform;  
		}
	}

	public override void OnStart()
	{
		// Session logging follows the inspector flag only in the Windows or OS X editor; on every
		// other platform it is forced off.
		if (Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.OSXEditor)
		{
			if (EnableSessionLog)
			{
				GameConstants.ENABLE_SESSION_LOG = true;
			}
			else
			{
				GameConstants.ENABLE_SESSION_LOG = false;
			}
		}
		else
		{
			GameConstants.ENABLE_SESSION_LOG = false;
		}

		GameState.SessionStartTime = Time.realtimeSinceStartup;
		GameLog.SessionLog ("Session Start");
		GameConstants.playSoundsInEditor = PlaySoundsInEditor;
		GameConstants.USE_DOUBLE_DOUBLE = false;
		
		ServiceLocator.RootScreen = this;
		ServiceLocator.SceneManager.ShowScene("TitleScene", true, true);
	}

	void OnApplicationPause(bool paused)
	{
		if (GameConstants.isEditor)
		{
			return;
		}
		
		// IsIdle pairs resume handling with an earlier suspend, so the notification and poll work
		// runs only if the app was marked idle; otherwise the connection poll is started once.
		if (!paused)
		{
			GameState.UpdateInteractive(true);
			InternetConnectivityTester.Test();

			if (GameState.Player != null && GameState.Player.HasCompletedFTUE && IsIdle)
			{
				IsIdle = false;
				ServiceLocator.LocalNotifManager.CancelLocalNotifs();
				ServiceLocator.time.updateTimers();
				GameState.Player.DoPollOnline();
			}
			else if (!isTestingConnection)
			{
				isTestingConnection = true;
				StartCoroutine(TestConnection(false));
			}
		}
		else
		{
			GameState.OnIdle();

			if (GameState.Player != null && GameState.Player.HasCompletedFTUE && !IsIdle)
			{
				IsIdle = true;
				ServiceLocator.LocalNotifManager.ReallyScheduleAllNotifs();

				if (GameState.Player.HasRegisteredForPVP)
				{
					SessionIdleTransaction tx = new SessionIdleTransaction();
					tx.queue();
				}
			}
		}
	}

	// http://docs.unity3d.com/Documentation/ScriptReference/MonoBehaviour.OnApplicationFocus.html
	// http://docs.unity3d.com/Documentation/Manual/places-to-put-game-code-when-using-ExecutionOrder.html
	void OnApplicationFocus(bool isFocus)
	{
		// Mirrors OnApplicationPause. If both events fire for one suspend, the IsIdle check keeps
		// the notification, timer and poll steps from running twice.
		if (GameConstants.isEditor)
		{
			return;
		}

		if (isFocus)
		{
			GameState.UpdateInteractive(true);
			InternetConnectivityTester.Test();
			
			if (GameState.Player != null && GameState.Player.HasCompletedFTUE && IsIdle)
			{
				IsIdle = false;
				ServiceLocator.LocalNotifManager.CancelLocalNotifs();
				ServiceLocator.time.updateTimers();
				GameState.Player.DoPollOnline();
			}
			else if (!isTestingConnection)
			{
				isTestingConnection = true;
				StartCoroutine(TestConnection(false));	
			}
		}
		else
		{
			GameState.OnIdle();

			if (GameState.Player != null && GameState.Player.HasCompletedFTUE && !IsIdle)
			{
				IsIdle = true;
				ServiceLocator.LocalNotifManager.ReallyScheduleAllNotifs();
				
				if (GameState.Player.HasRegisteredForPVP)
				{
					SessionIdleTransaction tx = new SessionIdleTransaction();
					tx.queue();
				}
			}
		}
	}

	void OnApplicationQuit()
	{
		if (GameState.Player != null && GameState.Player.HasCompletedFTUE)
		{
			ServiceLocator.LocalNotifManager.ReallyScheduleAllNotifs();

			if (GameState.Player.HasRegisteredForPVP)
			{
				SessionIdleTransaction tx = new SessionIdleTransaction();
				tx.queue();
			}
		}
	}
	
	private void Update()
	{
		// Copied every frame so that changing the inspector flag at runtime takes effect
		// immediately.
		GameConstants.playSoundsInEditor = PlaySoundsInEditor;
	}
	
	private IEnumerator TestConnection(bool isRetry = false)
	{
		WWW ping = new WWW("https://status.example/ping.txt");
		yield return ping;
		
		// On failure it marks the app offline and retries after 4 seconds with isRetry true. On
		// success it checks again after 60 seconds, and a success that follows a failure restarts
		// the main game.
		if (ping.error != null)
		{
			//Show offline 
			connected = false;

			yield return new WaitForSeconds(4f);

			StartCoroutine(TestConnection(true));
		}
		else
		{
			connected = true;

			if(isRetry){
				ServiceLocator.MainGame.Restart();
			}

			yield return new WaitForSeconds(60f);
			StartCoroutine(TestConnection(false));
		}
	}
}
