/*
 * Runs the black-market fixture's UI: a button that opens the market popup, plus an event button
 * while black-market events are active. UpdateInteraction gives priority to events ("Active"),
 * then to a positive daily "BlackMarketOpen" counter ("Default"), and otherwise chooses "Collect".
 * "Default", and any state while the fixture is selected, counts as empty, so the pick is hidden
 * then; both non-empty states show the same small dark pick with different icons.
 */
using UnityEngine;
using System.Collections.Generic;

public class BlackMarketInteraction : BaseInteraction
{
	/// <summary>
	/// Each call fetches new button and icon instances. The strings passed to Init match method
	/// names of this class, so renaming those methods means updating these strings too.
	/// </summary>
	public override List<ContextMenuButton> GetContextMenuButtons()
	{
		List<ContextMenuButton> contextMenuButtons = new List<ContextMenuButton>();

		GameObject contextButton = ServiceLocator.ResourceCache.FetchPrefabFromDisk("ContextMenuButton");
		contextButton.GetComponent<ContextMenuButton>().Init(this, "ShowPopup", "BlackMarket");
		GameObject contextIcon = ServiceLocator.ResourceCache.FetchPrefabFromDisk("ContextMenuIconBlackMarket");
		contextButton.AddChild(contextIcon);
		contextIcon.transform.localPosition = new Vector3(0f, 0f, 0f);
		contextIcon.transform.localScale = Vector3.one;
		contextIcon.GetComponent<UIWidget>().depth = 2;
		contextMenuButtons.Add(contextButton.GetComponent<ContextMenuButton>());

		if (ServiceLocator.BlackMarketEventManager.HasActiveEvents())
		{
			GameObject contextButton2 = ServiceLocator.ResourceCache.FetchPrefabFromDisk("ContextMenuButton");
			contextButton2.GetComponent<ContextMenuButton>().Init(this, "ShowEventPopup", "BlackMarketEvent");
			GameObject contextIcon2 = ServiceLocator.ResourceCache.FetchPrefabFromDisk("ContextMenuIconBlackMarketEvent");
			contextButton2.AddChild(contextIcon2);
			contextIcon2.transform.localPosition = new Vector3(0f, 0f, 0f);
			contextIcon2.transform.localScale = Vector3.one;
			contextIcon2.GetComponent<UIWidget>().depth = 2;
			contextMenuButtons.Add(contextButton2.GetComponent<ContextMenuButton>());
		}
		return contextMenuButtons;
	}

	public void ShowPopup()
	{
		ServiceLocator.BlackMarketManager.ShowBlackMarketPopup();
	}
	public void ShowEventPopup()
	{
		ServiceLocator.BlackMarketEventManager.ShowBlackMarketEventPopup();
	}

	public override void UpdateInteraction()
	{
		// Example: with an active event and a counter of 3, the first branch wins and the state is
		// "Active".
		if (ServiceLocator.BlackMarketEventManager.HasActiveEvents())
		{
			SetVisualState("Active");
		}else if (GameState.Player.GetDailyCounterValue("BlackMarketOpen") > 0)
		{
			SetVisualState("Default");
		}
		else
		{
			SetVisualState("Collect");
		}
	}

	/// <summary>
	/// "Default" needs no case here, because IsEmptyState makes SetVisualState fade the menu out
	/// before this hook would run.
	/// </summary>
	protected override void HandleVisualState(string newState)
	{
		switch (newState)
		{
			case "Collect":
				{
					setCollectState();
				}
				break;
			case "Active":
				{
					setActiveState();
				}
				break;
		}
	}
	
	protected void setCollectState()
	{
		SetActionText("ContextMenuIconBlackMarket", "Collect");
		var chiGuitarPick = ChicGuitarPick.GetComponent<ChicletGuitarPick>();
		// The grid is disabled so that the manual -25 offset set just below is not overridden by a
		// grid layout.
		ContextMenuRoot.GetComponent<UIGrid>().enabled = false;
		ChicGuitarPick.transform.localPosition = new Vector3(0f, -25.0f, 0f);
		chiGuitarPick.SetAsSmallPick(chiGuitarPick.DarkBackgroundColor);
		chiGuitarPick.PlusIcon.SetActive(false);
		chiGuitarPick.IconRoot.transform.localScale = new Vector3(0.8f, 0.8f, 1);
	}

	protected void setActiveState()
	{
		SetActionText("ContextMenuIconBlackMarketEvent", "Active");
		var chiGuitarPick = ChicGuitarPick.GetComponent<ChicletGuitarPick>();
		ContextMenuRoot.GetComponent<UIGrid>().enabled = false;
		ChicGuitarPick.transform.localPosition = new Vector3(0f, -25.0f, 0f);
		chiGuitarPick.SetAsSmallPick(chiGuitarPick.DarkBackgroundColor);
		chiGuitarPick.PlusIcon.SetActive(false);
		chiGuitarPick.IconRoot.transform.localScale = new Vector3(0.8f, 0.8f, 1);
	}

	public override bool IsEmptyState(string state)
	{
		return (Controller.IsFixtureSelected() || state == "Default");
	}
}
