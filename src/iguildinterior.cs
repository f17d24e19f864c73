using UnityEngine;

/// <summary>
/// IGuildInterior
/// Base for what can be shown inside the Guild Popup for a tab.
/// Normal Interior popup rules should be applied.
/// </summary>
public class IGuildInterior : MonoBehaviour
{
    #region Properties

    /// <summary>
    /// Set in Setup; subclasses read it to anchor their scroll panels and to refresh or close the
    /// popup.
    /// </summary>
    public GuildManagementPopup Parent;

    #endregion

    #region Methods

    /// <summary>
    /// Setup
    /// </summary>
    public virtual void Setup(GuildManagementPopup parent)
    {
        this.Parent = parent;
    }

    /// <summary>
    /// OnBecameVisible (In case it needs it)
    /// </summary>
    public virtual void OnBecameVisible()
    {
    
    }

    /// <summary>
    /// OnGuildDataChanged
    /// </summary>
    public virtual void OnGuildDataChanged()
    {

    }

    #endregion

}
