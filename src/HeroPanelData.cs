/*
 * Holds what a lazily filled list slot should show, and refreshes the pooled hero panel inside it
 * only when one is currently attached.
 */
using UnityEngine;

public class HeroPanelData : MonoBehaviour
{
    public string Prefab;
    public string EntityId;
    public string EntityTemplateId;
    public bool IsOwned = false;

    public void Refresh()
    {
        if (this.gameObject.transform.childCount > 0)
        {
            GameObject panel = this.gameObject.transform.GetChild(0).gameObject;
            panel.GetComponent<HeroPanel>().Refresh(true);
        }
    }
}
