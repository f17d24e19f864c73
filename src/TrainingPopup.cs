/*
 * Runs the hero training popup: for one training building it lists the player's heroes whose
 * primary attribute matches that building, shows the selected hero's stats, level, model and XP
 * cost, and spends upgrade materials to raise that hero one level at a time. ShowBuilding is the
 * entry point, from Setup or from arrow navigation; it clears the list, resolves the building's
 * HeroTrainComponent and runs BeginRender, which fills the list, picks a hero and renders it.
 * CurrentHeroEntityID, rigDirty and Rig are shared by rendering, selection and training, and
 * together decide whether the hero model is rebuilt or kept. OnTrainClicked changes XP and
 * materials locally, queues a transaction, starts stat and particle animations and then calls
 * LevelUpHero to refresh the view and possibly close. Close reports the defensive power gained,
 * resyncs defense when a hero was trained and tells the callback whether the user stayed on the
 * hero the popup was opened for.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


/// <summary>
/// Popup behavior that overrides Close. Its public fields are scene references and are read without
/// null checks, so each one used by a render path must be assigned before Setup runs.
/// </summary>
public class TrainingPopup : PopupBehavior
{
/* singleton */                     public static TrainingPopup Instance;

/*************************
 * STATE
 *************************/
							        private bool tweenComplete = true;
									/// <summary>
									/// Level at which training stops and the popup closes itself;
									/// -1 means no target. Only ShowBuilding sets it, and only when
									/// a hero id is passed. LevelUpHero acts on it only while it is
									/// above zero and OnlyViewedOriginalHero is still true.
									/// </summary>
									protected int TargetLevel = -1;
                                    /// <summary>
                                    /// Raised after every successful training in OnTrainClicked and
                                    /// never cleared in this class; Close uses it to decide whether
                                    /// PvpManager must resync the defense.
                                    /// </summary>
                                    protected bool IsSquadDirty = false;
/* delegate/callback */             public OnTrainingCloseCallback TrainingClosedCallback;

/*************************
 * UI REFERENCES
 *************************/
/* ngui attach */                   public UILabel TitleLabel;
/* ngui attach */ 					public UILabel FlavorLabel;
/* ngui attach */                   public UILabel HeroNameLabel;
/* ngui attach */                   public UILabel ArchonValueLabel;
/* ngui attach */                   public UILabel CurrentLevelLabel;
/* ngui attach */                   public GameObject MaxLevelGO;

/* ngui attachd */                  public UILabel CombatValueLabel;
/* ngui attached */                 public UILabel AgilityValueLabel;
/* ngui attached */                 public UILabel IntellectValueLabel;
/* ngui attach */                   public UILabel TrainCostLabel;

/* ngui attach */                   public GameObject StrAssetsGO;
/* ngui attach */                   public GameObject StrRigConcealerGO;
/* ngui attach */                   public GameObject IntAssetsGO;
/* ngui attach */                   public GameObject IntRigConcealerGO;
/* ngui attach */                   public GameObject AgiAssetsGO;
/* ngui attach */                   public GameObject AgiRigConcealerGO;
/* ngui attach */                   public GameObject LightRayGO;
/* ngui attach */                   public GameObject TrainButtonGO;
/* ngui attach */                   public GameObject TrainButtonEmptyGO;
/* ngui attach */                   public UIProgressBar MaterialBar;
/* ngui attach */                   public GameObject StatsRootGO;
/* ngui attach */                   public GameObject HeroAnchorGO;
/* ngui attach */                   public GameObject ArchonCostGO;
/* ngui attach */                   public UIGrid ScrollPanel;
/* ngui attach */                   public UIPanel ScrollContainer;
/* ngui attach */                   public List<HeroSelectItem> Options;

/* ngui attach */                   public List<GameObject> Arrows;

/*ngui attach */                    public List<ParticleSystem> RuneFX;
/*ngui attach */                    public ParticleSystem RedBubbles;
/*ngui attach */                    public ParticleSystem GreenBubbles;
/*ngui attach */                    public ParticleSystem BlueBubbles;




/* native */                        protected GameObject Rig;

/*ngui attach */                    public GameObject StrFlyoutAnchorGO;
/*ngui attached */                  public GameObject AgiFlyoutAnchorGO;
/*ngui attached */                  public GameObject IntFlyoutAnchorGO;
/*ngui attached */                  public GameObject FlyoutTextGO;

/*ngui attach */                    public GameObject NextButtonGO;
/*ngui attach */                    public GameObject PrevButtonGO;

/************************
 * SETUP
 ************************/
                                    protected bool IsClosing = false;
                                    /// <summary>
                                    /// Defensive power read at the end of Setup, after the first
                                    /// building is shown; Close subtracts it from the power at
                                    /// closing time to get the gain that is tracked.
                                    /// </summary>
                                    protected int startingPower = 0;
                                    /// <summary>
                                    /// Component of the building template being shown. Its
                                    /// PrimaryAttribute decides which heroes are listed, which art,
                                    /// concealer and bubbles are used and where the arrows lead,
                                    /// and its MaxLevel caps training.
                                    /// </summary>
                                    protected HeroTrainComponent TrainingComponent;
                                    /// <summary>
                                    /// True when the model on screen no longer matches the
                                    /// selection and must be rebuilt. Building changes, hero
                                    /// changes and RenderEmpty set it; DoRigFadeIn clears it when a
                                    /// new model starts loading. While it is false, RenderHero
                                    /// leaves stat labels and running tweens alone.
                                    /// </summary>
                                    protected bool rigDirty = false;
                                    /// <summary>
                                    /// Entity id of the selected hero, used as a key into
                                    /// GameState.Player.Heroes, or null when none is selected.
                                    /// RenderHero, OnTrainClicked and their helpers index the
                                    /// dictionary with it directly, so they must only run while it
                                    /// is set.
                                    /// </summary>
                                    protected string CurrentHeroEntityID;
/* called from UI Manager */        public void Setup( InteractionController ic )
                                    {
                                            // Hides the HUD and turns off the built-in click sound
                                            // of both train buttons; OnTrainClicked plays
                                            // ButtonClick itself on its refusal paths and a
                                            // level-up clip on success.
                                            HideHUD = true;
                                            TrainButtonGO.GetComponent<UIButton>().PlaySound = false;
                                            TrainButtonEmptyGO.GetComponent<UIButton>().PlaySound = false;
                                            // A list exists before ShowBuilding checks Options;
                                            // ShowBuilding then replaces it with another new list.
                                            Options                     = new List<HeroSelectItem>();
                                            ShowBuilding( ic.EntityTemplateId );
                                            // Read after the first ShowBuilding, before any
                                            // training in this popup, so it serves as the baseline
                                            // for the gain reported by Close.
                                            startingPower = GameState.Player.GetDefensivePower();
                                    }
