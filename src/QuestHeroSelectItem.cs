/*
 * Shows one hero as a row in a hero-selection popup and turns taps on it into actions on its
 * parent popup. The hero is either the player's own hero, looked up by id in
 * GameState.Player.Heroes, or a guild hero offered for rent, described by a GuildHeroDigest. Init
 * or InitGuildHero sets the hero's identity first, then fills the chiclet, labels and icons, the
 * enabled and selected overlays and the banner. OnClick sends the tap to rush, level-up or
 * selection handling depending on the hero's state. The level-up path runs through
 * ShowLevelUpButton, then TryLevelUp, and ends in OnLevelUpClosed.
 */
using System;

using UnityEngine;

public class QuestHeroSelectItem : MonoBehaviour
{
    public string heroEntityId { get; protected set; }
    public bool enabled { get; protected set; }
    public bool selected { get; protected set; }

    public bool isGuildHero { get; protected set; }
    /// <summary>
    /// Only InitGuildHero assigns this and Init does not clear it, so read it only when isGuildHero
    /// is true.
    /// </summary>
    public GuildHeroDigest Digest { get; protected set; }

    public HeroChiclet HeroChiclet;
    public UILabel CharacterName;
    public UILabel LevelLabel;
    public UILabel CostLabel;
    public GameObject AlphaOverlay;
    public GameObject SecondaryOverlay;
    public GameObject SelectedOverlay;
    public UISprite AttributeSprite;

    /// <summary>
    /// setHeroData fills these slots from the end of the array, so unused slots sit at the front.
    /// </summary>
    public UISprite[] LabelSprites;

    public UIParticleSystem HealEffect;

    public UIButton Button;
    public UILabel ButtonLabel;

    public string primaryAttribute;
    public int Index;
    /// <summary>
    /// A value of -1 means no level-up target; OnLevelUpClosed only treats the target as reached
    /// when it is above zero.
    /// </summary>
    public int TargetLevel = -1;

    protected QuestHeroSelectPopup ParentPopup;

    /// <summary>
    /// isGuildHero, heroEntityId and ParentPopup are set before the helpers because setHeroChiclet
    /// and setHeroData branch on them. SetEnabled runs before RefreshBanner because the banner
    /// reads enabled.
    /// </summary>
    public void Init(string entityId, bool isEnabled, bool isSelected, bool useSecondarySelected, QuestHeroSelectPopup parent)
    {
        isGuildHero = false;
        heroEntityId = entityId;
        ParentPopup = parent;

        setHeroChiclet();
        setHeroData();
        SetEnabled(isEnabled);
        SetSelected(isSelected, useSecondarySelected);

        RefreshBanner();
    }

    /// <summary>
    /// digest must be non-null; its EntityId becomes heroEntityId, so the popup sees guild and own
    /// heroes by the same kind of id.
    /// </summary>
    public void InitGuildHero(GuildHeroDigest digest, bool isEnabled, bool isSelected, bool useSecondarySelected, QuestHeroSelectPopup parent)
    {
        isGuildHero = true;
        Digest = digest;
        heroEntityId = digest.EntityId;
        ParentPopup = parent;

        setHeroChiclet();
        setHeroData();
        SetEnabled(isEnabled);
        SetSelected(isSelected, useSecondarySelected);

        RefreshBanner();
    }

    public void RefreshBanner()
    {
        if (enabled)
        {
            HeroChiclet.SetBanner(null, false, false);
        }
        else
        {
            HeroChiclet.SetBanner(JB.Loc("status_ineligible"), false, true);
        }
    }

    /// <summary>
    /// The button is only enabled when a training point exists. While the button is visible,
    /// OnClick on an available own hero goes to TryLevelUp instead of selecting the hero.
    /// </summary>
    public void ShowLevelUpButton(int targetLevel)
    {
        Button.gameObject.SetActive(true);
        Button.isEnabled = CanTrain();
        ButtonLabel.text = JB.Loc("button_label_levelup");
        TargetLevel = targetLevel;
    }

    public bool CanTrain()
    {
        return GameState.Map.GetTrainPointForHero(heroEntityId) != null;
    }

