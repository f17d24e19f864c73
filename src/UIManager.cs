using UnityEngine;
using System;
using System.Collections.Generic;

public class UIManager : ScriptableObject {

	// Consts
	public const float POPUP_DEPTH_OFFSET = 5;

	// Public Properties
	public GameObject UIRoot;
	public TownHUD TownHUD;

	public float UIAspectRatio;

	// Protected Properties
	protected List<GameObject> HUDElements;
	protected List<GameObject> Popups;
	protected List<GameObject> PendingPopupQueue;
	protected List<GameObject> Flyups;
	protected List<GameObject> GameboardFlyups;
	protected GameObject CancelBtn;
	protected UIRoot Root;

	// Persistent display elements (should rarely get used!)
	protected Dictionary<Camera, RenderTexture> LiveTextures = new Dictionary<Camera, RenderTexture>();

	// Popup Dialog Underlay Management
	public GameObject Underlay;

	// Persistent Text
	public GameObject PersistentText;

	// Conversation Tracking (shared amongst all converszasjsshuns)
	public List<ConversationStateObject> Conversations;

	// Constructor
	public UIManager() {

		// Init Popups
		Popups = new List<GameObject>();

		// Init Pending Popups
		PendingPopupQueue = new List<GameObject>();

		// Init Flyups
		Flyups = new List<GameObject>();
		GameboardFlyups = new List<GameObject>();

		// Init our HUD element reference list
		HUDElements = new List<GameObject>();

		// Init conversations
		Conversations = new List<ConversationStateObject>();

		// Find our UI Root
		UIRoot = GameObject.Find( "UI Root (HUD)" );
		Root = UIRoot.GetComponent<UIRoot>();

		// Aspect ratio fun
		Camera hudCamera = NGUITools.FindCameraForLayer( GameConstants.HUD_LAYER );
		UIAspectRatio = (float)hudCamera.pixelWidth/(float)hudCamera.pixelHeight;

		// Construct and reference the underlay
		Underlay = ServiceLocator.ResourceCache.FetchPrefabFromDisk( "Underlay" );
		UIRoot.AddChild( Underlay );
		Underlay.GetComponent<Underlay>().Setup();

		// logging some hardware capabilities !!!
		GameLog.warn( "System Memory: "+SystemInfo.systemMemorySize+" Supports FX: "+SystemInfo.supportsImageEffects );


		// recenter UI coordinate system
		UIRoot.transform.localPosition = new Vector3( (Root.activeHeight / 2) * UIAspectRatio * UIRoot.transform.localScale.x, (Root.activeHeight / 2) * UIRoot.transform.localScale.y, 0 ) * -1;

		// Init FPS memory monitor Behaviour
		MemoryMonitorBehaviour.Init( UIRoot );
	}

	public void RetractFlyouts() {

		if ( ServiceLocator.Chat != null ) {
			ServiceLocator.Chat.RetractView( );
		}
		if ( TownHUD != null && TownHUD.Submenu != null ) {
			TownHUD.Submenu.Retract();
		}
	}

	public int ActiveHeight {
		get { return Root.activeHeight; }
	}

	public int ActiveWidth {
		get { return (int)(Root.activeHeight * ((float)GameConstants.SCREEN_WIDTH / (float)GameConstants.SCREEN_HEIGHT)); }
	}

	/* Popup Interface */

	public PopupBehavior CurrentPopup {
		get {
			return Popups.Count > 0 ? Popups[Popups.Count-1].GetComponent<PopupBehavior>() : null;
		}
	}

	public bool HasSpecificPopup<T>() where T : PopupBehavior {
		foreach(GameObject popup in Popups ) {
			if ( popup.HasComponent<T>() ) {
				return true;
			}
		}
		return false;
	}

	public PopupBehavior GetPopup<T>() where T : PopupBehavior {
		foreach( GameObject popup in Popups ) {
			if ( popup.HasComponent<T>() ) {
				return popup.GetComponent<T>();
			}
		}
		return null;
	}

	public bool HasQuestDetails {
		get {
			foreach( GameObject popup in Popups ) {
				if ( popup.HasComponent<QuestDetailsPopup>() ) {
					return true;
				}
			}
			return false;
		}
	}

	public int NumPopups {
		get {
			return Popups.Count;
		}
	}

	// Conversation Management
	public ConversationStateObject CurrentConversation {
		get {
			return Conversations.Count > 0 ? Conversations[0] : null;
		}
	}

	/* DO Popup Utils */
	public void TimedConfirm( string title, string body, string cancelButtonText, string okButtonText, int timedDelay, Callback confirmCallback ) {
		TimedConfirmPopup confirmPopup = ServiceLocator.UIManager.OpenPopupImmediate<TimedConfirmPopup>( "TimedDefaultPopup", true, false );
		confirmPopup.Setup( title, body, cancelButtonText, okButtonText, timedDelay, confirmCallback );
	}

