/*
 * Fills one card of the build shop for a building template and handles taps on it. Init reads the
 * template's ShopComponent and shows the first purchase cost, the lock state with its unlock
 * message, and an owned/capacity count. It then shows either the build time or a second cost, and
 * loads the building icon. The isLocked flag that Init sets greys the card and every icon,
 * including icons that load later through callbacks. OnStartPurchase uses the same requirements to
 * enter placement mode, pay at once or show the out-of-resource popup, and OnPurchaseResults
 * closes the owning shop.
 */
using System.Collections.Generic;
using UnityEngine;

public class BuildItemEntry : MonoBehaviour, IShopItemEntry
{
	public UISprite Background;

	public UISprite TitleBgL;

	public UISprite TitleBgR;

	public GameObject IconContainer;

	public UILabel ItemName;

	public UILabel ItemDescription;

	public GameObject LineItems;

	public GameObject LineItem1IconContainer;

	public UILabel LineItem1Text;

	public GameObject LineItem2IconContainer;

	public UILabel LineItem2Text;

	public GameObject UnlockRoot;

	public UILabel UnlockLabel;

	public UILabel BuiltLabel;

	/// <summary>
	/// Template id passed to Init; OnStartPurchase looks up the template again with it.
	/// </summary>
	protected string entityTemplateId;

	protected IShopPopup shop;

	/// <summary>
	/// Set in Init when "Locked" requirements exist and fail. The icon callbacks read it when they
	/// run, and OnStartPurchase reads it on a tap.
	/// </summary>
	protected bool isLocked;

