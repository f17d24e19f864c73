/*
 * Fills up to four fixed trait slots from StatisticsComponent.GetAllTraits. Trait n goes to slot n
 * with zero-based index n, and any slot without a trait is hidden; traits beyond the fourth are
 * not shown. UpdateLayout repaints only the slots that are still active.
 */
using System.Collections.Generic;
using UnityEngine;

public class HeroTraitsPanel : MonoBehaviour
{

    public HeroTraitsItem Item1;
    public HeroTraitsItem Item2;
    public HeroTraitsItem Item3;
    public HeroTraitsItem Item4;

    public void Setup(string entityTemplateId, string heroId, StatisticsComponent statsConfig)
    {
        List<string> traits = statsConfig.GetAllTraits();

        if (traits.Count > 0)
        {
            // Setup never reactivates a slot. A slot hidden by an earlier call stays inactive even
            // when a later call gives it a trait.
            Item1.Setup(0, traits[0], heroId, this);
        }
        else
        {
            Item1.gameObject.SetActive(false);
        }

        if (traits.Count > 1)
        {
            Item2.Setup(1, traits[1], heroId, this);
        }
        else
        {
            Item2.gameObject.SetActive(false);
        }

        if (traits.Count > 2)
        {
            Item3.Setup(2, traits[2], heroId, this);
        }
        else
        {
            Item3.gameObject.SetActive(false);
        }

        if (traits.Count > 3)
        {
            Item4.Setup(3, traits[3], heroId, this);
        }
        else
        {
            Item4.gameObject.SetActive(false);
        }
    }

    public void UpdateLayout()
    {
        // The activeSelf checks skip hidden slots, whose stored hero and trait ids may never have
        // been set.
        if (Item1.gameObject.activeSelf)
        {
            Item1.UpdateLayout();
        }
        if (Item2.gameObject.activeSelf)
        {
            Item2.UpdateLayout();
        }
        if (Item3.gameObject.activeSelf)
        {
            Item3.UpdateLayout();
        }
        if (Item4.gameObject.activeSelf)
        {
            Item4.UpdateLayout();
        }
    }
}
