/*
 * Renders one hero entry in a heroes popup, either for an owned hero (Init, keyed by entity id) or
 * for a hero not owned (InitNotOwned, keyed by template id and shown grayed). Owned entries read
 * the hero from the player's heroes on every Refresh, then recompute the evolve indicator and the
 * gear slot markers. The parent popup is kept so the details popup can list the parent's displayed
 * heroes and redraw them on close. Only InitNotOwned sets the template id that ShowHeroPreview
 * opens.
 */
using System.Collections.Generic;
using UnityEngine;

public class HeroPanel : MonoBehaviour {
    public UILabel LevelLabel;
    public UILabel NameLabel;
    public HeroChiclet HeroChiclet;
    public UISprite[] LabelIcons;
    public GameObject[] IconRoots;
    public UISprite ClassIcon;
    public GameObject EvolveIconRoot;
    public GameObject Background;

    /// <summary>
    /// Public but kept out of Unity serialization, so the id is only set at runtime by Init.
    /// </summary>
    [System.NonSerialized]
    public string heroEntityId;
    protected string notOwnedETID;
    protected YourHeroesPopup parent;

    public void Init(string entityId, YourHeroesPopup parent) {
        this.parent = parent;
        this.heroEntityId = entityId;
        EntityPersistentData data = GameState.Player.Heroes[heroEntityId];

        this.NameLabel.text = data.GetNameLabel();
        this.HeroChiclet.Init(data, true, true, true);

        GameObject template = ServiceLocator.EntityTemplates.getEntityTemplateByName(data.EntityTemplateId);
        StatisticsComponent stats = template.GetComponent<StatisticsComponent>();
        // Without a StatisticsComponent on the template, the method returns before Refresh, so the
        // level, evolve and gear visuals stay untouched.
        if (stats == null) return;

        this.ClassIcon.spriteName = "IconAttribute" + stats.PrimaryAttribute + "@sprite";
        // Passes false because the chiclet was initialized just above.
        Refresh(false);
    }

    public void Refresh(bool refreshHeroChiclet = true) {
        EntityPersistentData data = GameState.Player.Heroes[heroEntityId];
        NameLabel.text = data.GetNameLabel();
        LevelLabel.text = data.GetLevelLabel();

        UpdateEvolveStatus();
        UpdateGearSlots();

        if (refreshHeroChiclet) this.HeroChiclet.Refresh();
    }

    public void InitNotOwned(string entityTemplateId, YourHeroesPopup parent) {
        this.parent = parent;
        notOwnedETID = entityTemplateId;
        this.NameLabel.text = JB.Loc(entityTemplateId, "Classes");

        StatisticsComponent comp = ServiceLocator.EntityTemplates.getEntityTemplateByName(entityTemplateId).GetComponent<StatisticsComponent>();
        if (comp == null) return;

        this.ClassIcon.spriteName = "IconAttribute" + comp.PrimaryAttribute + "@sprite";
        this.ClassIcon.Grayscale();
        this.Background.GetComponent<UISprite>().Grayscale();

        this.HeroChiclet.InitWithStatsComp(comp, false);

        // Label icons fill from index 0, one per template label, so LabelIcons must hold at least
        // as many entries as there are labels.
        for (int i = 0; i < comp.Labels.Count; i++) {
            this.LabelIcons[i].spriteName = StatisticsComponent.mapLabelToIcon(comp.Labels[i]);
            this.LabelIcons[i].gameObject.SetActive(true);
        }
    }

    public void ShowHeroPreview() {
        HeroPreviewPopup heroPreview = ServiceLocator.UIManager.OpenPopupImmediate<HeroPreviewPopup>("HeroPreviewPopup");
        heroPreview.Init(notOwnedETID);
    }

    public void UpdateEvolveStatus() {
        var heroData = GameState.Player.Heroes[heroEntityId];
        GameObject heroEntityTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(heroData.EntityTemplateId);
        StatisticsComponent templateStats = heroEntityTemplate.GetComponent<StatisticsComponent>();

        int level = (int)heroData.Stats.EvolveLevel;
        // Requirements come from the entry one below the current evolve level, so EvolveLevel 3
        // reads AttributeEvolveLevels[2].
        var requiremntsCollection = templateStats.AttributeEvolveLevels[level - 1].Requirements;
        // The indicator shows only when requirements exist, include an "Evolve" set, and that set
        // currently passes.
        bool hasRequirements = requiremntsCollection != null && requiremntsCollection.HasRequirements("Evolve") && requiremntsCollection.Check("Evolve").Success;
        this.EvolveIconRoot.SetActive(hasRequirements);
    }

