/*
 * Builds the excavation confirmation popup. It shows one granted resource from the entity's
 * OnComplete triggers with its amount and icon, and one consumed resource for the "Excavate"
 * requirement with a localized cost label and icon. The base one-button setup then applies the
 * header, body, button and callback.
 */
using System.Collections.Generic;
using UnityEngine;

public class ExcavatePopup : OneButtonPopup
{
    public UILabel CostLabel;
    public UILabel AmountLabel;
    public UIButton OkayButton;

    public GameObject ConsumeIconRoot;
    public GameObject GrantIconRoot;

    public void Setup(string headerText, string bodyText, string buttonText, MonoBehaviour target, string callback, GameObject et)
    {
        Dictionary<string, double> grants = ServiceLocator.TriggerManager.GetGrants(et.GetComponent<TriggerComponent>().GetTriggersByKey("OnComplete"), null);

        // Only the first key is shown. Its amount uses the double's default ToString, and further
        // grants are ignored.
        foreach (string key in grants.Keys)
        {
            AmountLabel.text = grants[key].ToString();
            GameObject template = ServiceLocator.EntityTemplates.getEntityTemplateByName(key, false);
            AssetComponent asset = template.GetComponent<AssetComponent>();
            ServiceLocator.ResourceCache.Create(asset.Icon, GrantIconRoot, delegate(GameObject go)
            {
                GrantIconRoot.AddChild (go);
                // Icons sit one depth above the OK button's widget so they draw over it.
                go.GetComponent<UIWidget>().depth = OkayButton.gameObject.GetComponent<UIWidget>().depth + 1;
                go.transform.localPosition = Vector3.zero;
                go.transform.localScale = Vector3.one;
            }, false);
            break; // we just need the key
        }

        Dictionary<string, int> requirements = et.GetComponent<ExcavateComponent>().ExcavateRequirements.GetConsumeAmounts("Excavate", null);
        foreach (string key in requirements.Keys)
        {
            // The cost label shows only the first consumed resource's quantity.
            CostLabel.text = JB.LocWithParams("remove_label", Hash.Create("quantity", requirements[key].ToString()));

            GameObject template = ServiceLocator.EntityTemplates.getEntityTemplateByName(key, false);
            AssetComponent asset = template.GetComponent<AssetComponent>();
            ServiceLocator.ResourceCache.Create(asset.Icon, ConsumeIconRoot, delegate(GameObject go)
            {
                ConsumeIconRoot.AddChild(go);
                go.GetComponent<UIWidget>().depth = OkayButton.gameObject.GetComponent<UIWidget>().depth + 1;
                go.transform.localPosition = Vector3.zero;
                go.transform.localScale = Vector3.one;
            }, false);
            break; // we just need the key
        }

        // Runs after the icon loads are started, so those icons may still be arriving when the
        // base setup finishes.
        base.Setup(headerText, bodyText, buttonText, target, callback, false);
    }
}
