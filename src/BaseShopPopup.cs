/*
 * Drives a tabbed shop popup. Setup loads the shop configuration, maps each category id to its
 * grid, hides the bottom HUD and, after a short delay, opens the default tab. Assigning
 * CurrentSelectedTab calls OpenShelf, which fills a grid with entries that GetCollectionEntries
 * and GetItemEntry build from the configured shelf data. A grid is filled on its first visit, and
 * again only when a refresh is asked for. CategoryIds, Containers, Grids and isFirst are parallel
 * arrays indexed by the position GetShopCategoryIdx returns. Item entries call back into the popup
 * to start and complete the open-item animations held in OpenAnimations.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class BaseShopPopup : PopupBehavior, IShopPopup
{
	/// <summary>
	/// Category ids in tab order. The index of each id also selects its element in Containers,
	/// Grids and isFirst, so those arrays need at least as many elements.
	/// </summary>
	public string[] CategoryIds;

	public UIPanel[] Containers;

	public UIGrid[] Grids;

	public UILabel ShopTitle;

	public OpenItemAnimationSequence[] OpenAnimations;

	public GameObject OpenAnimationsContainer;

	protected int DefaultShopCategoryIdx = -1;

	/// <summary>
	/// Template id whose base type gets a spotlight arrow in GetCollectionEntries; an empty value
	/// attaches no arrows.
	/// </summary>
	protected string spotlightEtID = string.Empty;

	protected int openItemAnimKey = -1;

	protected string _currentSelectedTab = string.Empty;

	/// <summary>
	/// Maps each category id to its grid; InitUI fills it and OpenShelf reads it.
	/// </summary>
	protected Dictionary<string, UIGrid> ScrollPanels;

	protected ShopConfigurationComponent ShopConfig;

	protected string DefaultShopCategoryId;

	protected TownHUD HUD;

	/// <summary>
	/// One flag per category, true until OpenShelf has filled that category's grid once.
	/// </summary>
	protected bool[] isFirst;

	protected EventDelegate eDel;

	protected bool isOpenAnimationPlaying;

	/// <summary>
	/// When true, OpenShelf reveals entries one by one through a PumpQueue and pumps scripted UI
	/// afterwards.
	/// </summary>
	protected bool playIntroAnim;

	public virtual string CurrentSelectedTab
	{
		get
		{
			return _currentSelectedTab;
		}
		set
		{
			// Re-selecting the tab that is already current does nothing; RedrawCurrentTab is the
			// way to rebuild the open shelf.
			if (_currentSelectedTab != value)
			{
				_currentSelectedTab = value;
				OpenShelf(_currentSelectedTab);
			}
		}
	}

	public virtual void Setup(TownHUD HUD, string spotlightId = "", string defaultShopCategoryId = "", object[] shopParams = null)
	{
		UseStandardAnimations = false;
		RefocusOnBuilding = false;
		Localize();
		spotlightEtID = spotlightId;
		Camera hUDCamera = NGUITools.FindCameraForLayer(GameConstants.HUD_LAYER);
		// The config is loaded before InitUI so shelves can read it, and the default tab opens
		// only after the popup has been reported ready.
		InitConfig();
		InitUI();
		this.HUD = HUD;
		DefaultShopCategoryId = defaultShopCategoryId;
		DefaultShopCategoryIdx = GetShopCategoryIdx(DefaultShopCategoryId);
		HUD.HideBottomHUD();
		ServiceLocator.UIManager.OnPopupReady(this);
		OpenDefaultTab();
	}

	public virtual void Localize()
	{
	}

	public virtual void OpenDefaultTab()
	{
		// The default tab opens after a 0.25 second delay. If the default id is not in CategoryIds
		// no container fades in.
		ServiceLocator.CoroutineEngine.SetTimeout(0.25f, delegate
		{
			CurrentSelectedTab = DefaultShopCategoryId;
			int shopCategoryIdx = GetShopCategoryIdx(CurrentSelectedTab);
			if (shopCategoryIdx >= 0)
			{
				TweenUtil.FadeIn(Containers[shopCategoryIdx].gameObject, 0.25f);
			}
		});
	}

	protected virtual void InitUI()
	{
		if (ScrollPanels == null)
		{
			ScrollPanels = new Dictionary<string, UIGrid>();
		}
		// Dictionary.Add throws on a key that is already present, so category ids must be unique
		// and InitUI can run only once while ScrollPanels is kept.
		isFirst = new bool[CategoryIds.Length];
		int num = CategoryIds.Length;
		for (int i = 0; i < num; i++)
		{
			UIPanel uIPanel = Containers[i];
			UIGrid uIGrid = Grids[i];
			ScrollPanels.Add(CategoryIds[i], uIGrid);
			isFirst[i] = true;
		}
		HideOpenItemAnims();
	}

	protected virtual void InitConfig()
	{
		ShopConfig = ServiceLocator.EntityTemplates.getEntityTemplateByName("e_shop_configuration").GetComponent<ShopConfigurationComponent>();
	}

	private void Update()
	{
		OnUpdate();
	}

	protected virtual void OnUpdate()
	{
	}

	public void CompleteOpenItemAnim(int animationKey)
	{
		if (OpenAnimations != null)
		{
			// animationKey indexes OpenAnimations directly and must be in range.
			OpenAnimations[animationKey].CompleteAnim();
		}
	}

	public void HideOpenItemAnims()
	{
		if (OpenAnimationsContainer != null)
		{
			OpenAnimationsContainer.SetActive(value: false);
		}
		OpenItemAnimationSequence[] openAnimations = OpenAnimations;
		foreach (OpenItemAnimationSequence openItemAnimationSequence in openAnimations)
		{
			openItemAnimationSequence.gameObject.SetActive(value: false);
		}
	}

	public void StartOpenItemAnim(int animationKey, MonoBehaviour target, ShopItemConfigurationComponent sic, string callback)
	{
		if (OpenAnimations != null)
		{
			// The container is switched on first so that the chosen sequence shows up under it.
			OpenAnimationsContainer.SetActive(value: true);
			OpenAnimations[animationKey].gameObject.SetActive(value: true);
			OpenAnimations[animationKey].StartAnim(target, sic, callback);
		}
	}

	public void RedrawCurrentTab()
	{
		OpenShelf(_currentSelectedTab, refreshContent: true);
	}

	public override void Close()
	{
		// Brings back the bottom HUD that Setup hid.
		HUD.ShowBottomHUD();
		base.Close();
	}

	public virtual void OnIntroTweenComplete()
	{
	}

	public virtual void OnOutOfResource()
	{
		// The selected tab changes to "Gems" even when no category has that id; in that case
		// OpenShelf returns without building anything.
		CurrentSelectedTab = "Gems";
	}

	protected virtual void OpenShelf(string categoryId, bool refreshContent = false)
	{
		// Unknown ids and categories with no grid are ignored. Because ScrollPanels keys come from
		// CategoryIds, the index lookups below always find a valid position.
		if (!ScrollPanels.ContainsKey(categoryId))
		{
			return;
		}
		UIGrid uIGrid = ScrollPanels[categoryId];
		if (uIGrid == null)
		{
			return;
		}
		PumpQueue pumpQueue = null;
		// A first visit always builds the shelf; later visits rebuild only when refreshContent is
		// true.
		if (isFirst[GetShopCategoryIdx(categoryId)])
		{
			isFirst[GetShopCategoryIdx(categoryId)] = false;
			if (playIntroAnim)
			{
				pumpQueue = new PumpQueue();
				pumpQueue.Interval = 0.06f;
			}
		}
		else
		{
			if (!refreshContent)
			{
				return;
			}
			if (playIntroAnim)
			{
				pumpQueue = new PumpQueue();
				pumpQueue.Interval = 0.06f;
			}
		}
		// Old entries are cleared before the new ones are added, so Reposition lays out only the
		// fresh set.
		uIGrid.gameObject.DestroyAllChildrenRIGHTNOW();
		List<GameObject> collectionEntries = GetCollectionEntries(categoryId);
		int count = collectionEntries.Count;
		for (int i = 0; i < count; i++)
		{
			GameObject entry = collectionEntries[i];
			uIGrid.gameObject.AddChild(entry);
			entry.transform.localScale = Vector3.one;
			if (pumpQueue != null)
			{
				// With a queue, each entry starts hidden and pops in when its queued callback
				// runs, which staggers the reveal at the queue's interval.
				entry.SetActive(value: false);
				pumpQueue.AddCallback(delegate
				{
					entry.SetActive(value: true);
					TweenUtil.PopIn(entry, 0f);
				});
			}
			else
			{
				entry.SetActive(value: true);
			}
		}
		uIGrid.Reposition();
		if (playIntroAnim)
		{
			if (pumpQueue != null)
			{
				pumpQueue.Start();
			}
			ServiceLocator.UIHookManager.PumpScriptedUI();
		}
		// num is how many cells fit across the active width. For example, a width of 1024 and a
		// cellWidth of 200 give 5, so num / 2 is 2. Only children from the third on that have
		// spotlight clicks are then centred on.
		int num = (int)(ServiceLocator.UIManager.ActiveWidth / uIGrid.cellWidth);
		int num2 = 1;
		foreach (Transform item in uIGrid.transform)
		{
			if (num2 > num / 2 && item.gameObject.HasComponent<UIButton>() && item.gameObject.GetComponent<UIButton>().GetSpotlightClicks() > 0)
			{
				UICenterOnChild uICenterOnChild = item.gameObject.AddComponent<UICenterOnChild>();
				uICenterOnChild.CenterOn(item);
			}
			num2++;
		}
	}

	protected virtual List<GameObject> GetCollectionEntries(string categoryId)
	{
		List<GameObject> list = new List<GameObject>();
		// Missing shelf data returns an empty list, which leaves the grid empty.
		ShelfData shelfData = ShopConfig.GetShelfData(categoryId);
		if (shelfData != null)
		{
			foreach (EntryData content in shelfData.Contents)
			{
				GameObject entityTemplateByName = ServiceLocator.EntityTemplates.getEntityTemplateByName(content.EntityId);
				if (entityTemplateByName != null && entityTemplateByName.HasComponent<ShopComponent>())
				{
					ShopComponent component = entityTemplateByName.GetComponent<ShopComponent>();
					// Items whose "Visible" requirement fails are left off the shelf.
					if (!component.ShopRequirements.Check("Visible").Success)
					{
						continue;
					}
					GameObject itemEntry = GetItemEntry(content.EntityId);
					if (itemEntry == null)
					{
						continue;
					}
					list.Add(itemEntry);
					// The entry is already in the list; the continue below only skips the arrow
					// for items whose base template differs from the spotlighted one.
					if (!string.IsNullOrEmpty(spotlightEtID))
					{
						GameObject entityTemplateByName2 = ServiceLocator.EntityTemplates.getEntityTemplateByName(spotlightEtID);
						if (entityTemplateByName.GetComponent<JuiceboxGameObjectComponent>().Inherits != entityTemplateByName2.GetComponent<JuiceboxGameObjectComponent>().Inherits)
						{
							continue;
						}
						// Train-base templates get a different last arrow argument from every
						// other type.
						if (entityTemplateByName2.GetComponent<JuiceboxGameObjectComponent>().Inherits == "e_building_house_int_train_base")
						{
							itemEntry.GetComponent<UIButton>().AttachSpotlightArrow(1, false, 0, 80);
						}
						else
						{
							itemEntry.GetComponent<UIButton>().AttachSpotlightArrow(1, false, 0, 10);
						}
					}
				}
			}
		}
		return list;
	}

	/// <summary>
	/// AssetComponent takes precedence over ShopItemConfigurationComponent. Returns null if no
	/// prefab loads, and callers skip that entry.
	/// </summary>
	protected virtual GameObject GetItemEntry(string EntityId)
	{
		GameObject entityTemplateByName = ServiceLocator.EntityTemplates.getEntityTemplateByName(EntityId);
		if (entityTemplateByName != null && entityTemplateByName.HasComponent<AssetComponent>())
		{
			AssetComponent component = entityTemplateByName.GetComponent<AssetComponent>();
			if (component != null && null != component.ShopItemPrefab)
			{
				GameObject gameObject = ServiceLocator.ResourceCache.FetchPrefabFromDisk(component.ShopItemPrefab);
				if (gameObject != null)
				{
					gameObject.GetComponent<IShopItemEntry>().Init(EntityId, this);
					gameObject.name = "Shop_" + EntityId;
					return gameObject;
				}
			}
		}
		else if (entityTemplateByName != null && entityTemplateByName.HasComponent<ShopItemConfigurationComponent>())
		{
			ShopItemConfigurationComponent component2 = entityTemplateByName.GetComponent<ShopItemConfigurationComponent>();
			if (component2 != null && null != component2.prefab)
			{
				GameObject gameObject2 = ServiceLocator.ResourceCache.FetchPrefabFromDisk(component2.prefab);
				if (gameObject2 != null)
				{
					gameObject2.GetComponent<IShopItemEntry>().Init(EntityId, this);
					gameObject2.name = "Shop_" + EntityId;
					return gameObject2;
				}
			}
		}
		return null;
	}

	protected int GetShopCategoryIdx(string categoryId)
	{
		int num = CategoryIds.Length;
		for (int i = 0; i < num; i++)
		{
			// string.Equals compares ordinally and case-sensitively; a null id never matches and
			// yields -1.
			if (CategoryIds[i].Equals(categoryId))
			{
				return i;
			}
		}
		return -1;
	}
}
