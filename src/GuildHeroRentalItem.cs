/*
 * Fills one guild member's rental slot, either as an empty entry that carries only the member's
 * name or, through Init, as a hero chiclet with level, class, class icon and rental cost taken
 * from a GuildHeroDigest. OnTap works out which state was set up from whether EmptyChiclet is
 * still active, so Init must run before a filled slot is tapped.
 */
using UnityEngine;
using Hashtable = System.Collections.Hashtable;

public class GuildHeroRentalItem : MonoBehaviour
{
	public GameObject ChicletFrame;
	public GameObject EmptyChiclet;
	public GameObject CostContainer;
	public UILabel HeroName;
	public UILabel HeroDescription;
	public UILabel CoinLabel;
	public UISprite ClassIcon;
	
	protected GuildHeroDigest Digest;

	public void InitEmpty(string memberName)
	{
		HeroName.text = memberName;
		HeroDescription.text = JB.Loc("rent_no_hero");
		CostContainer.SetActive(false);
		ClassIcon.gameObject.SetActive(false);
	}
	
	public void Init(GuildHeroDigest digest)
	{
		Digest = digest;
		EmptyChiclet.SetActive(false);
		
		GameObject chiclet = ServiceLocator.ResourceCache.FetchPrefabFromDisk("HeroChiclet");
		HeroChiclet heroChiclet = chiclet.GetComponent<HeroChiclet>();
		heroChiclet.InitWithGuildHeroDigest(digest);
		
		ChicletFrame.AddChild(chiclet);
		chiclet.transform.localScale = Vector3.one;
		chiclet.transform.localPosition = Vector3.one;
		
		HeroName.text=digest.OwnerName;
		HeroDescription.text=JB.LocWithParams("level_class_label", Hash.Create (new object[] {"level", digest.Level.ToString("N0"), "class", JB.Loc(digest.EntityTemplateId, "Classes")}));
		StatisticsComponent stats = ServiceLocator.EntityTemplates.getEntityTemplateByName(digest.EntityTemplateId, false).GetComponent<StatisticsComponent>();
		// Without a StatisticsComponent on the template, the class icon and the cost label keep
		// whatever they showed before.
		if (stats==null) return;
		ClassIcon.spriteName = "IconAttribute"+stats.PrimaryAttribute+"@sprite";
		CoinLabel.text = digest.RentalCost.ToString("N0");
	}
	
	public void OnTap()
	{
		// Only Init hides EmptyChiclet, so an active one means the slot was left empty and Digest
		// may be unset.
		if (!EmptyChiclet.activeSelf) {
			ServiceLocator.UIManager.ShowFlyupText(JB.LocWithParams("rent_has_donated", Hash.Create (new object[] {"name", Digest.OwnerName, "level", Digest.Level.ToString("N0"), "class", JB.Loc(Digest.EntityTemplateId, "Classes")})), FlyupTextBehavior.DEFAULT, "FlyupText", 0f);
		}
		else {
			ServiceLocator.UIManager.ShowFlyupText(JB.LocWithParams("rent_not_staffed", Hash.Create (new object[] {"name", HeroName.text})), FlyupTextBehavior.DEFAULT, "FlyupText", 0f);
		}
	}
}
