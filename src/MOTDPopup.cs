/*
 * Pages through a list of daily messages. Setup builds one pip per message, records an impression
 * on each and renders the first. Pips and the left/right buttons change CurrentIndex and call
 * RenderMessage, which refreshes the pagers, text, glow, timer, posted date and banner. Banners
 * are downloaded once per entity id by a coroutine on the main game object and cached in
 * BannerMapping. A banner is attached only if its message is still current when the download
 * finishes. The action button runs the current message's action and then closes.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


public class MOTDPopup : PopupBehavior
	{
		public UILabel Header;
		public UILabel BodyText;
		public GameObject ImageAnchorGO;
		public UISprite Glow;

		public GameObject LeftButtonGO;
		public GameObject RightButtonGO;
		public GameObject NavRoot;
		public UIGrid TextGrid;
		public UIPanel ScrollPanel;
		public UILabel ButtonText;
		public UILabel PostedOnLabel;
		public UILabel TimerLabel;

		//Store the loaded textures
		Dictionary<string, UnityEngine.Texture> BannerMapping = new Dictionary<string, Texture>();

		protected int CurrentIndex;
		protected List<DailyMessageComponent> AllMessages;
		protected DailyMessageComponent CurrentMessage;
		protected UnityEngine.GameObject LoadedImage;

		protected GameObject[] pips;

		/// <summary>
		/// messages must be non-empty, since the first element is rendered directly; CurrentIndex
		/// starts at its default of 0 to match.
		/// </summary>
		public void Setup(List<DailyMessageComponent> messages)
		{
			AllMessages = messages;
			SetupPips();
			CurrentMessage = messages[0];
			RenderMessage(CurrentMessage);
			ServiceLocator.UIManager.OnPopupReady(this);

			foreach(DailyMessageComponent msgSet in messages)
			{
				msgSet.RecordImpression();
			}

			// Opening the popup counts as seeing every message, so both counters reset.
			GameState.NumberOfAutoPopMOTDs = 0;
			GameState.NumberOfUnseenMOTDs = 0;
		}

		public void SetupPips()
		{
			const float pipSize = 18;
			const float pipGap = 15;
			const float pipAndGap = pipSize + pipGap;
			
			// Pips are 18 wide with 15-unit gaps. For 3 messages the row is 3*33-15 = 84 wide and
			// starts at -42+9 = -33, giving pips at -33, 0 and 33, centred on NavRoot.
			float navigatorWidth = AllMessages.Count == 1 ? pipSize : (pipAndGap * AllMessages.Count) - pipGap;
			float pipStartX = AllMessages.Count == 1 ? 0 : -navigatorWidth/2 + pipSize/2; 
			
			pips = new GameObject[AllMessages.Count];
			
			for(int i=0; i<AllMessages.Count; ++i)
			{
				GameObject newPipGO = ServiceLocator.ResourceCache.FetchPrefabFromDisk("MOTDPip");
				newPipGO.name = "pip_" + i;
				NavRoot.AddChild(newPipGO);
				newPipGO.transform.localPosition = new Vector3(pipStartX + pipAndGap*i, 0, 0);
				newPipGO.transform.localScale = Vector3.one;
				pips[i] = newPipGO;
				
				//button callback stuffs
				newPipGO.GetComponent<UIButton>().onClick.Add(GetPipClickDelegate(i));
			}
			
			//position buttons
			LeftButtonGO.transform.localPosition = pips[0].transform.localPosition - new Vector3(45,0,0);
			// Mirrors the left button: 45 units beyond the last pip.
			RightButtonGO.transform.localPosition = pips[pips.Length-1].transform.localPosition + new Vector3(45,0,0);
		}
		
		public EventDelegate GetPipClickDelegate(int index)
		{
			// Capturing the method parameter gives each pip its own index; a lambda written
			// directly in the for loop would capture the single shared loop variable.
			return new EventDelegate(()=>OnPipClick(index));
		}
		
		public void OnPipClick(int index)
		{
			CurrentIndex = index;
			CurrentMessage = AllMessages[CurrentIndex];
			RenderMessage(CurrentMessage);
		}
		
		public void UpdatePips()
		{
			for(int i=0; i<AllMessages.Count; ++i)
			{
				// Only the current page's pip has its first child active.
				pips[i].transform.GetChild(0).gameObject.SetActive(i == CurrentIndex);
			}
		}
	
		public void UpdatePagers()
		{
			LeftButtonGO.GetComponent<UIButton>().isEnabled = CurrentIndex > 0;
			RightButtonGO.GetComponent<UIButton>().isEnabled = CurrentIndex < AllMessages.Count-1;
		}

		public void OnPreviousMessageClicked()
		{
			// The enabled state set by UpdatePagers serves as the bounds check, so the index never
			// drops below 0 or passes the last message.
			if(!LeftButtonGO.GetComponent<UIButton>().isEnabled) return;
			CurrentIndex--;
			CurrentMessage = AllMessages[CurrentIndex];
			RenderMessage(CurrentMessage);
		}

		public void OnNextMessageClicked()
		{
			if(!RightButtonGO.GetComponent<UIButton>().isEnabled) return;
			CurrentIndex++;
			CurrentMessage = AllMessages[CurrentIndex];
			RenderMessage(CurrentMessage);
		}

		//This sucks, but we don't have time to make a more generalized solution.
		public void OnActionClicked()
		{
			string action = CurrentMessage.Action;
			string actionParam = CurrentMessage.ActionParameter;
			// An unrecognised action does nothing except close the popup.
			switch(action)
			{
				case "Shop":
					ServiceLocator.UIManager.TownHUD.OnOpenShop();
					break;
				case "Build":
					ServiceLocator.UIManager.TownHUD.OnOpenBuild();
					break;
				case "IAP":
					ServiceLocator.UIManager.TownHUD.OnOpenIap();
					break;
				case "ExternalLink":
					//actively HURTS the user's feelings when the pop up 
					//says they're going to leave the app and then nothing happens
					Application.OpenURL(actionParam);
					// In the editor, a popup repeats the URL so the action is visible there.
					if(GameConstants.isEditor)
					{
						OneButtonPopup popup = ServiceLocator.UIManager.OpenPopupImmediate<OneButtonPopup>("DefaultNoXPopup");
						popup.Setup("External Link",actionParam,"OK",null);
					}
					break;
			}

			Close();
		}

		public void RenderMessage(DailyMessageComponent msgComponent)
		{
			// The previous banner is removed first, so a message whose Asset is "none" shows no
			// image.
			if(LoadedImage != null)
			{
				Destroy(LoadedImage);
			}

			string entityID = msgComponent.GetEntityTemplateId();


			// These read CurrentIndex, so callers must set it before rendering.
			UpdatePagers();
			UpdatePips();
			Header.text = msgComponent.Title.ApplyMacros();
			BodyText.text = msgComponent.BodyText.ApplyMacros();
			ButtonText.text = msgComponent.ButtonText.ApplyMacros();

			// Named schemes keep the glow's current alpha. "Clear" makes it fully transparent, and
			// an unknown name leaves the previous message's colour.
			switch (msgComponent.ColorScheme)
			{
				case "Blue":
					Glow.color = new Color (0/255f, 81/255f, 1, Glow.color.a); break;
				case "Red":
					Glow.color = new Color (1, 111/255f, 0/255f, Glow.color.a); break;
				case "Purple":
					Glow.color = new Color (241/255f, 0/255f, 1, Glow.color.a); break;
				case "Yellow":
					Glow.color = new Color (1.0f, 0.68235296f, 0, Glow.color.a); break;
				case "Green":
					Glow.color = new Color (0, 1, 97/255f, Glow.color.a); break;
				case "Clear":
					Glow.color = new Color (0f, 0f, 0f, 0); break;
				default:
					break;
			}
			if (msgComponent.ShowExpiresTime)
			{
				TimerLabel.gameObject.SetActive(true);
				UpdateExpiresTime();
			}
			else
			{
				TimerLabel.gameObject.SetActive(false);
			}

			// StartTime is read as seconds since the Unix epoch in UTC, then shown as a date in
			// the device's local time.
			var daystr = new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);
			daystr = daystr.AddSeconds(System.Convert.ToInt32(msgComponent.StartTime)).ToLocalTime();
			PostedOnLabel.text = "Posted On: " + daystr.ToShortDateString();

			ScrollPanel.gameObject.GetComponent<UIScrollView>().disableDragIfFits = true;
			// Dragging stays disabled while the content fits. Body text taller than 250 always
			// enables it, and the grid cell is resized to the text height.
			if(BodyText.height > 250)
				ScrollPanel.gameObject.GetComponent<UIScrollView>().disableDragIfFits = false;
			TextGrid.cellHeight = BodyText.height;
			TextGrid.Reposition();

			if(msgComponent.Asset != "none")
			{
			if(BannerMapping.ContainsKey(entityID) && BannerMapping[entityID] != null)
			{
				LoadTextureIntoImage();
			}
			else
			{
				ServiceLocator.MainGame.StartCoroutine(SetupBanner(msgComponent.Asset,entityID));
			}
		  }
		}


		/// <summary>
		/// The coroutine runs on the main game object, so it keeps going even if this popup is
		/// destroyed; LoadTextureIntoImage handles that case.
		/// </summary>
		IEnumerator SetupBanner(string asset, string id)
		{
			WWW www = new WWW(GameConstants.BASE_STATIC_URL + "assets/motd/" + asset);
			yield return www;
			BannerMapping[id] = www.texture;
			BannerMapping[id].wrapMode = TextureWrapMode.Clamp;
			//If this is the banner still being shown
			if(CurrentMessage.GetEntityTemplateId() == id)
			{
				LoadTextureIntoImage();
			}
		}

		protected void LoadTextureIntoImage()
		{
			// If the popup was destroyed during a download, Unity's == reports null. The cached
			// textures are then unloaded and the cache emptied instead of building an image.
			if (this == null) 
			{
				foreach (KeyValuePair<string, Texture> kvb in BannerMapping) {
					Resources.UnloadAsset (kvb.Value);
				}
				BannerMapping = new Dictionary<string, Texture> ();
				return;
			}
			Texture tex = BannerMapping[CurrentMessage.GetEntityTemplateId()];
			if(LoadedImage != null) Destroy(LoadedImage);
			LoadedImage = new GameObject("Splash Image");
			UITexture ut = LoadedImage.AddComponent<UITexture>();
			ut.mainTexture = tex;
			ut.depth = 10;
			ImageAnchorGO.AddChild(LoadedImage);
			LoadedImage.transform.localPosition = Vector3.zero;
			LoadedImage.transform.localScale = Vector3.one;
		}

		public void UpdateExpiresTime()
		{
			// EndTime is in seconds and gameTime is divided by 1000, so gameTime is treated as
			// milliseconds.
			TimerLabel.text = "Expires: " + Util.FormatTime(CurrentMessage.EndTime - ServiceLocator.time.gameTime/1000d, true, false);
		}

		/// <summary>
		/// Unloads every cached banner and empties the cache; the popup's own Unity object is left
		/// as it is.
		/// </summary>
		public void Destroy()
		{
			foreach (KeyValuePair<string, Texture> kvb in BannerMapping) {
				Resources.UnloadAsset (kvb.Value);
			}
			BannerMapping = new Dictionary<string, Texture> ();
		}

		public void Update()
		{
			// Refreshes the countdown every frame while the current message shows an expiry time.
			if (CurrentMessage != null && CurrentMessage.ShowExpiresTime) {
				UpdateExpiresTime();
			}
		}


	//the MOTD does not close on ESC
	public override void HandleEscapeIntent()
	{

	}
}
