/*
 * Displays one day of a daily-bonus track. Setup resets the markers, applies the state's banner,
 * check mark or day label, and then shows either a hero chiclet or an asynchronously loaded
 * resource icon. A click opens a hero preview only for hero bonuses.
 */
using UnityEngine;
using Hashtable = System.Collections.Hashtable;

public class DailyBonusItem : MonoBehaviour
{

	public DailyBonusElement Bonus;

	public GameObject CheckMark;

	public GameObject BannerRoot;

	public UILabel BannerLabel;

	public GameObject IconRoot;

	public UILabel AmountLabel;

	public GameObject AlphaOverlay;

	public enum DailyBonusItemState
	{
		Claimed,
		Current,
		Next,
		NotClaimed
	}

	public void Setup(int index, DailyBonusElement bonus, DailyBonusItemState state)
	{
		Bonus = bonus;

		// Markers are reset first so a reused item keeps nothing from a previous state.
		CheckMark.SetActive(false);
		BannerRoot.SetActive(false);
		AlphaOverlay.SetActive(false);

		switch (state) 
		{
			case DailyBonusItemState.Claimed:
			
				CheckMark.SetActive(true);
				AmountLabel.text = bonus.Quantity.ToString("N0");
				break;

			case DailyBonusItemState.Current:

				BannerRoot.SetActive(true);
				BannerLabel.text = JB.Loc("daily_bonus_item_today");
				AmountLabel.text = bonus.Quantity.ToString("N0");
				break;

			case DailyBonusItemState.Next:

				BannerRoot.SetActive(true);
				BannerLabel.text = JB.Loc("daily_bonus_item_next");
				AmountLabel.text = bonus.Quantity.ToString("N0");
				break;

			case DailyBonusItemState.NotClaimed:

				// Index is zero-based, so index 0 is labelled day 1. The quantity is not shown for
				// this state.
				int day = index + 1;
				AmountLabel.text = JB.LocWithParams("daily_bonus_item_day", Hash.Create("day", day.ToString("N0")));
				break;
		}

		GameObject template = ServiceLocator.EntityTemplates.getEntityTemplateByName(bonus.Key, false);
		if (bonus.IsHero())
		{
			GameObject heroChiclet = ServiceLocator.ResourceCache.FetchPrefabFromDisk("HeroChiclet");
			HeroChiclet chiclet = heroChiclet.GetComponent<HeroChiclet>();

			// The last argument is false only for unclaimed days.
			chiclet.InitWithTemplate(bonus.Key, false, false, state != DailyBonusItemState.NotClaimed);
			chiclet.SetEvolveStars(bonus.Params.EvolveLevel);
			chiclet.SetBorder(bonus.Params.EquipmentLevel);

			IconRoot.AddChild(heroChiclet);
			heroChiclet.transform.localPosition = Vector3.zero;
			heroChiclet.transform.localScale = Vector3.one;
			chiclet.UpdateDepth(IconRoot.GetComponent<UIWidget>().depth);
		}
		else
		{
			// Non-hero items disable their press-scale effect.
			UIButtonScale buttonScale = gameObject.GetComponent<UIButtonScale>();
			if (buttonScale != null)
			{
				buttonScale.enabled = false;
			}

			AssetComponent asset = template.GetComponent<AssetComponent>();
			if (asset != null)
			{
				// IsHero is always false in this branch, so the framed icon is always chosen.
				string prefab = bonus.IsHero() ? asset.Icon : asset.FramedIcon;
				ServiceLocator.ResourceCache.Create(prefab, IconRoot, (GameObject go) =>
				{
					if (go != null)
					{
						IconRoot.AddChild(go);
						go.transform.localPosition = Vector3.zero;
						go.transform.localScale = Vector3.one;
						go.GetComponent<UIWidget>().depth = IconRoot.GetComponent<UIWidget>().depth;
						if (state == DailyBonusItemState.NotClaimed)
						{
							// Unclaimed days render their icon in grayscale.
							go.GetComponent<UIWidget>().Grayscale();
						}
					}
				}, false);
			}
		}
	}

	public void OnItemClick()
	{
		// Non-hero items do nothing on click.
		if (Bonus.IsHero())
		{
			HeroPreviewPopup popup = ServiceLocator.UIManager.OpenPopupImmediate<HeroPreviewPopup>("HeroPreviewPopup", true, false);
			popup.Init(Bonus.Key);
		}
	}
}
