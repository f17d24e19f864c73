/*
 * Shows the result of turning a placed building into a randomly rolled statue, and lets the player
 * place, convert or swap it. Setup either queues a roll transaction or renders a result already
 * stored on the entity. The roll's callback, OnNewBuildingRolled, prefetches the icon, plays the
 * reveal and then calls RenderNewBuilding. SetupOnExistingStatue renders an already placed statue
 * directly. RenderNewBuilding runs the placement requirement check, sets the shared IsConflicted,
 * IsMaxStatues and CanPlace flags, and picks the created or conflict layout; both layouts call
 * RenderConversionReward to fill RefundEntityTemplateId and RefundAmount, which the click handlers
 * use.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class StatueCreatedPopup : StoreFrontPopup {
    public EntityPersistentData EntityInstance;

    [NonSerialized] public GameObject MorphBuildingET;
    [NonSerialized] public EntityPersistentData NewBuilding;
    [NonSerialized] public GameObject NewBuildingET;
    [NonSerialized] public GlobalBuffComponent NewBuildingBuff;
    [NonSerialized] public AssetComponent NewBuildingAsset;
    [NonSerialized] public EntityPersistentData ExistingBuildingData;

    [NonSerialized] public bool IsMaxStatues;
    [NonSerialized] public bool IsConflicted;
    [NonSerialized] public bool CanPlace;

    public UILabel CapacityErrorLabel;

    [NonSerialized] public string RefundEntityTemplateId;
    [NonSerialized] public int RefundAmount;
    [NonSerialized] public InteractionController Controller;
    /// <summary>
    /// Set only by SetupOnExistingStatue. It hides the Place button, skips the requirement check,
    /// makes RenderConversionReward read NewBuildingET and sends OnConvertClicked to the
    /// confirm-and-destroy path.
    /// </summary>
    [NonSerialized] public bool IsExistingStatue;

    public UILabel HeaderLabel;

    // Newly Created State
    protected GameObject PrefetchedIcon;
    public GameObject CreatedIconGO;
    public UILabel CreatedDescriptionLabel;
    public UIButton CreatedPlaceButton;
    public GameObject CreatedConvertRootGO;
    public GameObject CreatedResourceIconHolderGO;
    public UILabel CreatedRefundTextLabel;
    public ParticleSystem LoopVFX;
    public ParticleSystem RevealVFX;

    public GameObject TooManyStatuesGO;

    // Conflict State
    public GameObject NewIconGo;
    public UILabel NewDescriptionLabel;
    public GameObject ExistingIconGo;
    public UILabel ExistingDescriptionLabel;
    public GameObject ConflictedIconHolderGO;
    public UILabel ConflictedRefundTextLabel;

    // Glows
    public GameObject BlueGlowColorGO;
    public GameObject PurpleGlowGO;
    public GameObject RedGlowGO;
    public GameObject GreenGlowGO;

    public GameObject LoadingStateGO;
    public GameObject CreatedStateGO;
    public GameObject ConflictStateGO;

    /// <summary>
    /// The template id needs at least five underscore-separated parts: index 3 selects the glow and
    /// index 4 goes into the header key. For a hypothetical id a_b_c_02_tier2 the green glow turns
    /// on and the header key is statue_tier2_created. A rarity not in the switch leaves every glow
    /// off.
    /// </summary>
    public void Setup(InteractionController ic, EntityPersistentData entityInstance) {
        EntityInstance = entityInstance;
        Controller = ic;
        MorphBuildingET = ServiceLocator.EntityTemplates.getEntityTemplateByName(entityInstance.EntityTemplateId);
        String[] names = entityInstance.EntityTemplateId.Split('_');
        String rarity = names[3];
        String tier = names[4];
        BlueGlowColorGO.SetActive(false);
        PurpleGlowGO.SetActive(false);
        RedGlowGO.SetActive(false);
        GreenGlowGO.SetActive(false);
        switch (rarity) {
            case "00":
                RedGlowGO.SetActive(true);
                break;
            case "02":
                GreenGlowGO.SetActive(true);
                break;
            case "01":
                BlueGlowColorGO.SetActive(true);
                break;
            case "03":
                PurpleGlowGO.SetActive(true);
                break;
        }

        HeaderLabel.text = JB.Loc("statue_" + tier + "_created");
        ServiceLocator.UIManager.OnPopupReady(this);

        // First fetch the icon with the transaction delay, so that it is preloaded when we show the icon
        if (entityInstance.MorphableBuilding == null || entityInstance.MorphableBuilding.ResultBuilding == null) {
            // No result yet, so the loading layout and looping effect show while the roll
            // transaction runs; OnNewBuildingRolled swaps to the reveal effect when the roll
            // succeeds.
            LoadingStateGO.SetActive(true);
            CreatedStateGO.SetActive(false);
            ConflictStateGO.SetActive(false);
            ServiceLocator.SoundManager.StopClip("GM_buy_chest_rattle_loop_01");
            LoopVFX.gameObject.SetActive(true);
            LoopVFX.Play();
            RevealVFX.gameObject.SetActive(false);
            RollForMorphedBuildingTransaction txact = new RollForMorphedBuildingTransaction(EntityInstance.EntityId);
            txact.SuccessCallback = OnNewBuildingRolled;
            txact.queue();
        } else {
            // A result already stored on MorphableBuilding skips the roll, so reopening after a
            // completed roll shows the same building instead of rolling again.
            RenderNewBuilding(entityInstance.MorphableBuilding.ResultBuilding);
        }
    }

    /// <summary>
    /// Uses the same glow selection as Setup, but for a statue that is already placed. The header
    /// key drops the _created suffix, and the entity itself is rendered as the new building, so
    /// NewBuildingET and MorphBuildingET both come from its template.
    /// </summary>
    public void SetupOnExistingStatue(InteractionController ic, EntityPersistentData entityInstance) {
        EntityInstance = entityInstance;
        Controller = ic;
        MorphBuildingET = ServiceLocator.EntityTemplates.getEntityTemplateByName(entityInstance.EntityTemplateId);
        String[] names = entityInstance.EntityTemplateId.Split('_');
        String rarity = names[3];
        String tier = names[4];
        BlueGlowColorGO.SetActive(false);
        PurpleGlowGO.SetActive(false);
        RedGlowGO.SetActive(false);
        GreenGlowGO.SetActive(false);
        IsExistingStatue = true;
        switch (rarity) {
            case "00":
                RedGlowGO.SetActive(true);
                break;
            case "02":
                GreenGlowGO.SetActive(true);
                break;
            case "01":
                BlueGlowColorGO.SetActive(true);
                break;
            case "03":
                PurpleGlowGO.SetActive(true);
                break;
        }

        HeaderLabel.text = JB.Loc("statue_" + tier);

        ServiceLocator.UIManager.OnPopupReady(this);

        // IsExistingStatue must already be set here, since RenderNewBuilding reads it to skip the
        // placement check.
        RenderNewBuilding(entityInstance);
    }

    /// <summary>
    /// Fills the created or conflict layout for the given building and caches its template, buff
    /// and asset components for the later handlers. The icon is the prefetched one when
    /// OnNewBuildingRolled stored it; otherwise it is loaded asynchronously and added when the
    /// callback returns a non-null object.
    /// </summary>
    public void RenderNewBuilding(EntityPersistentData data) {
        LoadingStateGO.SetActive(false);
        NewBuilding = data;

        GameObject buildingET = ServiceLocator.EntityTemplates.getEntityTemplateByName(data.EntityTemplateId);
        NewBuildingET = buildingET;
        NewBuildingBuff = NewBuildingET.GetComponent<GlobalBuffComponent>();
        NewBuildingAsset = NewBuildingET.GetComponent<AssetComponent>();

        CreatedDescriptionLabel.text = ServiceLocator.BuffManager.DescribeActiveBuff(data);
        // Reparenting the prefetched object reveals the same instance that was loaded during the
        // roll, so no second load is needed.
        if (PrefetchedIcon != null) {
            PrefetchedIcon.SetActive(true);
            CreatedIconGO.AddChild(PrefetchedIcon);
            PrefetchedIcon.transform.localPosition = Vector3.zero;
            PrefetchedIcon.transform.localScale = Vector3.one;
            PrefetchedIcon.GetComponent<UIWidget>().depth = 2;
        } else {
            ServiceLocator.ResourceCache.Create(NewBuildingAsset.Icon, CreatedIconGO, delegate(GameObject go) {
                if (go != null) {
                    CreatedIconGO.AddChild(go);
                    go.transform.localPosition = Vector3.zero;
                    go.transform.localScale = Vector3.one;
                    go.GetComponent<UIWidget>().depth = 2;
                }
            });
        }

        FixtureComponent fixtureData = NewBuildingET.GetComponent<FixtureComponent>();

        // The flags are reset on every call so a previous render does not carry into this one.
        IsConflicted = false;
        IsMaxStatues = false;
        CanPlace = true;
        if (IsExistingStatue == false) {
            // Shifted left to share the row with the Place button; the existing-statue branch
            // centers it at x 0 because Place is hidden there.
            CreatedConvertRootGO.transform.localPosition = new Vector3(-150, 0, 0); // Convert
            CreatedPlaceButton.gameObject.SetActive(true);
            if (fixtureData.FixtureRequirements != null && fixtureData.FixtureRequirements.HasRequirements("Place")) {
                RequirementCheckResult placeResult = fixtureData.FixtureRequirements.Check("Place");
                if (!placeResult.Success) {
                    CanPlace = false;
                    // Each failed requirement is sorted: the StatuesPlaced counter means the
                    // statue cap is reached, and any other counter counts as a conflict. If
                    // StatuesPlaced and another counter both fail, both flags are true and the
                    // conflict layout wins below.
                    foreach (Requirement r in placeResult.FailedRequirements) {
                        if (r.CounterName == "StatuesPlaced") {
                            IsMaxStatues = true;
                        } else {
                            IsConflicted = true;
                        }
                    }
                }
            }
        } else {
            CreatedConvertRootGO.transform.localPosition = new Vector3(0, 0, 0); // Convert
            CreatedPlaceButton.gameObject.SetActive(false);
        }

        if (IsConflicted) {
            CreatedStateGO.SetActive(false);
            ConflictStateGO.SetActive(true);
            RenderConflictedState();
        } else {
            CreatedStateGO.SetActive(true);

            // Capacity only adds a warning inside the created layout. CanPlace is already false,
            // so OnPlaceClicked shows an error flyup instead of placing.
            if (IsMaxStatues) {
                TooManyStatuesGO.SetActive(true);
                String[] names = data.EntityTemplateId.Split('_');
                String rarity = names[3];
                String tier = names[4];
                GameLog.warn("Tier is " + tier + " Etid is " + data.EntityTemplateId);
                // Index 4 of the id chooses the message; only the exact value tier3 uses the tier3
                // text.
                if (tier == "tier3") {
                    CapacityErrorLabel.text = JB.Loc("statue_at_capacity_error_tier3");
                } else {
                    CapacityErrorLabel.text = JB.Loc("statue_at_capacity_error");
                }
            }

            ConflictStateGO.SetActive(false);

            RenderConversionReward(CreatedRefundTextLabel, CreatedResourceIconHolderGO);
        }
    }

    /// <summary>
    /// Shows the rolled building next to the building it conflicts with. ExistingDescriptionLabel
    /// is cleared first so it stays empty when FindConflictedBuilding returns null.
    /// ExistingBuildingData is set only when a conflicting building is found, which OnNewClicked
    /// relies on.
    /// </summary>
    public void RenderConflictedState() {
        NewDescriptionLabel.text = ServiceLocator.BuffManager.DescribeActiveBuff(NewBuilding);
        ExistingDescriptionLabel.text = String.Empty;
        // Existing
        EntityPersistentData existingBuilding = ServiceLocator.BuffManager.FindConflictedBuilding(NewBuilding);
        if (existingBuilding != null) {
            ExistingBuildingData = existingBuilding;
            ExistingDescriptionLabel.text = ServiceLocator.BuffManager.DescribeActiveBuff(existingBuilding);
        }

        // Render Icons
        if (PrefetchedIcon != null) {
            // AddChild moves the prefetched instance from CreatedIconGO to NewIconGo.
            PrefetchedIcon.SetActive(true);
            NewIconGo.AddChild(PrefetchedIcon);
            PrefetchedIcon.transform.localPosition = Vector3.zero;
            PrefetchedIcon.transform.localScale = Vector3.one;
            PrefetchedIcon.GetComponent<UIWidget>().depth = 2;
        } else {
            ServiceLocator.ResourceCache.Create(NewBuildingAsset.Icon, NewIconGo, delegate(GameObject go) {
                if (go != null) {
                    NewIconGo.AddChild(go);
                    go.transform.localPosition = Vector3.zero;
                    go.transform.localScale = Vector3.one;
                    go.GetComponent<UIWidget>().depth = 2;
                }
            });
        }
        if (PrefetchedIcon != null) {
            // The prefetched instance now sits under NewIconGo and an object has only one parent,
            // so the second slot gets a copy made with Instantiate.
            GameObject dupe = (GameObject) GameObject.Instantiate(PrefetchedIcon);
            dupe.SetActive(true);
            ExistingIconGo.AddChild(dupe);
            dupe.transform.localPosition = Vector3.zero;
            dupe.transform.localScale = Vector3.one;
            dupe.GetComponent<UIWidget>().depth = 2;
        } else {
            ServiceLocator.ResourceCache.Create(NewBuildingAsset.Icon, ExistingIconGo, delegate(GameObject go) {
                if (go != null) {
                    ExistingIconGo.AddChild(go);
                    go.transform.localPosition = Vector3.zero;
                    go.transform.localScale = Vector3.one;
                    go.GetComponent<UIWidget>().depth = 2;
                }
            });
        }

        RenderConversionReward(ConflictedRefundTextLabel, ConflictedIconHolderGO);
    }

    /// <summary>
    /// Takes the refund from the OnDestroy triggers of the morphing building's template, or of the
    /// statue's own template when IsExistingStatue is set. Only the first GrantResource trigger
    /// counts, and its quantity is cast to int, so 2.9 becomes 2. With no match, the icon root and
    /// label are hidden and the refund fields keep their previous values, which start as null and
    /// 0.
    /// </summary>
    public void RenderConversionReward(UILabel QuantityLabel, GameObject iconRoot) {
        GameObject etForConversionTrigger = MorphBuildingET;
        if (IsExistingStatue) {
            etForConversionTrigger = NewBuildingET;
        }
        TriggerComponent morphBuildingTriggers = etForConversionTrigger.GetComponent<TriggerComponent>();
        bool foundReward = false;
        if (morphBuildingTriggers != null) {
            TriggerData[] destroyTriggers = morphBuildingTriggers.GetTriggersByKey("OnDestroy");
            for (int i = 0; i < destroyTriggers.Length; i++) {
                if (destroyTriggers[i].ActionType == "GrantResource") {
                    // ActionKey is the ET to grant
                    // ActionQuantity is the amount to grant
                    RefundEntityTemplateId = destroyTriggers[i].ActionKey;
                    RefundAmount = (int) destroyTriggers[i].ActionQuantity;
                    foundReward = true;
                    break;
                }
            }
        }

        if (!foundReward) {
            iconRoot.SetActive(false);
            QuantityLabel.gameObject.SetActive(false);
        } else {
            // N0 formats with group separators and no decimals in the current culture; for
            // example, 1500 becomes 1,500 under en-US.
            QuantityLabel.text = RefundAmount.ToString("N0");

            GameObject refundET = ServiceLocator.EntityTemplates.getEntityTemplateByName(RefundEntityTemplateId);
            AssetComponent refundAsset = refundET.GetComponent<AssetComponent>();
            ServiceLocator.ResourceCache.Create(refundAsset.Icon, iconRoot, delegate(GameObject icon) {
                if (icon != null) {
                    iconRoot.AddChild(icon);
                    icon.transform.localPosition = Vector3.zero;
                    icon.transform.localScale = Vector3.one;
                    // One below the label's depth, so the icon draws behind the quantity text.
                    icon.GetComponent<UIWidget>().depth = QuantityLabel.GetComponent<UIWidget>().depth - 1;
                }
            });
        }
    }

    /// <summary>
    /// For an existing statue, tier2 and tier3 ids ask for a timed confirmation before destroying,
    /// and other tiers are destroyed at once. Otherwise the unplaced morph result is discarded: the
    /// stat records the rolled template, the transaction uses the morphing entity's id, and the
    /// morphing template's OnDestroy triggers fire.
    /// </summary>
    public void OnConvertClicked() {
        if (IsExistingStatue) {
            String[] names = EntityInstance.EntityTemplateId.Split('_');
            String rarity = names[3];
            String tier = names[4];
            if (tier == "tier2" || tier == "tier3") {
                ServiceLocator.UIManager.TimedConfirm(JB.Loc("destroy_statue_confirm_title"), JB.Loc("destroy_statue_confirm_body"), JB.Loc("context_menu_cancel"), JB.Loc("context_menu_convert"), 5, OnDestroyConfirmed);
            } else {
                OnDestroyConfirmed();
            }
        } else {
            RecordDestroy(NewBuilding.EntityTemplateId);

            DestroyMorphedBuildingTransaction txact = new DestroyMorphedBuildingTransaction(EntityInstance.EntityId);
            txact.queue();

            ServiceLocator.TriggerManager.HandleTrigger(MorphBuildingET, "OnDestroy", new Dictionary<string, object>());

            // RefundEntityTemplateId stays null when no GrantResource trigger was found, so no
            // flyup is shown.
            if (RefundEntityTemplateId != null) {
                ServiceLocator.UIManager.ShowResourceFlyup(RefundEntityTemplateId, RefundAmount, 0.6f);
            }

            Controller.DestroyFixture();
            Close();
        }
    }

    /// <summary>
    /// Destroys the already placed statue, firing the OnDestroy triggers of its own template, which
    /// NewBuildingET holds in this path.
    /// </summary>
    public void OnDestroyConfirmed() {
        RecordDestroy(EntityInstance.EntityTemplateId);

        DestroyBuildingTransaction txact = new DestroyBuildingTransaction(EntityInstance.EntityId);
        txact.queue();

        ServiceLocator.TriggerManager.HandleTrigger(NewBuildingET, "OnDestroy", new Dictionary<string, object>());

        if (RefundEntityTemplateId != null) {
            ServiceLocator.UIManager.ShowResourceFlyup(RefundEntityTemplateId, RefundAmount, 0.6f);
        }

        Controller.DestroyFixture();
        Close();
    }

    /// <summary>
    /// Places the rolled building where the morphing fixture stood. The empty second argument
    /// differs from OnNewClicked, which passes the id of the building being replaced.
    /// </summary>
    public void OnPlaceClicked() {
        if (!CanPlace) {
            ServiceLocator.UIManager.ShowFlyupText(JB.Loc("statue_at_capacity_error_flyup"), FlyupTextBehavior.ERROR);
            return;
        }

        // This is the Place button from the created screen
        CompleteMorphedBuildingTransaction txact = new CompleteMorphedBuildingTransaction(EntityInstance.EntityId, String.Empty);
        txact.queue();

        // The position is read before the fixture is removed from the board and is then reused for
        // the completed building.
        int xPos = EntityInstance.Fixture.XPos;
        int yPos = EntityInstance.Fixture.YPos;

        ServiceLocator.TriggerManager.HandleTrigger(MorphBuildingET, "OnMorphComplete", new Dictionary<string, object>());

        Controller.RemoveFixtureFromBoard();
        ServiceLocator.SoundManager.PlayClip("GM_put_down_building_01");

        MapScene scene = ServiceLocator.SceneManager.GetActiveScene() as MapScene;
        scene.PlaceCompletedFixture(NewBuilding, xPos, yPos);

        Close();
    }

    /// <summary>
    /// Keeps the existing building in the conflict layout by discarding the new roll. Conflicts are
    /// only computed when IsExistingStatue is false, so this takes the morph-destroy branch.
    /// </summary>
    public void OnOldClicked() {
        OnConvertClicked();
    }

    /// <summary>
    /// Keeps the new roll and replaces the conflicting building, so ExistingBuildingData must have
    /// been found by RenderConflictedState. Both buildings are recorded in stats and the removed
    /// building's OnDestroy triggers fire. Its fixture is destroyed after the new building is
    /// placed at the old position.
    /// </summary>
    public void OnNewClicked() {
        CompleteMorphedBuildingTransaction txact = new CompleteMorphedBuildingTransaction(EntityInstance.EntityId, ExistingBuildingData.EntityId);
        txact.queue();

        int xPos = EntityInstance.Fixture.XPos;
        int yPos = EntityInstance.Fixture.YPos;

        ServiceLocator.TriggerManager.HandleTrigger(MorphBuildingET, "OnMorphComplete", new Dictionary<string, object>());

        Controller.RemoveFixtureFromBoard();
        ServiceLocator.SoundManager.PlayClip("GM_put_down_building_01");

        MapScene scene = ServiceLocator.SceneManager.GetActiveScene() as MapScene;
        scene.PlaceCompletedFixture(NewBuilding, xPos, yPos);

        RecordCreated(NewBuilding.EntityTemplateId);

        String removeName = ExistingBuildingData.EntityTemplateId;
        RecordDestroy(removeName);

        GameObject removeET = ServiceLocator.EntityTemplates.getEntityTemplateByName(removeName);
        ServiceLocator.TriggerManager.HandleTrigger(removeET, "OnDestroy", new Dictionary<string, object>());

        if (RefundEntityTemplateId != null) {
            ServiceLocator.UIManager.ShowResourceFlyup(RefundEntityTemplateId, RefundAmount, 0.6f);
        }

        scene.DestroyFixture(ExistingBuildingData.EntityId);

        Close();
    }

    /// <summary>
    /// The id needs at least seven underscore-separated parts; fewer throws
    /// IndexOutOfRangeException. For a hypothetical a_b_c_01_tier2_x_y, the count receives 01,
    /// tier2, x and y.
    /// </summary>
    public void RecordDestroy(String entityTemplateId) {
        String[] names = entityTemplateId.Split('_');
        String rarity = names[3];
        String category = names[4];
        String bonus = names[5];
        String statId = names[6];
        ServiceLocator.Stats.Count("statue", "destroyed", rarity, category, bonus, statId);
    }

    /// <summary>
    /// Parses the id the same way as RecordDestroy and counts it under created.
    /// </summary>
    public void RecordCreated(String entityTemplateId) {
        String[] names = entityTemplateId.Split('_');
        String rarity = names[3];
        String category = names[4];
        String bonus = names[5];
        String statId = names[6];
        ServiceLocator.Stats.Count("statue", "created", rarity, category, bonus, statId);
    }

    /// <summary>
    /// Parses the id the same way as RecordDestroy and counts it under rolled.
    /// </summary>
    public void RecordRolled(String entityTemplateId) {
        String[] names = entityTemplateId.Split('_');
        String rarity = names[3];
        String category = names[4];
        String bonus = names[5];
        String statId = names[6];
        ServiceLocator.Stats.Count("statue", "rolled", rarity, category, bonus, statId);
    }

    /// <summary>
    /// Success callback of the roll transaction. The result is stored on the entity first, so it
    /// survives even if the popup was destroyed meanwhile, and a later Setup renders it without
    /// rolling again.
    /// </summary>
    public void OnNewBuildingRolled(BaseTransaction bxact) {
        RollForMorphedBuildingTransaction txact = bxact as RollForMorphedBuildingTransaction;

        if (txact.ResultBuilding != null) {
            if (EntityInstance.MorphableBuilding == null) {
                EntityInstance.MorphableBuilding = new MorphableBuildingData();
            }
            EntityInstance.MorphableBuilding.ResultBuilding = txact.ResultBuilding;

            // The popup may have been destroyed while the transaction was running
            if (this == null) {
                return;
            }
            RecordRolled(EntityInstance.MorphableBuilding.ResultBuilding.EntityTemplateId);

            GameObject buildingET = ServiceLocator.EntityTemplates.getEntityTemplateByName(EntityInstance.MorphableBuilding.ResultBuilding.EntityTemplateId);
            NewBuildingET = buildingET;
            NewBuildingBuff = NewBuildingET.GetComponent<GlobalBuffComponent>();
            NewBuildingAsset = NewBuildingET.GetComponent<AssetComponent>();

            // Cache the icon
            ServiceLocator.ResourceCache.Create(NewBuildingAsset.Icon, CreatedIconGO, delegate(GameObject go) {
                if (go != null) {
                    PrefetchedIcon = go;
                }

                if (PrefetchedIcon != null) {
                    PrefetchedIcon.SetActive(false);
                }
                LoopVFX.gameObject.SetActive(false);
                RevealVFX.gameObject.SetActive(true);
                RevealVFX.Play();
                ServiceLocator.SoundManager.StopClip("GM_buy_chest_rattle_loop_01");
                ServiceLocator.SoundManager.PlayClip("UI_flag_appear_01");

                // show the rolled building once the reveal effect has played
                this.SetTimeout(1f, delegate() {
                    RenderNewBuilding(EntityInstance.MorphableBuilding.ResultBuilding);
                });
            });
        } else {
            if (this == null) {
                return;
            }
            // On failure, an error popup opens whose button targets this popup's Close method by
            // name.
            OneButtonPopup alert = ServiceLocator.UIManager.OpenPopupImmediate<OneButtonPopup>("DefaultPopup");
            alert.Setup(JB.Loc("statue_setup_error_title"), JB.Loc("statue_setup_error_body"), JB.Loc("button_label_ok"), this, "Close", false);
        }
    }
}