    public void OnClick()
    {
        if (enabled)
        {
            if (!isGuildHero)
            {
                // The checks run in order and the first match wins, so a hero that is questing is
                // rushed as a quest even if other states also hold.
                if (GameState.Player.IsHeroQuesting(heroEntityId))
                {
                    ParentPopup.RushHeroQuest(heroEntityId);
                }
                else if (GameState.Player.IsHeroRecruiting(heroEntityId))
                {
                    ParentPopup.RushHeroRecruit(heroEntityId);
                }
                else if (GameState.Player.IsHeroInjured(heroEntityId))
                {
                    ParentPopup.RushHeroHeal(heroEntityId);
                }
                else if (GameState.Player.IsHeroAvailable(heroEntityId))
                {
                    if (Button.gameObject.activeSelf)
                    {
                        TryLevelUp();
                    }
                    else
                    {
                        // The sound plays only when selecting, not deselecting, and only if the
                        // parent has room. The parent is notified either way, so deselection also
                        // goes through NotifyParent.
                        if (!selected)
                        {
                            if (ParentPopup.Parent == null || ParentPopup.Parent.CanAssignMore())
                            {
                                ServiceLocator.SoundManager.PlayClip("GM_UI_assign_hero_to_quest_anim_01");
                            }
                        }
                        ParentPopup.NotifyParent(heroEntityId, this);
                    }
                }
            }
            else
            {
                // See if the hero template needs an upgraded building to be available
                EntityPersistentData trainPoint = GameState.Map.GetTrainPointForEntityTemplateId(Digest.EntityTemplateId);
                // maxLevel starts at 1. With a train point, its template's cap replaces it, and an
                // upgrade template's cap replaces that. Example: the base cap is 10 and the
                // upgrade cap is 20, so a level 15 digest passes. Without an UpgradeComponent, 15
                // > 10 shows error_need_upgrade naming the building.
                int maxLevel = 1;
                if (trainPoint != null)
                {
                    GameObject entityTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(trainPoint.EntityTemplateId, false);
                    HeroTrainComponent heroTrain = entityTemplate.GetComponent<HeroTrainComponent>();
                    maxLevel = heroTrain.MaxLevel;

                    if (entityTemplate.HasComponent<UpgradeComponent>())
                    {
                        GameObject upgradeEntityTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(entityTemplate.GetComponent<UpgradeComponent>().UpgradeEntityTemplateId, false);
                        HeroTrainComponent upgradeHeroTrain = upgradeEntityTemplate.GetComponent<HeroTrainComponent>();
                        maxLevel = upgradeHeroTrain.MaxLevel;
                    }

                }
                // Without a train point the level check is skipped and only the busy state is
                // checked.
                if (trainPoint != null && Digest.Level > maxLevel)
                {
                    ServiceLocator.UIManager.ShowFlyupText(JB.LocWithParams("error_need_upgrade", Hash.Create(new object[] {
                        "building", JB.Loc(trainPoint.EntityTemplateId + "_title", "Buildings"),
                    })), FlyupTextBehavior.ERROR);
                }
                else if (Digest.IsBusy)
                {
                    // Times are compared in seconds, with server milliseconds divided by 1000.
                    // Example: if now is 10,000 s and the cooldown is 3,600, a LastUsageTime above
                    // 6,400 means the hero was rented within the last cooldown window.
                    if (Digest.LastUsageTime > ((ServiceLocator.time.projectedServerTimeInMilliseconds / 1000.0) - MasterTuningComponent.Instance.GuildRentalCooldown))
                    {
                        ServiceLocator.UIManager.ShowFlyupText(JB.Loc("error_hero_other_rented"), FlyupTextBehavior.ERROR);
                    }
                    else if (GameState.Player.TransientHeroes.ContainsKey(Digest.EntityId) && GameState.Player.TransientHeroes[Digest.EntityId].Transient.EndTime > (ServiceLocator.time.projectedServerTimeInMilliseconds / 1000.0))
                    {
                        // The player already holds this hero as a transient hero whose end time is
                        // still in the future.
                        ServiceLocator.UIManager.ShowFlyupText(JB.Loc("error_hero_rented_recently"), FlyupTextBehavior.ERROR);
                    }
                    else
                    {
                        ServiceLocator.UIManager.ShowFlyupText(JB.Loc("error_hero_busy"), FlyupTextBehavior.ERROR);
                    }
                }
                else
                {
                    if (!selected)
                    {
                        if (ParentPopup.Parent == null || ParentPopup.Parent.CanAssignMore())
                        {
                            ServiceLocator.SoundManager.PlayClip("GM_UI_assign_hero_to_quest_anim_01");
                        }
                    }
                    ParentPopup.NotifyParent(heroEntityId, this);
                }
            }
        }
        else if (ParentPopup.Parent is GuildRentAHeroInterior && heroEntityId == GameState.Player.LastDonatedHero)
        {
            // A disabled item only responds when the popup serves the rent-a-hero screen and this
            // is the hero the player last donated.
            ServiceLocator.UIManager.ShowFlyupText(JB.Loc("error_hero_reoffer"), FlyupTextBehavior.ERROR);
        }
    }