	public void Init(string entityId, IShopPopup caller)
	{
		entityTemplateId = entityId;
		shop = caller;
		// Text comes from the "Buildings" localization table, keyed by the id plus "_title" or
		// "_desc".
		ItemName.text = JB.Loc(entityTemplateId + "_title", "Buildings");
		ItemDescription.text = JB.Loc(entityTemplateId + "_desc", "Buildings");
		GameObject entityTemplateByName = ServiceLocator.EntityTemplates.getEntityTemplateByName(entityTemplateId);
		if (entityTemplateByName != null && entityTemplateByName.HasComponent<ShopComponent>())
		{
			ShopComponent component = entityTemplateByName.GetComponent<ShopComponent>();
			List<Requirement> resourcesRequired = component.ShopRequirements.GetResourcesRequired("Purchase", null);
			if (resourcesRequired.Count > 0)
			{
				// Only the first purchase requirement fills the first cost line. N0 adds group
				// separators and drops decimals, so 12500 shows as 12,500 under an English
				// culture.
				LineItem1Text.text = resourcesRequired[0].Value.ToString("N0");
			}
			// A card counts as locked only when "Locked" requirements exist and currently fail;
			// the unlock message then replaces the cost lines.
			if (component.ShopRequirements.HasRequirements("Locked") && !component.ShopRequirements.Check("Locked").Success)
			{
				isLocked = true;
				LineItems.SetActive(value: false);
				UnlockRoot.SetActive(value: true);
				UnlockLabel.text = component.ShopRequirements.GetLocalizedMessage("Locked");
				int requiredGuildhallLevel = component.ShopRequirements.GetRequiredGuildhallLevel("Locked");
				// The guildhall prompt replaces the requirement's message only when the required
				// level is positive and above the player's. For example, needing level 5 while
				// owning level 3 shows the prompt with "5".
				if (requiredGuildhallLevel > 0 && requiredGuildhallLevel > GameState.Player.GetCounterValue("GuildhallLevel"))
				{
					UnlockLabel.text = JB.LocWithParams("shop_upgrade_stronghold_prompt", Hash.Create("level", requiredGuildhallLevel.ToString()));
				}
			}
			if (component.ShopRequirements.HasRequirements("Locked"))
			{
				int buildingOwnedCapacity = component.ShopRequirements.GetBuildingOwnedCapacity("Locked");
				// A capacity of 0 is treated as 1, and int.MaxValue hides the counter.
				if (buildingOwnedCapacity == 0)
				{
					buildingOwnedCapacity = 1;
				}
				if (buildingOwnedCapacity != int.MaxValue)
				{
					int num = 0;
					// Counts each map fixture whose template shares this item's Inherits value;
					// for example, two such fixtures and a capacity of 3 show "2/3".
					foreach (string key in GameState.Map.Fixtures.Keys)
					{
						string fixtureTemplateId = GameState.Map.Fixtures[key].EntityTemplateId;
						GameObject entityTemplateByName2 = ServiceLocator.EntityTemplates.getEntityTemplateByName(fixtureTemplateId);
						JuiceboxGameObjectComponent component2 = entityTemplateByName2.GetComponent<JuiceboxGameObjectComponent>();
						if (component2.Inherits == entityTemplateByName.GetComponent<JuiceboxGameObjectComponent>().Inherits)
						{
							num++;
						}
					}
					BuiltLabel.text = num + "/" + buildingOwnedCapacity;
					BuiltLabel.gameObject.SetActive(value: true);
				}
			}
			// The cost icon loads asynchronously into LineItem1IconContainer and takes the label's
			// depth so it draws at the same level as the text.
			if (resourcesRequired.Count > 0)
			{
				GameObject entityTemplateByName3 = ServiceLocator.EntityTemplates.getEntityTemplateByName(resourcesRequired[0].CounterName);
				if (entityTemplateByName3 != null)
				{
					AssetComponent component3 = entityTemplateByName3.GetComponent<AssetComponent>();
					if (component3 != null)
					{
						ServiceLocator.ResourceCache.Create(component3.Icon, LineItem1IconContainer, delegate(GameObject go)
						{
							LineItem1IconContainer.AddChild(go);
							go.transform.localPosition = Vector3.zero;
							go.transform.localScale = Vector3.one;
							go.GetComponent<UIWidget>().depth = LineItem1Text.depth;
							if (isLocked)
							{
								go.GetComponent<UIWidget>().Grayscale();
							}
						});
					}
					else
					{
						GameLog.warn("AssetComponent not found for " + resourcesRequired[0].CounterName);
					}
				}
				else
				{
					GameLog.warn("Invalid cost resource " + resourcesRequired[0].CounterName);
				}
			}
			// A build time from UpgradeComponent takes the second line ahead of any second
			// resource cost.
			if (entityTemplateByName.HasComponent<UpgradeComponent>())
			{
				UpgradeComponent component4 = entityTemplateByName.GetComponent<UpgradeComponent>();
				LineItem2Text.text = Util.FormatTime(component4.UpgradeTime, true, false);
				GameObject gameObject = ServiceLocator.ResourceCache.FetchPrefabFromDisk("HourglassIcon");
				LineItem2IconContainer.AddChild(gameObject);
				gameObject.transform.localPosition = Vector3.zero;
				gameObject.transform.localScale = Vector3.one;
				gameObject.GetComponent<UIWidget>().depth = LineItem2Text.depth;
				if (isLocked)
				{
					gameObject.GetComponent<UIWidget>().Grayscale();
				}
			}
			else if (resourcesRequired.Count > 1)
			{
				LineItem2Text.text = resourcesRequired[1].Value.ToString("N0");
				GameObject entityTemplateByName4 = ServiceLocator.EntityTemplates.getEntityTemplateByName(resourcesRequired[1].CounterName);
				if (entityTemplateByName4 != null)
				{
					AssetComponent component5 = entityTemplateByName4.GetComponent<AssetComponent>();
					if (component5 != null)
					{
						ServiceLocator.ResourceCache.Create(component5.Icon, LineItem2IconContainer, delegate(GameObject go)
						{
							LineItem2IconContainer.AddChild(go);
							go.transform.localPosition = Vector3.zero;
							go.transform.localScale = Vector3.one;
							go.GetComponent<UIWidget>().depth = LineItem2Text.depth;
							if (isLocked)
							{
								go.GetComponent<UIWidget>().Grayscale();
							}
						});
					}
					else
					{
						GameLog.warn("AssetComponent not found for " + resourcesRequired[1].CounterName);
					}
				}
				else
				{
					GameLog.warn("Invalid cost resource " + resourcesRequired[1].CounterName);
				}
			}
		}
		// The card backgrounds grey out here, while icons grey out in their own load callbacks
		// because they may arrive after Init returns.
		if (isLocked)
		{
			Background.Grayscale();
			TitleBgR.Grayscale();
			TitleBgL.Grayscale();
		}
		if (entityTemplateByName != null && entityTemplateByName.HasComponent<AssetComponent>())
		{
			AssetComponent component6 = entityTemplateByName.GetComponent<AssetComponent>();
			ServiceLocator.ResourceCache.Create(component6.Icon, 1, IconContainer, true, true, delegate(GameObject go)
			{
				if (go != null)
				{
					IconContainer.AddChild(go);
					go.transform.localPosition = Vector3.zero;
					go.transform.localScale = Vector3.one;
					// Scales the longer side to 200 and keeps the aspect ratio. The new height is
					// computed from the old width before the width is overwritten, so 300 by 150
					// becomes 200 by 100.
					if (go.GetComponent<UIBasicSprite>().width > go.GetComponent<UIBasicSprite>().height)
					{
						go.GetComponent<UIBasicSprite>().height = (int)((float)go.GetComponent<UIBasicSprite>().height * (200f / (float)go.GetComponent<UIBasicSprite>().width));
						go.GetComponent<UIBasicSprite>().width = 200;
					}
					else
					{
						go.GetComponent<UIBasicSprite>().width = (int)((float)go.GetComponent<UIBasicSprite>().width * (200f / (float)go.GetComponent<UIBasicSprite>().height));
						go.GetComponent<UIBasicSprite>().height = 200;
					}
					if (isLocked)
					{
						go.GetComponent<UIWidget>().Grayscale();
					}
				}
			});
		}
	}

