/*
 * Renders one selectable sigil shape in a picker. It loads the shape asset under its pattern root,
 * shows or hides a rim to mark selection, and reports clicks back through the handler it was
 * given.
 */
using UnityEngine;

public class GuildSigilSelectItem : MonoBehaviour
{
    #region Properties & Fields

    public GameObject PatternRootGO;
	public GameObject SelectedRimGO;
	
	public string Shape;
	protected GuildSigilItemClickHandler ClickCallback;

    #endregion

    #region Initializer

    public void Setup(string shape, GuildSigilItemClickHandler onClicked)
    {
        this.ClickCallback = onClicked;

        Shape = shape;
        ServiceLocator.ResourceCache.Create(shape, PatternRootGO, (asset) =>
        {
            
            if(asset != null)
            {
                PatternRootGO.AddChild(asset);
                asset.transform.localPosition  = Vector3.zero;
                asset.transform.localScale = Vector3.one;
                // Draws the shape one depth above the selected rim, so the shape stays visible
                // when the rim is shown.
                asset.GetComponent<UIWidget>().depth = SelectedRimGO.GetComponent<UIWidget>().depth + 1;
            }
        
        }, false);//the fourth bool param refers to a specific tk2dSprite component on element GuildJoinDetails_Marker.prefab and isn't needed for this method - set default false
    }

    #endregion

    #region Methods

    /// <summary>
    /// SetSelected
    /// </summary>
    public void SetSelected(bool selected)
    {
        if(selected)
        {
            SelectedRimGO.SetActive(true);
        }
        else
        {
            SelectedRimGO.SetActive(false);
        }
    }

    #endregion

    #region Event Handlers

    /// <summary>
    /// OnItemClicked
    /// </summary>
    public void OnItemClicked()
    {
        // With no handler passed to Setup, clicks are ignored.
        if (ClickCallback != null)
        {
            ClickCallback(this);
        }
    }

    #endregion
}
