/*
 * Shows the outcome of a shop purchase. Setup reads the shop component and the purchased items and
 * heroes from a parameter dictionary, fills a fixed row of slots and hides everything. Item icons
 * load asynchronously through the resource cache, and LoadedIcons counts the loads still pending.
 * OnUpdate runs every frame and fires the optional callback once, after items and heroes are
 * processed and no loads remain. Once IsClearedToDisplay is set, it reveals one slot per PumpQueue
 * step and then shows the buttons. A click during the reveal skips to the final state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ShopResultsPopup : PopupBehavior {

	public UILabel SuccessLabel;
	public GameObject[] PurchaseItemsGO;
	public UILabel[] QuantityLabels;
	public UILabel[] PurchaseItemsLabels;
	public UIButton CloseButton;
	public UILabel CloseButtonTxt;
	public UIButton OpenAnotherButton;
	public UILabel OpenAnotherTxt;
	public UILabel CostTxt;
	public UILabel[] ExtraFieldsTxt;
	public GameObject CostRoot;
	public GameObject BottomRoot;
	public GameObject CostIconRoot;

	/// <summary>
	/// Maps a slot index in PurchaseItemsGO to the icon or hero chiclet placed there. The reveal
	/// and skip loops read keys 0 to Count-1, and slots are filled from index 0 upward.
	/// </summary>
	public Dictionary<int, GameObject> icons = new Dictionary<int, GameObject>();

	protected bool autoShow;
	protected PumpQueue pump;
	public ShopComponent sc;
	public Dictionary<string, int> PurchasedItems;
	public List<Dictionary<string, int>> PurchasedItemsRaw;
	public Dictionary<string, EntityPersistentData> PurchasedHeroes;
	public IShopItemEntry caller;
	/// <summary>
	/// Counts item icon loads that have started but whose load callback has not yet finished;
	/// OnUpdate waits for this to reach zero.
	/// </summary>
	public int LoadedIcons;
	public bool AllItemsProcessed;
	public bool AllHeroesProcessed;
	public int expectedItems;
	/// <summary>
	/// Next free slot, shared by items and heroes, so heroes take the slots after the items.
	/// </summary>
	public int currentItemsCount;
	public EventDelegate eDel;
	/// <summary>
	/// Set by CompleteInit or by the auto-show path; OnUpdate consumes it once to start the reveal.
	/// </summary>
	public bool IsClearedToDisplay;
	/// <summary>
	/// Makes sure the completion callback and the auto-show run only once.
	/// </summary>
	public bool IsFirst = true;

	/* Interface Methods */
	public virtual void Setup(IShopItemEntry parent, Dictionary<string, object> shopParams = null, string callback = null, MonoBehaviour callBackTarget = null)
	{
		UseStandardAnimations = false;
		RefocusOnBuilding = false;
		caller = parent;
		autoShow = autoShow;
		// An explicit callBackTarget wins over the parent; without a callback name eDel stays null
		// and no callback fires.
		if(callBackTarget != null && callback != null){
			eDel = new EventDelegate();
			eDel.target = callBackTarget;
			eDel.methodName = callback;
		} else if(parent != null && callback != null){
			eDel = new EventDelegate();
			eDel.target = (MonoBehaviour) parent;
			eDel.methodName = callback;
		}
		// sc must be set before InitUI, which reads it to fill in the cost.
		if(shopParams.ContainsKey("ShopComponent")){
			sc = shopParams["ShopComponent"] as ShopComponent;
		} else {
			throw new Exception("ShopComponent missing in Shop Results Popup!");
		}

		if(shopParams.ContainsKey("PurchasedItems")){
			PurchasedItems = shopParams["PurchasedItems"] as Dictionary<string, int>;
		}
		if(shopParams.ContainsKey("PurchasedItemsRaw")){
			PurchasedItemsRaw = shopParams["PurchasedItemsRaw"] as List<Dictionary<string, int>>;
		}
		if(shopParams.ContainsKey("GrantedHeroes")){
			PurchasedHeroes = shopParams["GrantedHeroes"] as Dictionary<string, EntityPersistentData>;
		}
		InitUI();
		expectedItems = PurchaseItemsGO.Length;
		currentItemsCount = 0;
		// Items are placed before heroes, so with two items and one hero the hero goes into slot
		// 2.
		InitPurchasedItems();
		InitPurchasedHeroes();
	}
	public void CompleteInit (){
		// Arms the reveal; OnUpdate starts it on the next frame.
		ServiceLocator.UIManager.OnPopupReady (this);
		IsClearedToDisplay = true;
	}

	protected virtual void InitUI()
	{
		if(SuccessLabel != null){
			SuccessLabel.text = JB.Loc("shop_results_popup_title");
		}

		if(CloseButtonTxt != null){
			CloseButtonTxt.text = JB.Loc("shop_okay");
		}
		if(OpenAnotherTxt != null){
			OpenAnotherTxt.text = JB.Loc("shop_open_another");
		}
		if(ExtraFieldsTxt != null){
			foreach(UILabel txt in ExtraFieldsTxt){
				txt.gameObject.SetActive(false);
			}
		}
		if(BottomRoot != null){
			BottomRoot.SetActive(false);
		}
		if(CostRoot != null){
			CostRoot.gameObject.SetActive(false);
		}
		OpenAnotherButton.gameObject.SetActive(false);
		CloseButton.gameObject.SetActive(false);
		// Hides each slot's parent object, which is what a reveal step turns back on.
		foreach(GameObject go in PurchaseItemsGO){
			go.transform.parent.transform.gameObject.SetActive(false);
		}
		foreach(UILabel label in QuantityLabels){
			label.text = string.Empty;
		}
		if(sc != null && CostTxt != null){
			// N0 adds group separators and no decimals, e.g. 1500 becomes "1,500" under an English
			// culture.
			CostTxt.text = ServiceLocator.ShopManager.GetPurchaseCost(sc.GetEntityTemplateId()).ToString("N0");
			if(CostIconRoot != null){
				string entityTemplateId = "e_resource_premium";
				Dictionary<string,int> costs = sc.ShopRequirements.GetConsumeAmounts ("Purchase", null);
				// The last key of the purchase costs wins; with no costs the premium resource icon
				// is kept.
				foreach (KeyValuePair<string, int> kvp in costs) {
					entityTemplateId = kvp.Key;
				}
				GameObject costBase = ServiceLocator.EntityTemplates.getEntityTemplateByName (entityTemplateId);
				AssetComponent a = costBase.GetComponent<AssetComponent> ();
				ServiceLocator.ResourceCache.Create (a.Icon, CostIconRoot, (GameObject go) => {
					CostIconRoot.AddChild (go);
					// Draws the cost icon one depth above the open-another button's widget.
					go.GetComponent<UIWidget>().depth = OpenAnotherButton.gameObject.GetComponent<UIWidget> ().depth + 1;
					go.transform.localPosition = Vector3.zero;
					go.transform.localScale = Vector3.one;
				}, false);
			}
		}
	}

	protected virtual void InitPurchasedHeroes() {
		// More heroes than slots throws, the same as for items.
		if(PurchasedHeroes.Count > PurchaseItemsGO.Length){
			throw new Exception ("Consistency issue in Shop Results Popup!");
		}
		if(PurchasedHeroes.Count == 0){
			AllHeroesProcessed = true;
			return;
		}
		for(int i = 0; i < PurchasedHeroes.Count; i++){
			if (currentItemsCount < expectedItems){
				GameObject iconContainer = PurchaseItemsGO[currentItemsCount];
				if(iconContainer != null){
					// ElementAt(i) takes the i-th hero in the dictionary's enumeration order.
					EntityPersistentData heroData = PurchasedHeroes.Values.ElementAt(i);
					string entityTemplateId = heroData.EntityTemplate.GetEntityTemplateId();
					StatisticsComponent sttc = ServiceLocator.EntityTemplates.getEntityTemplateByName(entityTemplateId).GetComponent<StatisticsComponent>();
					// The chiclet is fetched and initialised synchronously, so heroes never touch
					// LoadedIcons.
					GameObject heroChicletGO = ServiceLocator.ResourceCache.FetchPrefabFromDisk("HeroChiclet");
					HeroChiclet chic = heroChicletGO.GetComponent<HeroChiclet>();
					chic.Init(heroData, true, false, true);
					iconContainer.AddChild(heroChicletGO);
					heroChicletGO.transform.localPosition = Vector3.zero;
					heroChicletGO.transform.localScale = Vector3.one;
					int index = PurchaseItemsGO.ToList().IndexOf(iconContainer);
					if(icons != null){
						icons[index] = heroChicletGO;
					}
					iconContainer.transform.parent.transform.gameObject.SetActive(false);
					QuantityLabels[index].gameObject.SetActive(false);
					// A quantity of "1" keeps the quantity label hidden during the reveal.
					QuantityLabels[index].text = "1";
					PurchaseItemsLabels[index].gameObject.SetActive(false);
					string label = JB.Loc(entityTemplateId, "Classes");
					// Heroes above level 1 show their level label instead of the class name.
					if(heroData.Stats.Level > 1){
						label = heroData.GetLevelLabel();
					}
					PurchaseItemsLabels[index].text = label;
					// This inbox notice is revealed only for slots holding a HeroChiclet.
					ExtraFieldsTxt[index].text = JB.Loc("shop_sent_to_inbox");
					ExtraFieldsTxt[index].gameObject.SetActive(false);											
					currentItemsCount++;
				}
			}	
		}
		AllHeroesProcessed = true;
	}

	protected virtual void InitPurchasedItems()
	{
		if(PurchasedItemsRaw == null){
			return;
		}
		// The check counts raw entries, null ones included.
		if(PurchasedItemsRaw.Count > PurchaseItemsGO.Length){
			throw new Exception ("Consistency issue in Shop Results Popup!");
		}
		if(PurchasedItemsRaw.Count == 0){
			AllItemsProcessed = true;
			return;
		}
		for(int i = 0; i < PurchasedItemsRaw.Count; i++){
		 	// Each entry uses only its first key and value, as template id and quantity; null or
		 	// empty entries are skipped and take no slot.
		 	Dictionary<string, int> kvp = PurchasedItemsRaw[i];
			if(kvp != null && kvp.Count >= 1){
				var entityTemplateId = kvp.Keys.ElementAt(0);
				var quantity = kvp.Values.ElementAt(0);
				AddPurchaseItem(entityTemplateId, quantity);
			}			
		}
		AllItemsProcessed = true;
	}

	protected virtual void AddPurchaseItem(string entityTemplateId, int quantity)
	{
		GameObject baseGO = ServiceLocator.EntityTemplates.getEntityTemplateByName(entityTemplateId);
		// Items with no template or no AssetComponent are skipped and take no slot.
		if(baseGO != null && baseGO.HasComponent<AssetComponent>()){
			AssetComponent assetComp = baseGO.GetComponent<AssetComponent>();
			if(assetComp != null){
				if (currentItemsCount < expectedItems){
					GameObject iconContainer = PurchaseItemsGO[currentItemsCount];
					if(iconContainer != null){
						// Incremented before the asynchronous create; the callback decrements it
						// only on its non-null branch.
						LoadedIcons++;
						ServiceLocator.ResourceCache.Create (assetComp.FramedIcon, iconContainer, (GameObject go) => {
							iconContainer.AddChild (go);
							if(go != null && go.transform != null){
								go.transform.localPosition = Vector3.zero;
								go.transform.localScale = Vector3.one;
								if(icons != null){
									// The index comes from the captured container, not
									// currentItemsCount, because by the time the callback runs the
									// counter may have moved on.
									int index = PurchaseItemsGO.ToList().IndexOf (iconContainer);
									icons[index] = go;
								}
								UITexture tex = go.GetComponent<UITexture>();
								if(tex != null){
									tex.depth = 4;
								}
								// The icon and its slot stay hidden until the reveal turns them
								// on.
								go.SetActive(false);
								iconContainer.transform.parent.transform.gameObject.SetActive(false);
								LoadedIcons--;
							}
						}, false);
						string label = String.Empty;
						// Looks the label up in Items first, then in Resources, and leaves it
						// empty otherwise.
						if(JB.HasKey(entityTemplateId, "Items")) {
							label = JB.Loc(entityTemplateId, "Items");
						} else if(JB.HasKey(entityTemplateId, "Resources")) {
							label = JB.Loc(entityTemplateId, "Resources");
						} 
						PurchaseItemsLabels[currentItemsCount].text = label;
						PurchaseItemsLabels[currentItemsCount].gameObject.SetActive(false);
						QuantityLabels[currentItemsCount].gameObject.SetActive(false);
						// For example, 1 stays hidden during the reveal and 2500 shows as "2,500".
						QuantityLabels[currentItemsCount].text = quantity.ToString("N0");							
						currentItemsCount++;
					}
				}
			}
		}
	}

	private void Update()
	{
		// Goes through the virtual OnUpdate so subclasses can change the per-frame logic.
		OnUpdate ();
	}
	public virtual void PlayOpenFx()
	{
		ServiceLocator.SoundManager.PlayClip("GM_buy_chest_open_premium_reveal_items_01");
	}
	public virtual void OnUpdate()
	{
		if(AllItemsProcessed && AllHeroesProcessed && LoadedIcons == 0 && IsFirst){
			IsFirst = false;
			if(eDel != null){
				eDel.Execute();
			}
			// In auto-show mode the popup is activated and armed only after the waiting screen has
			// closed.
			if(autoShow){
				WaitingScreen.CloseScreen(()=>{
					gameObject.SetActive(true);
					IsClearedToDisplay = true;
				});
			}				
		}

		if(IsClearedToDisplay){
			IsClearedToDisplay = false;
			pump = new PumpQueue ();
			pump.OnCompleteCallback = ShowButtons;
			pump.Interval = 0.4f;
			// Each iteration copies its slot's objects into locals, so every queued step reveals
			// its own slot.
			for(int i = 0; i < icons.Count; i++)
			{
			    GameObject icon = icons[i];
			    GameObject label = PurchaseItemsLabels[i].gameObject;
			    UILabel quantity = QuantityLabels[i];
				GameObject iconContainer = PurchaseItemsGO[i];
				UILabel extras = ExtraFieldsTxt[i];
				pump.AddCallback (() => {
					// The reveal sound plays 0.15 seconds after each step.
					ServiceLocator.CoroutineEngine.SetTimeout(0.15f, PlayOpenFx);
					icon.SetActive (true);
					label.SetActive (true);
					if(icon.HasComponent<HeroChiclet>()){
						extras.gameObject.SetActive(true);
					}
					if(quantity.text != string.Empty && quantity.text != "1"){							
						quantity.gameObject.SetActive (true);
					}
					iconContainer.transform.parent.transform.gameObject.SetActive (true);
				},null);
			}
			// A 0.5 second pause follows the last reveal, before the completion callback shows the
			// buttons.
			pump.AddPause (0.5f);
			pump.Start ();
		}
	}

	public void ShowButtons()
	{
		if(OpenAnotherButton != null){
			OpenAnotherButton.gameObject.SetActive(true);
		}
		if(CloseButton != null){
			CloseButton.gameObject.SetActive(true);
		}
		if(CostRoot != null){
			CostRoot.gameObject.SetActive(true);
			// The cost is hidden again when the caller reports regen items.
			if(caller != null && caller is IRegenItemEntry && ((IRegenItemEntry)caller).HasRegenItems()){
				CostRoot.gameObject.SetActive(false);
			}
		}
		if(BottomRoot != null){
			BottomRoot.SetActive(true);
		}
		// With no caller, only the close button stays visible, moved to x 3; otherwise it sits at
		// x 112.
		if(caller == null){
			OpenAnotherButton.gameObject.SetActive(false);
			CostRoot.gameObject.SetActive(false);
			CloseButton.gameObject.transform.setLocalX(3.0f);
		} else {
			CloseButton.gameObject.transform.setLocalX(112.0f);
		}
	}

	public virtual void OnOpenAnother()
	{
		Close();
		if(caller != null){
			if(caller is IRegenItemEntry && ((IRegenItemEntry)caller).HasRegenItems() && CostRoot != null){
				CostRoot.gameObject.SetActive(false);
			}
			// Passing true skips the confirmation popup for the repeat purchase.
			caller.OnStartPurchase(true);
		}
	}

	public virtual void OnOkay()
	{
		Close ();
	}

	public override void OnInterceptorClick ()
	{
		// While the reveal is running, a click stops it and jumps to the final state; after that,
		// clicks go to the base handler. Before the pump exists, clicks do nothing.
		if(pump != null){
			if(!pump.IsComplete){
				pump.Stop();
				pump.IsComplete = true;
				OnSkip();
			} else {
				base.OnInterceptorClick ();
			}
		}
	}
	public void OnSkip ()
	{
		// Repeats each reveal step at once, playing the sound immediately for each slot.
		for(int i = 0; i < icons.Count; i++)
		{
		    GameObject icon = icons[i];
		    GameObject label = PurchaseItemsLabels[i].gameObject;
		    UILabel quantity = QuantityLabels[i];
			GameObject iconContainer = PurchaseItemsGO[i];
			UILabel extras = ExtraFieldsTxt[i];

			PlayOpenFx ();
			icon.SetActive (true);
			label.SetActive (true);
			if(icon.HasComponent<HeroChiclet>()){
				extras.gameObject.SetActive(true);
			}
			if(quantity.text != string.Empty && quantity.text != "1"){							
				quantity.gameObject.SetActive (true);
			}
			iconContainer.transform.parent.transform.gameObject.SetActive (true);
			// Forces the tweens to full scale and alpha and disables them, so a slot caught
			// mid-animation ends fully visible.
			if(iconContainer.HasComponent<TweenScale>()){
				iconContainer.GetComponent<TweenScale>().value = Vector3.one;
				iconContainer.GetComponent<TweenScale>().enabled = false;
			}
			if(iconContainer.HasComponent<TweenAlpha>()){
				iconContainer.GetComponent<TweenAlpha>().value = 1;
				iconContainer.GetComponent<TweenAlpha>().enabled = false;
			}
			if(label.HasComponent<TweenAlpha>()){
				label.GetComponent<TweenAlpha>().value = 1;
				label.GetComponent<TweenAlpha>().enabled = false;
			}
		}
		ShowButtons ();
	}

	public override void Cleanup ()
	{
		if(pump != null){
			// Destroys the pump so no queued reveal runs after the popup is gone.
			pump.Destroy ();
		}
		base.Cleanup ();
	}
}