	public void OnStartPurchase(bool skipConfirm = false)
	{
		GameObject entityTemplateByName = ServiceLocator.EntityTemplates.getEntityTemplateByName(entityTemplateId);
		ShopComponent component = entityTemplateByName.GetComponent<ShopComponent>();
		if (!isLocked)
		{
			// Fixture buildings that pass the purchase check go into map placement instead of
			// paying here, and the shop then closes.
			if (entityTemplateByName.HasComponent<FixtureComponent>() && component.ShopRequirements.Check("Purchase").Success)
			{
				MapScene mapScene = ServiceLocator.SceneManager.GetActiveScene() as MapScene;
				mapScene.EnableBuyPlacementState(entityTemplateId);
				OnPurchaseResults(null);
			}
			else if (component.ShopRequirements.Check("Purchase").Success)
			{
				component.ShopRequirements.Process("Purchase");
				OnPurchaseResults(null);
			}
			else
			{
				// The out-of-resource popup gets the purchase consume deltas along with this entry
				// and the method name "OnStartPurchase".
				Dictionary<string, int> consumeDeltas = component.ShopRequirements.GetConsumeDeltas("Purchase");
				ServiceLocator.UIManager.ShowOutOfResource(consumeDeltas, "shop", entityTemplateId, this, "OnStartPurchase");
			}
		}
		else
		{
			ServiceLocator.UIManager.ShowFlyupText(component.ShopRequirements.GetLocalizedMessage("Locked"), FlyupTextBehavior.ERROR);
		}
	}

	public void OnPurchaseResults(IPurchaseResult result)
	{
		// The result is not inspected; every caller path ends by closing the owning shop.
		shop.Close();
	}
}
