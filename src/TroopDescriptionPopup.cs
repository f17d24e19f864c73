/*
 * Shows a detail panel for one troop template, with its name, first ability, strongest attack
 * stat, hit points, stronger defence stat, training time and an animated character rig. Setup
 * stores the template id and looks up the template. It fills the labels, then builds the rig, and
 * only after both reports the popup ready and plays the slide-in sound. SetupLabels must run
 * before SetupRig, because it creates the temporary unit whose data the rig is initialised with.
 * Close plays the matching slide-out sound. SetupIcon places a static icon under the same root,
 * and Setup does not call it.
 */
using UnityEngine;
using System.Collections.Generic;

public class TroopDescriptionPopup : PopupBehavior {
    public UILabel TroopNameLabel;
    public UILabel AbilityNameLabel;
    public UILabel AbilityPowerLabel;
    public UILabel AbilityDescriptionLabel;
    public UILabel SlotSizeLabel;
    public UILabel Stat1Label;
    public UILabel Stat2Label;
    public UILabel TrainTimeLabel;
    public GameObject IconRoot;
    public UIWidget RigReferenceWidget;
    protected GameObject rig;
    protected string EtId;
    protected GameObject rootEntity;
    /// <summary>
    /// Data of a throwaway entity created in SetupLabels, with its stats levelled to the player's
    /// current level for this troop; SetupRig hands it to the rig.
    /// </summary>
    protected EntityPersistentData temporaryUnit;
    public void Setup(string etId) {
        EtId = etId;
        rootEntity = ServiceLocator.EntityTemplates.getEntityTemplateByName(EtId);
        SetupLabels();
        SetupRig();
        ServiceLocator.UIManager.OnPopupReady(this);
        ServiceLocator.SoundManager.SlideIn();
    }

    public void SetupLabels() {
        TroopNameLabel.text = rootEntity.GetFriendlyName();
        CombatAIComponent ai = rootEntity.GetComponent<CombatAIComponent>();
        List<string> ActionableTraits = ai.ActionableTraits;
        ShopComponent shop = rootEntity.GetComponent<ShopComponent>();
        var stat = rootEntity.GetComponent<StatisticsComponent>();
        // The level comes from a player counter named by the template id plus "_level", truncated
        // to int.
        int currentLevel = (int)GameState.Player.GetCounterValue(EtId + "_level");
        GameObject tempObj = ServiceLocator.EntityTemplates.createEntityByName(EtId);
        tempObj.GetData().Initialize(tempObj);
        temporaryUnit = tempObj.GetData();
        // The override is set after Initialize and before AllStats is read, so every value below
        // is taken with the player's level applied.
        tempObj.GetData().Stats.EvolveLevelOverride = currentLevel;
        var stats = tempObj.GetData().AllStats;
        // The text built from this primary-attribute choice is replaced at once by the
        // magic-versus-physical branch below.
        string primaryStatName = stat.PrimaryAttribute == "Strength" ? "Physical Attack" : "Magic Attack";
        float primaryStat = stat.PrimaryAttribute == "Strength" ? stats["PhysicalAttack"]["base"] : stats["MagicPower"]["base"];
        float maxHitpoints = stats["MaxHitPoints"]["base"];
        float physAttack = stats["PhysicalAttack"]["base"];
        float magicAttack = stats["MagicPower"]["base"];
        float armor = stats["Armor"]["base"];
        float magicResistance = stats["MagicResistance"]["base"];

        // Only the first actionable trait is shown, so the combat AI must list at least one.
        GameObject traitEnt = ServiceLocator.EntityTemplates.getEntityTemplateByName(ActionableTraits[0]);
        TraitComponent trait = traitEnt.GetComponent<TraitComponent>();

        AbilityNameLabel.text = JB.Loc(trait.GetEntityTemplateId(), "Traits");

        AbilityDescriptionLabel.text = JB.Loc(trait.GetEntityTemplateId()+"_desc", "Traits");
        SlotSizeLabel.text = primaryStatName+ ": " + primaryStat.ToString("N0");
        // Shows the larger of the two attack stats, and a tie goes to physical attack; for
        // example, magic 120 against physical 80 shows the magic power label with "120".
        if (magicAttack > physAttack) {
            SlotSizeLabel.text = JB.LocWithParams("stat_label_magic_power", Hash.Create(new object[] {"amount", magicAttack.ToString("N0")}));
        } else {
            SlotSizeLabel.text = JB.LocWithParams("stat_label_physical_attack", Hash.Create(new object[] {"amount", physAttack.ToString("N0")}));
        }
        Stat1Label.text = JB.LocWithParams("stat_label_maxhp", Hash.Create(new object[] {"amount", maxHitpoints.ToString("N0")}));
        // Shows the larger defence stat in the same way, and a tie goes to armor.
        if (magicResistance > armor) {
            Stat2Label.text = JB.LocWithParams("stat_label_magic_resistance", Hash.Create(new object[] {"amount", magicResistance.ToString("N0")}));
        } else {
            Stat2Label.text = JB.LocWithParams("stat_label_armor", Hash.Create(new object[] {"amount", armor.ToString("N0")}));
        }
        ShopComponent troopShop = rootEntity.GetComponent<ShopComponent>();
        double trainTime = troopShop.ProcessTime;
        // The training time is the template's shop ProcessTime, formatted after the localised time
        // label.
        TrainTimeLabel.text = JB.Loc("time_label")+ " " + Util.FormatTime(trainTime);
    }