	/* Popup Depth Management */
	protected void AdjustPopupLayersForBlurEffect() {
		if ( Popups != null && Popups.Count > 0 ) {
			// Adjust all but the last popup to the HUD layer so they don't get blurred
			for ( int index = 0; index < Popups.Count-1; index++ ) {
				Popups[index].gameObject.SetLayerRecursively( GameConstants.HUD_LAYER );
			}

			// Set the top popup to the dialog layer
			Popups[Popups.Count-1].gameObject.SetLayerRecursively( GameConstants.DIALOG_LAYER );
		}
	}

	/* Cancel Button Management - Eventually this should be a specific object with a similar API to the flyup layer */
	public void ShowCancelButton( MonoBehaviour target, string callback, string locedString ) {
		CancelBtn = ServiceLocator.ResourceCache.FetchPrefabFromDisk( "ContextMenuButton" );

		// Add an X icon to the cancel button
		GameObject crossSprite = ServiceLocator.ResourceCache.FetchPrefabFromDisk( "ContextMenuIconCancel" );
		CancelBtn.AddChild( crossSprite );
		crossSprite.transform.localPosition = Vector3.zero;
		crossSprite.transform.localScale = Vector3.one;

		UIRoot.AddChild( CancelBtn );
		CancelBtn.transform.localScale = Vector3.one;
		CancelBtn.transform.localPosition = new Vector3( ActiveWidth/2f, 60f, 0f );
		CancelBtn.GetComponent<ContextMenuButton>().Init( target, callback, locedString, true );

		// Start the tween at the target X, keeping the tween's Y and Z
		Vector3 cancelBtnTo = CancelBtn.transform.localPosition;
		Vector3 cancelBtnFrom = CancelBtn.GetComponent<TweenPosition>().from;
		CancelBtn.GetComponent<TweenPosition>().from = new Vector3( cancelBtnTo.x, cancelBtnFrom.y, cancelBtnFrom.z );
		CancelBtn.GetComponent<TweenPosition>().to = cancelBtnTo;
	}

	public void OnCancel() {
		GameObject.Destroy( CancelBtn );
		CancelBtn = null;
	}

	/* Persistent Text Management */
	public void ShowPersistentText( string text, Color color ) {
		if ( this.PersistentText == null ) {

			// Compute where the new text will be placed
			float xPos = ActiveWidth/2f;
			float yPos = (ActiveHeight/2f) + 150f;
			float zPos = -100f;

			// Construct the text
			this.PersistentText = ServiceLocator.ResourceCache.FetchPrefabFromDisk( "FlyupText" );
			UIRoot.AddChild( this.PersistentText );
			this.PersistentText.transform.localPosition = new Vector3( xPos, yPos, zPos );
			this.PersistentText.transform.localScale = new Vector3( 0.2f, 0.2f, 0.2f );
		}

		FlyupTextBehavior fly = this.PersistentText.GetComponent<FlyupTextBehavior>();
		fly.Text.text = text;
		fly.BackupText.text = text;
		fly.Text.color = color;
		fly.BackupText.color = color;

		TweenUtil.PopIn( this.PersistentText, 0f );
	}

	public void RemovePersistentText() {
		if ( this.PersistentText != null ) {
			GameObject.Destroy( this.PersistentText );
			this.PersistentText = null;
		}
	}

	/* Flyup Text Management */
	public void ShowResourceFlyup( string resource, double quantity, float delay = 0f ) {

		if ( delay > 0f ) {
			// Re-call the function after a delay
			ServiceLocator.CoroutineEngine.SetTimeout( delay, 
				delegate() {
					this.ShowResourceFlyup( resource, quantity );
				});
			return;
		}

		if ( resource == "e_resource_coin" ) {
			ServiceLocator.UIManager.ShowFlyupTextForResource( "+"+quantity.ToString("N0"), new Color( 1f, 0.9098039f, 0.1764706f ), resource );			
			ServiceLocator.SoundManager.PlayClip( "GM_UI_Collect_Coins_02" );
		}
		else if ( resource == "e_resource_food" ) {
			ServiceLocator.UIManager.ShowFlyupTextForResource( "+"+quantity.ToString("N0"), new Color( 0.90588236f, 0.69411767f, 0f ), resource );
			ServiceLocator.SoundManager.PlayClip( "GM_UI_Collect_Food_01" );
		}
		else if ( resource == "e_resource_upgradematerials" ) {
			ServiceLocator.UIManager.ShowFlyupTextForResource( "+"+quantity.ToString("N0"), new Color( 0.16470589f, 0.8156863f, 1f ), resource );
			ServiceLocator.SoundManager.PlayClip( "GM_UI_Collect_Mine_01" );
		}
		else {
			ServiceLocator.UIManager.ShowFlyupTextForResource( "+"+quantity.ToString("N0"), new Color( 1f, 1f, 1f ), resource );
			ServiceLocator.SoundManager.PlayClip( "GM_collect_generic_item_01" );
		}
	}