/* called from script */            public void ShowBuilding( string entityTemplateId, string heroId = null, int targetLevel = -1 )
                                    {

                                            // clear out old renders
                                            if (Options != null)
                                            {
                                                // Removes and destroys every entry left in the grid
                                                // from an earlier building. DestroyImmediate removes
                                                // them at once instead of at the end of the frame,
                                                // before PopulateHeroes adds the new entries under
                                                // the same grid.
                                                foreach (Transform child in ScrollPanel.GetChildList())
                                                {
                                                    ScrollPanel.RemoveChild(child);
                                                    DestroyImmediate(child.gameObject);
                                                }                                                
                                            }

                                            // A hero id marks an opening aimed at one hero: the
                                            // flag is raised and the target level stored for
                                            // LevelUpHero. Calls without an id, such as arrow
                                            // navigation, leave both values as they were.
                                            if (heroId != null)
                                            {
                                                OnlyViewedOriginalHero = true;
                                                TargetLevel = targetLevel;
                                            }

                                            // All three concealers start hidden; RenderHero later
                                            // shows only the one for the new building's attribute.
                                            IntRigConcealerGO.SetActive(false);
                                            StrRigConcealerGO.SetActive(false);
                                            AgiRigConcealerGO.SetActive(false);
                                            Options                     = new List<HeroSelectItem>();
                                            // The template is looked up by the id passed in and
                                            // used without a null check, so the id must name a
                                            // template that carries a HeroTrainComponent.
                                            GameObject BuildingEtID     = ServiceLocator.EntityTemplates.getEntityTemplateByName( entityTemplateId );
                                            TrainingComponent           = BuildingEtID.GetComponent<HeroTrainComponent>();
                                            // With no hero id this is null, which makes
                                            // PopulateHeroes choose a hero through
                                            // PickInitialHero.
                                            CurrentHeroEntityID         = heroId;
                                            rigDirty                    = true;
                                            doSetup();
                                    }

                                    /// <summary>
                                    /// Counts attributes that have at least one training building,
                                    /// not buildings: two Strength buildings alone give 1 and
                                    /// false, while one Strength and one Agility give 2 and true.
                                    /// BeginRender shows or hides both arrows from this value.
                                    /// </summary>
                                    protected bool HasAtleastTwoBuildings
                                    {
                                        get
                                        {
                                            int count = 0;
                                            if (HasStrengthBuilding) { count++; }
                                            if (HasIntBuilding) { count++; }
                                            if (HasAgiBuilding) { count++; }
                                            return count > 1;
                                        }
                                    }

                                    protected bool HasStrengthBuilding
                                    {
                                        get
                                        {
                                            // Linear scan of the map's training buildings that
                                            // stops at the first whose template attribute equals
                                            // "Strength" exactly; an empty list gives false.
                                            List<EntityPersistentData> BuildingEntities = GameState.Map.TrainingBuildings;
                                            foreach (EntityPersistentData TrainingBuilding in BuildingEntities)
                                            {
                                                if (TrainingBuilding.EntityTemplate.GetComponent<HeroTrainComponent>().PrimaryAttribute == "Strength")
                                                {
                                                    return true;
                                                }
                                            }
                                            return false;
                                        }
                                    }

                                    protected bool HasIntBuilding
                                    {
                                        get
                                        {
                                            // Same scan as HasStrengthBuilding, matching the exact
                                            // string "Intellect".
                                            List<EntityPersistentData> BuildingEntities = GameState.Map.TrainingBuildings;
                                            foreach (EntityPersistentData TrainingBuilding in BuildingEntities)
                                            {
                                                if (TrainingBuilding.EntityTemplate.GetComponent<HeroTrainComponent>().PrimaryAttribute == "Intellect")
                                                {
                                                    return true;
                                                }
                                            }
                                            return false;
                                        }
                                    }

                                    protected bool HasAgiBuilding
                                    {
                                        get
                                        {
                                            // Same scan as HasStrengthBuilding, matching the exact
                                            // string "Agility".
                                            List<EntityPersistentData> BuildingEntities = GameState.Map.TrainingBuildings;
                                            foreach (EntityPersistentData TrainingBuilding in BuildingEntities)
                                            {
                                                if (TrainingBuilding.EntityTemplate.GetComponent<HeroTrainComponent>().PrimaryAttribute == "Agility")
                                                {
                                                    return true;
                                                }
                                            }

                                            return false;
                                        }
                                    }

                                    protected void doSetup()
                                    {
                                            // UIManager is told the popup is ready before drawing;
                                            // every ShowBuilding call, arrow presses included,
                                            // passes through here again.
                                            ServiceLocator.UIManager.OnPopupReady( this );
                                            BeginRender();
                                    }

                                    protected void SetupFlavorAssets()
                                    {
                                        // All three art roots are hidden first so only the current
                                        // building's stays visible; an attribute other than the
                                        // three named ones leaves all of them hidden.
                                        StrAssetsGO.SetActive(false);
                                        IntAssetsGO.SetActive(false);
                                        AgiAssetsGO.SetActive(false);

                                        // Title key is the building template id with "_title"
                                        // appended; OnTrainClicked builds the same key for its
                                        // max-level error flyup.
                                        string buildingTitle =  JB.Loc( TrainingComponent.GetEntityTemplateId() + "_title", "Buildings" );

                                        switch (TrainingComponent.PrimaryAttribute)
                                        {
                                            case "Intellect":
                                                IntAssetsGO.SetActive(true);
                                                break;
                                            case "Strength":
                                                StrAssetsGO.SetActive(true);
                                                break;
                                            case "Agility":
                                                AgiAssetsGO.SetActive(true);
                                                break;
                                        }


                                        TitleLabel.text             = buildingTitle;
                                    }

/*************************
 * NAVIGATION
 ************************/
/* ngui attached */                 public void ArrowLeftClicked()
                                    {
                                        // Any navigation counts as leaving the original hero,
                                        // which blocks the auto-close in LevelUpHero and is what
                                        // TrainingClosedCallback later receives.
                                        OnlyViewedOriginalHero = false;
                                        ShowPreviousBuilding();
                                        ServiceLocator.SoundManager.ButtonClick();
                                    }

/* ngui attached */                 public void ArrowRightClicked()
                                    {
                                        // Same as the left arrow but moving forward through the
                                        // buildings.
                                        OnlyViewedOriginalHero = false;
                                        ShowNextBuilding();
                                        ServiceLocator.SoundManager.ButtonClick();
                                    }

                                    public GameObject GetRigConcealer()
                                    {
                                        // Maps the current building's attribute to its concealer;
                                        // any other attribute returns null.
                                        switch (TrainingComponent.PrimaryAttribute)
                                        {
                                            case "Intellect":
                                                return IntRigConcealerGO;
                                            case "Strength":
                                                return StrRigConcealerGO;
                                            case "Agility":
                                                return AgiRigConcealerGO;
                                            default:
                                                return null;
                                        }
                                    }

