/*
 * Builds one context-menu button for a store-front fixture and, when that button is clicked, opens
 * a store popup configured from the fixture's entity template. GetContextMenuButtons stores the
 * template's StoreFrontComponent in StoreConfiguration, and OnStoreFrontClicked reads that field,
 * so the menu must be built before a click is handled.
 */
using UnityEngine;
using System.Collections.Generic;

public class StoreFrontInteraction : BaseInteraction
{
    public StoreFrontComponent StoreConfiguration;


    public StoreFrontInteraction() : base()
    {
        
    }

    public override List<ContextMenuButton> GetContextMenuButtons()
    {
        // A read-only controller gets null instead of an empty list.
        if(Controller.isReadOnly) return null;
        
        var EntityTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(Controller.EntityTemplateId, false);
        StoreConfiguration = EntityTemplate.GetComponent<StoreFrontComponent>();
        
        List<ContextMenuButton> contextMenuButtons = new List<ContextMenuButton>();
        
        GameObject mainButton = ServiceLocator.ResourceCache.FetchPrefabFromDisk("ContextMenuButton");
        // The click handler is passed by method name, so renaming OnStoreFrontClicked means
        // changing this string too.
        mainButton.GetComponent<ContextMenuButton>().Init(this, "OnStoreFrontClicked", "Cauldron", true);     
        
        var StoreFrontButton = ServiceLocator.ResourceCache.FetchPrefabFromDisk(StoreConfiguration.ContextButtonAsset);
        
        mainButton.AddChild(StoreFrontButton);
        StoreFrontButton.transform.localPosition = new Vector3(0,0,0);
        StoreFrontButton.transform.localScale = Vector3.one;
        StoreFrontButton.GetComponent<UIWidget>().depth = 2;
        
        contextMenuButtons.Add(mainButton.GetComponent<ContextMenuButton>());
        return contextMenuButtons;
    }

    public void OnStoreFrontClicked()
    {
        StoreFrontPopup popup = ServiceLocator.UIManager.QueuePopup<StoreFrontPopup>(StoreConfiguration.StoreFrontMenuPrefab, true, true, -1);
        popup.Setup(StoreConfiguration);
    }
}