    public GameObject[] EquipSlots;
    public GameObject[] EquipPlusButtons;
    public GameObject[] EquipCheckMarks;
    public void UpdateGearSlots() {
        EntityPersistentData data = GameState.Player.Heroes[heroEntityId];
        GameObject heroEntityTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(data.EntityTemplateId);
        StatisticsComponent templateStats = heroEntityTemplate.GetComponent<StatisticsComponent>();

        List<string> equippedEquipment = new List<string>();
        equippedEquipment.AddRange(data.Stats.CurrentEquipment);

        // All markers are hidden first. EquipCheckMarks is indexed with the plus buttons' count,
        // so both arrays need the same length.
        for (int i = 0; i < EquipPlusButtons.Length; i++) {
            EquipPlusButtons[i].SetActive(false);
            EquipCheckMarks[i].SetActive(false);
        }

        // Looks at the next equipment level: EquipmentLevel 2 reads EquipmentLevels[3]. When the
        // array is too short for that index, every marker stays hidden.
        int stars = (int)data.Stats.EquipmentLevel + 1;
        if (templateStats.EquipmentLevels.Length > stars) {
            string equipmentCollectionName = templateStats.EquipmentLevels[stars].EquipmentCollection;
            GameObject collectionEntityTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(equipmentCollectionName);
            CollectionComponent collection = collectionEntityTemplate.GetComponent<CollectionComponent>();
            List<string> equipment = collection.Equipment;

            for (int i = 0; i < equipment.Count; i++) {
                GameObject itemEntityTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(equipment[i]);
                AssetComponent asset = itemEntityTemplate.GetComponent<AssetComponent>();
                int index = i;
                List<string> equippedEquipmentIndex = equippedEquipment;
                ItemComponent item = itemEntityTemplate.GetComponent<ItemComponent>();
                Dictionary<string, object> parameters = new Dictionary<string, object>();
                parameters["HeroID"] = heroEntityId;

                // Slots match by position: slot i counts as equipped only when the hero's i-th
                // current equipment equals the collection's i-th item. CurrentEquipment therefore
                // needs at least as many entries as the collection.
                if (equippedEquipment[i] == equipment[i]) {
                    EquipCheckMarks[i].SetActive(true);
                } else {
                    EquipPlusButtons[i].SetActive(true);
                    // Branch order sets the plus button: the custom tint when the item is owned or
                    // craftable and the Equip check for this hero id passes, yellow when it is
                    // owned or craftable but the check fails, and hidden when it is neither.
                    if (GameState.Player.GetResourceValue(equipment[i]) > 0 && item.Requirements.Check("Equip", null, parameters).Success) {
                        EquipPlusButtons[i].GetComponent<UISprite>().color = new Color(0.0f, 1.0f, 0.545098066329956f);
                    } else if (item.Requirements.Check("Equip", null, parameters).Success && item.CanCraftCurrently()) {
                        EquipPlusButtons[i].GetComponent<UISprite>().color = new Color(0.0f, 1.0f, 0.545098066329956f);
                    } else if (GameState.Player.GetResourceValue(equipment[i]) > 0) {
                        EquipPlusButtons[i].GetComponent<UISprite>().color = Color.yellow;
                    } else if (item.CanCraftCurrently()) {
                        EquipPlusButtons[i].GetComponent<UISprite>().color = Color.yellow;
                    } else {
                        EquipPlusButtons[i].SetActive(false);
                    }
                }
            }
        }
    }

    public void ShowHeroDetails() {
        HeroDetailsPopup popup = ServiceLocator.UIManager.OpenPopupImmediate<HeroDetailsPopup>("HeroDetailsPopup");
        // Setting OnClose to the parent's RefreshPanels lets the list redraw after the details
        // popup closes.
        popup.Init(heroEntityId, parent.GetDisplayedHeroes(), false);
        popup.OnClose = parent.RefreshPanels;
    }
}