	public void ShowMiniFlyupText( string text, Color color, GameObject parent, Vector3 position, float offset = 100f, float scale = 1f, EventDelegate.Callback callback = null ) {
		GameObject go = ServiceLocator.ResourceCache.FetchPrefabFromDisk( "MiniFlyupText" );
		parent.AddChild(go);
		go.transform.localPosition = position;
		go.transform.localScale = new Vector3(scale, scale, 0);

		go.GetComponent<MiniFlyupTextBehavior>().Flyup.to.y = offset;
		go.GetComponent<MiniFlyupTextBehavior>().Init(text, color, callback);
	}

	public void ShowFlyupTextForResource( string text, Color color, string resourceId, float delay = 0f ) {
		if ( delay > 0f ) {
			// Re-call the function after a delay
			ServiceLocator.CoroutineEngine.SetTimeout( delay, 
				delegate() {
					this.ShowFlyupTextForResource( text, color, resourceId );
				});
			return;
		}

		// Compute where the new text and existing texts will be placed
		float xPos = ActiveWidth/2f;
		float yPos = (ActiveHeight/2f) + 150f;
		float zPos = -100f;

		// Construct the text
		GameObject nextFlyup = ServiceLocator.ResourceCache.FetchPrefabFromDisk( "FlyupText" );
		if ( nextFlyup.HasComponent<FlyupTextBehavior>() ) {

			// Set the resource
			nextFlyup.GetComponent<FlyupTextBehavior>().LoadResource( resourceId );

			UIRoot.AddChild( nextFlyup );

			// Shift existing flyups up by the offset
			if ( Flyups.Count > 0 ) {
				foreach( GameObject flyup in Flyups ) {
					flyup.GetComponent<FlyupTextBehavior>().StartScrollUpTween();
				}
			}

			// Adjust position for new flyup
			nextFlyup.transform.localPosition = new Vector3( xPos, yPos, zPos );
			nextFlyup.transform.localScale = Vector3.one;
			nextFlyup.GetComponent<FlyupTextBehavior>().Init( this, text, color );

			// Track the new flyup
			Flyups.Add( nextFlyup );
		}
	}

	public void ShowFlyupText( string text, Color? color = null, string prefabName = "FlyupText", float delay = 0f ) {
		if ( delay > 0f ) {
			// Re-call the function after a delay
			ServiceLocator.CoroutineEngine.SetTimeout( delay, 
				delegate() {
					this.ShowFlyupText( text, color, prefabName );
				});
			return;
		}

		// Compute where the new text and existing texts will be placed
		float xPos = ActiveWidth/2f;
		float yPos = (ActiveHeight/2f) + 150f;
		float zPos = -100f;

		// Construct the text
		GameObject nextFlyup = ServiceLocator.ResourceCache.FetchPrefabFromDisk( prefabName );
		if ( nextFlyup.HasComponent<FlyupTextBehavior>() ) {

			UIRoot.AddChild( nextFlyup );

			// Shift existing flyups up by the offset
			if ( Flyups.Count > 0 ) {
				foreach( GameObject flyup in Flyups ) {
					flyup.GetComponent<FlyupTextBehavior>().StartScrollUpTween();
				}
			}

			// Adjust position for new flyup
			nextFlyup.transform.localPosition = new Vector3( xPos, yPos, zPos );
			nextFlyup.transform.localScale = Vector3.one;
			nextFlyup.GetComponent<FlyupTextBehavior>().Init( this, text, color ?? FlyupTextBehavior.DEFAULT );

			// Track the new flyup
			Flyups.Add( nextFlyup );
		}
	}

	public void CleanUpFlyup() {
		GameObject flyup = Flyups[0];
		Flyups.RemoveAt(0);
		GameObject.Destroy( flyup );
	}

	public void ClearFlyups() {
		foreach ( GameObject flyup in Flyups ) {
			GameObject.Destroy( flyup );
		}
		Flyups = new List<GameObject>();
	}

	// Places the object in the given parent's hierarchy and applies the depth via inheritance. limits to the gameboard ui layer 
	public void AddGameboardUI( GameObject parent, GameObject child ) {
		ServiceLocator.GameboardUIRoot.AddChild( child );

		var widget = child.GetComponents<UIWidget>();
		foreach( UIWidget w in widget ) {
			w.depth += (int)(parent.transform.position.z * -1);
		}
	}

	// Flyups that are above gameboard objects
	public void ShowGameboardFlyup( GameObject gameboardObject, string text, Color color, int offset = 50 ) {
		GameObject nextFlyup = ServiceLocator.ResourceCache.FetchPrefabFromDisk( "GameboardFlyupText" );
		if ( nextFlyup.HasComponent<FlyupTextBehavior>() ) {
			AddGameboardUI ( gameboardObject, nextFlyup );

			if ( gameboardObject.GetComponent<Renderer>() != null ) {
				nextFlyup.transform.localPosition = (gameboardObject.transform.position + new Vector3( 0f,gameboardObject.GetComponent<Renderer>().bounds.size.y/2f+offset,0f ) );
			}
			else {
				nextFlyup.transform.localPosition = (gameboardObject.transform.position + new Vector3( 0f,offset,0f ) );
			}

			nextFlyup.transform.localScale = new Vector3( 2f, 2f, 1f );
			nextFlyup.GetComponent<FlyupTextBehavior>().Init( this, text, color,true );

			// Track the new flyup
			GameboardFlyups.Add( nextFlyup );
		}
	}

