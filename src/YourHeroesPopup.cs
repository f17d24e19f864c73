/*
 * Shows the player's heroes in a scrolling grid, followed by a second grid of recipes for classes
 * the player does not yet have. Each entry starts as an empty widget placeholder holding a
 * HeroPanelData. A pooled HeroPanel or HeroRecipePanel prefab is checked out only when the
 * placeholder becomes visible, and it goes back to the pool when the placeholder is hidden. Each
 * filter rebuilds both grids and then RefreshScrollPanel lays out the divider and the recipe grid
 * below the hero rows. Init must run first, because it creates the pool and the visibility list.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class YourHeroesPopup : PopupBehavior
{
    public UIGrid ScrollPanel;
    public UIGrid NotOwnedPanel;
    public GameObject Divider;
    public GameObject ScrollRoot;
    public UILabel ScreenNameLabel;
    /// <summary>
    /// Placeholders in the owned grid, in the sorted order in which they were added.
    /// </summary>
    protected List<HeroPanelData> Panels;
    protected List<HeroPanelData> NotOwnedPanels;
    protected bool showAllHeroes;
    private MultiObjectPool AssetPool;
    /// <summary>
    /// Widgets whose visibility update is already scheduled for the end of this frame.
    /// </summary>
    private List<UIWidget> FlaggedForVisibilityUpdate;

	public void Init()
    {
        RefocusOnBuilding = false;
        // The pool is registered under this popup's name and deleted by name in OnDestroy.
        AssetPool = ServiceLocator.MultiObjectPoolManager.createPool("YourHeroesPopup");
        AssetPool.AutoCreatePools = false;
        AssetPool.TagObjectsOnInit = true;
        // Each prefab gets its own pool, sized with the values 15 and 20.
        AssetPool.AddPool("HeroPanel", 15, 20);
        AssetPool.AddPool("HeroRecipePanel", 15, 20);

        FlaggedForVisibilityUpdate = new List<UIWidget>();

        ServiceLocator.UIManager.OnPopupReady(this);
    }

    void OnDestroy()
    {
        ServiceLocator.MultiObjectPoolManager.deletePool("YourHeroesPopup");
    }

    /// <summary>
    /// StartedClose guards against building the grids if closing began during the open animation.
    /// </summary>
    public override void OnOpenAnimComplete()
    {
        if (!this.StartedClose)
        {
            this.isOpenAnimComplete = true;
            FilterAll();

            if (syncOnOpen)
            {
                this.SyncPopup();
            }

            TweenUtil.FadeIn(ScrollRoot, .25f);
            
            
            // The popup is reported as open a quarter second later, matching the scroll fade.
            this.SetTimeout(0.25f, delegate() {
                ServiceLocator.UIManager.OnPopupOpen(this);
            });
        }
    }

    public void ShowYourHeroes()
    {
        showAllHeroes = false;
    }

    public void ShowAllHeroes()
    {
        showAllHeroes = true;
    }

    /// <summary>
    /// Replaces every owned placeholder with the heroes whose template has Strength as primary
    /// attribute. Each placeholder is destroyed immediately so that Reposition sees only the new
    /// ones.
    /// </summary>
    public void FilterStrength()
    {
        this.Panels = new List<HeroPanelData>();

        foreach (Transform t in this.ScrollPanel.GetChildList())
        {
            this.ScrollPanel.RemoveChild(t);
            GameObject.DestroyImmediate(t.gameObject);
        }

        List<EntityPersistentData> heroes = new List<EntityPersistentData>();

        foreach (KeyValuePair<string, EntityPersistentData> e in GameState.Player.Heroes)
        {
            GameObject heroData = ServiceLocator.EntityTemplates.getEntityTemplateByName(e.Value.EntityTemplateId, false);
            StatisticsComponent s = heroData.GetComponent<StatisticsComponent>();
            if (s.PrimaryAttribute == "Strength")
            {
                heroes.Add(e.Value);
            }
        }

        RenderHeroes(heroes);
        ShowUnownedHeroes("Strength");

        RefreshScrollPanel();
    }

    public void FilterIntellect()
    {
        this.Panels = new List<HeroPanelData>();

        foreach (Transform t in this.ScrollPanel.GetChildList())
        {
            this.ScrollPanel.RemoveChild(t);
            GameObject.DestroyImmediate(t.gameObject);
        }

        List<EntityPersistentData> heroes = new List<EntityPersistentData>();

        foreach (KeyValuePair<string, EntityPersistentData> e in GameState.Player.Heroes)
        {
            GameObject heroData = ServiceLocator.EntityTemplates.getEntityTemplateByName(e.Value.EntityTemplateId, false);
            StatisticsComponent s = heroData.GetComponent<StatisticsComponent>();
            if (s.PrimaryAttribute == "Intellect")
            {
                heroes.Add(e.Value);
            }
        }
        
        RenderHeroes(heroes);
        ShowUnownedHeroes("Intellect");
        RefreshScrollPanel();
    }

    /// <summary>
    /// Sorts the given list in place, then adds owned placeholders in that order.
    /// </summary>
    public void RenderHeroes(List<EntityPersistentData> heroes)
    {
        heroes.Sort(Util.HeroSort);

        foreach (EntityPersistentData hero in heroes)
        {
            AddHeroPanel("HeroPanel", hero.EntityTemplateId, hero.EntityId, true);
        }
    }

    public void FilterAgility()
    {
        this.Panels = new List<HeroPanelData>();

        foreach (Transform t in this.ScrollPanel.GetChildList())
        {
            this.ScrollPanel.RemoveChild(t);
            GameObject.DestroyImmediate(t.gameObject);
        }

        List<EntityPersistentData> heroes = new List<EntityPersistentData>();

        foreach (KeyValuePair<string, EntityPersistentData> e in GameState.Player.Heroes)
        {
            GameObject heroData = ServiceLocator.EntityTemplates.getEntityTemplateByName(e.Value.EntityTemplateId, false);
            StatisticsComponent s = heroData.GetComponent<StatisticsComponent>();
            if (s.PrimaryAttribute == "Agility")
            {
                heroes.Add(e.Value);
            }
        }

        RenderHeroes(heroes);
        ShowUnownedHeroes("Agility");
        RefreshScrollPanel();
    }

    public void FilterAll()
    {
        this.Panels = new List<HeroPanelData>();

        foreach (Transform t in this.ScrollPanel.GetChildList())
        {
            this.ScrollPanel.RemoveChild(t);
            GameObject.DestroyImmediate(t.gameObject);
        }

        List<EntityPersistentData> heroes = new List<EntityPersistentData>();
        
        foreach (KeyValuePair<string, EntityPersistentData> e in GameState.Player.Heroes)
        {
            heroes.Add(e.Value);
        }
        
        RenderHeroes(heroes);
        ShowUnownedHeroes("all");
        RefreshScrollPanel();
    }

    /// <summary>
    /// Builds only the placeholder; no prefab is loaded here. The target list (Panels or
    /// NotOwnedPanels) must already have been created by the caller.
    /// </summary>
    protected void AddHeroPanel(string prefab, string etId, string entityId, bool owned)
    {
        GameObject go = new GameObject();
        UIWidget widget = go.AddComponent<UIWidget>();
        HeroPanelData panel = go.AddComponent<HeroPanelData>();
        panel.Prefab = prefab;
        panel.EntityTemplateId = etId;
        panel.EntityId = entityId;
        panel.IsOwned = owned;

        widget.onVisibilityChange = CreateDelegateForItem(widget, panel);

        if (owned)
        {
            ScrollPanel.AddChild(go.transform);
            Panels.Add(panel);
        }
        else
        {
            NotOwnedPanel.AddChild(go.transform);
            NotOwnedPanels.Add(panel);
        }
    }

    // Delegate creation is so that we don't get incorrectly scoped "panel" variable.
    private UIWidget.OnVisibilityChanged CreateDelegateForItem(UIWidget w, HeroPanelData hpd)
    {
        return delegate {
            // A widget can report several changes within one frame. The flag ensures that only one
            // coroutine runs for it.
            if (!FlaggedForVisibilityUpdate.Contains(w))
            {
                FlaggedForVisibilityUpdate.Add(w);
                StartCoroutine(UpdateVisibility(w, hpd));
            }
        };
    }

    private IEnumerator UpdateVisibility(UIWidget w, HeroPanelData hpd)
    {
        // Waiting to the end of the frame lets the coroutine read the widget's settled visibility
        // rather than an intermediate one.
        yield return new WaitForEndOfFrame();

        FlaggedForVisibilityUpdate.Remove(w);

        // Filling happens only when the placeholder is empty and visible, and emptying only when
        // it is hidden and still holding a panel, so repeated calls change nothing.
        if (w.isVisible && w.gameObject.transform.childCount == 0)
        {
            GameObject panel = AssetPool.Checkout(hpd.Prefab);
            w.gameObject.AddChild(panel);
            panel.transform.localScale = Vector3.one;
            panel.transform.localPosition = Vector3.zero;
            w.width = 309;
            w.height = 195;
            panel.name = hpd.EntityTemplateId;

            if (hpd.IsOwned)
            {
                // Dragging on the panel scrolls the scroll view that owns its grid.
                panel.GetComponent<UIDragScrollView>().scrollView = ScrollPanel.transform.parent.gameObject.GetComponent<UIScrollView>();
                panel.GetComponent<HeroPanel>().Init(hpd.EntityId, this);
            }
            else
            {
                panel.GetComponent<UIDragScrollView>().scrollView = NotOwnedPanel.transform.parent.gameObject.GetComponent<UIScrollView>();
                panel.GetComponent<HeroPanel>().InitNotOwned(hpd.EntityTemplateId, this);
            }
        }
        else if (!w.isVisible && w.gameObject.transform.childCount > 0)
        {
            GameObject panel = w.transform.GetChild(0).gameObject;
            // The button scale is reset before pooling so a reused panel does not keep a
            // half-finished press scale.
            panel.GetComponent<UIButtonScale>().Reset();
            panel.ReturnToPool();
        }
    }

    protected void ShowUnownedHeroes(string filterAttribute)
    {
        // If we haven't beaten the chapter two boss, don't allow recruitment for additional heroes
        double chapterTwoBossBeaten = GameState.Player.GetCounterValue("e_quest_003_mq01_02_completions");
        // When the counter is zero, the method returns before the recipe grid is rebuilt or the
        // divider is shown.
        if (chapterTwoBossBeaten == 0)
        {
            return;
        }

        // Pooled panels are returned before their placeholders are destroyed, so the pool gets
        // them back.
        foreach (Transform t in this.NotOwnedPanel.GetChildList())
        {
            if (t.childCount > 0)
            {
                GameObject pooled = t.GetChild(0).gameObject;
                pooled.GetComponent<UIButtonScale>().Reset();
                pooled.ReturnToPool();
            }
            this.NotOwnedPanel.RemoveChild(t);
            GameObject.DestroyImmediate(t.gameObject);
        }
        NotOwnedPanels = new List<HeroPanelData>();

        List<string> recruitableClasses = MasterTuningComponent.Instance.AvailableRecipes;
        List<string> canRecruit = new List<string>();

        foreach (string c in recruitableClasses)
        {

            bool alreadyHasClass = false;

            // Each recipe's class and primary attribute are taken from its "_male" template.
            StatisticsComponent s = ServiceLocator.EntityTemplates.getEntityTemplateByName(c + "_male", false).GetComponent<StatisticsComponent>();

            // check if player already has this class
            foreach (KeyValuePair<string, EntityPersistentData> e in GameState.Player.Heroes)
            {
                StatisticsComponent heroStats = ServiceLocator.EntityTemplates.getEntityTemplateByName(e.Value.EntityTemplateId, false).GetComponent<StatisticsComponent>();

                if (heroStats.Class == s.Class)
                {
                    alreadyHasClass = true;
                    break;
                }
            }

            if (!alreadyHasClass)
            {
                // "all" accepts every missing class; otherwise the recipe's primary attribute must
                // match.
                if (filterAttribute == "all" || filterAttribute == s.PrimaryAttribute)
                {
                    canRecruit.Add(c);
                }
            }

        }

        int total = canRecruit.Count;

        for (int i = 0; i < total; i++)
        {
            string not_owned_template = canRecruit[i];

            // The gender alternates by position. For example, recipes a, b and c show as a_male,
            // b_female and c_male.
            if (i % 2 == 0)
            {
                not_owned_template += "_male";
            }
            else
            {
                not_owned_template += "_female";
            }

            AddHeroPanel("HeroRecipePanel", not_owned_template, null, false);
        }
        
        Divider.SetActive(true);
    }

    protected void RefreshScrollPanel()
    {
        // The owned grid is reset to its top-left anchor before layout.
        ScrollPanel.transform.localPosition = new Vector3(-310, 240, 0);
        // The scroll area's panel is placed one depth above the popup's panel so it draws on top.
        ScrollPanel.transform.parent.gameObject.GetComponent<UIPanel>().depth = this.gameObject.GetComponent<UIPanel>().depth + 1;

        // Counts rows of three beyond the first. For example, 7 panels give ceil(2.33) = 3, minus
        // 1 = 2 rows; 0 to 3 panels give 0.
        double heroRows = Math.Max(Math.Ceiling((double)Panels.Count / 3.0) - 1, 0);
        
        ScrollPanel.Reposition();
        // Each extra row moves the divider down 200 units from 120 below the grid top. With 2 rows
        // and a grid y of 240, the offset is -400 - 120 + 240 = -280, and the recipe grid goes 130
        // units lower, at -410.
        float offset = -200 * (int)heroRows - 120 + ScrollPanel.transform.localPosition.y;

        Divider.transform.localPosition = new Vector3(0, offset, 0);
        NotOwnedPanel.transform.localPosition = new Vector3(-310, offset - 130, 0);

        NotOwnedPanel.Reposition();
    }

    public void RefreshPanels()
    {
        // A copy is iterated so that entries can be removed from Panels inside the loop.
        List<HeroPanelData> panels = new List<HeroPanelData>(Panels);

        foreach (HeroPanelData p in panels)
        {
            // Remove any hero panels that have had their hero sacrificed. 
            if (GameState.Player.Heroes.ContainsKey(p.EntityId))
            {
                p.Refresh();
            }
            else
            {
                Panels.Remove(p);
                ScrollPanel.RemoveChild(p.gameObject.transform);
                GameObject.DestroyImmediate(p.gameObject);
            }
        }

        RefreshScrollPanel();
    }

    /// <summary>
    /// Returns entity ids in display order, which is the sort order applied by RenderHeroes.
    /// </summary>
    public List<string> GetDisplayedHeroes()
    {
        List<string> heroes = new List<string>();
        foreach(HeroPanelData hpd in this.Panels)
        {
            heroes.Add(hpd.EntityId);
        }

        return heroes;
    }

    protected void ClearScrollPanel()
    {
        ScrollPanel.gameObject.DestroyAllChildren();
    }
}
