/*
 * Shows a prompt offering to buy missing resources with premium currency, and carries out that
 * purchase. InitMultiple fills the labels, icons and total gem cost from a map of resource names
 * to amounts, logs the prompt and tells the UI manager the popup is ready. A purchase goes through
 * OnPurchaseConfirmed, which first calls PreflightPurchase to check storage capacity and gem
 * balance. It then deducts gems, grants each resource, reports the spend and runs the success
 * delegate. Closing without a purchase logs a cancel and runs the fail delegate; the purchase
 * paths close through the base class, so those steps are skipped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class OutOfResourcePopupBehavior : PopupBehavior
{
	public UILabel HeaderLabel;
	public UILabel BodyLabel;
	public UILabel CostLabel;
	public GameObject[] ResourceDeltaIconRoots;
	public UILabel[] ResourceDeltaLabels;
	protected EventDelegate SuccessDelegate;
	protected EventDelegate FailDelegate;
	/// <summary>
	/// Receives each spend (resource, currency id, gem cost, amount) when the success delegate is
	/// not an upgrade start.
	/// </summary>
	public DiamondSpendRecorder SpendCallback;
	/// <summary>
	/// Resource name to amount needed; only positive amounts are shown, priced or granted.
	/// </summary>
	protected Dictionary<string, int> Deltas = new Dictionary<string, int>();
	/// <summary>
	/// When set, the price includes rushing the cheapest building, and the purchase calls
	/// RushUpgrade on the map scene.
	/// </summary>
	protected bool WithBuilder;
	protected int GemCost;
	protected string Source = string.Empty;
	protected string SourceId = string.Empty;
	protected bool DidPurchase;
	private const int SOLO_X_ROOT = -35;

	public virtual void InitMultiple(Dictionary<string, int> deltas, string source, string sourceId, EventDelegate successDel, EventDelegate failDel, bool withBuilder = false)
	{
		Deltas = deltas;
		SuccessDelegate = successDel;
		FailDelegate = failDel;
		WithBuilder = withBuilder;
		int num = 0;
		int num2 = 0;
		List<string> list = new List<string>();
		// Only the first two positive entries, in the dictionary's enumeration order, get a label,
		// an icon and a share of the price shown; the loop stops once two are filled.
		foreach (string item in Deltas.Keys)
		{
			int num3 = Deltas[item];
			if (num3 <= 0)
			{
				continue;
			}
			list.Add(item);
			ResourceDeltaLabels[num].text = num3.ToString("N0");
			ResourceDeltaIconRoots[num].SetActive(value: true);
			num2 += ServiceLocator.PremiumCurrencyManager.GetGemCostForResource(item, num3, false, false);
			GameObject entityTemplateByName = ServiceLocator.EntityTemplates.getEntityTemplateByName(item);
			AssetComponent component = entityTemplateByName.GetComponent<AssetComponent>();
			if (component != null)
			{
				// The icon arrives through a callback, which parents it under the root, resets its
				// position and scale, and sets its depth to 1.
				ServiceLocator.ResourceCache.Create(component.Icon, ResourceDeltaIconRoots[num], delegate(GameObject go)
				{
					ResourceDeltaIconRoots[num].AddChild(go);
					go.transform.localPosition = Vector3.zero;
					go.transform.localScale = Vector3.one;
					go.GetComponent<UIWidget>().depth = 1;
				});
			}
			num++;
			if (num >= 2)
			{
				break;
			}
		}
		if (WithBuilder)
		{
			num2 += RushUtil.GetCheapestRushBuildingCost();
		}
		CostLabel.text = num2.ToString("N0");
		GemCost = num2;
		Source = source;
		SourceId = sourceId;
		string text = "oor_multiple";
		// If no amount is positive, list.First() throws, so callers must pass at least one
		// positive delta.
		string arg = JB.Loc(list.First(), "Resources");
		string arg2 = string.Empty;
		// Example: one shown resource picks the single-resource keys and centres its icon; two
		// pick the multiple keys with both names. WithBuilder then overrides either choice with
		// the builder keys, and resource2 stays empty when only one resource is shown.
		if (num == 1)
		{
			CenterSingleResource();
			text = "oor";
		}
		else
		{
			arg2 = JB.Loc(list.Last(), "Resources");
		}
		if (WithBuilder)
		{
			text = "oor_multiple_with_builders";
		}
		ServiceLocator.Stats.Count("ui", "oor_prompt", Source, SourceId, num2.ToString());
		if (text == "oor")
		{
			HeaderLabel.text = JB.LocWithParams("oor_header", "Resources", Hash.Create("resourceName", JB.Loc(list.First(), "Resources")));
			BodyLabel.text = JB.LocWithParams("oor_body", "Resources", Hash.Create("resourceName", JB.Loc(list.First(), "Resources")));
		}
		else if (text == "oor_multiple_with_builders")
		{
			HeaderLabel.text = JB.Loc("oor_multiple_with_builders_header", "Resources");
			string cheapestRushBuildingName = RushUtil.GetCheapestRushBuildingName();
			BodyLabel.text = JB.LocWithParams("oor_multiple_with_builders_body", "Resources", Hash.Create("resource1", arg, "resource2", arg2, "buildingId", cheapestRushBuildingName));
		}
		else
		{
			HeaderLabel.text = JB.Loc(text + "_header", "Resources");
			BodyLabel.text = JB.LocWithParams(text + "_body", "Resources", Hash.Create("resource1", arg, "resource2", arg2));
		}
		ServiceLocator.UIManager.OnPopupReady(this);
	}

	private void CenterSingleResource()
	{
		// Shifts the icon root left by half the label's printed width; a label 80 units wide puts
		// the root at x = -40.
		float f = ResourceDeltaLabels[0].printedSize.x / 2f;
		float num = 0f - f;
		ResourceDeltaIconRoots[0].gameObject.transform.setLocalX(num);
	}

	/// <summary>
	/// Returns true only if every positive delta fits under its storage cap and the summed gem cost
	/// is within the premium balance. Example: a cap of 1000 with 900 held rejects a delta of 200
	/// and shows an error flyup. A short balance opens the out-of-premium popup and closes this one
	/// through the base class, so no cancel is logged.
	/// </summary>
	public bool PreflightPurchase()
	{
		int num = 0;
		foreach (string item in Deltas.Keys)
		{
			int num2 = Deltas[item];
			if (num2 <= 0)
			{
				continue;
			}
			GameObject entityTemplateByName = ServiceLocator.EntityTemplates.getEntityTemplateByName(item);
			ResourceComponent component = entityTemplateByName.GetComponent<ResourceComponent>();
			int num3 = ServiceLocator.PremiumCurrencyManager.GetGemCostForResource(item, num2, false, false);
			if (!string.IsNullOrEmpty(component.MaxQuantityResource) && GameState.Player.GetResourceValue(component.MaxQuantityResource) < num2 + GameState.Player.GetResourceValue(item))
			{
				ServiceLocator.UIManager.ShowFlyupText(JB.Loc("need_capacity_" + item, "Resources"), FlyupTextBehavior.ERROR, "FlyupText", 0f);
				return false;
			}
			num += num3;
		}
		if (num <= GameState.Player.GetResourceValue("e_resource_premium"))
		{
			return true;
		}
		OutOfPremiumPopup outOfPremiumPopup = ServiceLocator.UIManager.OpenPopupImmediate<OutOfPremiumPopup>("OutOfPremiumPopup");
		outOfPremiumPopup.Setup(JB.Loc("oor_pop_header"), JB.Loc("oor_pop_body"), JB.Loc("oor_pop_button"), Source, SourceId);
		base.Close();
		return false;
	}

	public virtual void OnPurchaseStart()
	{
		OnPurchaseConfirmed();
	}

	/// <summary>
	/// Picks the title and body keys by whether the map holds more than one entry and whether a
	/// rush is included, then shows a spend confirmation that calls OnPurchaseConfirmed by name.
	/// </summary>
	private void ShowConfirmPopup()
	{
		string popupTitle = string.Empty;
		string popupBody;
		if (Deltas.Count > 1)
		{
			popupTitle = JB.Loc("oor_pop_confirm_title_multiple");
			if (WithBuilder)
			{
				popupBody = JB.LocWithParams("oor_pop_confirm_body_multiple_with_rush", Hash.Create("building", RushUtil.GetCheapestRushBuildingName()));
			}
			else
			{
				popupBody = JB.Loc("oor_pop_confirm_body_multiple");
			}
		}
		else
		{
			popupTitle = JB.Loc("oor_pop_confirm_title");
			if (WithBuilder)
			{
				popupBody = JB.LocWithParams("oor_pop_confirm_body_with_rush", Hash.Create("building", RushUtil.GetCheapestRushBuildingName()));
			}
			else
			{
				popupBody = JB.Loc("oor_pop_confirm_body");
			}
		}
		EventDelegate onConfirmedDel = new EventDelegate
		{
			target = this,
			methodName = "OnPurchaseConfirmed"
		};
		PurchaseUtil.ShowConfirmPremiumSpendPopup(popupTitle, popupBody, GemCost, onConfirmedDel);
	}

	/// <summary>
	/// Preflight runs first so that nothing is granted when the total cannot be paid. Each resource
	/// is then paid for on its own: with 30 gems and a 20-gem price for 500 units, 20 gems are
	/// removed, 500 are granted and an exchange transaction is queued.
	/// </summary>
	private void OnPurchaseConfirmed()
	{
		if (!PreflightPurchase())
		{
			return;
		}
		if (WithBuilder)
		{
			MapScene mapScene = ServiceLocator.SceneManager.GetActiveScene() as MapScene;
			mapScene.RushUpgrade();
		}
		foreach (string item in Deltas.Keys)
		{
			int num = Deltas[item];
			if (num <= 0)
			{
				continue;
			}
			GameObject entityTemplateByName = ServiceLocator.EntityTemplates.getEntityTemplateByName(item);
			ResourceComponent component = entityTemplateByName.GetComponent<ResourceComponent>();
			int gemCostForResource = ServiceLocator.PremiumCurrencyManager.GetGemCostForResource(item, num, false, false);
			if (!string.IsNullOrEmpty(component.MaxQuantityResource) && GameState.Player.GetResourceValue(component.MaxQuantityResource) < num + GameState.Player.GetResourceValue(item))
			{
				ServiceLocator.UIManager.ShowFlyupText(JB.Loc("need_capacity_" + item, "Resources"), FlyupTextBehavior.ERROR, "FlyupText", 0f);
			}
			else if (gemCostForResource <= GameState.Player.GetResourceValue("e_resource_premium"))
			{
				GameState.Player.GrantResource("e_resource_premium", gemCostForResource * -1);
				GameState.Player.GrantResource(item, num);
				// Upgrade starts are reported as building purchases with the building's template
				// and current upgrade level.
				if (SuccessDelegate != null && SuccessDelegate.methodName == "StartUpgrade")
				{
					UpgradeInteraction upgradeInteraction = SuccessDelegate.target as UpgradeInteraction;
					if (upgradeInteraction != null)
					{
						EntityPersistentData entityPersistentData = GameState.Map.Fixtures[upgradeInteraction.Controller.EntityId];
						ServiceLocator.Stats.Purchase(item, "e_resource_premium", gemCostForResource, num, "building", "resources", upgradeInteraction.Controller.EntityTemplateId, "level_" + entityPersistentData.Upgrade.UpgradeLevel);
					}
				}
				else if (SpendCallback != null)
				{
					SpendCallback(item, "e_resource_premium", gemCostForResource, num);
				}
				ServiceLocator.Stats.Count("ui", "oor_complete", Source, SourceId, GemCost.ToString());
				DidPurchase = true;
				ExchangeCurrencyTransaction t = new ExchangeCurrencyTransaction(item, num);
				t.queue();
			}
			else
			{
				// If the balance runs out partway through the loop, resources already granted stay
				// granted and the success delegate is not run.
				ServiceLocator.Stats.Count("ui", "oor_fail", Source, SourceId, GemCost.ToString());
				OutOfPremiumPopup outOfPremiumPopup = ServiceLocator.UIManager.OpenPopupImmediate<OutOfPremiumPopup>("OutOfPremiumPopup");
				outOfPremiumPopup.Setup(JB.Loc("oor_pop_header"), JB.Loc("oor_pop_body"), JB.Loc("oor_pop_button"), Source, SourceId);
				base.Close();
				return;
			}
		}
		if (SuccessDelegate != null)
		{
			SuccessDelegate.Execute();
		}
		base.Close();
	}

	/// <summary>
	/// A user close logs a cancel unless something was bought, and runs FailDelegate when it is
	/// set.
	/// </summary>
	public override void Close()
	{
		if (!DidPurchase)
		{
			ServiceLocator.Stats.Count("ui", "oor_cancel", Source, SourceId, GemCost.ToString());
		}
		if (FailDelegate != null)
		{
			FailDelegate.Execute();
		}
		base.Close();
	}
}