/* called from UI */                public void ShowPreviousBuilding()
                                    {
                                        // Backward cycle is Intellect to Strength to Agility to
                                        // Intellect; when the next building in that cycle is
                                        // missing it goes to the remaining attribute. Example: on
                                        // Intellect with no Strength building, Agility is shown.
                                        // With exactly two attributes present, the fallback always
                                        // lands on the other one.
                                        switch (TrainingComponent.PrimaryAttribute)
                                        {
                                            case "Intellect":
                                                if (HasStrengthBuilding)
                                                {
                                                    ShowBuildingForAttribute("Strength"); 
                                                }
                                                else
                                                {
                                                    ShowBuildingForAttribute("Agility"); 
                                                }
                                                break;
                                            case "Strength":
                                                if (HasAgiBuilding)
                                                {
                                                    ShowBuildingForAttribute("Agility"); 
                                                }
                                                else
                                                {
                                                    ShowBuildingForAttribute("Intellect"); 
                                                }
                                                break;
                                            case "Agility":
                                                if (HasIntBuilding)
                                                {
                                                    ShowBuildingForAttribute("Intellect"); 
                                                }
                                                else
                                                {
                                                    ShowBuildingForAttribute("Strength"); 
                                                }
                                                break;
                                        }   
                                    }

/* called from UI */                public void ShowNextBuilding()
                                    {
                                        // Forward cycle runs the other way, Intellect to Agility
                                        // to Strength to Intellect, with the same fallback: on
                                        // Strength with no Intellect building, Agility is shown.
                                        switch (TrainingComponent.PrimaryAttribute)
                                        {
                                            case "Intellect":
                                                if (HasAgiBuilding)
                                                {
                                                    ShowBuildingForAttribute("Agility"); 
                                                }
                                                else
                                                {
                                                    ShowBuildingForAttribute("Strength"); 
                                                }
                                                break;
                                            case "Strength":
                                                if (HasIntBuilding)
                                                {
                                                    ShowBuildingForAttribute("Intellect"); 
                                                }
                                                else
                                                {
                                                    ShowBuildingForAttribute("Agility"); 
                                                }
                                                break;
                                            case "Agility":
                                                if (HasStrengthBuilding)
                                                {
                                                    ShowBuildingForAttribute("Strength"); 
                                                }
                                                else
                                                {
                                                    ShowBuildingForAttribute("Intellect"); 
                                                }
                                                break;
                                        }   
                                    }

/* called from UI */                protected void ShowBuildingForAttribute(string PrimaryAttribute)
                                        {
                                            // Shows the first building on the map with the given
                                            // attribute. The selected hero is cleared and rigDirty
                                            // set before the search, so the new building picks its
                                            // own hero; if no building matches, nothing is
                                            // re-rendered but both fields stay changed.
                                            List<EntityPersistentData> BuildingEntities = GameState.Map.TrainingBuildings;
                                            rigDirty = true;
                                            CurrentHeroEntityID = null;
                                            foreach (EntityPersistentData TrainingBuilding in BuildingEntities)
                                            {
                                                if (TrainingBuilding.EntityTemplate.GetComponent<HeroTrainComponent>().PrimaryAttribute == PrimaryAttribute)
                                                {
                                                    // The loop stops at the first match, so with several
                                                    // buildings of one attribute the one earliest in the
                                                    // list is always shown.
                                                    ShowBuilding(TrainingBuilding.EntityTemplateId);
                                                    break;
                                                }
                                            }
                                        }

/*************************
 * GRID MANAGEMENT
 ************************/
/* native */                    public void SetupGridSize() { }

/*************************
 * CONTROLS
 ************************/
/* native */                    public void BeginRender()
                                {
                                    // Order matters: SetupFlavorAssets reads TrainingComponent,
                                    // PopulateHeroes may choose CurrentHeroEntityID and must run
                                    // before UpdateSelectedHero, and the bar value set by
                                    // PopulateCurrentArchon is synced to the display right after
                                    // it.
                                    bool hasTwoOrMore = HasAtleastTwoBuildings;
                                    NextButtonGO.SetActive(hasTwoOrMore);
                                    PrevButtonGO.SetActive(hasTwoOrMore);
                                    SetupGridSize();
                                    SetupFlavorAssets();
                                    PopulateHeroes();
                                    PopulateCurrentArchon();
                                    MaterialBar.SyncDisplayValue();
                                    UpdateSelectedHero();
                                }

/* native */                    public void PopulateCurrentArchon()
                                {
                                        // Label shows the material amount with group separators;
                                        // the bar is amount over capacity, e.g. 250 of 1000 gives
                                        // 0.25. GetResourceValue returns doubles, so the ratio
                                        // keeps its fraction.
                                        ArchonValueLabel.text = GameState.Player.GetResourceValue("e_resource_upgradematerials").ToString("N0");
                                        MaterialBar.value = (float)(GameState.Player.GetResourceValue("e_resource_upgradematerials") / GameState.Player.GetResourceValue("e_resource_upgradematerials_capacity"));
                                        MaterialBar.ForceUpdate();
                                }

/* native */                    public List<EntityPersistentData> GetHeroes()
                                {
                                    var entries = new List<EntityPersistentData>();
                                    // Keeps only heroes whose template StatisticsComponent has the
                                    // building's attribute, then sorts with Util.HeroSort; this
                                    // order is the grid order and the order PickInitialHero
                                    // searches.
                                    foreach(KeyValuePair<string, EntityPersistentData> kvp in GameState.Player.Heroes)
                                    {
                                        GameObject phd = ServiceLocator.EntityTemplates.getEntityTemplateByName(kvp.Value.EntityTemplateId);
                                        StatisticsComponent psc = phd.GetComponent<StatisticsComponent>();
                                        if (psc.PrimaryAttribute == TrainingComponent.PrimaryAttribute)
                                        {
                                            entries.Add(kvp.Value);
                                        }
                                    }

                                    entries.Sort(Util.HeroSort);
                                    return entries;
                                }

                                    /// <summary>
                                    /// In the tutorial script the player's initial hero is returned
                                    /// even if it is not in the list. Otherwise the first listed
                                    /// hero below the building's MaxLevel wins, then the first hero
                                    /// of any level, then null. Example: MaxLevel 10 and sorted
                                    /// levels 10, 7, 3 return the level-7 hero; levels 10, 10
                                    /// return the first.
                                    /// </summary>
                                    public string PickInitialHero(List<EntityPersistentData> heroes)
                                    {
                                        // force the the level up hero to be the one for the tutorial
                                        if (ServiceLocator.UIHookManager.CurrentScriptEtID == "e_uxscript_level_hero")
                                        {
                                            return GameState.Player.InitialHero;
                                        }

                                        // Marks the model for rebuilding because the picked hero
                                        // replaces whatever was shown; the tutorial branch returns
                                        // before this.
                                        rigDirty = true;

                                        // prefer a non-max level hero
                                        // this doesn't take into account units that already have
                                        // xp awarded and will go to default if those are not at max
                                        foreach(EntityPersistentData pd in heroes)
                                        {
                                                //Buildings can only train heroes up to its max level
                                                int HeroXP = (int)GameState.Player.Heroes[pd.EntityId].Stats.XP;
                                                // Level is derived from XP through the growth curve
                                                // here, while RenderHero reads the stored
                                                // Stats.Level.
                                                int HeroStartLevel = ServiceLocator.GrowthCurveManager.GetCurrentHeroLevel(HeroXP);
                                                if (HeroStartLevel >= TrainingComponent.MaxLevel) continue;
                                                return pd.EntityId;
                                        }

                                        // Every hero is at or past MaxLevel, so the first one is
                                        // returned anyway; an empty list falls through to null.
                                        foreach(EntityPersistentData pd in heroes)
                                        {
                                            return pd.EntityId;
                                        }

                                        // no heroes for this building
                                        return null;
                                    }


