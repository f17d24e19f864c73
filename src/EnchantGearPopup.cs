/*
 * Drives a popup where the player enchants one piece of gear, paying a material cost from an owned
 * enchantment-material resource plus inventory items picked for conversion. Init builds a sorted
 * inventory list and an empty consumed list, sets up the gear slot and cost, then refreshes the
 * labels. Clicks on the two lists move single units between them, and SelectedGearToConsume
 * records the count per item id. Optional catalyst and shield modifiers are picked in a child
 * popup and bought through the shop when none are owned; they raise the shown success chance or
 * change the shown break chance. OnEnchantGearClicked gives the gear, the selections and the
 * modifier ids to the enchantment manager with three callbacks named by string. Each callback
 * clears the modifiers and re-reads the cost for the gear's new state.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class EnchantGearPopup : PopupBehavior
{
	#region Public vars
	public UILabel SuccessChanceLabel;
	public UILabel BreakChanceLabel;
	public GearEntry GearSlot;
	public UILabel EnchantmentMaterialOwnedLabel;
	public UILabel EnchantmentMaterialNeededLabel;
	public UIProgressBar EnchantmentMaterialProgressBar;
	public InventoryScrollView InventoryScrollView;
	public ConsumedGearScrollView ConsumedGearScrollView;
	public GameObject EnchantGearButtonRoot;
	public GameObject CatalystModifierRoot;
	public UIButton CatalystPlus;
	public GameObject CatalystToolTip;
	public GameObject ShieldModifierRoot;
	public UIButton ShieldPlus;
	public GameObject ShieldToolTip;
	public GameObject LoadingParticleRoot;
	public GameObject GearBrokenParticleRoot;
	public GameObject GearEnchantedParticleRoot;
	#endregion

	#region Private vars
	/// <summary>
	/// Id of the chosen shield modifier; null or empty means none, and ResetPopup sets it back to
	/// null after every enchant result.
	/// </summary>
	private string shieldModifierId;
	private string catalystModifierId;
	/// <summary>
	/// Kept so SetActiveShield or SetActiveCatalyst can close the child selection popup once a
	/// choice is applied.
	/// </summary>
	private EnchantmentModifierPopup enchantModPopup;
	/// <summary>
	/// Material needed for the next level, set by SetupEnchantmentMaterialCost; zero once the gear
	/// is at its max level.
	/// </summary>
	private int EnchantmentMaterialCost;
	/// <summary>
	/// Item id to count picked for conversion; counts are whole numbers stored as double, and an
	/// entry is removed when its count drops to zero.
	/// </summary>
	private Dictionary<string, double> SelectedGearToConsume;
	#endregion

	#region Public methods
	public void Init(GearEntry gear)
	{
		// The dictionary must exist before RefreshPopup and the click handlers iterate it, and the
		// gear slot must be set up before the cost and labels read its hero and slot.
		this.SelectedGearToConsume = new Dictionary<string, double>();
		this.InventoryScrollView.Init(OnEnchantGearScrollViewItemClicked, GenerateInventorySet());
		this.ConsumedGearScrollView.Init(OnConsumedGearScrollViewItemClicked);
		this.GearSlot.SetupForEnchantment(gear.Hero, gear.Slot, gear.GearId);
		this.SetupEnchantmentMaterialCost();
		this.RefreshPopup();
		ServiceLocator.UIManager.OnPopupReady(this);
	}

	public void OnEnchantGearClicked()
	{
	    // Checked first because at max level the cost is zero, which makes
	    // HasEnoughMaterialsToEnchant true, so without this check a maxed gear would go on to an
	    // attempt.
	    if (ServiceLocator.EnchantmentManager.MaxEnchantmentLevelForGearReached(this.GearSlot))
	    {
            ServiceLocator.UIManager.ShowFlyupText(JB.Loc("enchantment_max_level_reached"), FlyupTextBehavior.ERROR);
            return;
	    }

		if (this.HasEnoughMaterialsToEnchant)
		{
			this.LoadingParticleRoot.SetActive(true);
			// The loading effect keeps looping until one of the three result handlers deactivates
			// its root.
			this.LoadingParticleRoot.GetComponent<ParticleSystem>().loop = true;

            this.AttemptEnchantGear();
		}
		else
		{
            ServiceLocator.UIManager.ShowFlyupText(JB.Loc("enchantment_need_more_materials"), FlyupTextBehavior.ERROR);
		}
	}

	/// <summary>
	/// Keeps only inventory entries whose template has an ItemComponent with a positive material
	/// amount; a missing template or component, or an amount of zero or less, drops the entry. The
	/// typed list is sorted and then copied into the base-type list the scroll view takes.
	/// </summary>
	protected List<InventoryViewItem> GenerateInventorySet()
	{
		List<EnchantmentInventoryViewItem> viewItems = new List<EnchantmentInventoryViewItem>();

		foreach (KeyValuePair<string, InventoryItem> kvPair in GameState.Player.Inventory.Values)
		{
			GameObject ingredientEntity = ServiceLocator.EntityTemplates.getEntityTemplateByName(kvPair.Key);
			ItemComponent formulaComponent = null;
			if (ingredientEntity != null)
			{
				formulaComponent = ingredientEntity.GetComponent<ItemComponent>();
			}

			if (formulaComponent == null || formulaComponent.GetEnchantmentMaterialAmount() < 0)
				continue;

			EnchantmentInventoryViewItem viewItem = new EnchantmentInventoryViewItem();
			viewItem.EntityTemplateId = kvPair.Key;
			viewItem.LocalizedText = JB.Loc(kvPair.Key, "Items");
			viewItem.DustQuantity = formulaComponent.GetEnchantmentMaterialAmount();
			viewItem.Rarity = formulaComponent.EnchantmentMaterial.Rarity;
			// The owned quantity is truncated to int here.
			viewItem.Quantity = (int)kvPair.Value.Quantity;
			if (viewItem.DustQuantity > 0)
			{
				viewItems.Add(viewItem);
			}
		}

		viewItems.Sort(EnchantmentInventoryViewItemSort);

		List<InventoryViewItem> inventoryViewItems = new List<InventoryViewItem>();
		foreach (EnchantmentInventoryViewItem viewItem in viewItems)
		{
			inventoryViewItems.Add(viewItem);
		}

		return inventoryViewItems;
	}

	/// <summary>
	/// Sorts ascending by rarity from Common to Legendary, then by material per item, then by
	/// localized name. Rarity decides only when the two differ and both appear in the table. For
	/// example, Rare against Epic gives -1, while Rare worth 5 against an unlisted rarity worth 3
	/// falls through to the material comparison and gives a positive value.
	/// </summary>
	static public int EnchantmentInventoryViewItemSort(EnchantmentInventoryViewItem a, EnchantmentInventoryViewItem b)
	{
		Dictionary<string, int> rarityOrder = new Dictionary<string, int>()
		{
			{ "Common", 1 },
			{ "Uncommon", 2 },
			{ "Rare", 3 },
			{ "Epic", 4 },
			{ "Legendary", 5 }
		};

		if (!a.Rarity.Equals(b.Rarity) && rarityOrder.ContainsKey(a.Rarity) && rarityOrder.ContainsKey(b.Rarity))
		{
			return rarityOrder[a.Rarity] > rarityOrder[b.Rarity] ? 1 : -1;
		}

		if (a.DustQuantity != b.DustQuantity)
		{
			return a.DustQuantity.CompareTo(b.DustQuantity);
		}

		// string.Compare with two arguments compares names in a culture-sensitive way.
		return string.Compare(a.LocalizedText, b.LocalizedText);
	}
	#endregion

	#region Private methods
	/// <summary>
	/// The three handlers are bound by method name, so these strings must match the handler names
	/// below.
	/// </summary>
	private void AttemptEnchantGear()
	{
		EventDelegate onSuccess = new EventDelegate();
		onSuccess.target = this;
		onSuccess.methodName = "HandleGearEnchanted";

		EventDelegate onBroken = new EventDelegate();
		onBroken.target = this;
		onBroken.methodName = "HandleGearBroken";

		EventDelegate onUnaltered = new EventDelegate();
		onUnaltered.target = this;
		onUnaltered.methodName = "HandleGearUnaltered";

		ServiceLocator.EnchantmentManager.EnchantGear(this.GearSlot, this.SelectedGearToConsume, this.catalystModifierId, this.shieldModifierId, onSuccess, onBroken, onUnaltered);

		// The consumed list and the selection are emptied right after the call, so the next
		// attempt starts with nothing picked.
		this.ConsumedGearScrollView.RemoveAllItems();
		this.SelectedGearToConsume.Clear();
        this.RefreshPopup();
	}

	private void HandleGearEnchanted(GearEntry gear)
	{
		this.LoadingParticleRoot.SetActive(false);
		this.GearEnchantedParticleRoot.SetActive(true);
		this.ResetPopup(gear);

	    // The level is read after ResetPopup and turned into a zero-based icon index; for example,
	    // level 3 slams EnchantmentLevelIcons[2].
	    int index = ServiceLocator.EnchantmentManager.GetGearEnchantmentLevel(gear.Hero, gear.Slot) - 1;
	    TweenUtil.Slam(this.GearSlot.EnchantmentLevelIcons[index].FilledIconRoot, 5f, 0.15f);

		ServiceLocator.SoundManager.PlayClip("select_dot_on_map_01");
		ServiceLocator.UIManager.ShowFlyupText(JB.Loc("enchantment_gear_enchanted"), FlyupTextBehavior.DEFAULT, "FlyupText", 0.8f);
	}

    private void HandleGearBroken(GearEntry gear)
    {
        ServiceLocator.UIManager.ShowFlyupText(JB.Loc("enchantment_gear_broken"), FlyupTextBehavior.ERROR);

        this.LoadingParticleRoot.SetActive(false);
        this.GearBrokenParticleRoot.SetActive(true);
        this.ResetPopup(gear);

	    // The level is used as the index directly, one past the index the success handler uses;
	    // for example, level 2 pulses EnchantmentLevelIcons[2].
	    int index = ServiceLocator.EnchantmentManager.GetGearEnchantmentLevel(gear.Hero, gear.Slot);
	    TweenUtil.Pulse(this.GearSlot.EnchantmentLevelIcons[index].gameObject, 2.0f, 0.25f);

        ServiceLocator.SoundManager.PlayClip("UI_flag_appear_01");
    }

    private void HandleGearUnaltered(GearEntry gear)
    {
        // Unlike the other two results, this plays no result particle, tween or sound.
        ServiceLocator.UIManager.ShowFlyupText(JB.Loc("enchantment_gear_unaltered"), FlyupTextBehavior.ERROR);
        this.LoadingParticleRoot.SetActive(false);
        this.ResetPopup(gear);
    }

	/// <summary>
	/// Owned material counts only up to the cost. For example, cost 500 with 300 owned and one
	/// picked item worth 250 gives 300 + 250 = 550 &gt;= 500, which is true. When the cost is zero
	/// the result is always true.
	/// </summary>
	private bool HasEnoughMaterialsToEnchant
	{
		get
		{
			return EnchantmentMaterialToBeUsed + CurrentToBeConvertedEnchantmentMaterial >= EnchantmentMaterialCost;
		}
	}

	private int EnchantmentMaterialOwned
	{
		// The owned resource value is truncated to int.
		get { return (int)GameState.Player.GetResourceValue("e_resource_enchantment_material"); }
	}

	private int EnchantmentMaterialToBeUsed
	{
		// Capping at the cost keeps the bar and the needed label from counting more owned material
		// than one enchant uses.
		get { return Math.Min(this.EnchantmentMaterialOwned, this.EnchantmentMaterialCost); }
	}

	private int CurrentToBeConvertedEnchantmentMaterial
	{
		get
		{
			// Sums the manager's per-item amount times the picked count; for example, 2 of an item
			// worth 40 plus 1 worth 100 gives 180.
			int currentAmount = 0;
			foreach (KeyValuePair<string, double> kvPair in this.SelectedGearToConsume)
			{
				int materialPerItem = ServiceLocator.EnchantmentManager.GetEnchantmentMaterialAmount(kvPair.Key);
				currentAmount += materialPerItem * (int)kvPair.Value;
			}

			return currentAmount;
		}
	}

	private void SetupEnchantmentMaterialCost()
	{
	    // At max level the cost is zero, which the progress bar shows as empty; otherwise the cost
	    // is the one for the next level.
	    if (ServiceLocator.EnchantmentManager.MaxEnchantmentLevelForGearReached(this.GearSlot))
	    {
            this.EnchantmentMaterialCost = 0;
	    }
		else 
		{
	        int nextLevel = ServiceLocator.EnchantmentManager.GetNextGearEnchantmentLevel(GearSlot.Hero, GearSlot.Slot);
	        this.EnchantmentMaterialCost = ServiceLocator.EnchantmentManager.GetEnchantmentMaterialCostForLevel(nextLevel);
		}
	}

    /// <summary>
    /// Moves one unit of an item into the consumed list. Once the cost is covered, no more items
    /// are accepted, though the last item added can push the total past the cost.
    /// </summary>
    private void OnEnchantGearScrollViewItemClicked(EnchantGearScrollViewItem item)
    {
        if (ServiceLocator.EnchantmentManager.MaxEnchantmentLevelForGearReached(this.GearSlot))
        {
            ServiceLocator.UIManager.ShowFlyupText(JB.Loc("enchantment_max_level_reached"), FlyupTextBehavior.ERROR);
            return;
        }

        if (this.HasEnoughMaterialsToEnchant)
        {
            ServiceLocator.UIManager.ShowFlyupText(JB.Loc("enchantment_cost_reached"), FlyupTextBehavior.ERROR);
            TweenUtil.Pulse(this.EnchantGearButtonRoot, 1.2f, 0.25f);
            return;
        }

        string itemEtId = item.ItemEtID;

        // DataSource quantity is the count still free to pick; it is decremented below on each
        // successful add.
        if (this.InventoryScrollView.DataSource[itemEtId].Quantity > 0)
        {
            if (!this.SelectedGearToConsume.ContainsKey(itemEtId))
            {
                this.SelectedGearToConsume.Add(itemEtId, 1);
            }
            else
            {
                // Later clicks are also bounded by the count in the player's real inventory.
                if (this.SelectedGearToConsume[itemEtId] + 1 <= GameState.Player.Inventory.Values[itemEtId].Quantity)
                {
                    this.SelectedGearToConsume[itemEtId] += 1;
                }
                else 
                {
                    GameLog.debug("Trying to add gear to consume but somehow couldn't");
                    return;
                }
            }
        }
        else
        {
            ServiceLocator.UIManager.ShowFlyupText(JB.Loc("enchantment_already_added_all_item"), FlyupTextBehavior.ERROR);
            return;
        }

        // Only a successful add reaches this point, so every early return leaves the counts and
        // both lists unchanged.
        this.InventoryScrollView.DataSource[itemEtId].Quantity--;
        item.UpdateQuantityLabel(this.InventoryScrollView.DataSource[itemEtId].Quantity);

        this.ConsumedGearScrollView.AddItem(itemEtId, this.SelectedGearToConsume[itemEtId]);
        
        this.RefreshPopup();
    }

    /// <summary>
    /// Undoes one add: lowers the picked count, returns one unit to the inventory row's remaining
    /// count and label, and drops the entry from the dictionary and the consumed list at zero. For
    /// example, a count of 1 becomes 0 and the entry is removed.
    /// </summary>
    private void OnConsumedGearScrollViewItemClicked(ConsumedGearScrollViewItem item)
    {
        string itemEtId = item.ItemEtID;

        if (this.SelectedGearToConsume.ContainsKey(itemEtId))
        {
            this.SelectedGearToConsume[itemEtId]--;
            item.UpdateQuantityLabel(this.SelectedGearToConsume[itemEtId]);
        }

        if (this.InventoryScrollView.DataSource.ContainsKey(itemEtId))
        {
            this.InventoryScrollView.DataSource[itemEtId].Quantity++;
        }

        if (this.InventoryScrollView.items.ContainsKey(itemEtId))
        {
            this.InventoryScrollView.items[itemEtId].UpdateQuantityLabel(this.InventoryScrollView.DataSource[itemEtId].Quantity);
        }

        if (this.SelectedGearToConsume[itemEtId] <= 0)
        {
            this.SelectedGearToConsume.Remove(itemEtId);
            this.ConsumedGearScrollView.RemoveItem(itemEtId);
        }

        this.RefreshPopup();
    }

	public void OnShieldModifierClicked()
	{
		// The child popup reports the chosen id through OnShieldModifierSelected.
		this.enchantModPopup = ServiceLocator.UIManager.OpenPopupImmediate<EnchantmentModifierPopup>("EnchantmentModifierPopup", true, false);
		this.enchantModPopup.Setup("Shield", OnShieldModifierSelected);
	}

	public void OnShieldModifierSelected(string modifierId)
	{
		// A non-empty id with none owned starts a purchase, after a confirm popup when
		// IsConfirmRequired says so. An empty id or an owned modifier is applied directly, so
		// picking nothing clears the shield.
		if (!string.IsNullOrEmpty(modifierId) && GameState.Player.GetResourceValue(modifierId) == 0)
		{
			if (IsConfirmRequired(modifierId))
			{
				ShowConfirmPopup(modifierId, "Shield");
			}
			else
			{
				OnPurchaseConfirmed(modifierId, "Shield");
			}
		}
		else
		{
			this.SetActiveShield(modifierId);
		}
	}

	public void SetActiveShield(string modifierId)
	{
		// The popup always closes, but the icon and label are rebuilt only when the id changes.
		// The plus button stays shown for no modifier and is hidden once an icon loads.
		if (enchantModPopup != null)
		{
			enchantModPopup.Close();
			enchantModPopup = null;	
		}

		if (this.shieldModifierId != modifierId)
		{
			this.shieldModifierId = modifierId;
			this.ShieldPlus.gameObject.SetActive(true);
			this.ShieldModifierRoot.DestroyAllChildren();
			if (!string.IsNullOrEmpty(modifierId))
			{
				LoadModifierIcon(ShieldModifierRoot, modifierId);
				this.ShieldPlus.gameObject.SetActive(false);
			}

			this.UpdateBreakChanceLabel();
		}
	}

	public void OnCatalystModifierClicked()
	{
		this.enchantModPopup = ServiceLocator.UIManager.OpenPopupImmediate<EnchantmentModifierPopup>("EnchantmentModifierPopup", true, false);
		this.enchantModPopup.Setup("Catalyst", OnCatalystModifierSelected);
	}

	public void OnCatalystModifierSelected(string modifierId)
	{
		// Same purchase-or-apply choice as for the shield, tagged Catalyst so
		// ProcessModifierPurchase applies it to the catalyst slot.
		if (!string.IsNullOrEmpty(modifierId) && GameState.Player.GetResourceValue(modifierId) == 0)
		{
			if (IsConfirmRequired(modifierId))
			{
				ShowConfirmPopup(modifierId, "Catalyst");
			}
			else
			{
				OnPurchaseConfirmed(modifierId, "Catalyst");
			}
		}
		else
		{
			this.SetActiveCatalyst(modifierId);
		}
	}

	/// <summary>
	/// Same flow as SetActiveShield, but it recomputes the success chance label instead of the
	/// break chance.
	/// </summary>
	public void SetActiveCatalyst(string modifierId)
	{
		if (enchantModPopup != null)
		{
			enchantModPopup.Close();
			enchantModPopup = null;	
		}

		if (this.catalystModifierId != modifierId)
		{
			this.catalystModifierId = modifierId;
			this.CatalystPlus.gameObject.SetActive(true);
			this.CatalystModifierRoot.DestroyAllChildren();
			if (!string.IsNullOrEmpty(modifierId))
			{
				LoadModifierIcon(this.CatalystModifierRoot, modifierId);
				this.CatalystPlus.gameObject.SetActive(false);
			}

			this.UpdateSuccessChanceLabel();
		}
	}

	// ---------------------- MODIFIER STORE ----------------------

	private bool IsConfirmRequired(string modifierId)
	{
		// Only the first cost entry the enumeration yields decides the result: confirmation is
		// needed when it is the premium resource and its amount is at least the tuned
		// ShopConfirmAmount. Having no ShopComponent or no costs means no confirmation.
		GameObject entity = ServiceLocator.EntityTemplates.getEntityTemplateByName(modifierId);
		ShopComponent sc = entity.GetComponent<ShopComponent>();

		if (sc != null)
		{
			Dictionary<string, int> costs = sc.ShopRequirements.GetConsumeAmounts("Purchase", null);

			foreach (KeyValuePair<string, int> kvp in costs)
			{
				return kvp.Key.Equals("e_resource_premium") && kvp.Value >= MasterTuningComponent.Instance.ShopConfirmAmount;
			}
		}

		return false;
	}

	private void ShowConfirmPopup(string modifierId, string modifierType)
	{
		string title = JB.Loc(modifierId + "_confirm_title", "Resources");
		string body = JB.LocWithParams("shop_confirm_body", Hash.Create(new object[] { "item", JB.Loc(modifierId + "_title", "Resources") }));
		// The yes action calls OnPurchaseConfirmed by name with the id and type as parameters 0
		// and 1, so that method's parameter order must stay the same.
		EventDelegate yesAction = new EventDelegate();
		yesAction.target = this;
		yesAction.methodName = "OnPurchaseConfirmed";
		yesAction.parameters[0].value = modifierId;
		yesAction.parameters[1].value = modifierType;

		OneButtonPopup oneButtonPopup = ServiceLocator.UIManager.OpenPopupImmediate<OneButtonPopup>("DefaultPopup", true, false);
		oneButtonPopup.SetupBuy(title, body, ServiceLocator.ShopManager.GetPurchaseCost(modifierId).ToString("N0"), yesAction, "e_resource_premium");
	}

	private void OnPurchaseConfirmed(string modifierId, string modifierType)
	{
		GameObject entity = ServiceLocator.EntityTemplates.getEntityTemplateByName(modifierId);
		ShopComponent sc = entity.GetComponent<ShopComponent>();

		// Without a ShopComponent an out-of-resource message is shown. Otherwise, any cost above
		// the player's balance leads to the out-of-resource popup, and a fully affordable cost is
		// bought at once.
		if (sc == null)
		{
			ServiceLocator.UIManager.ShowFlyupText(JB.LocWithParams("oor_header", "Resources", Hash.Create(new object[] { "resourceName", JB.Loc(modifierId, "Resources") })), FlyupTextBehavior.ERROR);
		}
		else
		{
			Dictionary<string, int> costs = sc.ShopRequirements.GetConsumeAmounts("Purchase", null);
			Dictionary<string, int> insufficientCosts = GetInsufficientCosts(costs);

			if (insufficientCosts.Count > 0)
			{
				ShowOutOfResourcePopup(modifierId, modifierType, costs, insufficientCosts);
			}
			else
			{
				ProcessModifierPurchase(modifierId, modifierType, costs);
			}
		}
	}

	private void ProcessModifierPurchase(string modifierId, string modifierType, Dictionary<string, int> costs)
	{
		// Logs one stats purchase per cost resource, buys one unit, then applies it to the slot
		// named by modifierType; any other type is bought without being applied.
		foreach (KeyValuePair<string, int> kvp in costs)
		{
			ServiceLocator.Stats.Purchase(modifierId, kvp.Key, kvp.Value, 1);
		}

		ServiceLocator.ShopManager.PurchaseResource(modifierId, 1);

		if (modifierType == "Catalyst")
		{
			SetActiveCatalyst(modifierId);
		}
		else if (modifierType == "Shield")
		{
			SetActiveShield(modifierId);
		}
	}

	private Dictionary<string, int> GetInsufficientCosts(Dictionary<string, int> purchaseCosts)
	{
		// Keeps each cost whose amount exceeds the balance, at its full amount; for example, a
		// cost of 50 against a balance of 30 is kept as 50. An empty result means everything is
		// affordable.
		Dictionary<string, int> insufficientCosts = new Dictionary<string, int>();

		foreach (var kvp in purchaseCosts)
		{
			if (kvp.Value > GameState.Player.GetResourceValue(kvp.Key))
			{
				insufficientCosts[kvp.Key] = kvp.Value;
			}
		}

		return insufficientCosts;
	}

	private void ShowOutOfResourcePopup(string modifierId, string modifierType, Dictionary<string, int> costs, Dictionary<string, int> insufficientCosts)
	{
		// The ok action is bound by name to ProcessModifierPurchase, with the id, type and full
		// costs as its three parameters.
		EventDelegate okAction = new EventDelegate();
		okAction.target = this;
		okAction.methodName = "ProcessModifierPurchase";
		okAction.parameters[0].value = modifierId;
		okAction.parameters[1].value = modifierType;
		okAction.parameters[2].value = costs;

		ServiceLocator.UIManager.ShowOutOfResource(
			insufficientCosts,
			"enchantment",
			null,
			okAction,
			null);
	}

	private void LoadModifierIcon(GameObject parent, string modifierId)
	{
		GameObject entity = ServiceLocator.EntityTemplates.getEntityTemplateByName(modifierId);
		AssetComponent component = entity.GetComponent<AssetComponent>();
		// The icon is set up in the cache callback: it is sized to 90 by 90 and drawn one depth
		// above the parent widget.
		ServiceLocator.ResourceCache.Create(component.Icon, parent, delegate(GameObject icon)
		{
			parent.AddChild(icon);
			icon.transform.localPosition = new Vector3(-1.26f, 1f, 0f);
			icon.transform.localScale = Vector3.one;
			icon.GetComponent<UIWidget>().MakePixelPerfect();
			icon.GetComponent<UIWidget>().width = 90;
			icon.GetComponent<UIWidget>().height = 90;
			icon.GetComponent<UIWidget>().depth = parent.GetComponent<UIWidget>().depth + 1;
		});
	}

	private void ResetPopup(GearEntry gear)
	{
		// Both modifiers are cleared directly rather than through the SetActive methods, and the
		// cost is re-read for the gear's new level before the refresh.
		this.catalystModifierId = null;
		this.shieldModifierId = null;

		this.CatalystPlus.gameObject.SetActive(true);
		this.CatalystModifierRoot.DestroyAllChildren();

		this.ShieldPlus.gameObject.SetActive(true);
		this.ShieldModifierRoot.DestroyAllChildren();

		this.GearSlot.SetupForEnchantment(gear.Hero, gear.Slot, gear.GearId);
		this.SetupEnchantmentMaterialCost();
		this.RefreshPopup();
	}

    /// <summary>
    /// Call after any change to owned material, selections, cost or modifiers, since every label
    /// depends on them.
    /// </summary>
    private void RefreshPopup()
    {
		this.EnchantmentMaterialOwnedLabel.text = this.EnchantmentMaterialOwned.ToString("N0");

		this.UpdateEnchantmentMaterialNeededLabel();
		this.UpdateEnchantmentMaterialProgressBar();

		this.UpdateSuccessChanceLabel();
		this.UpdateBreakChanceLabel();
    }

	private void UpdateEnchantmentMaterialProgressBar()
	{
		if (this.EnchantmentMaterialCost > 0)
		{
			// The bar shows the covered fraction; for example, 300 capped owned plus 150 converted
			// over a cost of 600 gives 0.75. An overshooting item can make the value exceed 1.
			this.EnchantmentMaterialProgressBar.value = (float)(this.EnchantmentMaterialToBeUsed + this.CurrentToBeConvertedEnchantmentMaterial) / (float)this.EnchantmentMaterialCost;
		}
		else
		{
			// A zero cost, as at max level, shows an empty bar instead of dividing by zero.
			this.EnchantmentMaterialProgressBar.value = 0;
		}

		this.EnchantmentMaterialProgressBar.SyncDisplayValue();
	}

	private void UpdateEnchantmentMaterialNeededLabel()
	{
        if (ServiceLocator.EnchantmentManager.MaxEnchantmentLevelForGearReached(this.GearSlot))
        {
            this.EnchantmentMaterialNeededLabel.text = JB.Loc("enchantment_max_level_reached");
        }
        else 
		{
			int totalMaterial = EnchantmentMaterialToBeUsed + CurrentToBeConvertedEnchantmentMaterial;

			var convertedAmount = string.Empty;
			// The total is green when it covers the cost and red otherwise, using bracketed color
			// codes inside the label text.
			if (this.HasEnoughMaterialsToEnchant)
			{
				convertedAmount = "[22FF8E]" + totalMaterial.ToString("N0");
			}
			else
			{
				convertedAmount = "[E93910FF]" + totalMaterial.ToString("N0");
			}

            var costAmount = this.EnchantmentMaterialCost.ToString("N0");
            this.EnchantmentMaterialNeededLabel.text = JB.LocWithParams("enchantment_material_needed",
                Hash.Create(new object[] { "convertedAmount", convertedAmount, "costAmount", costAmount }));
        }
	}

	private void UpdateSuccessChanceLabel()
	{
		int nextLevel = ServiceLocator.EnchantmentManager.GetNextGearEnchantmentLevel(GearSlot.Hero, GearSlot.Slot);
		string color = string.Empty;
        double chance = ServiceLocator.EnchantmentManager.GetSuccessChanceForLevel(nextLevel);
		// Only the catalyst's first buff is read, and it counts only when it targets
		// SuccessChance, which also turns the number green. The percent is capped at 100; for
		// example, 0.85 plus 0.25 shows 100.
		if (!string.IsNullOrEmpty(this.catalystModifierId))
		{
			GameObject catalystEntity = ServiceLocator.EntityTemplates.getEntityTemplateByName(this.catalystModifierId);
			EnchantmentModifierComponent modifier = catalystEntity.GetComponent<EnchantmentModifierComponent>();
			Buff b = modifier.Buffs[0];
			if (b.TargetAttribute.Equals("SuccessChance"))
			{
                chance += b.Amount;
				color += "[22FF8E]";
			}
		}
   
        color += Mathf.Min((float)chance * 100f, 100f).ToString("N0");
		this.SuccessChanceLabel.text = JB.LocWithParams("enchantment_success_chance",
			Hash.Create(new object[] { "percent", color }));
	}

	private void UpdateBreakChanceLabel()
	{
		int nextLevel = ServiceLocator.EnchantmentManager.GetNextGearEnchantmentLevel(GearSlot.Hero, GearSlot.Slot);
		string color = string.Empty;
        double chance = ServiceLocator.EnchantmentManager.GetBreakChanceForLevel(nextLevel);
		// Same as the success label, but for the shield's BreakChance buff, and the value is
		// floored at 0; for example, a base of 0.1 with a buff of -0.15 shows 0.
		if (!string.IsNullOrEmpty(this.shieldModifierId))
		{
			GameObject shieldEntity = ServiceLocator.EntityTemplates.getEntityTemplateByName(this.shieldModifierId);
			EnchantmentModifierComponent modifier = shieldEntity.GetComponent<EnchantmentModifierComponent>();
			Buff b = modifier.Buffs[0];
			if (b.TargetAttribute.Equals("BreakChance"))
			{
                chance += b.Amount;
				color += "[22FF8E]";
			}
		}
   
        color += Mathf.Max(0f, (float)chance * 100f).ToString("N0");
		this.BreakChanceLabel.text = JB.LocWithParams("enchantment_break_chance",
			Hash.Create(new object[] { "percent", color }));
	}

	public void ShowCatalystToolTip()
	{
		this.CatalystToolTip.SetActive(true);
		TweenUtil.FadeIn(this.CatalystToolTip, 0.25f);
	}

	public void HideCatalystToolTip()
	{
		this.CatalystToolTip.SetActive(false);
		// Hiding resets the alpha to 0, so the next show fades in from transparent.
		this.CatalystToolTip.SetAlpha(0f);
	}

	public void ShowShieldToolTip()
	{
		this.ShieldToolTip.SetActive(true);
		TweenUtil.FadeIn(this.ShieldToolTip, 0.25f);
	}

	public void HideShieldToolTip()
	{
		this.ShieldToolTip.SetActive(false);
		this.ShieldToolTip.SetAlpha(0f);
	}
	#endregion
}
