/*
 * Builds the scrollable list of owned heroes shown for selection. Init first normalises the
 * optional stat filter and then collects the matching heroes from the player's roster. It sorts
 * them with Util.HeroSort and creates one HeroSelectItem per hero under the grid. Each row is
 * wired to the scroll view for dragging and to the shared click callback. Reset returns every
 * created row to enabled and unselected without rebuilding anything.
 */
using System.Collections.Generic;
using UnityEngine;

public class HeroSelectScrollView : MonoBehaviour
{
    public UIScrollView ScrollView;
    public UIGrid Grid;
    public List<HeroSelectItem> heroItems;

    public void Init(SelectedCallback onItemClicked, string statFilter_ = "")
    {
        statFilter_ = ValidateStatFilter(statFilter_);

        SetUpHeroItems(onItemClicked, statFilter_);
    }

    public void Reset()
    {
        if (heroItems == null)
        {
            return;
        }

        foreach (HeroSelectItem item in heroItems)
        {
            item.SetEnabled(true);
            item.SetSelected(false);
        }
    }

    private string ValidateStatFilter(string statFilter_)
    {
        // Only the exact, case-sensitive values "Intellect", "Agility" and "Strength" survive; any
        // other text becomes empty, which means no filter. For example, "intellect" becomes "" and
        // every hero is listed.
        if (!string.IsNullOrEmpty(statFilter_))
        {
            if (!string.Equals(statFilter_, "Intellect") && !string.Equals(statFilter_, "Agility") && !string.Equals(statFilter_, "Strength"))
            {
                statFilter_ = string.Empty;
            }
        }
        return statFilter_;
    }

    private void SetUpHeroItems(SelectedCallback onItemClicked, string statFilter_)
    {
        List<EntityPersistentData> heroes = GetHeroesForStat(statFilter_);

        heroItems = new List<HeroSelectItem>();
        foreach (EntityPersistentData data in heroes)
        {
            GameObject go = ServiceLocator.ResourceCache.FetchPrefabFromDisk("HeroSelectItem");
            HeroSelectItem item = go.GetComponent<HeroSelectItem>();
            // Linking the row's drag component to this scroll view lets dragging a row scroll the
            // list.
            go.GetComponent<UIDragScrollView>().scrollView = ScrollView;
            SetupHeroItem(onItemClicked, data, item);
            Grid.gameObject.AddChild(go);
            go.transform.localScale = Vector3.one;
            heroItems.Add(item);
        }
        // The fixed row spacing of 91 is set before Reposition so the layout uses it.
        Grid.cellHeight = 91;
        Grid.Reposition();
    }

    private List<EntityPersistentData> GetHeroesForStat(string statFilter_)
    {
        List<EntityPersistentData> heroes = new List<EntityPersistentData>();
        foreach (KeyValuePair<string, EntityPersistentData> heroPair in GameState.Player.Heroes)
        {
            GameObject template = ServiceLocator.EntityTemplates.getEntityTemplateByName(heroPair.Value.EntityTemplateId);
            // An empty filter keeps every hero. Otherwise the template's primary attribute must
            // equal the filter exactly.
            if (string.Equals(string.Empty, statFilter_) || template.GetComponent<StatisticsComponent>().PrimaryAttribute == statFilter_)
            {
                heroes.Add(heroPair.Value);
            }
        }

        heroes.Sort(Util.HeroSort);

        return heroes;
    }

    private void SetupHeroItem(SelectedCallback onItemClicked, EntityPersistentData data, HeroSelectItem item)
    {
        bool atMaxLevel = false;

        // Every row starts enabled, unselected and not at max level. It is renamed to the hero's
        // entity id, so it can be found by name in the hierarchy.
        item.Init(data.EntityId, true, false, onItemClicked, atMaxLevel);
        item.name = data.EntityId;
    }
}