/* native */                    public void PopulateHeroes()
                                {
                                    // One HeroSelectItem is built per matching hero, then the
                                    // current hero's entry is highlighted.
                                    List<EntityPersistentData> Entities         = GetHeroes();

                                    foreach(EntityPersistentData persistentData in Entities)
                                    {
                                            GameObject Option                   = ServiceLocator.ResourceCache.FetchPrefabFromDisk( "HeroSelectItem" );
                                            // Each entry is tied to the UIScrollView on the grid's
                                            // parent, so dragging on an entry scrolls the whole
                                            // list.
                                            Option.GetComponent<UIDragScrollView>().scrollView = ScrollPanel.transform.parent.gameObject.GetComponent<UIScrollView>();
                                            int HeroXP  = (int)GameState.Player.Heroes[persistentData.EntityId].Stats.XP;
                                            int HeroStartLevel = ServiceLocator.GrowthCurveManager.GetCurrentHeroLevel(HeroXP);
                                            bool maxLevel = false;
                                            // Heroes at or above the building's MaxLevel are
                                            // flagged as max level for their entry; only the
                                            // others get full labels and a refreshed banner.
                                            if (HeroStartLevel >= TrainingComponent.MaxLevel)
                                            {
                                                maxLevel = true;
                                            }

                                            // OnHeroSelected is the click callback, so tapping an
                                            // entry routes back into this popup.
                                            Option.GetComponent<HeroSelectItem>().Init( persistentData.EntityId, true, false, OnHeroSelected,maxLevel );
                                            if (!maxLevel)
                                            {
                                                Option.GetComponent<HeroSelectItem>().HeroChiclet.LabelMode = HeroLabelMode.All;
                                                Option.GetComponent<HeroSelectItem>().RefreshBanner();
                                            }

                                            // Entry GameObject is named after the hero's entity
                                            // id.
                                            Option.name                         = persistentData.EntityId;
                                            ScrollPanel.gameObject.AddChild( Option );
                                            // Unit scale is restored after parenting so the entry
                                            // keeps its prefab size inside the grid.
                                            Option.transform.localScale      = Vector3.one; //should be scaled properly by Grid size
                                            Options.Add( Option.GetComponent<HeroSelectItem>() );
                                    }


                                    // Only filled in when no hero id was given; a given id is kept
                                    // even if it matches no entry, in which case nothing is
                                    // highlighted but that hero is still rendered.
                                    if (CurrentHeroEntityID == null)
                                    {
                                        CurrentHeroEntityID = PickInitialHero(Entities);
                                    }

                                    if (CurrentHeroEntityID != null)
                                    {
                                        foreach (HeroSelectItem option in Options)
                                        {
                                            if ( option.heroEntityId == CurrentHeroEntityID )
                                            {
                                                option.SetSelected(true);
                                            }
                                        }
                                    }

                                    // Fixed row height of 91, after which Reposition lays out all
                                    // entries added above.
                                    ScrollPanel.cellHeight = 91;
                                    ScrollPanel.Reposition();
                                }

                                    protected void SetHeroSelectedItem(string heroId)
                                    {
                                        // One pass clears any highlighted entry and highlights
                                        // those with the given id, so afterwards only the matching
                                        // entry is selected.
                                        foreach(HeroSelectItem option in Options)
                                        {
                                            if (option.selected)
                                            {
                                                option.SetSelected(false);
                                            }

                                            if ( option.heroEntityId == heroId )
                                            {
                                                option.SetSelected(true);
                                            }
                                        }
                                    }

/* callback for chooser */          public void OnHeroSelected( HeroSelectItem item )
                                    {
                                        // Any tap, even on the hero already shown, counts as
                                        // leaving the original hero.
                                        OnlyViewedOriginalHero = false;
                                        SetHeroSelectedItem (item.heroEntityId);

                                        // The model is destroyed and flagged only when the
                                        // selection changes; re-tapping the current hero
                                        // re-renders with the existing model and leaves running
                                        // stat tweens untouched.
                                        if (CurrentHeroEntityID != item.heroEntityId)
                                        {
                                            CurrentHeroEntityID = item.heroEntityId;
                                            rigDirty = true;
                                            if (Rig != null)
                                            {
                                                Destroy(Rig);
                                                Rig = null;
                                            }
                                        }
                                        UpdateSelectedHero();
                                    }

                                    public void UpdateSelectedHero()
                                    {
                                        // Null occurs when PickInitialHero found no matching hero,
                                        // and the panel switches to its empty state.
                                        if (CurrentHeroEntityID == null)
                                        {
                                            RenderEmpty();
                                            return;
                                        }
                                        RenderHero();
                                    }

/* native */                     public void RenderEmpty()
                                    {
                                        // Hides every hero-specific element, both train buttons
                                        // included, so no train button is shown while no hero is
                                        // selected.
                                        HeroNameLabel.text                  = JB.Loc( "train_popup_empty_hero" );
                                        FlavorLabel.gameObject.SetActive(false);
                                        StatsRootGO.SetActive( false );
                                        MaxLevelGO.SetActive(false);
                                        CurrentLevelLabel.gameObject.SetActive(false);
                                        TrainButtonGO.SetActive(false);
                                        TrainButtonEmptyGO.SetActive(false);
                                        LightRayGO.SetActive( false );

                                        // Drops the previous hero's model and sets rigDirty so the
                                        // next RenderHero loads a fresh one.
                                        if (Rig != null)
                                        {
                                            Destroy(Rig);
                                            Rig = null;
                                            rigDirty = true;
                                        }
                                    }

/* native */                    public int GetMaterialCostToLevelUPhero()
                                {
                                    // Cost is the XP gap between the current level's threshold and
                                    // the next, regardless of XP already earned inside the level.
                                    // Example: thresholds 300 for level 4 and 450 for level 5 give
                                    // 150 whether the hero has 300 or 420 XP. With no hero
                                    // selected it returns 0.
                                    int cost          = 0;

                                    if (CurrentHeroEntityID != null)
                                    {
                                        EntityPersistentData pd     =   GameState.Player.Heroes[CurrentHeroEntityID];
                                        GameObject etPD             =   ServiceLocator.EntityTemplates.getEntityTemplateByName( pd.EntityTemplateId );
                                        int HeroStartXP  = (int)GameState.Player.Heroes[CurrentHeroEntityID].Stats.XP;
                                        int HeroStartLevel = ServiceLocator.GrowthCurveManager.GetCurrentHeroLevel(HeroStartXP);
                                        int HeroLevelBaseXP     = ServiceLocator.GrowthCurveManager.GetXpRequiredForHeroLevel(HeroStartLevel);
                                        int HeroNextLevelBaseXP = ServiceLocator.GrowthCurveManager.GetXpRequiredForHeroLevel(HeroStartLevel + 1); //we always get to go one past our level
                                        int HeroXPNeeded        = HeroNextLevelBaseXP - HeroLevelBaseXP;
                                        cost = (HeroXPNeeded >= 1) ? HeroXPNeeded : HeroXPNeeded;//this much is necessary to level yo.
                                    
                                    }

                                    return cost;
                                }