	public void CleanUpGameboardFlyup() {
		GameObject flyup = GameboardFlyups[0];
		GameboardFlyups.RemoveAt(0);
		GameObject.Destroy( flyup );
	}

	/* Popup Cancel Behavior */
	private void CancelInteraction( PopupBehavior popup ) {
		if ( Popups.Count == 1 ) {
			// Inform the scene that a popup has been opened so it can cancel touch interactions
			MapScene scene = ServiceLocator.SceneManager.GetActiveScene() as MapScene;
			if ( scene != null ) {
				scene.OnUIOpened( popup.RefocusOnBuilding );
			}
		}
	}

	public RenderTexture RenderToTexture( Camera cam, int width, int height ) {
		// Fetch existing texture
		RenderTexture renderTexture = null;
		if ( this.LiveTextures.ContainsKey( cam ) ) {
			// Fetch it from the dictionary - it could be null
			RenderTexture existingTexture = this.LiveTextures[cam];

			if ( existingTexture != null ) {
				// Check if it's a match
				if ( existingTexture.width == width && existingTexture.height == height ) {
					renderTexture = existingTexture;

					// Re-use it
					renderTexture.DiscardContents();
					renderTexture.Release();
				}
				else {
					existingTexture.Release();
					UnityEngine.Object.Destroy( existingTexture );
					this.LiveTextures[cam] = null;
				}
			}
		}

		if ( renderTexture == null ) {
			renderTexture = new RenderTexture( width, height, 1 /* z depth */, RenderTextureFormat.Default, RenderTextureReadWrite.Default );
			renderTexture.hideFlags = HideFlags.HideAndDontSave;
			renderTexture.autoGenerateMips = false;
			#if UNITY_STANDALONE_WIN || UNITY_EDITOR_WIN || UNITY_METRO
			renderTexture.format = RenderTextureFormat.ARGB32;
			#endif

			renderTexture.filterMode = FilterMode.Trilinear;
			renderTexture.anisoLevel = 4;

			// Track it so we can reclaim on reposition
			this.LiveTextures[cam] = renderTexture;
		}

		cam.targetTexture = renderTexture;

		tk2dCamera tkcam = cam.GetComponent<tk2dCamera>();
		if ( tkcam != null ) {
			tkcam.UpdateCameraMatrix();
		}

		// Avoid wasting invocations when we're not rendering because the application isn't in view
		if ( renderTexture != null ) {
			cam.Render();
		}

		return renderTexture;
	}

	public void ClearRenderTexture( Camera cam ) {
		if ( this.LiveTextures.ContainsKey( cam ) ) {
			RenderTexture renderTexture = this.LiveTextures[cam];

			if ( renderTexture != null ) {
				renderTexture.DiscardContents();
				renderTexture.Release();
			}
		}

		tk2dCamera tkcam = cam.GetComponent<tk2dCamera>();
		if ( tkcam != null ) {
			tkcam.UpdateCameraMatrix();
		}

		cam.targetTexture = null;
	}

	// Since we're talking... let's talk about popup behaviors
	private void ShowUnderlay( PopupBehavior popup ) {
		if ( popup.ShowUnderlay ) {
			Underlay underlay = this.Underlay.GetComponent<Underlay>();
			underlay.Show( popup, false );

			if ( ServiceLocator.Chat is PubChatManager && ( (PubChatManager)ServiceLocator.Chat ).ChatView != null ) {
				( (PubChatManager)ServiceLocator.Chat ).ChatView.LowerDepth();
			}
		}
		else {
			this.OnUnderlayReady( popup );
		}
	}

	public void RemoveUnderlay() {
		Underlay underlay = this.Underlay.GetComponent<Underlay>();
		underlay.Hide();
	}

	/* Public Popup API */
	public T OpenPopupImmediate<T>( string prefabName, bool modal = true, bool hideHUD = false ) where T : PopupBehavior {
		GameLog.SessionLog( "Display Popup (Immediate) "+prefabName );

		GameObject popup = ServiceLocator.ResourceCache.FetchPrefabFromDisk( prefabName );
		if ( popup.HasComponent<T>() ) {
			// Hide the HUD
			if ( TownHUD != null && hideHUD ) {
				TownHUD.HideHud(false);
			}

			// Hide the flyouts
			ServiceLocator.UIManager.RetractFlyouts();

			// Track the next popup object for closing later
			popup.GetComponent<T>().OpenImmediate = true;
			popup.GetComponent<T>().HideHUD = hideHUD;
			Popups.Add( popup );

			// Prepare a new popup - position, modal interceptor, etc
			HandleInitialPopupSetup( popup, modal, popup.GetComponent<T>() );

			return popup.GetComponent<T>();
		}
		else {
			UnityEngine.Object.Destroy( popup );
			return null;
		}
	}

