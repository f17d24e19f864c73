/*
 * Init must run before OnCollect. It stores the time and rent coin amounts, builds a hero chiclet
 * from the digest and fills the labels. OnCollect grants the sum of the two amounts as coins,
 * tracks it under "RAH", shows a flyup and closes.
 */
using UnityEngine;

/// <summary>
/// Status screen for a rental hero.
/// </summary>
public class GuildRentalCollectPopup : PopupBehavior
{
	public GameObject ChicletFrame;
	public UILabel HeroDescription;
	public UILabel CoinTimeLabel;
	public UILabel CoinRentLabel;

	protected int TimeAmount;
	protected int RentAmount;

	public void Init(GuildHeroDigest digest, int timeAmount, int rentAmount)
	{
		TimeAmount = timeAmount;
		RentAmount = rentAmount;
		GameObject go = ServiceLocator.ResourceCache.FetchPrefabFromDisk("HeroChiclet");
		HeroChiclet chicklet = go.GetComponent<HeroChiclet>();
		chicklet.InitWithGuildHeroDigest(digest);
		ChicletFrame.AddChild(go);
		go.transform.localScale = Vector3.one;
		go.transform.localPosition = Vector3.one;
		// The class name is localized from the digest's template id within the Classes table.
		HeroDescription.text = JB.LocWithParams("level_class_label", Hash.Create("level", digest.Level.ToString("N0"), "class", JB.Loc(digest.EntityTemplateId, "Classes")));
		CoinTimeLabel.text = timeAmount.ToString("N0");
		CoinRentLabel.text = rentAmount.ToString("N0");
		ServiceLocator.UIManager.OnPopupReady(this);
	}

	public void OnCollect()
	{
		// Both amounts are paid as one grant, so 120 time coins and 30 rent coins grant, track and
		// display 150.
		GameState.Player.GrantResource("e_resource_coin", TimeAmount + RentAmount);
		ServiceLocator.EventManager.Track("e_resource_coin", TimeAmount + RentAmount, "RAH");
		ServiceLocator.UIManager.ShowResourceFlyup("e_resource_coin", TimeAmount + RentAmount);
		Close();
	}
}