/* native */                    public void OnTrainClickCancelled()
                                {

                                }

/* native */                    public void OnDelayedTrainClicked()
                                {
                                    // Its name is given to ShowOutOfResource as the success
                                    // handler; it retries OnTrainClicked 0.2 seconds later on the
                                    // CoroutineEngine rather than on this popup.
                                    MonoBehaviorExtensions.SetTimeout(ServiceLocator.CoroutineEngine, 0.2f, OnTrainClicked);
                                }

/* native */                    public void OnTrainClicked()
                                {
                                    // Clicks are ignored once Close or an auto-close has begun.
                                    if (IsClosing) return;

                                    double materialValue = GameState.Player.GetResourceValue("e_resource_upgradematerials");
                                    // Stats are read before the XP change so the stat animations
                                    // can run from the earlier base values to the later ones.
                                    Dictionary<string,Dictionary<string,float>> StatsBeforeLevelUp = GameState.Player.Heroes[CurrentHeroEntityID].AllStats;
                                    int HeroStartXP  = (int)GameState.Player.Heroes[CurrentHeroEntityID].Stats.XP;
                                    int HeroStartLevel = ServiceLocator.GrowthCurveManager.GetCurrentHeroLevel(HeroStartXP);
                                    // Same level-gap calculation as GetMaterialCostToLevelUPhero;
                                    // HeroXPNeeded is both the material cost and the XP added.
                                    int HeroLevelBaseXP     = ServiceLocator.GrowthCurveManager.GetXpRequiredForHeroLevel(HeroStartLevel);
                                    int HeroNextLevelBaseXP = ServiceLocator.GrowthCurveManager.GetXpRequiredForHeroLevel(HeroStartLevel + 1); //we always get to go one past our level
                                    int HeroXPNeeded        = HeroNextLevelBaseXP - HeroLevelBaseXP;
                                    int resourceCost        = (HeroXPNeeded >= 1)? HeroXPNeeded : HeroXPNeeded;//this much is necessary to level yo.

                                    // Example with MaxLevel 10: a level-9 hero may train to 10,
                                    // while a level-10 hero gets the building-named error flyup
                                    // and nothing is spent.
                                    if (HeroStartLevel + 1 > TrainingComponent.MaxLevel)
                                    {
                                        ServiceLocator.UIManager.ShowFlyupText( JB.LocWithParams("train_popup_level_up", Hash.Create("buildingName",JB.Loc( TrainingComponent.GetEntityTemplateId() + "_title", "Buildings" ) )), FlyupTextBehavior.ERROR, "FlyupText", 0.0f);
                                        ServiceLocator.SoundManager.ButtonClick();
                                        return; 
                                    }

                                    // A shortfall opens the out-of-resource dialog with the
                                    // missing amount, e.g. cost 150 with 100 materials asks for
                                    // 50; its handlers are named by string, OnDelayedTrainClicked
                                    // on success and OnTrainClickCancelled on cancel.
                                    if ( materialValue < resourceCost )
                                    {
                                        Dictionary<string,int>  quantities = new Dictionary<string, int> ();
                                        quantities["e_resource_upgradematerials"] = (int)(resourceCost-materialValue);
                                        ServiceLocator.UIManager.ShowOutOfResource(quantities, "training", GameState.Player.Heroes[CurrentHeroEntityID].EntityTemplateId, this, "OnDelayedTrainClicked", "OnTrainClickCancelled", false);
                                        ServiceLocator.SoundManager.ButtonClick();
                                        return;
                                    }

                                    //we do not care what the client thought about the level, this level takes no time to level so do it regardless
                                    EntityPersistentData hpd = GameState.Player.Heroes[CurrentHeroEntityID];
                                    // The whole gap is added to the hero's XP and the same amount
                                    // of materials removed locally, then the spend is tracked
                                    // under two event tags.
                                    hpd.Stats.XP    += HeroXPNeeded;
                                    GameState.Player.GrantResource("e_resource_upgradematerials", (double)(-1 * HeroXPNeeded));
                                    ServiceLocator.EventManager.Track("e_resource_upgradematerials", -1 * HeroXPNeeded, "HeroLevelUp");
                                    ServiceLocator.EventManager.Track("e_resource_upgradematerials", -1 * HeroXPNeeded, "Spend");

                                    // Levels gained are measured from the new XP. With the example
                                    // thresholds, a hero at 420 XP ends at 570 and can pass more
                                    // than one threshold if a later one is 570 or lower; only a
                                    // positive gain is tracked and counted for the train
                                    // achievement.
                                    int HeroNewLevel = ServiceLocator.GrowthCurveManager.GetCurrentHeroLevel((int)hpd.Stats.XP );
                                    if (HeroNewLevel - HeroStartLevel > 0)
                                    {
                                        ServiceLocator.EventManager.Track("TrainedHeroLevels", HeroNewLevel - HeroStartLevel, string.Empty);
                                        ServiceLocator.AchievementManager.UpdateAchievementProgress(AchievementManager.TRAIN, HeroNewLevel - HeroStartLevel);
                                    }

                                    // The transaction is queued after the local state has already
                                    // changed.
                                    AddHeroXPTransaction t = new AddHeroXPTransaction(CurrentHeroEntityID);
                                    t.queue();

                                    // Victory is passed with both flags true, unless it is already
                                    // the current animation, in which case both are false.
                                    bool looping = true;
                                    if (Rig.GetComponent<RigComponent>().SkeletonController.currentAnimation == Rig.GetComponent<RigComponent>().GetSpineAnimationName("Victory") ) { looping = false; }
                                    Rig.GetComponent<RigComponent>().PlayAnimation("Victory", false, looping, looping);

                                    // Sound part number from the new level: 1 to 5 stay as they
                                    // are, and from 6 on the value is level mod 6 plus 1, so 6
                                    // gives 1, 11 gives 6 and 12 gives 1 again.
                                    int leveledClassIndex = HeroStartLevel+1;
                                    int leveledClassModded = leveledClassIndex % 6;
                                    if (leveledClassIndex >= 6) leveledClassModded += 1;

                                    // Read again after the XP change; each attribute's base value
                                    // animates from the earlier value and shows the difference as
                                    // a flyout.
                                    Dictionary<string,Dictionary<string,float>> StatsAfterLevelUp = GameState.Player.Heroes[CurrentHeroEntityID].AllStats;
                                    AnimateStrengthUpdate( StatsBeforeLevelUp["Strength"]["base"], StatsAfterLevelUp["Strength"]["base"] );
                                    AnimateAgilityUpdate( StatsBeforeLevelUp["Agility"]["base"], StatsAfterLevelUp["Agility"]["base"] );
                                    AnimateIntellectUpdate( StatsBeforeLevelUp["Intellect"]["base"], StatsAfterLevelUp["Intellect"]["base"] );

                                    // particle fx
                                    foreach (ParticleSystem particle in RuneFX)
                                    {
                                        // Every rune effect is enabled and played on each
                                        // successful training.
                                        particle.gameObject.SetActive(true);
                                        particle.Play();
                                    }

                                    // Bubble color follows whichever art root SetupFlavorAssets
                                    // activated: red for Strength, green for Agility, blue for
                                    // Intellect.
                                    if (StrAssetsGO.activeSelf)
                                    {
                                        RedBubbles.gameObject.SetActive(true);
                                        RedBubbles.Play();
                                    }
                                    if (AgiAssetsGO.activeSelf)
                                    {
                                        GreenBubbles.gameObject.SetActive(true);
                                        GreenBubbles.Play();
                                    }
                                    if (IntAssetsGO.activeSelf)
                                    {
                                        BlueBubbles.gameObject.SetActive(true);
                                        BlueBubbles.Play();
                                    }

                                    //block out the train button until the FX and hero anims have played out
                                    if (ServiceLocator.UIHookManager.currentScriptEtID == "e_uxscript_level_hero")
                                    {
                                       // In the tutorial script both the UIButton and the collider
                                       // of the train button are turned off so it cannot be
                                       // pressed again.
                                       TrainButtonGO.GetComponent<UIButton>().enabled = false;
                                       TrainButtonGO.GetComponent<Collider>().enabled = false;
                                    }

                                    // Clip name is built from the part number computed above.
                                    ServiceLocator.SoundManager.PlayClip("GM_UI_Character_Leveling_Up_part_"+leveledClassModded+"_01");

                                    // Reaching level 20 with one specific story hero template
                                    // records a raffle entry.
                                    if (HeroStartLevel + 1 == 20 && GameState.Player.Heroes[CurrentHeroEntityID].EntityTemplateId == "e_hero_story_darrow")
                                    {
                                        ServiceLocator.Raffle.RecordRaffleTicket("Trained Darrow to Level 20", 15);
                                    }

                                    JB.Milestone("train_hero");

                                    // Reports the level-up with the hero template, the new level,
                                    // and the class and gender read by GetClass and GetGender.
                                    ServiceLocator.Stats.Count("hero", "level_up", GameState.Player.Heroes[CurrentHeroEntityID].EntityTemplateId, (HeroStartLevel + 1).ToString(), GetClass(), GetGender());

                                    // Marks the squad so Close will resync defense.
                                    IsSquadDirty = true;

                                    // LevelUpHero receives the start level plus one, even when the
                                    // XP gain crossed more than one threshold.
                                    LevelUpHero(HeroStartLevel + 1);
                                }

                                protected string GetClass()
                                {
                                    // Class comes from the hero's template, not its persisted
                                    // data; GetGender reads Sex from the same template in the same
                                    // way.
                                    GameObject TheHeroOrig = ServiceLocator.EntityTemplates.getEntityTemplateByName(GameState.Player.Heroes[CurrentHeroEntityID].EntityTemplateId);
                                    return TheHeroOrig.GetComponent<StatisticsComponent>().Class;
                                }

                                protected string GetGender()
                                {
                                    GameObject TheHeroOrig = ServiceLocator.EntityTemplates.getEntityTemplateByName(GameState.Player.Heroes[CurrentHeroEntityID].EntityTemplateId);
                                    return TheHeroOrig.GetComponent<StatisticsComponent>().Sex;
                                }

