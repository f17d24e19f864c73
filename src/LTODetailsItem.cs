/*
 * Fills one bundled-item row of a limited-time offer with a background colour, a description and
 * an icon. The icon depends on the template: a hero portrait when it has a StatisticsComponent, a
 * CustomChest with a quantity label when the id starts with "e_chest_", otherwise an
 * asynchronously loaded offer icon.
 */
using System;
using UnityEngine;

public class LTODetailsItem : MonoBehaviour
{
    public GameObject RedGO;
    public GameObject PurpleGO;
    public GameObject BlueGO;
    public GameObject GreenGO;
	public GameObject YellowGO;
	
	public UILabel DescriptionItem;
	public GameObject IconAnchorGO;
	protected LimitedTimeOfferComponent.LTOBundledItem Item;

	
	public void Setup( LimitedTimeOfferComponent.LTOBundledItem bundledItem )
	{
		Item = bundledItem;
		
		// All backgrounds are switched off first so exactly one ends up visible.
		RedGO.SetActive(false);
		PurpleGO.SetActive(false);
		BlueGO.SetActive(false);
		GreenGO.SetActive(false);
		YellowGO.SetActive(false);
		
		switch( bundledItem.BackgroundColor )
		{
			case "Red":
				RedGO.SetActive(true);
				break;
			
			// "Gold" maps to the yellow object; any unlisted value, including null, falls to blue.
			case "Gold":
				YellowGO.SetActive(true);
				break;
			
			case "Green":
				GreenGO.SetActive(true);
				break;
			
			case "Purple":
				PurpleGO.SetActive(true);
				break;
			
			default:
				BlueGO.SetActive(true);
				break;
		}

		DescriptionItem.text = bundledItem.Description; 

		string id = bundledItem.EntityTemplateId;
		GameObject et = ServiceLocator.EntityTemplates.getEntityTemplateByName(id);
		AssetComponent asC = et.GetComponent<AssetComponent>();
		
		StatisticsComponent statsC = et.GetComponent<StatisticsComponent>();
		if( statsC != null )
		{
			GameObject portrait = ServiceLocator.ResourceCache.FetchPrefabFromDisk( "HeroPortrait" );
			HeroPortrait heroPortrait = portrait.GetComponent<HeroPortrait>();
			heroPortrait.Depth = 0;
			heroPortrait.InitWithStatsComp( statsC );
			
			IconAnchorGO.AddChild( portrait );
			// The portrait is shifted down and scaled to about two thirds to fit the anchor.
			portrait.transform.localPosition = new Vector3( 0, -11f, 0 );
			portrait.transform.localScale = new Vector3( 0.68f, 0.68f, 0f );
		}
		else if( bundledItem.EntityTemplateId.IndexOf( "e_chest_" ) == 0 ) 
		{
			ShopItemConfigurationComponent shopC = et.GetComponent<ShopItemConfigurationComponent>();
			// Replaces the bundle description; Quantity 1500 renders as "x1,500 " followed by the
			// title, with separators depending on culture.
			DescriptionItem.text = "x" + bundledItem.Quantity.ToString("N0") + " " + shopC.Title;

			CustomChest chest = this.gameObject.AddComponent<CustomChest> ();
			chest.DefaultContainer = IconAnchorGO;
			chest.Init( shopC, new Callback(ScaleChestIcon) );
			
		}
		else
		{	
			ServiceLocator.ResourceCache.Create( asC.LimitedTimeOfferIcon, IconAnchorGO, delegate(GameObject icon) 
			{
				if( icon != null )
				{
					IconAnchorGO.AddChild(icon);
					icon.transform.localPosition = Vector3.zero;
					icon.transform.localScale = Vector3.one;
					icon.GetComponent<UIWidget>().depth = 10;
				}
			});	
		}
	}
	/// <summary>
	/// Run by CustomChest as its callback; it gives every child of the anchor depth 10, the same
	/// depth the generic icon path uses.
	/// </summary>
	public void ScaleChestIcon()
	{
		foreach ( Transform g in IconAnchorGO.transform)
		{
			g.GetComponent<UIWidget>().depth = 10;
		}
	}
}
