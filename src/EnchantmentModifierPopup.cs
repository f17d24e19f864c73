/*
 * Builds a scrolling list of enchantment modifiers for one modifier type and passes the chosen id
 * to a callback supplied by the caller. Setup stores the callback, sets the title and picks a tag.
 * It then adds one entry with a null id, followed by one entry per template carrying that tag, and
 * repositions the grid. Each entry is given this popup so that its click can reach
 * OnModifierClicked. Cleanup destroys all entries.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class EnchantmentModifierPopup : PopupBehavior 
{
	public UILabel Title;
	public UIGrid ScrollPanel;
	
	protected OnModifierSelected SelectCallback;
	
	public void Setup(string modifierType, OnModifierSelected callback)
	{
		SelectCallback = callback;
		
		// Any type other than Catalyst or Shield leaves the title unchanged and the tag empty.
		string tag = string.Empty;
		if (modifierType == "Catalyst")
		{
			Title.text = JB.Loc("enchantment_choose_modifier_catalyst");
			tag = "enchantment_catalyst";
		}
		else if (modifierType == "Shield")
		{
			Title.text = JB.Loc("enchantment_choose_modifier_shield");
			tag = "enchantment_shield";
		}
		
		// Add the empty item first
		AddModifier(null);
		List<GameObject> modifiers = ServiceLocator.EntityTemplates.Index.GetEntitiesByTag(tag);
		foreach (GameObject go in modifiers)
		{
			AddModifier(go.GetEntityTemplateId());
		}

		ScrollPanel.Reposition();
		ServiceLocator.UIManager.OnPopupReady(this);
        ServiceLocator.SoundManager.SlideOut();
	}

	public void AddModifier(string modifierId)
	{
        GameObject prefab = ServiceLocator.ResourceCache.FetchPrefabFromDisk("EnchantmentModifierItem");
        // Points the item's drag handler at the scroll view on the grid's parent, so dragging an
        // item scrolls the list.
        prefab.GetComponent<UIDragScrollView>().scrollView = ScrollPanel.transform.parent.gameObject.GetComponent<UIScrollView>();
		EnchantmentModifierItem script = prefab.GetComponent<EnchantmentModifierItem>();
		script.Setup(modifierId, this);
		ScrollPanel.gameObject.AddChild(prefab);
        // Scale and position are reset after parenting; the grid's Reposition call in Setup lays
        // the items out afterwards.
        prefab.transform.localScale = Vector3.one;
        prefab.transform.localPosition = Vector3.zero;
        
	}
	
	public void OnModifierClicked(string modifierId)
	{
		SelectCallback(modifierId);
		
	}
	
	public override void Close()
	{
        ServiceLocator.SoundManager.SlideIn();
		base.Close();
	}
	
	public override void Cleanup()
	{
		ScrollPanel.gameObject.DestroyAllChildren();
		base.Cleanup();
	}
}