/* Native */                    public void DoAutoClose() { Close(); }

/* Native */                    public void LevelUpHero( int newLevel )
                                {
                                    // Auto-close needs a positive target, a new level at or past
                                    // it, and no navigation or hero tap since opening. Example:
                                    // opened for a hero with target 5, training from 4 to 5 sets
                                    // IsClosing at once, which blocks further training, and Close
                                    // runs after 0.5 seconds.
                                    if (TargetLevel > 0 && newLevel >= TargetLevel && OnlyViewedOriginalHero)
                                    {
                                        IsClosing = true;
                                        // For some reason, after all the tweens on the leveling plus victory animation,
                                        // if we close the window here, then it remains in a weird loading state even
                                        // though there's no delay on the close itself, and only the window beind in a wierd
                                        // state. wait a little bit. 
                                        MonoBehaviorExtensions.SetTimeout(this, 0.5f, DoAutoClose);
                                    }

                                    // The refresh still runs when a close is scheduled. With
                                    // rigDirty normally false at this point, RenderHero keeps the
                                    // existing model and does not reset the stat labels, so the
                                    // tweens started in OnTrainClicked keep running.
                                    RenderHero();
                                    PopulateCurrentArchon();

                                    // Updates only the trained hero's list entry: its level text,
                                    // and its max-level state once the XP-derived level reaches
                                    // the building's MaxLevel.
                                    foreach(HeroSelectItem hsi in Options)
                                    {                                        
                                        if (hsi.heroEntityId == CurrentHeroEntityID)
                                        {
                                            hsi.RefereshLevel();

                                                int HeroXP  = (int)GameState.Player.Heroes[CurrentHeroEntityID].Stats.XP;
                                                int HeroStartLevel = ServiceLocator.GrowthCurveManager.GetCurrentHeroLevel(HeroXP);
                                                if (HeroStartLevel >= TrainingComponent.MaxLevel)
                                                {
                                                    hsi.SetAtMaxLevel(true);
                                                }
                                        }
                                    }


                                }

/* Native */                    public void RenderStats( EntityPersistentData data )
                                {

                                    // Sets the three labels straight to the base values with no
                                    // animation; RenderHero calls this only when the model is
                                    // being rebuilt.
                                    Dictionary<string,Dictionary<string,float>> currentStats = data.AllStats;

                                    UpdateCombatValueLabel(currentStats["Strength"]["base"]);
                                    UpdateIntellectValueLabel(currentStats["Intellect"]["base"]);
                                    UpdateAgilityValueLabel(currentStats["Agility"]["base"]);
                                }

/* ani-combat */                public void AnimateStrengthUpdate( float oldValue, float newValue )
                                {
                                    // iTween interpolates a float on this GameObject from the old
                                    // to the new value over 0.5 seconds after a 0.5 second delay,
                                    // passing each step to UpdateCombatValueLabel by name; the
                                    // tween name lets CancelAnimations stop it.
                                    iTween.ValueTo( this.gameObject, iTween.Hash(
                                        "from",     oldValue,
                                        "to",       newValue,
                                        "delay",    0.5f,
                                        "name",     "strengthUpdate",
                                        "time",     0.5f,
                                        "onupdate", "UpdateCombatValueLabel"
                                    ));
                                    AnimateFlyoutText(StrFlyoutAnchorGO, (newValue-oldValue));

                                    // Only the strength animation schedules levelUpAnimationDone,
                                    // at 1.0 second, the 0.5 second delay plus the 0.5 second run,
                                    // so the scripted UI is pumped once per training after the
                                    // numbers settle.
                                    this.SetTimeout(1.0f, levelUpAnimationDone );
                                }