	public T QueuePopup<T>( string prefabName, bool modal = true, bool hideHUD = false, int placeInQueue = -1) where T : PopupBehavior {
		GameObject popup = ServiceLocator.ResourceCache.FetchPrefabFromDisk( prefabName );
		if ( popup.HasComponent<T>() ) {
			// Track the next popup object for opening or closing later
			popup.GetComponent<T>().OpenImmediate = false;
			popup.GetComponent<T>().HideHUD = hideHUD;

			if ( Popups.Count == 0 ) {
				GameLog.SessionLog( "Displaying Popup (Queued) "+prefabName );

				// We can show it immediately - no popup to blur
				Popups.Add( popup );
				popup.GetComponent<T>().OpenImmediate = true;

				// Hide the HUD
				if ( TownHUD != null && hideHUD ) {
					TownHUD.HideHud(false);
				}

				// Hide the flyouts
				ServiceLocator.UIManager.RetractFlyouts();
			}
			else if ( placeInQueue >= 0 ) {
				GameLog.SessionLog( "Queued Popup "+prefabName );
				PendingPopupQueue.Insert(placeInQueue, popup);
			}
			else {
				GameLog.SessionLog( "Queued Popup "+prefabName );
				PendingPopupQueue.Add( popup );
			}

			// Prepare a new popup - position, modal interceptor, etc
			HandleInitialPopupSetup( popup, modal, popup.GetComponent<T>() );

			return popup.GetComponent<T>();
		}
		else {
			UnityEngine.Object.Destroy( popup );
			return null;
		}
	}

	public void AddHUDElement( GameObject go ) {
		ServiceLocator.HUDUIRoot.AddChild( go );
		go.transform.localScale = Vector3.one;
		go.transform.localPosition = Vector3.zero;

		ServiceLocator.UIHookManager.PumpScriptedUI();
	}

	/* Popup Show / Hide */
	private void HandleInitialPopupSetup( GameObject popup, bool modal, PopupBehavior targetBehavior ) {

		// Adds the popup to the set
		UIRoot.AddChild( popup );

		// Apply the root scaling ( it doesn't apply automatically )
		popup.transform.localPosition = new Vector3(
			popup.transform.localPosition.x*UIRoot.transform.localScale.x,
			popup.transform.localPosition.y*UIRoot.transform.localScale.y,
			popup.transform.localPosition.z*UIRoot.transform.localScale.z );

		popup.transform.localScale = Vector3.one;

		// Apply the modal interceptor
		if ( modal ) {
			GameObject modalInterceptor = ServiceLocator.ResourceCache.FetchPrefabFromDisk( "ClickInterceptor" );

			if ( !targetBehavior.IsLockedPopup() ) {
				EventDelegate dele = new EventDelegate();
				dele.target = targetBehavior;
				dele.methodName = "OnInterceptorClick";
				UIButton button = modalInterceptor.GetComponent<UIButton>();
				button.onClick.Add( dele );
			}

			popup.AddChild( modalInterceptor );
			modalInterceptor.GetComponent<UIWidget>().depth = -25; // Just a couple under the popup
			modalInterceptor.transform.localPosition = new Vector3( 0, 0, 4f );
			modalInterceptor.transform.localScale = Vector3.one;
		}
	}

	/* Popup Feedback Lifecycle */
	public void OnPopupReady( PopupBehavior popup ) {
		if ( popup.Initialized ) {
			// Prevent duplicate attempts to show the same popup
			return;
		}

		popup.Initialized = true;

		// The popup is ready to recieve events
		if ( popup.OpenImmediate ) {
			ShowUnderlay( popup );
			CancelInteraction( popup );
			DisableMapInteraction();
			DepthSortPopups();
		}
		else {
			popup.gameObject.SetActive( false );
		}
	}

	public void OnUnderlayReady( PopupBehavior popup ) {
		// Gate opening till the underlay is fully enabled
		popup.gameObject.SetActive( true );
		popup.PlayOpenAnim();
	}

	public void OnUnderlayCleared() {
		if ( ServiceLocator.Chat is PubChatManager && ( (PubChatManager)ServiceLocator.Chat ).ChatView != null ) {
			( (PubChatManager)ServiceLocator.Chat ).ChatView.RaiseDepth();
		}
	}

	public void OnPopupOpen( PopupBehavior popup ) {
		// Refresh any pending handlers
		ServiceLocator.UIHookManager.PumpScriptedUI();
	}

