/*
 * Holds a shop item's display settings and parses its facade icon list. GetAnimationSequence loads
 * the prefab named by AnimationSequence from the resource cache and returns its
 * OpenItemAnimationSequence component.
 */
using System.Collections.Generic;
using UnityEngine;

public class ShopItemConfigurationComponent : BaseComponent
{
    public string Title;
    public string ShortDescription;
    public string LongDescription;
    public string BackgroundColor;
    public string BaseIcon;
    public string LidIcon;
    public string OverlayIcon;
    public bool ShowInShop;
    public bool ShowTimer;
    public int DisplayOrder;
    public string prefab;
    public string animation;
    public string AnimationSequence;
    public string icon;
    public string resultsPopupPrefabName;
    public string revealAnimationPrefabName;
    public FacadeData[] facadeIcons;

    /// <summary>
    /// facadeIcons is sized to the list and filled in order, one FacadeData per element, read with
    /// the SafeGet helpers.
    /// </summary>
    public override void InitializeComponent(string entityName, Dictionary<string, object> componentData)
    {
        base.InitializeComponent(entityName, componentData);
        if (componentData.ContainsKey("facadeIcons"))
        {
            var facadeList = componentData["facadeIcons"] as List<object>;
            if (facadeList != null)
            {
               facadeIcons = new FacadeData[facadeList.Count];
               for(int i = 0; i < facadeList.Count; i++)
               {
                  var item = facadeList[i] as Dictionary<string, object>;
                  var facadeItem = new FacadeData();
                  facadeItem.iconName = item.SafeGetString("iconName");
                  facadeItem.chaseItem = item.SafeGetBool("chaseItem");
                  facadeIcons[i] = facadeItem;
               }
            }
        }
    }

    /// <summary>
    /// Fetches the prefab on every call.
    /// </summary>
    public OpenItemAnimationSequence GetAnimationSequence()
    {
        var animationSequencePrefab = ServiceLocator.ResourceCache.FetchPrefabFromDisk(AnimationSequence);
        var animationSequenceComponent = animationSequencePrefab.GetComponent<OpenItemAnimationSequence>();
        return animationSequenceComponent;
    }

}

[System.Serializable]
public class FacadeData
{
    public string iconName;
    public bool chaseItem;
}