/* ani-cb */                    public void levelUpAnimationDone()
                                {
                                    // Advances UIHookManager's scripted UI once the level-up
                                    // animations have had time to finish.
                                    ServiceLocator.UIHookManager.PumpScriptedUI();
                                }

/* ani-cb */                    public void UpdateCombatValueLabel( float value )
                                {
                                    // N0 rounds the interpolated value to a whole number with
                                    // group separators, e.g. 1234.6 shows as 1,235 under an
                                    // English culture.
                                    CombatValueLabel.text   = JB.LocWithParams("train_popup_Strength_value", Hash.Create("value", value.ToString("N0")));
                                }

/* ani-ntell */                 public void AnimateAgilityUpdate( float oldValue, float newValue )
                                {
                                    // Same timing as the strength tween but with no completion
                                    // callback.
                                    iTween.ValueTo( this.gameObject, iTween.Hash(
                                        "from",     oldValue,
                                        "to",       newValue,
                                        "name",     "agilityUpdate",
                                        "delay",    0.5f,
                                        "time",     0.5f,
                                        "onupdate", "UpdateAgilityValueLabel"
                                    ));
                                    AnimateFlyoutText(AgiFlyoutAnchorGO, (newValue-oldValue));
                                }

/* ani-flyout */                public void AnimateFlyoutText(GameObject root, float delta)
                                {
                                    // Clones the flyout template, shows the rounded change with a
                                    // plus sign (a 3.4 gain shows +3, no change shows +0), parents
                                    // it under the stat's anchor on the HUD layer at zero offset
                                    // and unit scale, then plays it.
                                    GameObject flyout = GameObject.Instantiate(FlyoutTextGO) as GameObject;
                                    flyout.SetActive(true);
                                    flyout.GetComponent<StatFlyoutText>().Label.text = "+" + delta.ToString("N0");
                                    root.AddChild(flyout);
                                    flyout.SetLayerRecursively(GameConstants.HUD_LAYER);
                                    flyout.transform.localScale     = Vector3.one;
                                    flyout.transform.localPosition  = Vector3.zero;
                                    flyout.GetComponent<StatFlyoutText>().Play();
                                }

/* ani-cb */                    public void UpdateAgilityValueLabel( float value )
                                {
                                    // Called by the agility tween with each interpolated value and
                                    // formatted the same way as the strength label.
                                    AgilityValueLabel.text   = JB.LocWithParams("train_popup_Agility_value", Hash.Create("value", value.ToString("N0")));
                                }

/* ani-cb */                    public void UpdateIntellectValueLabel( float value )
                                {
                                    // Called by the intellect tween and by RenderStats, formatted
                                    // the same way as the other two labels.
                                    IntellectValueLabel.text   = JB.LocWithParams("train_popup_Intellect_value", Hash.Create("value", value.ToString("N0")));
                                }

/* desc */                          public void AnimateIntellectUpdate( float oldValue, float newValue )
                                {
                                    // Same timing as the strength tween but with no completion
                                    // callback.
                                    iTween.ValueTo (this.gameObject, iTween.Hash (
                                        "from", oldValue,
                                        "to", newValue,
                                        "name", "intellectUpdate",
                                        "time", 0.5f,
                                        "delay", 0.5f,
                                        "onupdate", "UpdateIntellectValueLabel"
                                    ));
                                    AnimateFlyoutText(IntFlyoutAnchorGO, (newValue-oldValue));
                                }


/* native */                    public void CancelAnimations()
                                {     
                                    // Stops the three named stat tweens and removes flyouts still
                                    // under the anchors, so a rebuild does not let tweens from a
                                    // previous training overwrite the new hero's labels.
                                    iTween.StopByName("intellectUpdate");     
                                    iTween.StopByName("agilityUpdate");
                                    iTween.StopByName("strengthUpdate"); 
                                    IntFlyoutAnchorGO.DestroyAllChildren();
                                    StrFlyoutAnchorGO.DestroyAllChildren();
                                    AgiFlyoutAnchorGO.DestroyAllChildren();   
                                }

