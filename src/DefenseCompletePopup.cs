/*
 * Fills the defense-complete popup from a list of hero ids and an XP amount, then tells the UI
 * manager it is ready to be shown.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Shown when a gatehouse defense shift ends: the heroes that defended and the account XP earned.
/// </summary>
public class DefenseCompletePopup : PopupBehavior
{
	public UILabel TitleLabel;

	public UILabel XPLabel;

	public UIGrid HeroGrid;

	public void Setup(List<string> heroes, int xpReward)
	{
		TitleLabel.text = JB.Loc("defense_complete_title");
		XPLabel.text = JB.LocWithParams("defense_complete_xp", Hash.Create("xp", xpReward.ToString("N0")));

		HeroGrid.gameObject.DestroyAllChildrenRIGHTNOW();
		foreach (string heroId in heroes)
		{
			// Ids the player no longer holds in GameState.Player.Heroes are skipped, so the grid
			// can end up with fewer chiclets than the list has ids.
			if (!GameState.Player.Heroes.ContainsKey(heroId))
			{
				continue;
			}
			GameObject chiclet = ServiceLocator.ResourceCache.FetchPrefabFromDisk("HeroChiclet");
			HeroGrid.gameObject.AddChild(chiclet);
			chiclet.transform.localScale = Vector3.one;
			chiclet.GetComponent<HeroChiclet>().Init(GameState.Player.Heroes[heroId], true);
		}
		HeroGrid.Reposition();

		ServiceLocator.UIManager.OnPopupReady(this);
	}
}
