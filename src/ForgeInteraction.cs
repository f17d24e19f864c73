/*
 * Builds the forge's context menu and its status marker. The menu always has one "Job" button
 * whose callback opens the jobs popup for this building, optionally focused on a job.
 * UpdateInteraction picks "Collect" when the building's energy value is above zero and "Default"
 * otherwise. Only "Collect" gets custom styling here.
 */
using System.Collections.Generic;
using UnityEngine;

public class ForgeInteraction : BaseInteraction
{
	public override List<ContextMenuButton> GetContextMenuButtons ()
	{
		List<ContextMenuButton> cmbuttons = new List<ContextMenuButton> ();

		GameObject col = ServiceLocator.ResourceCache.FetchPrefabFromDisk ("ContextMenuButton");
		GameObject componentTemplateObject = ServiceLocator.EntityTemplates.getEntityTemplateByName (Controller.EntityTemplateId, false);
		// The button calls ShowPopup by name; no job is passed, so targetJob stays null.
		col.GetComponent<ContextMenuButton> ().Init (this, "ShowPopup", "Job", true);

		GameObject colIcon = ServiceLocator.ResourceCache.FetchPrefabFromDisk ("ContextMenuIconForge");
		col.AddChild (colIcon);
		colIcon.transform.localPosition = new Vector3 (0, 0, 0);
		colIcon.transform.localScale = Vector3.one;
		colIcon.GetComponent<UIWidget> ().depth = 2;

		cmbuttons.Add (col.GetComponent<ContextMenuButton> ());
		return cmbuttons;
	}

	public void ShowPopup (string targetJob = null)
	{
		JobsPopup popup = ServiceLocator.UIManager.OpenPopupImmediate<JobsPopup> ("JobsPopup", true, true);
		popup.Init (Controller, targetJob);
	}

	public override void UpdateInteraction ()
	{
		double currentUnits = Controller.EntityTemplate.GetComponent<BuildingEnergyComponent> ().GetCurrentValue (Controller.FixtureData);
		// Any stored energy, even a fraction of a unit, shows the collect marker.
		if (currentUnits > 0) {
			SetVisualState ("Collect");
		} else {
			SetVisualState ("Default");
		}
	}

	protected override void HandleVisualState (string newState)
	{
		switch (newState) 
		{
		case "Collect":
			setCollectState ();
			break;
		}
	}

	protected void setCollectState ()
	{
		SetActionText ("ContextMenuIconForge", "Default");
		ChicletGuitarPick pick = ChicGuitarPick.GetComponent<ChicletGuitarPick> ();
		
		// The grid is disabled so it cannot undo the manual pick position set next.
		ContextMenuRoot.GetComponent<UIGrid> ().enabled = false;
		ChicGuitarPick.transform.localPosition = new Vector3 (0, -25f, 0);
		pick.SetAsSmallPick(pick.DarkBackgroundColor);
		pick.PlusIcon.SetActive(false);
		pick.IconRoot.transform.localScale = new Vector3(0.8f,0.8f,1f);
	}

	public override bool IsEmptyState (string state)
	{
		// Reports empty whenever the fixture is selected, whatever the state.
		return (Controller.IsFixtureSelected () || state == "Default");
	}
}
