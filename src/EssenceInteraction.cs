/*
 * Adds a single context menu button labelled Cauldron to a fixture. Its callback Essence has an
 * empty body, and no visual state is handled.
 */
using UnityEngine;
using System.Collections.Generic;

public class EssenceInteraction : BaseInteraction
{
	public EssenceInteraction()
	{
		
	}

	public override List<ContextMenuButton> GetContextMenuButtons ()
	{
		List<ContextMenuButton> list = new List<ContextMenuButton> ();
		GameObject obj = ServiceLocator.ResourceCache.FetchPrefabFromDisk ("ContextMenuButton");
		obj.GetComponent<ContextMenuButton>().Init (this, "Essence", "Cauldron", true);
		list.Add (obj.GetComponent<ContextMenuButton> ());
		return list;
	}

	public void Essence()
	{
	}
}
