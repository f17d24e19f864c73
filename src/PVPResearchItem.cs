/*
 * Renders one selectable tile in one of two modes. In lab mode it is backed by a ResearchComponent
 * set through Init. In crafting mode it is backed by an entity template id and a WarCollegePopup
 * set through InitForCrafting. Every protected property branches on whether ResearchItem is set,
 * so one of the two Init methods must assign its fields before Render reads them. Render picks the
 * locked or available layout, each of which fills labels and loads icons asynchronously from the
 * resource cache, and clicks are forwarded to whichever popup created the tile.
 */
using System.Collections.Generic;

using UnityEngine;


public class PVPResearchItem : MonoBehaviour
{
	[System.NonSerialized]
	public ResearchComponent ResearchItem;
	[System.NonSerialized]
	public PVPResearchPopup ParentPopup;
	[System.NonSerialized]
	public WarCollegePopup CraftingPopup;
	/// <summary>
	/// Passed to CraftingPopup.OnSlotClicked so the crafting popup knows which slot was pressed;
	/// lab mode does not read it.
	/// </summary>
	public int Index = 0;
	public string ItemEtId { get; protected set; }

	public GameObject EnabledStateGO;
	public GameObject EnabledIconRootGO;
	public UILabel EnabledTitle;
	public UILabel EnabledLevel;
	public UILabel EnabledCost;
	public GameObject EnabledCostRootGO;


	public GameObject DisabledStateGO;
	public GameObject DisabledOverlay;
	public GameObject DisabledIconRootGO;
	public UILabel DisabledTitle;
	public UILabel DisabledLevel;
	public UILabel ErrorText;

	public GameObject InfoButton;
	public UISprite Background;

	protected UIWidget CreatureIcon;
	protected UIWidget CostIcon;

	/// <summary>
	/// The mode is decided only by ResearchItem being non-null, so in crafting mode CraftingPopup
	/// and ItemEtId must be set instead or the else branches below will fail.
	/// </summary>
	protected bool isLab
	{
		get
		{
			return ResearchItem != null;
		}
	}

	public bool isLocked
	{
		get
		{
			if (isLab)
			{
				return ResearchItem.IsLocked;
			} else
			{
				// Find the shop requirements for the item, checking for the lockded state.
				Dictionary<string, object> parameters = new Dictionary<string, object>();
				// The owning building's entity id is passed as "BuildingID", so the same item can
				// be locked at one building and unlocked at another.
				parameters["BuildingID"] = CraftingPopup.EntityId;
				GameObject itemTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(ItemEtId, false);
				ShopComponent ksc = itemTemplate.GetComponent<ShopComponent>();
				// Locked means the "Locked" requirement check did not succeed.
				return !ksc.ShopRequirements.Check("Locked", null, parameters).Success;
			}
		}
	}

	protected string locEtId
	{
		get
		{
			if (isLab)
			{
				// Lab titles use the research template id with a "_title" suffix, looked up in the
				// "Research" sheet returned by locSheet.
				return ResearchItem.GetEntityTemplateId() + "_title";
			} else
			{
				return ItemEtId;
			}
		}
	}

	protected string locSheet
	{
		get
		{
			if (isLab)
			{
				return "Research";
			} else
			{
				return "Resources";
			}
		}
	}

	protected int itemLevel
	{
		get
		{
			if (isLab)
			{
				return ResearchItem.InferLevel();
			} else
			{
				// The counter holds the current upgrade count, so the shown level is one higher,
				// e.g. a counter of 2 shows level 3.
				return (int)GameState.Player.GetCounterValue(ItemEtId + "_level") + 1;
			}
		}
	}

	protected string creatureEtId
	{
		get
		{
			if (isLab)
			{
				return ResearchItem.RelatedEntityTemplateId;
			} else
			{
				return ItemEtId;
			}
		}
	}

	protected string lockedText
	{
		get
		{
			if (isLab)
			{
				return ResearchItem.Requirements.GetLocalizedMessage("Locked");
			} else
			{
				// Find the shop requirements for the item, checking for the lockded state.
				Dictionary<string, object> parameters = new Dictionary<string, object>();
				parameters["BuildingID"] = CraftingPopup.EntityId;
				GameObject itemTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(ItemEtId, false);
				ShopComponent ksc = itemTemplate.GetComponent<ShopComponent>();
				return ksc.ShopRequirements.GetLocalizedMessage("Locked", parameters);
			}
		}
	}

	public void Init(ResearchComponent rsc, PVPResearchPopup popup)
	{
		ResearchItem = rsc;
		ParentPopup = popup;

		// Render reads isLocked and the other mode-dependent properties, so both fields above must
		// be assigned before this call.
		Render();
	}

	public void InitForCrafting(string etId, WarCollegePopup popup)
	{
		ItemEtId = etId;
		CraftingPopup = popup;

		// Only crafting tiles switch the info button on; lab tiles keep the prefab's state.
		InfoButton.SetActive(true);

		Render();
	}

	public void OnClicked()
	{
		if (isLab)
		{
			ParentPopup.OnResearchItemSelected(ResearchItem);
		} else
		{
			CraftingPopup.OnSlotClicked(Index);
		}
	}
	
	public void OnInfoClicked()
	{
		CraftingPopup.OnInfoClicked(ItemEtId);
	}

	public void Render()
	{
		if (isLocked)
		{
			/// ResearchItem is not available to research
			/// display it locked with a requirement message
			SetupLocked();
		} else
		{
			SetupAvailable();
		}
	}

