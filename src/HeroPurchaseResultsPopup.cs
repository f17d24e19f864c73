using System.Collections.Generic;

using UnityEngine;

/// <summary>
/// Base class for the results of purchasing an item.
/// </summary>
public class HeroPurchaseResultsPopup : PopupBehavior
{
    public UILabel TitleText;
    public UILabel DetailsText;
    protected EntityPersistentData Hero;

    /// <summary>
    /// Subclasses override this to fill the labels; they must still let the base call OnPopupReady
    /// so the popup is shown.
    /// </summary>
    public virtual void Setup(IShopItemEntry parent, EntityPersistentData hero, Dictionary<string, object> shopParams=null)
    {
        Hero = hero;
        ServiceLocator.UIManager.OnPopupReady(this);
    }
}
