/*
 * The main shop popup. It builds tabbed shelves of item entries for the Gems, Treasure and
 * Resources categories, and defers any other category to the base shop. Setup requires a source
 * and source id, then fills the resource labels. After that, OnUpdate refreshes the resource
 * labels and bars roughly once per second. Tab toggles map to CategoryIds by index, and changing
 * CurrentSelectedTab selects the toggle and opens that shelf. InitConfig loads the in-app purchase
 * list that the Gems shelf reads.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ShopPopup : BaseShopPopup
{	
	public UISprite[] ActiveTabs;
	public UILabel Gems;
	public UILabel Food;
	public UILabel Coins;
	public UILabel Archons;
	public UIToggle[] Tabs;
	public UILabel[] TabLabels;
	public UILabel TitleLabel;
	public UIProgressBar MaterialBar;
	public UIProgressBar CoinBar;
	public UIProgressBar FoodBar;

	protected bool tweenComplete;
	protected const float PING_TIMEOUT = 1.0f;
	/// <summary>
	/// Accumulates frame time between resource resyncs.
	/// </summary>
	protected float TimerCounter;
	/// <summary>
	/// source is not serialized by Unity, while sourceId is.
	/// </summary>
	[NonSerialized]public string source;
	public string sourceId;
	/// <summary>
	/// Loaded in InitConfig and read by GetIAPEntries, so InitConfig must run before the Gems shelf
	/// is built.
	/// </summary>
	protected List<InAppPurchaseComponent> iaps;
	
	public override string CurrentSelectedTab {
		get {
			return _currentSelectedTab;
		}
		set {
			// Only a real change updates the toggle and opens the shelf, so setting the same tab
			// again does nothing.
			if (_currentSelectedTab != value) {
				_currentSelectedTab = value;

				int index = GetShopCategoryIdx(_currentSelectedTab);
				if (ActiveTabs != null && ActiveTabs.Length > index) {
					for (int i = 0; i < Containers.Length; i++) {
						if (i == index) {
							Tabs[index].Set(true, true);
						}
					}
				}

				OpenShelf(_currentSelectedTab);
			}
		}
	}

	override public void Localize() {
		TitleLabel.text = JB.Loc("shop_title");
		for (int i = 0; i < TabLabels.Length; i++) {
			// Each key is built from the label's current text, so a label reading "Gems" gets the
			// "shop_tab_Gems" string.
			TabLabels[i].text = JB.Loc("shop_tab_" + TabLabels[i].text);
		}
	}

	override public void Setup(TownHUD HUD, string spotlightId = "", string defaultShopCategoryId = "Treasure", object[] shopParams = null) {
		// The base setup runs before the parameter check, so a missing source still throws after
		// the base setup has run.
		base.Setup(HUD, spotlightId, defaultShopCategoryId, shopParams);

		// shopParams must be exactly [source, sourceId], both strings, or an exception is thrown.
		if (shopParams == null || shopParams.Length != 2) {
			throw new Exception("Expected source and source id");
		}

		source = (string)shopParams[0];
		sourceId = (string)shopParams[1];
		SyncResources();
	}
	
	override public void PlayOpenAnim() {
		// No opening animation is played: the open completes at once, and closing goes straight to
		// delayed cleanup.
		OnOpenAnimComplete();
	}
	
	override public void PlayCloseAnim() {
		DelayedCleanup();
	}
	
	protected override void InitConfig() {
		base.InitConfig();
		
		iaps = ServiceLocator.IAP.GetAvailablePurchases();
	}
	
	protected override void InitUI() {
		base.InitUI();
		// Tabs and ActiveTabs are indexed by category position, so when either is non-empty it
		// needs at least CategoryIds.Length elements.
		for (int idx = CategoryIds.Length, i = 0; i < idx; i++) {
			if (Tabs != null && Tabs.Length > 0) {
				InitTab(Tabs[i].gameObject);
			}
			
			if (ActiveTabs != null && ActiveTabs.Length > 0) {
				InitTab(ActiveTabs[i].gameObject);
			}
		}

		if (ShopTitle != null) {
			ShopTitle.text = JB.Loc("shop_main_title");
		}
	}
	
	protected virtual void InitTab(GameObject tab) {
		UILabel[] labels = tab.GetComponentsInChildren<UILabel>();
		if (labels != null && labels.Length > 0) {
		}
	}
	
	override protected List<GameObject> GetCollectionEntries(string categoryId) {
		if (categoryId.Equals("Gems")) {
			return GetIAPEntries();
		}
		if (categoryId == "Treasure") {
			return GetTreasureEntries(categoryId);
		}
		if (categoryId == "Resources") {
			return GetResourceEntries(categoryId);
		}
		return base.GetCollectionEntries(categoryId);
	}
	
	private List<GameObject> GetIAPEntries() {
		List<GameObject> entries = new List<GameObject>();
		// Hidden purchases are skipped, and the rest keep the order returned by the IAP service.
		foreach (InAppPurchaseComponent iap in iaps) {
			if(!iap.Hidden)
			{
				GameObject entry = GetItemEntry(iap.EntityTemplateId);
				entries.Add(entry);
			}
		}
		
		return entries;
	}
	
	private List<GameObject> GetTreasureEntries(string categoryId) {
		List<GameObject> entries = new List<GameObject>();

		// A purchasable limited-time offer goes first, using its own prefab.
		if (ServiceLocator.LtoManager.CurrentOffer != null && ServiceLocator.LtoManager.CurrentOffer.CanBePurchased) {
			GameObject entry = ServiceLocator.ResourceCache.FetchPrefabFromDisk("LTOShopItem");
			if (entry != null) {
				entry.GetComponent<IShopItemEntry>().Init(ServiceLocator.LtoManager.CurrentOffer.GetEntityTemplateId(), this);
				entry.name = "ShopFront_" + ServiceLocator.LtoManager.CurrentOffer.GetEntityTemplateId();
				entries.Add(entry);
			}
		}

		List<GameObject> sortedEntries = new List<GameObject>();
		List<GameObject> chestEntries = ServiceLocator.EntityTemplates.Index.GetEntitiesByTag("chest");
		foreach (GameObject chestEntry in chestEntries){
			if (ServiceLocator.EntityTemplates.IsEntityTemplateActive(chestEntry.GetEntityTemplateId())) {
				ShopItemConfigurationComponent shopItemConfig = chestEntry.GetComponent<ShopItemConfigurationComponent>();
				ShopComponent sc = chestEntry.GetComponent<ShopComponent>();
				// A chest is listed only if its template is active, ShowInShop is set, and its
				// "Visible" requirements pass.
				if (shopItemConfig.ShowInShop && sc.ShopRequirements.Check("Visible").Success) {
					sortedEntries.Add(chestEntry);
				}
			}
		}

		if (sortedEntries.Count > 0) {
			// Chests are sorted by ascending DisplayOrder, so orders 2 and 1 list the order-1
			// chest first. List.Sort is unstable, so chests with equal orders have no fixed order.
			sortedEntries.Sort(
					delegate (GameObject x, GameObject y)
					{
						float xOrder = x.GetComponent<ShopItemConfigurationComponent>().DisplayOrder;
						float yOrder = y.GetComponent<ShopItemConfigurationComponent>().DisplayOrder;
						return xOrder.CompareTo(yOrder);
					}
				);

			foreach (GameObject sortedEntry in sortedEntries)
			{
				entries.Add(GetItemEntry(sortedEntry.GetEntityTemplateId()));
			}
		}
		
		// The base shop's own Treasure entries come after the offer and the chests.
		entries.AddRange(base.GetCollectionEntries(categoryId));

		return entries;
	}
	
	private List<GameObject> GetResourceEntries(string categoryId) {
		List<GameObject> entries = new List<GameObject>();

		// "Special" entries are always listed before the regular Resources entries.
		List<GameObject> specialEntries = base.GetCollectionEntries("Special");
		entries.AddRange(specialEntries);
		entries.AddRange(base.GetCollectionEntries(categoryId));

		return entries;
	}
	
	/// <summary>
	/// Returns null when the template is missing, has no configuration or prefab, or the prefab
	/// fails to load. Otherwise it returns an initialized entry named "Shop_" plus the id.
	/// </summary>
	override protected GameObject GetItemEntry(string EntityId) {
		GameObject entityTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(EntityId);
		if (entityTemplate != null && entityTemplate.HasComponent<ShopItemConfigurationComponent>()) {
			ShopItemConfigurationComponent shopItemConfig = entityTemplate.GetComponent<ShopItemConfigurationComponent>();
			if (shopItemConfig != null && shopItemConfig.prefab != null) {
				GameObject entry = ServiceLocator.ResourceCache.FetchPrefabFromDisk(shopItemConfig.prefab);
				if (entry != null) {
					entry.GetComponent<IShopItemEntry>().Init(EntityId, this);
					entry.name = "Shop_" + EntityId;
					return entry;
				}
			}
		}
		return null;
	}
	
	protected override void OnUpdate() {
		base.OnUpdate();
		TimerCounter += Time.deltaTime;
		// The counter resets to 0 instead of subtracting the timeout, so any extra time past 1.0
		// is dropped.
		if (TimerCounter >= PING_TIMEOUT) {
			SyncResources();
			TimerCounter = 0;
		}
	}

	public virtual void SyncResources() {
		Coins.text = GameState.Player.GetResourceValue("e_resource_coin").ToString("N0");
		Archons.text = GameState.Player.GetResourceValue("e_resource_upgradematerials").ToString("N0");
		Food.text = GameState.Player.GetResourceValue("e_resource_food").ToString("N0");
		Gems.text = GameState.Player.GetResourceValue("e_resource_premium").ToString("N0");
		UpdateBars();
	}

	public virtual void UpdateBars() {
		double coins = GameState.Player.GetResourceValue("e_resource_coin");
		if (CoinBar != null) {
			// Each bar shows current over capacity, so 500 coins against a capacity of 2000 sets
			// 0.25.
			CoinBar.value = (float)(coins / GameState.Player.GetResourceValue("e_resource_coin_capacity"));
		}

		double archons = GameState.Player.GetResourceValue("e_resource_upgradematerials");
		if (MaterialBar != null) {
			MaterialBar.value = (float)(archons / GameState.Player.GetResourceValue("e_resource_upgradematerials_capacity"));
		}

		double food = GameState.Player.GetResourceValue("e_resource_food");
		if (FoodBar != null) {
			FoodBar.value = (float)(food / GameState.Player.GetResourceValue("e_resource_food_capacity"));
		}
	}

	override public void HideTooltips() {
		var grid = ScrollPanels[CurrentSelectedTab];
		if (grid != null) {
			IShopItemEntry[] items = grid.GetComponentsInChildren<IShopItemEntry>();
			foreach (IShopItemEntry item in items) {
				// Only entries that implement IEventsInterceptor have a tooltip to hide.
				if (item is IEventsInterceptor) {
					((IEventsInterceptor)item).HideTooltip();
				}
			}
		}
	}

	public void OnTabClicked() {
		for (int i = 0; i < Tabs.Length; i++) {
			// The clicked toggle's index selects the category, so Tabs must be ordered like
			// CategoryIds.
			if (UIToggle.current == Tabs[i]) {
				CurrentSelectedTab = CategoryIds[i];
				break;
			}
		}
	}

	override public bool IsLockedPopup() {
		return true;
	}

	override public void Close() {
		// The premium button is re-enabled before the base close runs.
		HUD.EnablePremiumButton();
		base.Close();
	}
}
