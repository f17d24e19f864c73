/*
 * Fills one building entry in the shop and handles clicks on it. Init reads the template's
 * ShopComponent to show the first purchase cost, and either a build time or a second cost. It also
 * shows an owned/capacity count and a guildhall unlock prompt. It sets isLocked, which grays the
 * card and its icons. Icons load asynchronously, and their callbacks read isLocked when they fire.
 * Click uses the same requirements to start placement, buy directly, show missing resources, or
 * show the locked message.
 */
using System.Collections.Generic;
using UnityEngine;

public class ShopItemEntry : MonoBehaviour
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

	protected string entityTemplateId;
	protected ShopPopup shop;
	/// <summary>
	/// Set only when "Locked" requirements exist and fail their check. Both the graying in Init and
	/// the behaviour of Click depend on it.
	/// </summary>
	protected bool isLocked;

	public void Init(string entityTemplateId, ShopPopup caller) {
		this.entityTemplateId = entityTemplateId;
		this.shop = caller;
		// Titles and descriptions are looked up in the "Buildings" table as the template id plus
		// "_title" or "_desc".
		this.ItemName.text = JB.Loc(entityTemplateId + "_title", "Buildings");
		this.ItemDescription.text = JB.Loc(entityTemplateId + "_desc", "Buildings");
		
		GameObject entityTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(entityTemplateId);

		if (entityTemplate != null && entityTemplate.HasComponent<ShopComponent>()) {
			ShopComponent shopComponent = entityTemplate.GetComponent<ShopComponent>();
			// Index 0 is read directly, so any shop item reaching here needs at least one
			// "Purchase" resource requirement.
			List<Requirement> requirements = shopComponent.ShopRequirements.GetResourcesRequired("Purchase");
			
			LineItem1Text.text = requirements[0].Value.ToString("N0");

			if (shopComponent.ShopRequirements.HasRequirements("Locked") && !shopComponent.ShopRequirements.Check("Locked").Success) {
				isLocked = true;
				int requiredGuildhallLevel = shopComponent.ShopRequirements.GetRequiredGuildhallLevel("Locked");

				// The upgrade prompt replaces the cost line only when a positive guildhall level
				// is required and the player's GuildhallLevel counter is below it.
				if (requiredGuildhallLevel > 0 && requiredGuildhallLevel > GameState.Player.GetCounterValue("GuildhallLevel")) {
					LineItems.SetActive(false);
					UnlockRoot.SetActive(true);
					UnlockLabel.text = JB.LocWithParams("shop_upgrade_stronghold_prompt", Hash.Create("level", requiredGuildhallLevel.ToString()));
				}
			}

			if (shopComponent.ShopRequirements.HasRequirements("Locked")) {
				int capacity = shopComponent.ShopRequirements.GetBuildingOwnedCapacity("Locked");
				// A capacity of 0 is treated as 1, and int.MaxValue skips the owned counter
				// entirely.
				if (capacity == 0) {
					capacity = 1;
				}

				if (capacity != int.MaxValue) {
					int currentCount = 0;
					// Counts the map fixtures whose template has the same Inherits value as this
					// item. With 2 matches and a capacity of 3, the label reads "2/3".
					foreach (string fixtureId in GameState.Map.Fixtures.Keys) {
						string currentFixtureTemplateId = GameState.Map.Fixtures[fixtureId].EntityTemplateId;
						GameObject fixtureTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(currentFixtureTemplateId);
						JuiceboxGameObjectComponent jgoc = fixtureTemplate.GetComponent<JuiceboxGameObjectComponent>();
						if (jgoc.Inherits == entityTemplate.GetComponent<JuiceboxGameObjectComponent>().Inherits) {
							currentCount++;
						}
					}

					BuiltLabel.text = currentCount.ToString() + "/" + capacity.ToString();
					BuiltLabel.gameObject.SetActive(true);
				}
			}

			GameObject resourceIcon = ServiceLocator.EntityTemplates.getEntityTemplateByName(requirements[0].CounterName);
			if (resourceIcon != null) {
				AssetComponent ac1 = resourceIcon.GetComponent<AssetComponent>();
				if (ac1 != null) {
					// The callback runs when the icon is ready. It parents the icon, resets its
					// transform, matches the text depth, and grays it if the entry is locked.
					ServiceLocator.ResourceCache.Create(ac1.Icon, LineItem1IconContainer, (AssetReady)delegate(GameObject go) {
						LineItem1IconContainer.AddChild(go);
						go.transform.localPosition = Vector3.zero;
						go.transform.localScale = Vector3.one;
						go.GetComponent<UIWidget>().depth = LineItem1Text.depth;
						if (isLocked) {
							go.GetComponent<UIWidget>().Grayscale();
						}
					});
				}
				else {
					GameLog.warn("AssetComponent not found for " + requirements[0].CounterName);
				}
			}
			else {
				GameLog.warn("Invalid cost resource " + requirements[0].CounterName);
			}

			// A template with an UpgradeComponent shows its build time with an hourglass icon.
			// Otherwise the second line shows a second purchase cost, if there is one.
			if (entityTemplate.HasComponent<UpgradeComponent>()) {
				UpgradeComponent upgradeComponent = entityTemplate.GetComponent<UpgradeComponent>();
				LineItem2Text.text = Util.FormatTime(upgradeComponent.UpgradeTime, true, false);

				GameObject icon = ServiceLocator.ResourceCache.FetchPrefabFromDisk("HourglassIcon");
				LineItem2IconContainer.AddChild(icon);
				icon.transform.localPosition = Vector3.zero;
				icon.transform.localScale = Vector3.one;
				icon.GetComponent<UIWidget>().depth = LineItem2Text.depth;
				if (isLocked) {
					icon.GetComponent<UIWidget>().Grayscale();
				}
			}
			else if (requirements.Count > 1) {
				LineItem2Text.text = requirements[1].Value.ToString("N0");
				
				GameObject resourceIcon2 = ServiceLocator.EntityTemplates.getEntityTemplateByName(requirements[1].CounterName);
				if (resourceIcon2 != null) {
					AssetComponent ac2 = resourceIcon2.GetComponent<AssetComponent>();
					if (ac2 != null) {
						ServiceLocator.ResourceCache.Create(ac2.Icon, LineItem2IconContainer, (AssetReady)delegate(GameObject go) {
							LineItem2IconContainer.AddChild(go);
							go.transform.localPosition = Vector3.zero;
							go.transform.localScale = Vector3.one;
							go.GetComponent<UIWidget>().depth = LineItem2Text.depth;
							if (isLocked) {
								go.GetComponent<UIWidget>().Grayscale();
							}
						});
					}
					else {
						GameLog.warn("AssetComponent not found for " + requirements[1].CounterName);
					}
				}
				else {
					GameLog.warn("Invalid cost resource " + requirements[1].CounterName);
				}
			}
		}

		if (isLocked) {
			Background.Grayscale();
			TitleBgR.Grayscale();
			TitleBgL.Grayscale();
		}

		if (entityTemplate != null && entityTemplate.HasComponent<AssetComponent>()) {
			AssetComponent ac = entityTemplate.GetComponent<AssetComponent>();
			// The item icon is scaled so its longer side becomes 200 with the aspect ratio kept.
			// For example, a 400x100 sprite becomes 200x50, since (int)(100 * 200 / 400) = 50.
			ServiceLocator.ResourceCache.Create(ac.Icon, 1, IconContainer, true, true, (AssetReady)delegate(GameObject go) {
				if (go != null) {
					IconContainer.AddChild(go);
					go.transform.localPosition = Vector3.zero;
					go.transform.localScale = Vector3.one;
					if (go.GetComponent<UIBasicSprite>().width > go.GetComponent<UIBasicSprite>().height) {
						go.GetComponent<UIBasicSprite>().height = (int)(go.GetComponent<UIBasicSprite>().height * (200f / go.GetComponent<UIBasicSprite>().width));
						go.GetComponent<UIBasicSprite>().width = 200;
					}
					else {
						go.GetComponent<UIBasicSprite>().width = (int)(go.GetComponent<UIBasicSprite>().width * (200f / go.GetComponent<UIBasicSprite>().height));
						go.GetComponent<UIBasicSprite>().height = 200;
					}
					if (isLocked) {
						go.GetComponent<UIWidget>().Grayscale();
					}
				}
			});
		}
	}
	
	public void Click() {
		GameObject entityTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(entityTemplateId);
		ShopComponent shopComponent = entityTemplate.GetComponent<ShopComponent>();
		
		if (!isLocked) {
			// When a fixture's purchase check passes, the shop closes and the map switches to
			// placement mode rather than consuming resources here.
			if (entityTemplate.HasComponent<FixtureComponent>() && shopComponent.ShopRequirements.Check("Purchase").Success) {
				MapScene map = ServiceLocator.SceneManager.GetActiveScene() as MapScene;
				map.EnableBuyPlacementState(entityTemplateId);
				shop.Close();
			}
			else if (shopComponent.ShopRequirements.Check("Purchase").Success) {
				// Buildings that are not fixtures consume their "Purchase" requirements at once.
				shopComponent.ShopRequirements.Process("Purchase");
				shop.Close();
			}
			else {
				// On failure, the missing amounts are passed along with this entry and the method
				// name "Click".
				Dictionary<string, int> lackingResources = shopComponent.ShopRequirements.GetConsumeDeltas("Purchase");
				ServiceLocator.UIManager.ShowOutOfResource(lackingResources, "shop", entityTemplateId, this, "Click");
			}
		}
		else {
			ServiceLocator.UIManager.ShowFlyupText(shopComponent.ShopRequirements.GetLocalizedMessage("Locked"), FlyupTextBehavior.ERROR, "FlyupText");
		}
	}
}
