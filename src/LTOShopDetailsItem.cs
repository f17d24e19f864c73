/*
 * Fills one row of an offer's contents: a quantity label, a description label, and an icon chosen
 * by what the entity template holds. A StatisticsComponent gives a hero chiclet. An id starting
 * with "e_chest_" gives a custom chest. Otherwise the AssetComponent's offer icon is loaded
 * asynchronously. The checks run in that order, so a template with statistics is always shown as a
 * hero.
 */
using UnityEngine;


	public class LTOShopDetailsItem : MonoBehaviour
	{
		
		public UILabel QuantityLabel;
		public UILabel DescriptionLabel;
		public GameObject IconAnchorGO;
		
		protected LimitedTimeOfferComponent.LTOBundledItem Item;
		
		public void Setup(LimitedTimeOfferComponent.LTOBundledItem bundledItem)
		{
			Item = bundledItem;
		
			// N0 adds group separators and drops decimals, so a quantity of 2500 shows as x2,500
			// in an English culture.
			QuantityLabel.text = "x"+bundledItem.Quantity.ToString("N0");
			DescriptionLabel.text = bundledItem.DescriptionSansQuantity;
		
			string etID = bundledItem.EntityTemplateId;
		
			GameObject etGO = ServiceLocator.EntityTemplates.getEntityTemplateByName(etID,false);
		
			AssetComponent config = etGO.GetComponent<AssetComponent>();
			StatisticsComponent stats = etGO.GetComponent<StatisticsComponent>();
			if(stats != null)
			{
				//it's a hero
				GameObject heroChicletGO = ServiceLocator.ResourceCache.FetchPrefabFromDisk("HeroChiclet");
				IconAnchorGO.AddChild(heroChicletGO);
				heroChicletGO.transform.localScale = Vector3.one;
				heroChicletGO.transform.localPosition = Vector3.zero;
				HeroChiclet hchic = heroChicletGO.GetComponent<HeroChiclet>();
				hchic.AtMaxLevel = false;
				hchic.InitWithTemplate(etID, true, true, true);
			}
			else if(bundledItem.EntityTemplateId.IndexOf("e_chest_") == 0)
			{
				//it's a chest
				ShopItemConfigurationComponent config2 = etGO.GetComponent<ShopItemConfigurationComponent>();
				DescriptionLabel.text = config2.Title;
				CustomChest customChest = gameObject.AddComponent<CustomChest>();
				customChest.DefaultContainer = IconAnchorGO;
				// ScaleChestIcon is passed as the Init callback. It applies the same sizing as the
				// other icon branch (width 100, depth 10) to every child of IconAnchorGO.
				customChest.Init(config2,ScaleChestIcon);
			}
			else if(config != null)
			{
				//it's building/resource/something else
				ServiceLocator.ResourceCache.Create(config.LimitedTimeOfferIcon, IconAnchorGO, delegate(GameObject icon) 
				{
					// A null load result leaves the anchor empty, as does a template that matches
					// none of the three branches.
					if(icon != null)
					{	
						IconAnchorGO.AddChild(icon);
						icon.transform.localPosition = Vector3.zero;
						icon.transform.localScale = Vector3.one;
						icon.GetComponent<UIWidget>().keepAspectRatio = UIWidget.AspectRatioSource.BasedOnWidth;
						icon.GetComponent<UIWidget>().SetWidth(100);
						icon.GetComponent<UIWidget>().depth = 10;
					}
				},false); 
			}
		}

		public void ScaleChestIcon()
		{
			foreach (Transform child in IconAnchorGO.transform)
			{
				// Every child of the anchor must carry a UIWidget. Keeping aspect by width means
				// the height follows the texture's proportions at width 100.
				child.GetComponent<UIWidget>().keepAspectRatio = UIWidget.AspectRatioSource.BasedOnWidth;
				child.GetComponent<UIWidget>().SetWidth(100);
				child.GetComponent<UIWidget>().depth = 10;
			}
		}
	}