	/* Public Interface */
	public void SyncPopup() {
		if ( CurrentPopup != null ) {
			CurrentPopup.SyncPopup();
		}
	}
	public void CloseCurrentPopup() {
		if ( CurrentPopup != null ) {
			CurrentPopup.Close();
		}
	}
	public void ClosePopup( PopupBehavior popup, bool sceneCallback ) {
		this.ClosePopup( popup.gameObject, sceneCallback );
	}

	// Ugh, ok - This is used by certain "free" purchases like arena gem reward upon start
	public void ConfirmPremiumPurchase(string titleText, string bodyText, int amount, MonoBehaviour callbackTarget, string callbackMessage) {
		RushPopup gemPopup = ServiceLocator.UIManager.OpenPopupImmediate<RushPopup>( "RushPopup", true, false );
		gemPopup.Setup( titleText, bodyText, "OK", callbackTarget, callbackMessage, -1, null, amount, false );
	}

	/* Private Management */
	public void ClosePopup( GameObject popup, bool sceneCallback ) {
		if ( popup.GetComponent<PopupBehavior>().StartedClose ) {
			return;
		}

		GameLog.SessionLog( "Closed Popup "+popup.name );

		if ( Popups.Contains( popup ) ) {
			popup.GetComponent<PopupBehavior>().PlayCloseAnim();
		}
	}

	public void CloseAllPopups(bool playCloseAnim = true) {
		// Clear ALL queued popups
		foreach( GameObject pending in this.PendingPopupQueue ) {
			GameObject.Destroy( pending );
		}
		this.PendingPopupQueue = new List<GameObject>();

		// Loop through popups in reverse to close back to front
		List<GameObject> popupsToClose = new List<GameObject>();
		foreach( GameObject popup in Popups ) {
			popupsToClose.Add( popup );
		}
		popupsToClose.Reverse();
		foreach( GameObject popup in popupsToClose ) {
			if( !playCloseAnim ) {
				popup.GetComponent<PopupBehavior>().PlayTweenOnClose = false;
			}

			popup.GetComponent<PopupBehavior>().Close();
		}
		this.Conversations = new List<ConversationStateObject>();
		
		this.RetractFlyouts();
	}

	/* Cleanup */
	public void QueueSceneChange( bool showSearchBar = false ) {
		MapScene scene = ServiceLocator.SceneManager.GetActiveScene() as MapScene;
		if ( scene != null ) {
			scene.OnQueueSceneChange();
		}

		// Block the action while we show the loading screen to prevent shenanigans
		ServiceLocator.LoadingScreen.BeginShow( null, true, true, false, true, showSearchBar );

		// Disable the hud
		if ( this.TownHUD != null ) {
			this.TownHUD.HideHud(false);
			this.TownHUD.BlockShow = true;
		}

		// Close any remaining popups
		this.CloseAllPopups();
	}

	public void CancelSceneChange() {
		ServiceLocator.LoadingScreen.BeginHide();

		if ( this.TownHUD != null ) {
			this.TownHUD.BlockShow = false;
			this.TownHUD.ShowHud();	
		}

		MapScene scene = ServiceLocator.SceneManager.GetActiveScene() as MapScene;
		if ( scene != null ) {
			scene.OnCancelSceneChange();
		}
	}

	public void CleanupPopup( GameObject popup, bool sceneCallback ) {
		if ( Popups.Contains( popup ) ) {
			// Remove the popup from the set
			Popups.Remove( popup );

			foreach ( GameObject currentPopup in Popups ) {
				PopupBehavior popupBhv = currentPopup.GetComponent<PopupBehavior>();
				if ( popupBhv != null ) {
					popupBhv.OnAnotherPopupClosed();
				}
			}

			// If all popups are closed, close the underlay
			GameObject nextPopup = null;
			if ( Popups.Count == 0 && PendingPopupQueue.Count > 0 ) {
				// Fetch the next popup and add it
				nextPopup = PendingPopupQueue[0];
				GameLog.SessionLog( "Displaying Next Popup "+nextPopup.name );

				// Re-disable the HUD
				if ( this.TownHUD != null ) {
					if ( nextPopup.GetComponent<PopupBehavior>().HideHUD ) {
						this.TownHUD.HideHud(false);
					}
					else {
						ServiceLocator.UIManager.RetractFlyouts();
						this.TownHUD.ShowHud();
					}
				}

				DisableMapInteraction();

				Popups.Add( nextPopup );
				nextPopup.SetActive( true );
				ShowUnderlay( nextPopup.GetComponent<PopupBehavior>() );

				PendingPopupQueue.RemoveAt(0);

				// Fix the depth of the new popup
				DepthSortPopups();
			}

			ServiceLocator.UIHookManager.PumpScriptedUI();

			// Pump the event handler of a close operation
			ServiceLocator.UIHookManager.TryEndOnUIClose( popup, 0f );

			GameObject.Destroy( popup );

			// Reenable interaction on the scene
			if ( nextPopup == null ) {
				if ( Popups.Count == 0 && PendingPopupQueue.Count == 0 ) {
					EnableHUD();
					RemoveUnderlay();

					// the game is finally not locked, let the scene know
					MapScene scene = ServiceLocator.SceneManager.GetActiveScene() as MapScene;
					if ( scene != null && !ServiceLocator.SceneManager.IsSceneTransitioning && !ServiceLocator.LoadingScreen.IsShown ) {
						scene.OnUIClosed( sceneCallback );
					}
				}
				else {
					DisableMapInteraction();
					DepthSortPopups();
				}
			}
		}
	}

