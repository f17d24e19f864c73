/*
 * Shared upgrade popup for buildings, plus the button handlers that start a normal or instant
 * upgrade. Init stores the interaction, costs and persistent data, and titles the popup with the
 * next level. It clears labels and bars and greys the upgrade button when a resource cap blocks
 * the purchase. It then loads the icon through the virtual SetIcon, lists unlocks, shows up to two
 * costs with icons, and sets the upgrade time, the instant cost and the requirement gating.
 * Subclasses call base.Init first, then fill Capacity and the bars through currentValue,
 * upgradeValue and maxValue with SetUpgradeLabel and SetProgressBar, and call OnPopupReady
 * themselves, since this Init does not.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

public class UpgradePopup : PopupBehavior
{
	public UILabel	Title;
	public UILabel	Capacity;
	public UILabel	ReqLabel1;
	public UILabel	ReqLabel2;
	public UILabel	ReqLabel3;
	public UILabel	CantUpgradeLabel;
	public UILabel	InstantUpgradeLabel;
	
	public UIProgressBar CurrentCapacityBar;
	public UIProgressBar UpgradeCapacityBar;
	
	public GameObject	IconContainer1;
	public GameObject	IconContainer2;
	public GameObject	ResourceBG1;
	public GameObject	ResourceBG2;
	public GameObject	CurrentContainer;
	public GameObject	UpgradeContainer;
	public GameObject	CanUpgrade;
	public GameObject	CantUpgrade;
	public GameObject	InstantUpgrade;
	public UIButton		UpgradeButton;
	public UIButton		InstantUpgradeButton;

	/// <summary>
	/// Set by Init and used by every upgrade handler, so Init must run before any button is
	/// pressed.
	/// </summary>
	protected UpgradeInteraction Interaction;
	protected UpgradeComponent	 UpComp;
    protected UpgradeData        UpData;
    /// <summary>
    /// These hold scratch values shared with subclasses, which overwrite them for each label and
    /// bar they fill.
    /// </summary>
    protected double currentValue;
	protected double upgradeValue;
	protected double maxValue;

	public GameObject UnlockBGGO;
	public UIGrid UnlockScrollPanel;
	public UIPanel UnlockScrollContainer;
	protected Dictionary<string, int> ResourceCosts;
	/// <summary>
	/// Subclasses may change this before calling base.Init; it is passed to each
	/// UnlockableItem.Setup.
	/// </summary>
	protected float UnlockableItemScale = 0.25f;

	// Virtual because derived classes may not define an init that matches these parameters and now the compiler warns us about that.
	public virtual void Init(Dictionary<string, int> Costs, GameObject entityTemplate, UpgradeData persistentData, UpgradeInteraction interaction)
	{
		this.Interaction = interaction;
		this.ResourceCosts = Costs;

		UpData = persistentData;
		
		// show values
		Title.text = JB.LocWithParams("upgrade_to_level", Hash.Create(new object[,] {
			{"level", (persistentData.UpgradeLevel + 1).ToString("N0")}
			}));
		
		this.ReqLabel1.text = string.Empty;
		this.ReqLabel2.text = string.Empty;
		this.ReqLabel3.text = string.Empty;
		
		if (Capacity != null)
			Capacity.text = string.Empty;
		
		// reset progress bars
		if (CurrentCapacityBar != null) {
			CurrentCapacityBar.value = 0f;
			CurrentCapacityBar.SyncDisplayValue();
		}
		
		if (UpgradeCapacityBar != null) {
			UpgradeCapacityBar.value = 0f;
			UpgradeCapacityBar.SyncDisplayValue();
		}		
		
		// Show can't upgrade button if they don't have enough Upgrade Materials
		UpComp = entityTemplate.GetComponent<UpgradeComponent>();

		// The cap check below runs only when the "Upgrade" requirements fail.
		if (UpComp.UpgradeRequirements.Check("Upgrade").Success == false)
		{		
			Dictionary<string,int> requirements = UpComp.UpgradeRequirements.GetConsumeDeltas("Upgrade", null);
			foreach(KeyValuePair<string, int> costs in requirements)
			{							
				// Event resources are mapped before the template lookup; the resource's
				// MaxQuantityResource names the resource that holds its cap.
				string resource = ServiceLocator.EventManager.ReplaceEventResource(costs.Key);
				GameObject entityResource = ServiceLocator.EntityTemplates.getEntityTemplateByName(resource);
				ResourceComponent resc = entityResource.GetComponent<ResourceComponent>();
				if (UpgradeButton != null && !String.IsNullOrEmpty(resc.MaxQuantityResource))
				{
					// The button is greyed when the delta plus current holdings would exceed the
					// cap's value; for example, a cap of 1,000, holding 800 and a delta of 300
					// gives 1,100.
					if (GameState.Player.GetResourceValue(resc.MaxQuantityResource) < costs.Value + GameState.Player.GetResourceValue(resource))
					{
						UpgradeButton.defaultColor = new Color(0.75f, 0.75f, 0.75f, 1f);
						UpgradeButton.UpdateColor(true);
						// Besides greying, the button's click sound is muted.
						UpgradeButton.PlaySound = false;
						if (ReqLabel3 != null) {
							// Every widget under ReqLabel3 takes the same grey, so the time row
							// matches the disabled button.
							UIWidget[] widgets = ReqLabel3.gameObject.GetComponentsInChildren<UIWidget>();
							foreach (UIWidget w in widgets) {
								w.color = UpgradeButton.defaultColor;
							}
						}
					}
				}
			}
		}

		GameObject upLevelEntity = ServiceLocator.EntityTemplates.getEntityTemplateByName(UpComp.UpgradeEntityTemplateId);
		
		// This call is virtual, so subclasses can choose which template's icon is shown.
		SetIcon(entityTemplate,upLevelEntity);

		if (UpComp.Unlocks != null && UpComp.Unlocks.Count > 0)
		{
			UnlockBGGO.SetActive(true);
			foreach (Unlockable unlockable in UpComp.Unlocks)
			{
				GameObject item = ServiceLocator.ResourceCache.FetchPrefabFromDisk("UnlockableItem");
				// Each unlock gets a fresh prefab instance. It is given a UIDragScrollView that
				// points at the scroll view on the grid's parent, so dragging an item scrolls the
				// list.
				item.AddComponent<UIDragScrollView>().scrollView = UnlockScrollPanel.transform.parent.gameObject.GetComponent<UIScrollView>();
				item.GetComponent<UnlockableItem>().Setup(unlockable, UnlockableItemScale);
				UnlockScrollPanel.gameObject.AddChild(item);
				item.transform.localScale = Vector3.one;
				// The grid is repositioned after every added item.
				UnlockScrollPanel.Reposition();
			}
		}
		else
		{
			if (UnlockBGGO != null) {
				UnlockBGGO.SetActive(false);
			}
		}

		if(ResourceBG1 != null && ResourceBG2 != null) {
			// Both backgrounds start hidden and are shown again only for cost slots that get
			// filled.
			ResourceBG1.SetActive(false);
			ResourceBG2.SetActive(false);
		}

		// index counts handled entries; only the first two entries of the cost dictionary's
		// enumeration are displayed.
		var index = 0;
		foreach(KeyValuePair<string, int> costs in Costs)
		{
			if(index == 0) {
				ReqLabel1.text = costs.Value.ToString("N0");
				
				if(GameState.Player.GetResourceValue(costs.Key) < costs.Value) {
					// An unaffordable cost is tinted orange; the check uses the original key, not
					// the event-mapped one.
					ReqLabel1.color = new Color(0.99215686f, 0.40784314f, 0.1882353f);
				}
				
				string resc = ServiceLocator.EventManager.ReplaceEventResource(costs.Key);
				GameObject resource = ServiceLocator.EntityTemplates.getEntityTemplateByName(resc);
				if(resource != null) {
					AssetComponent asset = resource.GetComponent<AssetComponent>();
					if(asset != null) {
						ServiceLocator.ResourceCache.Create(asset.Icon, IconContainer1, go=>{
							IconContainer1.AddChild(go);
							go.transform.localPosition = Vector3.zero;
							go.transform.localScale = Vector3.one;
							go.GetComponent<UIWidget>().depth = ReqLabel1.depth;
						},false);
					}
					else {
						GameLog.warn("AssetComponent not found for " + costs.Key);
					}
				}
				else {
					GameLog.warn("Invalid cost resource " + costs.Key);
				}
				
				if(ResourceBG1 != null) {
					ResourceBG1.SetActive(true);
				}
			}
			
			if(index == 1) {
				this.ReqLabel2.text = costs.Value.ToString("N0");
				
				if(GameState.Player.GetResourceValue(costs.Key) < costs.Value) {
					ReqLabel2.color = new Color(0.99215686f, 0.40784314f, 0.1882353f);
				}
				
				string resc = ServiceLocator.EventManager.ReplaceEventResource(costs.Key);
				GameObject resource = ServiceLocator.EntityTemplates.getEntityTemplateByName(resc);
				if(resource != null) {
					AssetComponent asset = resource.GetComponent<AssetComponent>();
					if(asset != null) {
						ServiceLocator.ResourceCache.Create(asset.Icon, IconContainer2, go=>{
							IconContainer2.AddChild(go);
							go.transform.localPosition = Vector3.zero;
							go.transform.localScale = Vector3.one;
							go.GetComponent<UIWidget>().depth = ReqLabel2.depth;
						},false);
					}
					else {
						GameLog.warn("AssetComponent not found for " + costs.Key);
					}
				}
				else {
					GameLog.warn("Invalid cost resource " + costs.Key);
				}
				
				if(ResourceBG2 != null) {
					ResourceBG2.SetActive(true);
				}
			}

			// After two entries index is 2, so a third entry stops the loop and index never
			// exceeds 2.
			if(index > 1) {
				break;
			}

			index++;
		}
		
		// With exactly one cost, the label and its background move down 20 units to fill the gap
		// left by the empty second row.
		if(index == 1) {
			ReqLabel1.transform.localPosition = new Vector3(ReqLabel1.transform.localPosition.x, ReqLabel1.transform.localPosition.y - 20f);
			if(ResourceBG1 != null) {
				ResourceBG1.transform.localPosition = new Vector3(ResourceBG1.transform.localPosition.x, ResourceBG1.transform.localPosition.y - 20f);
			}
		}
		
		this.ReqLabel3.text = Util.FormatTime(UpComp.UpgradeTime, true);

		if (InstantUpgradeButton != null)
		{
			// The instant price comes from the interaction, and the button is muted when premium
			// currency is short.
			int instantUpgradeCost = Interaction.CalculateInstantUpgradeCost();
			this.InstantUpgradeLabel.text = instantUpgradeCost.ToString("N0");
			if (GameState.Player.GetResourceValue("e_resource_premium") < instantUpgradeCost)
				InstantUpgradeButton.PlaySound = false;
		}
		
		// Check Requirements
		if (CantUpgrade != null) {
			RequirementCollection requirements = entityTemplate.GetComponent<UpgradeComponent>().UpgradeRequirements;
			Dictionary<string,object> eventData = new Dictionary<string, object>();
			// This event data scopes the counter requirement check to the GuildhallLevel counter.
			eventData ["CounterName"] = "GuildhallLevel";
			
			// check guild hall requirement
			RequirementCheckResult res = requirements.CheckRequirementType("Upgrade", "CounterRequirement", null, eventData);
			if(!res.Success){
				// Can't upgrade! Show correct info on screen.
				CanUpgrade.SetActive(false);
				CantUpgrade.SetActive(true);
				InstantUpgrade.SetActive(false);
				
				CantUpgradeLabel.text = requirements.GetLocalizedMessage("Upgrade");
			}else{
				// check acount level requirement
				res = requirements.CheckRequirementType("Upgrade", "AccountLevelRequirement");
				if(!res.Success){
					// Can't upgrade! Show correct info on screen.
					CanUpgrade.SetActive(false);
					CantUpgrade.SetActive(true);
					
					CantUpgradeLabel.text = requirements.GetLocalizedMessage("Upgrade");
					InstantUpgrade.SetActive(false);
				}else{
					// Can upgrade, enable the upgrade button.
					CantUpgrade.SetActive(false);
				}
			}			
		}	
		
		// Below guildhall level 2 the instant option is hidden and the normal button moves to x
		// -105.
		if (GameState.Player.GetCounterValue("GuildhallLevel") < 2 && InstantUpgrade != null) {
			InstantUpgrade.SetActive(false);
			CanUpgrade.transform.localPosition = new Vector3(-105f, CanUpgrade.transform.localPosition.y, 0f);
		}
	}

	public virtual void SetIcon(GameObject entityTemplate, GameObject upgradeEntityTemplate)
	{
		// The icon comes from the upgrade template passed in, not the current one.
		var asset = upgradeEntityTemplate.GetComponent<AssetComponent>();
		if (asset != null)
		{
			ServiceLocator.ResourceCache.Create(asset.Icon, CurrentContainer, go =>{
				if (go != null) {
					CurrentContainer.AddChild(go);
					go.transform.localPosition = Vector3.zero;
					go.transform.localScale = Vector3.one;

					UIWidget widget = go.GetComponent<UIWidget>();
					// The widget is made pixel perfect, then forced to 110 by 110 at depth 10 with
					// its aspect ratio tied to width.
					widget.MakePixelPerfect();
					widget.keepAspectRatio = UIWidget.AspectRatioSource.BasedOnWidth;
					widget.width = 110;
					widget.height = 110;
					widget.depth = 10;

				}
			},false);
		}
		else
		{
			GameLog.warn("WAS NULL");
		}
	}	
	
	public void SetUpgradeLabel(UILabel label, string text, double currentValue, double upgradeValue) {
		// Appends " + " and the difference: text, 500 and 800 become "text + [009548]300".
		SetUpgradeLabel(label, text + " + ", (upgradeValue - currentValue).ToString("N0"));
	}
	
	public void SetUpgradeLabel(UILabel label, string baseText, string upgradeText) {
		// [009548] is an NGUI colour tag, so the upgrade part renders green.
		label.text = baseText + "[009548]" + upgradeText;
	}
	
	public void SetProgressBar(UIProgressBar currentBar, UIProgressBar upgradeBar, double currentValue, double upgradeValue, double maxValue) {
		// Each bar is its value divided by maxValue and clamped to 1, e.g. 300 of 400 gives 0.75;
		// with maxValue 0 a positive value divides to infinity and clamps to 1.
		currentBar.value = (float)Math.Min(1f, (currentValue / maxValue));
		currentBar.SyncDisplayValue();
		
		upgradeBar.value = (float)Math.Min(1f, (upgradeValue / maxValue));
		upgradeBar.SyncDisplayValue();
	}

	public virtual void OnUpgrade ()
	{
		tryUpgrade ();
	}
	
	
	public void tryUpgrade() 
	{
		// Nothing happens unless the interaction reports the upgrade materials can be purchased;
		// otherwise the upgrade starts and the popup closes.
		if (!Interaction.CanPurchaseUpgradeMaterials())
			return;		
		
		Interaction.StartUpgrade ();
		Close ();
	}

	public void OnInstantUpgradeClicked ()
	{
		TryInstantUpgrade ();
	}
	
	
	public void TryInstantUpgrade() {
		// The cost is computed before the materials check.
		int cost =  Interaction.CalculateInstantUpgradeCost();
		
		if (!Interaction.CanPurchaseUpgradeMaterials())
			return;
		
		if(GameState.Player.GetResourceValue("e_resource_premium") >= cost)
		{
			// Costs at or above the shop confirm amount open a confirmation popup. Its delegate
			// names InstantlyUpgrade by string, so renaming that method breaks the callback.
			if(cost >= MasterTuningComponent.Instance.ShopConfirmAmount)
			{
				string buildingName = JB.Loc(UpComp.GetEntityTemplateId()+"_title", "Buildings");
				string title = JB.Loc("rush_upgrade_title");
				string body = JB.LocWithParams("rush_upgrade_body", Hash.Create(new object[,] {
					{ "buildingName", buildingName },
					{ "amount", cost.ToString("N0") }
				}));
				
				
				EventDelegate del = new EventDelegate();
				del.target = this;
				del.methodName = "InstantlyUpgrade";
				
				OneButtonPopup popup = ServiceLocator.UIManager.OpenPopupImmediate<OneButtonPopup>("DefaultPopup", true, false);
				popup.SetupBuy(title, body, cost.ToString("N0"), del, "e_resource_premium");
			}
			else
			{
				InstantlyUpgrade ();
			}
		}
		else
		{
			Dictionary<string,int> costs = new Dictionary<string, int>();
			// Only the shortfall is requested: a cost of 50 with 30 held gives 20, and
			// InstantlyUpgrade is again named by string as the follow-up.
			costs["e_resource_premium"]  = cost - (int)GameState.Player.GetResourceValue("e_resource_premium");
			ServiceLocator.UIManager.ShowOutOfResource(costs, "instant_upgrade", UpComp.GetEntityTemplateId(), (MonoBehaviour)this, "InstantlyUpgrade", null, false);
		}	
	}
	
	public void InstantlyUpgrade ()
	{
		Interaction.InstantUpgrade ();
		
		// Cleared before Close, so closing after an instant upgrade does not refocus the camera on
		// the building.
		RefocusOnBuilding = false;
		Close ();
	}
}
