/*
 * Adds an "Animate" entry to an object's context menu, and plays the object's victory animation
 * when that entry is chosen, if the object has a rig.
 */
using UnityEngine;
using System.Collections.Generic;

public class AnimateInteraction : BaseInteraction
{
    public AnimateInteraction():base()
    {

    }

    public override List<ContextMenuButton> GetContextMenuButtons()
    {
        List<ContextMenuButton> buttons = new List<ContextMenuButton>();

        GameObject button = ServiceLocator.ResourceCache.FetchPrefabFromDisk("ContextMenuButton");
        // The button is set up with this interaction and the action name "Animate", which matches
        // the Animate method below.
        button.GetComponent<ContextMenuButton>().Init(this, "Animate", JB.Loc("context_menu_animate"), true);

        GameObject icon = ServiceLocator.ResourceCache.FetchPrefabFromDisk("ContextMenuIconPoke");
        button.AddChild(icon);
        icon.transform.localPosition = new Vector3(0.0f, 0, 0);
        icon.transform.localScale = Vector3.one;
        // Depth 2 draws the poke icon above the button it is parented to.
        icon.GetComponent<UIWidget>().depth = 2;

        buttons.Add(button.GetComponent<ContextMenuButton>());
        return buttons;
    }

    public void Animate()
    {
        // Objects without a RigComponent ignore the action, so Animate is harmless on any object.
        if(gameObject.HasComponent<RigComponent>())
        {
            gameObject.GetComponent<RigComponent>().PlayVictoryAnimation();
        }
    }
}