	public bool IsQuestDetailsNext() {
		if ( PendingPopupQueue.Count > 0 ) {
			return PendingPopupQueue[0].GetComponent<PopupBehavior>() is QuestDetailsPopup;
		}
		else if ( this.Popups.Count > 0 ) {
			return this.CurrentPopup is QuestDetailsPopup;
		}
		return false;
	}

	public bool IsPopupTypeNext( Type p ) {
		if ( PendingPopupQueue.Count > 0 ) {
			return PendingPopupQueue[0].GetComponent<PopupBehavior>().GetType() == p;
		}
		else if ( this.Popups.Count > 0 ) {
			return ((System.Object)this.CurrentPopup).GetType() == p;
		}
		return false;
	}

	public void FlushPopup( GameObject popup ) {
		if ( Popups.Contains( popup ) ) {
			Popups.Remove( popup );
		}
	}

	/* HUD Control */
	protected void EnableHUD() {
		foreach( GameObject elem in HUDElements ) {
			elem.SetActive(true);
		}

		if ( this.TownHUD != null ) {
			this.TownHUD.ShowHud();	
		}
	}

	protected void DisableHUD() {
		foreach( GameObject elem in HUDElements ) {
			elem.SetActive(false);
		}
	}

	/* Exposed HUD Control */
	public void ShowHUD() {
		if ( this.TownHUD != null ) {
			this.TownHUD.ShowHud();	
		}
	}

	public void HideHUD() {
		if ( this.TownHUD != null ) {
			this.TownHUD.HideHud(false);
		}
	}

	public void DisableHudInteraction() {
		if ( this.TownHUD != null ) {
			this.TownHUD.DisableHudInteraction();
		}
	}

	public void EnableHUDInteraction() {
		if ( this.TownHUD != null ) {
			this.TownHUD.EnableHUDInteraction();
		}
	}

	public void DisableMapInteraction() {
		MapScene scene = ServiceLocator.SceneManager.GetActiveScene() as MapScene;
		if ( scene != null ) {
			scene.DisableAllTouchInteractions();
			scene.DisableAllFixtureInteractions();
		}
	}

	public void EnableMapInteraction() {
		MapScene scene = ServiceLocator.SceneManager.GetActiveScene() as MapScene;
		if ( scene != null ) {
			scene.EnableAllTouchInteractions();
			scene.EnableAllFixtureInteractions();
		}
	}

	// Private HUD Control
	protected void DepthSortPopups() {
		int currentDepth = 0;

		// Adjust depth through ngui
		for( int i = 0; i < Popups.Count; i++ ) {
			GameObject popup = Popups[i];
			PopupBehavior popupBehavior = popup.GetComponent<PopupBehavior>();

			if ( popupBehavior.Initialized ) {
				NGUITools.AdjustDepth( popup, (int)((i+1)*POPUP_DEPTH_OFFSET)-popupBehavior.Depth );
				popupBehavior.Depth = (int)((i+1)*POPUP_DEPTH_OFFSET);

				// Track depth for underlay
				if ( popupBehavior.AdjustUnderlay ) {
					currentDepth = popupBehavior.Depth;

					// Move the underlay
					Underlay underlay = this.Underlay.GetComponent<Underlay>();
					underlay.DepthSortSync();
				}
			}
		}

		this.Underlay.GetComponent<Underlay>().SpritePanel.depth = currentDepth-1;
	}

	// Some interesting cross-popup flows
	public bool ExchangeCurrency( string currencyDesired, int amountDesired, MonoBehaviour target, string SuccessCallback ) {
		bool wasLaunched = false;

		CurrencyExchangeOffer viableExchange = ServiceLocator.CurrencyExchange.GetBestAvailableExchange( currencyDesired, amountDesired );
		if ( viableExchange != null ) {
			wasLaunched = true;

			CurrencyExchangePopupBehaviour currencyExchangePopup = ServiceLocator.UIManager.OpenPopupImmediate<CurrencyExchangePopupBehaviour>( "CurrencyExchangePopup", true, false );
			EventDelegate dele = new EventDelegate();
			dele.target = target;
			dele.methodName = SuccessCallback;
			currencyExchangePopup.Init( viableExchange, dele );
		}

		return wasLaunched;
	}