/* native */                    public void RenderHero()
                                {
                                        // Draws the selected hero and requires CurrentHeroEntityID
                                        // to be set. On a rebuild it cancels running animations
                                        // and writes the labels directly; otherwise the labels are
                                        // left to any tween in progress.
                                        EntityPersistentData pd                  =   GameState.Player.Heroes[CurrentHeroEntityID];
                                        GameObject HeroTemplateObject       =   ServiceLocator.EntityTemplates.getEntityTemplateByName( pd.EntityTemplateId );
                                        StatisticsComponent psc             =   HeroTemplateObject.GetComponent<StatisticsComponent>();


                                        HeroNameLabel.text                  =   pd.GetNameLabel();
                                        StatsRootGO.SetActive(true);

                                        if (rigDirty)
                                        {
                                            CancelAnimations();
                                            RenderStats( pd );
                                        }

                                        CurrentLevelLabel.gameObject.SetActive(true);

                                        // Level here is the stored Stats.Level rather than one
                                        // derived from XP.
                                        int HeroStartLevel          = (int)pd.Stats.Level;

                                        CurrentLevelLabel.text          = JB.LocWithParams("level_label", Hash.Create("level", HeroStartLevel.ToString("N0")));

                                        //so we don't level any higher than the training building will allow
                                        if ( HeroStartLevel + 1 > TrainingComponent.MaxLevel )
                                        {           
                                                // Max-level state: the empty train button replaces
                                                // the normal one and its default, disabled and
                                                // sprite colors are all set to half grey. Example
                                                // with MaxLevel 10: level 10 enters this branch,
                                                // level 9 does not.
                                                MaxLevelGO.SetActive(true);
                                                MaxLevelGO.GetComponent<UILabel>().text = JB.Loc("at_max_level_label");
                                                TrainButtonGO.SetActive(false);
                                                TrainButtonEmptyGO.SetActive(true);
                                                UIButton button =   TrainButtonEmptyGO.GetComponent<UIButton>();
                                                Color buttonColor = new Color(0.5f,0.5f,0.5f);
                                                TrainButtonEmptyGO.GetComponent<UIButton>().defaultColor = buttonColor;
                                                button.disabledColor = buttonColor;
                                                TrainButtonEmptyGO.GetComponent<UIButton>().UpdateColor(true);
                                                TrainButtonEmptyGO.GetComponent<UIButton>().SetState(UIButtonColor.State.Normal,false);                                          
                                                TrainButtonEmptyGO.GetComponent<UISprite>().color=new Color(0.5f,0.5f,0.5f);
                                        }
                                        else
                                        {
                                            // Trainable state shows the building's max level and
                                            // the normal train button in white.
                                            MaxLevelGO.SetActive(true);
                                            MaxLevelGO.GetComponent<UILabel>().text = JB.LocWithParams("max_level_label", Hash.Create("level", TrainingComponent.MaxLevel.ToString("N0")));
                                                TrainButtonGO.SetActive(true);
                                                TrainButtonEmptyGO.SetActive(false);
                                                UIButton button =   TrainButtonGO.GetComponent<UIButton>();
                                                Color buttonColor = new Color(1f,1f,1f);
                                                TrainButtonGO.GetComponent<UIButton>().defaultColor = buttonColor;
                                                button.disabledColor = buttonColor;
                                                TrainButtonGO.GetComponent<UIButton>().UpdateColor(true);
                                                TrainButtonGO.GetComponent<UIButton>().SetState(UIButtonColor.State.Normal,false);                           
                                        }

                                        LightRayGO.SetActive( true );
                                        // The cost shown is the same level gap that OnTrainClicked
                                        // charges.
                                        TrainCostLabel.text             = GetMaterialCostToLevelUPhero().ToString("N0");

                                        // The concealer for the building's attribute covers the
                                        // model area while the model is swapped.
                                        GameObject RigConcealerGO               =   GetRigConcealer();
                                        RigConcealerGO.SetActive(true);

                                        // only fade/ConcreteWall the rig if we're rebuilding the rig from scratch
                                        // prevents artifacts when switching tabs
                                        if (Rig != null && rigDirty)
                                        {
                                            // When an existing model is being replaced, the
                                            // concealer fades in from transparent over 0.25
                                            // seconds and DoRigFadeIn runs once it is opaque, so
                                            // the old model is covered before it is destroyed.
                                            RigConcealerGO.GetComponent<UIPanel>().alpha  = 0.0f;
                                            TweenUtil.FadeIn( RigConcealerGO, 0.25f, 0.0f );
                                            this.SetTimeout(0.25f, DoRigFadeIn);
                                        }
                                        else
                                        {
                                            // With no model yet, or a model that is kept,
                                            // DoRigFadeIn runs at once and loads a model only if
                                            // none exists.
                                            DoRigFadeIn();
                                        }
                                }

                                    protected void DoRigFadeIn()
                                    {
                                        // The old model is destroyed only when marked dirty; a
                                        // clean model is kept and only the flavor text changes.
                                        if (Rig != null && rigDirty)
                                        {
                                            Destroy(Rig);
                                            Rig = null;
                                        }

                                        EntityPersistentData pd                  =   GameState.Player.Heroes[CurrentHeroEntityID];
                                        GameObject HeroTemplateObject       =   ServiceLocator.EntityTemplates.getEntityTemplateByName( pd.EntityTemplateId );
                                        GameObject RigConcealerGO = GetRigConcealer();

                                        FlavorLabel.gameObject.SetActive(true);
                                        FlavorLabel.text = GetRandomFlavorText();

                                        AssetComponent asc = HeroTemplateObject.GetComponent<AssetComponent> ();
                                        // A model is loaded only when the template names a rig
                                        // asset and none is on screen; otherwise the concealer
                                        // stays as it is.
                                        if (!string.IsNullOrEmpty (asc.Rig) && Rig == null)
                                        {
                                            // rigDirty is cleared and the concealer made fully
                                            // opaque before loading, so the model stays hidden
                                            // until the load callback fades the concealer out.
                                            rigDirty = false;
                                            RigConcealerGO.GetComponent<UIPanel>().alpha = 1.0f;
                                            JuiceboxCharacterController PreTransformedRig = JuiceboxCharacterController.LoadCharacter (asc); 
                                            // Rig is assigned right away, before the init
                                            // callback, so later renders see a model and do not
                                            // start a second load.
                                            Rig = PreTransformedRig.gameObject;
                                            Rig.AddComponent<RigComponent> ().Init (pd, "TownIdle", delegate()
                                            {
                                                // Runs after RigComponent finishes its init: the
                                                // model is parented under the hero anchor at zero
                                                // offset and unit scale.
                                                HeroAnchorGO.AddChild (Rig);
                                                Rig.transform.localPosition = Vector3.zero;
                                                Rig.transform.localScale = new Vector3 (1f, 1f, 1f);

                                                // make this go into the front render layer so it's not behind things--
                                                // our own roll-our-own-2d-render
                                                UItk2dObject RigLayerObject = Rig.AddComponent<UItk2dObject>();
                                                // The model is drawn in the front render layer
                                                // relative to TitleLabel so it is not hidden behind
                                                // the popup.
                                                RigLayerObject.m_target = TitleLabel;
                                                RigLayerObject.m_type = UItk2dObject.RenderType.FRONT;

                                                Rig.GetComponent<RigComponent>().DoTownAnimation = true;

                                                // Reveals the finished model by fading the concealer
                                                // out over 0.25 seconds.
                                                TweenUtil.FadeOut( RigConcealerGO, 0.25f, 0.0f );
                                            });

                                        }
                                    }

                                    protected string GetRandomFlavorText()
                                    {
                                        // The message number comes from the hero's id checksum, so
                                        // a hero always gets the same line; for a non-negative
                                        // checksum the range is 1 to 10, e.g. 47 gives 47 % 10 + 1
                                        // = 8. The key joins the hero class and that number.
                                        int whichMessage = GameState.Player.Heroes[CurrentHeroEntityID].EntityIdCheckSum % 10 + 1;
                                        return JB.Loc("training_" + GameState.Player.Heroes[CurrentHeroEntityID].EntityTemplate.GetComponent<StatisticsComponent>().Class + "_flavor_text_" + whichMessage);
                                    }

/* calbback */                  public void CloseClicked()
                                {
                                    // Plays the click sound before the shared Close path.
                                    ServiceLocator.SoundManager.ButtonClick();
                                    Close();
                                }

/* native */                    public override void Close()
                                {
                                    // Set first so a pending train retry or auto-close timer sees
                                    // the popup as closing.
                                    IsClosing = true;
                                    int powerNow = GameState.Player.GetDefensivePower();
                                    // Only a positive gain is tracked, e.g. 1200 at open and 1350
                                    // now reports 150 under HeroLevelUp.
                                    if (powerNow - startingPower > 0)
                                    {
                                        ServiceLocator.EventManager.Track("e_resource_power", powerNow - startingPower, "HeroLevelUp");
                                    }

                                    if (IsSquadDirty)
                                    {
                                        ServiceLocator.PvpManager.SyncDefense();
                                    }

                                    // The callback receives whether the user stayed on the hero
                                    // given to ShowBuilding; it is false for a popup opened
                                    // without a hero id.
                                    if (TrainingClosedCallback != null)
                                    {
                                        TrainingClosedCallback(OnlyViewedOriginalHero);
                                    }

                                    // Base Close runs last, after all reporting and syncing.
                                    base.Close();
                                }

/* scrubbed */                  protected void BlowUpRigAndClose()
                                {
                                }

/* state */                     public bool OnlyViewedOriginalHero = false;
}