	/// <summary>
	/// Loads the icon of creatureEtId's template into container; if the template isn't found
	/// nothing is added.
	/// </summary>
	public void AddIcon(GameObject container, bool grayOut)
	{
		GameObject itemTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(creatureEtId, false);
		if (itemTemplate != null)
		{
			AssetComponent ac = itemTemplate.GetComponent<AssetComponent>();
			ServiceLocator.ResourceCache.Create(ac.Icon, container, delegate(GameObject go) {
				// The icon arrives asynchronously, and Unity's overloaded == reports a destroyed
				// tile as null, so an icon loaded after the tile was destroyed is destroyed
				// instead of parented.
				if (this != null) {
					container.AddChild(go);
					go.transform.localPosition = Vector3.zero;
					go.transform.localScale = Vector3.one;
					// The icon takes the cost label's depth so it draws in the same layer as the
					// tile's text.
					go.GetComponent<UIWidget>().depth = EnabledCost.depth;
					if(grayOut)
					{
						go.GetComponent<UIWidget>().Grayscale();
					}
					// CreatureIcon stays null until this callback runs, which is why
					// SetupUnavailable and SetColor null-check it.
					CreatureIcon = go.GetComponent<UIWidget>();
				} else {
					Object.Destroy(go);
				};
			});
		}
	}

	public void SetupLocked()
	{
		this.EnabledStateGO.SetActive(false);
		this.DisabledStateGO.SetActive(true);

		Background.Grayscale();
		DisabledTitle.text = JB.Loc(locEtId, locSheet);
		DisabledLevel.text = JB.LocWithParams("research_level", "Research", Hash.Create("level", itemLevel.ToString("N0")));
		ErrorText.text = lockedText;

		/// Do not show LEVEL for upgrades
		if (!isLab)
		{
			// The level text is still filled in above; for upgrades its object is simply hidden.
			DisabledLevel.gameObject.SetActive(false);
		}

		AddIcon(DisabledIconRootGO, true);
	}

	/// <summary>
	/// SetupUnavailable and SetColor only toggle grayscale on the background and whichever icons
	/// have already loaded; they do not swap the enabled and disabled roots.
	/// </summary>
	public void SetupUnavailable()
	{
		Background.Grayscale();
		if(CreatureIcon != null)
			CreatureIcon.Grayscale();
		if(CostIcon != null)
			CostIcon.Grayscale();
	}

	public void SetColor()
	{
		Background.DoColor();

		if(CreatureIcon != null)
		{
			CreatureIcon.DoColor();
		}
		if(CostIcon != null)
		{
			CostIcon.DoColor();
		}
	}

	public void SetupAvailable()
	{
		this.EnabledStateGO.SetActive(true);
		this.DisabledStateGO.SetActive(false);

		Background.DoColor();
		EnabledTitle.text = JB.Loc(locEtId, locSheet);
		EnabledLevel.text = JB.LocWithParams("research_level", "Research", Hash.Create("level", itemLevel.ToString("N0")));

		AddIcon(EnabledIconRootGO, false);
		
		/// Research a set of costs
		/// Upgrades only cost resource
		string costEtId = string.Empty;
		double costQuantity = 0;
		// Lab research shows only the first entry of its cost list, so a second cost never appears
		// on the tile.
		if(isLab == true)
		{
			// Use the Costs to find one of each item.
			Requirement[] costs = ResearchItem.Costs.Requirements;
			if(costs != null && costs.Length > 0)
			{
				costEtId = costs[0].CounterName;
				costQuantity = costs[0].Value;
			}
		} else
		{
			/// Use the ShopRequirements to find the resource cost
			GameObject itemTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(ItemEtId, false);
			ShopComponent ksc = itemTemplate.GetComponent<ShopComponent>();
			Dictionary<string, int> costs = ksc.ShopRequirements.GetConsumeAmounts("Purchase", null);

			// Crafting items show only the upgrade-materials amount from the "Purchase"
			// consumption; if that key is absent, costQuantity stays 0 and the label reads "0".
			if(costs.ContainsKey("e_resource_upgradematerials"))
			{
				costEtId = "e_resource_upgradematerials";
				costQuantity = costs["e_resource_upgradematerials"];
			}
		}

		EnabledCost.gameObject.SetActive(true);

		// Show the upgrade icon, it is a cost resource by not in the requirements
		GameObject resourceTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(costEtId, false);
		EnabledCost.text = costQuantity.ToString("N0");

		// Both branches below only log a warning; the cost amount has already been written, so the
		// tile still shows the number without an icon.
		if(resourceTemplate != null)
		{
			AssetComponent ac = resourceTemplate.GetComponent<AssetComponent>();
			if (ac != null)
			{
				ServiceLocator.ResourceCache.Create(ac.Icon, EnabledCostRootGO, delegate(GameObject go) {
					if (this != null) {
						EnabledCostRootGO.AddChild(go);
						go.transform.localPosition = Vector3.zero;
						go.transform.localScale = Vector3.one;
						go.GetComponent<UIWidget>().depth = EnabledCost.depth;
						CostIcon = go.GetComponent<UIWidget>();
					} else {
						Object.Destroy(go);
					};
				});
			} else {
				GameLog.warn("AssetComponent not found for " + costEtId);
			}
		} else
		{
			GameLog.warn("Invalid cost resource " + costEtId);
		}
	}
}