    public override void Close() {
        ServiceLocator.SoundManager.SlideOut();
        base.Close();
    }

    protected void SetupRig() {
        var assetComp = ServiceLocator.EntityTemplates.getEntityTemplateByName(EtId).GetComponent<AssetComponent>();
        var character = JuiceboxCharacterController.LoadCharacter(assetComp);
        rig = character.gameObject;
        // The rig is parented, placed and scaled inside the Init callback, so none of this happens
        // until the rig reports it is ready.
        rig.AddComponent<RigComponent>().Init(temporaryUnit, "TownIdle", () => {
            IconRoot.AddChild(rig);
            // Different rigs anchor differently since they're based on bounding boxes
            if (EtId == "e_item_pvp_04"
             || EtId == "e_item_pvp_05") {
                rig.transform.localPosition = new Vector3(0, -20, -20);
            } else {
                rig.transform.localPosition = new Vector3(0, 0, -20);
            }
            rig.GetComponent<RigComponent>().DoTownAnimation = true;
            // Half size on the screen axes, with z left at 1.
            rig.transform.localScale = new Vector3(0.5f, 0.5f, 1f);

            // Attaches a UItk2dObject aimed at TroopNameLabel with the FRONT render type, tying
            // how the rig draws to that label.
            var adapter = rig.AddComponent<UItk2dObject>();
            adapter.m_target = TroopNameLabel;
            adapter.m_type = UItk2dObject.RenderType.FRONT;
        });

    }

    protected void onCharacterLoaded() {
        if (rig != null) {
        }
    }
    /// <summary>
    /// Loads the template's icon under IconRoot through the resource cache and lays it out in the
    /// callback. MakePixelPerfect runs first, then the width is forced to 112 with the height
    /// following the width's aspect. The depth is set one above IconRoot's widget so the icon draws
    /// over it.
    /// </summary>
    protected void SetupIcon() {
        var assetComp = rootEntity.GetComponent<AssetComponent>();
        ServiceLocator.ResourceCache.Create(assetComp.Icon,  IconRoot,  (GameObject go) => {
            IconRoot.AddChild(go);
            go.transform.localPosition = Vector3.zero;
            go.transform.localScale = Vector3.one;
            var widget = go.GetComponent<UIWidget>();
            widget.MakePixelPerfect();
            widget.keepAspectRatio = UIWidget.AspectRatioSource.BasedOnWidth;
            widget.width = 112;
            widget.depth = IconRoot.GetComponent<UIWidget>().depth + 1;

       }, false);
    }
}