    /// <summary>
    /// Called back by HeroChiclet.ShowHeroDetails from TryLevelUp. If stats exist, auto-staffing is
    /// allowed and the hero reached TargetLevel, the labels update and an available hero is passed
    /// to the parent. Example: TargetLevel is 5 and the hero is now level 5, so NotifyParent runs.
    /// Busy heroes and every other case refresh the popup.
    /// </summary>
    public void OnLevelUpClosed(bool validToAutoStaff)
    {
        EntityPersistentData hero = GameState.Player.Heroes[heroEntityId];
        StatisticsComponent stats = ServiceLocator.EntityTemplates.getEntityTemplateByName(hero.EntityTemplateId, false).GetComponent<StatisticsComponent>();
        if (stats != null && validToAutoStaff && TargetLevel > 0 && hero.Stats.Level >= TargetLevel)
        {
            CharacterName.text = hero.GetNameLabel();
            LevelLabel.text = hero.GetLevelLabel();
            if (GameState.Player.IsHeroQuesting(heroEntityId))
            {
                ParentPopup.Refresh();
            }
            else if (GameState.Player.IsHeroRecruiting(heroEntityId))
            {
                ParentPopup.Refresh();
            }
            else if (GameState.Player.IsHeroInjured(heroEntityId))
            {
                ParentPopup.Refresh();
            }
            else if (GameState.Player.IsHeroAvailable(heroEntityId))
            {
                ParentPopup.NotifyParent(heroEntityId, this);
            }
        }
        else
        {
            ParentPopup.Refresh();
        }
    }

    public void TryLevelUp()
    {
        // Button.isEnabled holds the CanTrain result from ShowLevelUpButton, so it does not
        // recheck whether the hero can train now.
        if (Button.isEnabled)
        {
            HeroChiclet.ShowHeroDetails(null, TargetLevel, OnLevelUpClosed);
        }
        else
        {
            string locKey = null;
            // The error text depends on the hero's primary attribute, which setHeroData stored.
            switch (primaryAttribute)
            {
                case "Intellect":
                    locKey = "need_house_int";
                    break;
                case "Strength":
                    locKey = "need_house_str";
                    break;
                case "Agility":
                    locKey = "need_house_agi";
                    break;
            }
            ServiceLocator.UIManager.ShowFlyupText(JB.Loc(locKey), FlyupTextBehavior.ERROR);
        }
    }

    public void SetEnabled(bool enabled)
    {
        this.enabled = enabled;
        AlphaOverlay.SetActive(!enabled);
    }

    /// <summary>
    /// At most one of the two overlays is shown. useSecondarySelected picks which one marks the
    /// selection, and the other is always hidden.
    /// </summary>
    public void SetSelected(bool selected, bool useSecondarySelected = false)
    {
        this.selected = selected;
        if (useSecondarySelected)
        {
            SelectedOverlay.SetActive(false);
            SecondaryOverlay.SetActive(selected);
        }
        else
        {
            SelectedOverlay.SetActive(selected);
            SecondaryOverlay.SetActive(false);
        }
    }

    public void ToggleSelected()
    {
        // Uses the default false for useSecondarySelected, so toggling always shows the primary
        // overlay, even on an item first set up with the secondary one.
        SetSelected(!selected);
    }

    protected void setHeroChiclet()
    {
        if (!isGuildHero)
        {
            // Throws if heroEntityId is not a key in the player's hero dictionary.
            HeroChiclet.Init(GameState.Player.Heroes[heroEntityId], true, false, true);
        }
        else
        {
            HeroChiclet.InitWithGuildHeroDigest(Digest);
        }
    }

    protected void setHeroData()
    {
        string hEntityTemplateId;
        string hName;
        string hLevel;

        if (!isGuildHero)
        {
            EntityPersistentData hero = GameState.Player.Heroes[heroEntityId];
            hEntityTemplateId = hero.EntityTemplateId;
            hName = hero.GetNameLabel();
            hLevel = hero.GetLevelLabel();
        }
        else
        {
            hEntityTemplateId = Digest.EntityTemplateId;
            hName = Digest.OwnerName;
            hLevel = Digest.GetLevelLabel();
            // Only guild heroes write CostLabel, formatted with thousands separators.
            CostLabel.text = Digest.RentalCost.ToString("N0");
        }

        // If the template has no StatisticsComponent, the method returns early and leaves the
        // name, level, attribute and icons as they were.
        StatisticsComponent stats = ServiceLocator.EntityTemplates.getEntityTemplateByName(hEntityTemplateId, false).GetComponent<StatisticsComponent>();
        if (stats == null)
            return;

        CharacterName.text = hName;
        LevelLabel.text = hLevel;
        primaryAttribute = stats.PrimaryAttribute;

        // The parent's icon type decides whether the row shows one attribute icon or a set of
        // label icons.
        HeroSelectIconType iconType = ParentPopup.Parent.GetHeroSelectIconType();
        if (iconType == HeroSelectIconType.Attribute)
        {
            AttributeSprite.spriteName = "IconAttribute" + stats.PrimaryAttribute + "@sprite";
            AttributeSprite.gameObject.SetActive(true);
        }
        else if (iconType == HeroSelectIconType.Labels)
        {
            // Labels are right-aligned. Example: with 4 sprites and 2 labels, count starts at 2
            // and fills slots 2 and 3, leaving slots 0 and 1 untouched.
            int count = LabelSprites.Length - stats.Labels.Count;
            for (int i = 0; i < stats.Labels.Count; ++i)
            {
                LabelSprites[count].spriteName = StatisticsComponent.mapLabelToIcon(stats.Labels[i]);
                LabelSprites[count].gameObject.SetActive(true);
                count++;
            }
        }
    }
}
