/*
 * One selectable row in the taunt list. Setup first clears every visual. A null or empty id then
 * gets the "no taunt" entry; any other id gets the localized taunt in quotes, using the priced
 * layout when its Purchase requirements consume premium currency. OnTauntClicked forwards the id
 * to the owning TauntPopup only when the player has at least Cost premium, and otherwise shows an
 * error flyup.
 */
using System.Collections.Generic;
using UnityEngine;

public class TauntItem : MonoBehaviour
{
    public UILabel TauntLabel;
    public GameObject NoTauntIcon;
    public GameObject CostRoot;
    public UILabel CostLabel;
    public UILabel TauntLabelWithCost;

    protected string TauntId;
    protected TauntPopup Parent;
    protected int Cost;

    public void Setup(string tauntId, TauntPopup parent)
    {
        TauntId = tauntId;
        Parent = parent;
        // Cost stays 0 for free and empty taunts, and the click check compares against this value.
        Cost = 0;

        NoTauntIcon.SetActive(false);
        TauntLabel.text = string.Empty;
        CostRoot.SetActive(false);
        TauntLabelWithCost.text = string.Empty;

        if (!string.IsNullOrEmpty(tauntId))
        {
            // get cost
            GameObject temp = ServiceLocator.EntityTemplates.getEntityTemplateByName(tauntId);
            ShopComponent sc = temp.GetComponent<ShopComponent>();

            // Only the premium entry of the purchase costs is read; other resources in the map
            // affect neither price nor layout.
            Dictionary<string, int> consumed = sc.ShopRequirements.GetConsumeAmounts("Purchase");

            if (consumed.ContainsKey("e_resource_premium"))
            {
                Cost = consumed["e_resource_premium"];

                CostRoot.SetActive(true);
                CostLabel.text = Cost.ToString("N0");
                TauntLabelWithCost.text = '"' + JB.Loc(tauntId)  + '"';
            }
            else
            {
                TauntLabel.text = '"' + JB.Loc(tauntId)  + '"';
            }
        }
        else
        {
            TauntLabel.text = JB.Loc("no_taunt");
            NoTauntIcon.SetActive(true);
        }
    }

    public void OnTauntClicked()
    {
        // Checks GameState.Player's premium balance; nothing is spent here.
        if (GameState.Player.GetResourceValue("e_resource_premium") < Cost)
        {
            ServiceLocator.UIManager.ShowFlyupText(JB.Loc("oor_pop_header"), FlyupTextBehavior.ERROR, "FlyupText", 0);
        }
        else
        {
            Parent.OnTauntClicked(TauntId);
        }
    }
}