	public OutOfResourcePopupBehavior ShowOutOfResource( Dictionary<string,int> Deltas, string source, string sourceId, MonoBehaviour target, string SuccessCallback, string FailCallback = null, bool withBuilder = false) {
		EventDelegate SuccessDel = new EventDelegate();
		SuccessDel.target = target;
		SuccessDel.methodName = SuccessCallback;

		EventDelegate FailDel = new EventDelegate();
		FailDel.target = target;
		FailDel.methodName = FailCallback;

		return ShowOutOfResource(Deltas, source, sourceId, SuccessDel, FailDel, withBuilder);
	}

	public OutOfResourcePopupBehavior ShowOutOfResource( Dictionary<string,int> Deltas, string source, string sourceId, EventDelegate SuccessDel, EventDelegate FailDel = null, bool withBuilder = false ) {
		bool PremiumHandled = false;
		foreach( KeyValuePair<string,int> kvp in Deltas ) {
			if ( kvp.Value > 0 ) {
				if ( ( kvp.Key == "e_resource_premium" || ServiceLocator.PremiumCurrencyManager.GetGemCostForResource( kvp.Key, kvp.Value, false ) > 0) ) {
					PremiumHandled = true;
					if ( kvp.Key == "e_resource_premium" ) {
						OutOfPremiumPopup gemPopup = ServiceLocator.UIManager.OpenPopupImmediate<OutOfPremiumPopup>( "OutOfPremiumPopup", true, false );
						gemPopup.Setup( JB.Loc("oor_pop_header"), JB.Loc("oor_pop_body"), JB.Loc("oor_pop_button"), null, null, false );
					}
					else {
						if (withBuilder && GameState.Player.GetResourceValue("e_resource_builders") < GameState.Player.GetResourceCapacity("e_resource_builders")) {
							// builder allocation - builder based upsell for lack of resources (currently only health and training)
							UpsellOORPopup upsellOORPopup = ServiceLocator.UIManager.OpenPopupImmediate<UpsellOORPopup>( "UpsellOORPopup", true, false );
							upsellOORPopup.InitMultiple(Deltas, source, sourceId, SuccessDel, FailDel, withBuilder);
							return upsellOORPopup;
						} else if (source == "training" && Deltas.ContainsKey("e_resource_upgradematerials")) {
							// in the case of refilling UM we want to present the upsell for full refill window
							UpsellFullRefillPopup upsellFullRefillPopup = ServiceLocator.UIManager.OpenPopupImmediate<UpsellFullRefillPopup>( "UpsellFullRefillPopup", true, false );
							upsellFullRefillPopup.InitMultiple(Deltas, source, sourceId, SuccessDel, FailDel, withBuilder);
							return upsellFullRefillPopup;
						} else {
							OutOfResourcePopupBehavior outOfResourcePopup = ServiceLocator.UIManager.OpenPopupImmediate<OutOfResourcePopupBehavior>( "OutOfResourcePopup", true, false );
							outOfResourcePopup.InitMultiple(Deltas, source, sourceId, SuccessDel, FailDel, withBuilder);
							return outOfResourcePopup;
						}
					}
					break;
				}
			}
		}

		// Display resource message
		if ( !PremiumHandled ) {
			foreach( KeyValuePair<string,int> kvp in Deltas ) {
				if ( kvp.Value > 0 ) {
					this.ShowFlyupText( JB.LocWithParams("oor_header","Resources", Hash.Create ( "resourceName", JB.Loc( kvp.Key, "Resources" ) ) ), FlyupTextBehavior.ERROR );
					break;
				}
			}
		}

		return null;
	}

	/** Conversation **/
	public void ParseTriggersForConversation( string etId, TriggerData[] triggers ) {

		// Make sure we haven't already been added to our conversations list
		foreach( ConversationStateObject c in this.Conversations ) {
			if ( c.ETID == etId ) {
				return;
			}
		}

		// Reset our total length calc var
		ConversationStateObject foundConversation = new ConversationStateObject();
		foundConversation.Init( etId );

		for( int i = 0; i < triggers.Length; ++i ) {
			TriggerData t = triggers[i];

			switch ( t.ActionType ) {
				case "DescribeDialogBox":
					++foundConversation.Length;
					break;
				case "NarratorLeftDialogBox":
					if ( foundConversation.LeftSpeaker == null) {
						foundConversation.LeftSpeaker = t.ActionSpeaker;
					}
					++foundConversation.Length;
					break;
				case "NarratorRightDialogBox":
				case "DecisionPoint":
					if ( foundConversation.RightSpeaker == null) {
						foundConversation.RightSpeaker = t.ActionSpeaker;
					}
					++foundConversation.Length;
					break;
			}
		}

		if ( foundConversation.Length > 0 ) {
			this.Conversations.Add( foundConversation );
		}
	}

	public GameObject CheckHudHit( Vector2 screenPos ) {
		Ray r = ServiceLocator.HUDCamera.GetComponent<Camera>().ScreenPointToRay( screenPos );
		RaycastHit rh;

		if ( Physics.Raycast( r, out rh, float.MaxValue ) ) {
		   return rh.collider.gameObject;
		}

		return null;
	}
}
