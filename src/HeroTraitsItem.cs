/*
 * Drives one trait slot in a hero's trait list. Setup binds the slot to a trait template and a
 * hero and requests the trait icon through a callback. It then draws either an unlocked state or a
 * locked state, depending on whether the hero's Traits map contains the trait. The unlocked state
 * shows the level, the next level-up cost and an upgrade button; the locked state is greyed out
 * with a slot unlock hint. UpdateLayout repaints the same two states from the fields Setup stored,
 * without requesting the icon again. OnUpgradeTrait gates on hero level and on the "LevelUp"
 * requirement, spends the cost, raises the trait level, refreshes the details popup and this slot,
 * and queues a transaction. Setup must run before the other methods, which read the stored ids.
 */
using System.Collections.Generic;
using UnityEngine;

public class HeroTraitsItem : MonoBehaviour
{
    public GameObject IconContainer;
    public GameObject CostIconContainer;
    public UILabel LevelLabel;
    public UILabel TitleLabel;
    public UILabel CostTitleLabel;
    public UILabel ProgressLabel;
    public UILabel LockedLabel;
    public UIButton UpgradeButton;
    public UISprite UpgradeSprite;
    public UISprite BackgroundSprite;
    public GameObject UpgradeFx;
    /// <summary>
    /// Set only inside the icon callback, so it can be null when Setup reaches its tinting code.
    /// Every use is null-checked.
    /// </summary>
    protected UIWidget Icon;
    protected UIWidget ResourceIcon;
    protected HeroTraitsPanel Parent;
    protected string EntityTemplateId;
    protected string HeroId;
    /// <summary>
    /// The slot index is zero-based; the unlock hint key adds one, so slot 0 reads
    /// "trait_slot1_unlock".
    /// </summary>
    protected int SlotIndex;


    public void Setup(int slotIndex, string entityTemplateId, string heroId, HeroTraitsPanel parent, bool isUpgrade=false)
    {
        SlotIndex = slotIndex;
        Parent = parent;
        EntityTemplateId = entityTemplateId;
        HeroId = heroId;

        StatisticsData statsData = GameState.Player.Heroes[heroId].Stats;

        GameObject template = ServiceLocator.EntityTemplates.getEntityTemplateByName(entityTemplateId);
        TraitComponent traitConfig = template.GetComponent<TraitComponent>();
        AssetComponent assetComponent = template.GetComponent<AssetComponent>();

        // Clearing the container first stops repeated Setup calls, such as the one after an
        // upgrade, from stacking icons.
        IconContainer.DestroyAllChildren();
        ServiceLocator.ResourceCache.Create(assetComponent.Icon, IconContainer, (go) =>
        {
            // A null result leaves the container empty and Icon unchanged.
            if (go != null)
            {
                IconContainer.AddChild(go);
                go.transform.localPosition = Vector3.zero;
                go.transform.localScale = new Vector3(0.6f, 0.6f, 1);
                // The icon is drawn one depth above its container and scaled to 60%. It is greyed
                // and made half transparent when the hero does not own the trait.
                go.GetComponent<UIWidget>().depth = IconContainer.GetComponent<UIWidget>().depth + 1;
                if (statsData.Traits.ContainsKey(entityTemplateId) == false)
                {
                    go.GetComponent<UIWidget>().Grayscale();
                    go.GetComponent<UIWidget>().color = new Color(1, 1, 1, 0.5f);
                }
                Icon = go.GetComponent<UIWidget>();
            }
        });

        TitleLabel.text = JB.Loc(entityTemplateId, "Traits");

        if (statsData.Traits.ContainsKey(entityTemplateId))
        {
            // The level is formatted with "N0", so level 3 fills the label as "3".
            string levelText = JB.LocWithParams("level_label", Hash.Create("level", statsData.Traits[entityTemplateId].ToString("N0")));
            //Pump the level up label if the panel is showing me animate it, otherwise just assign it (for instance when first setting up the panel)
            if (isUpgrade && this.LevelLabel.gameObject.transform.localScale == Vector3.one)
            {
               
                TweenUtil.Pulse(this.LevelLabel.gameObject, 1.5f, 0.25f, 0, levelText);
            }
            else
            {
                // Also reached on an upgrade while the label is still enlarged from a previous
                // pulse (scale not one). The text is then set directly instead of starting an
                // overlapping pulse.
                LevelLabel.text = levelText;
            }

            // The requirement is evaluated for this hero at the trait's current level. Only the
            // first entry of the returned amounts is shown: {gold: 1200} shows "1,200". An empty
            // result leaves the previous cost text in place.
            Dictionary<string, object> arguments = new Dictionary<string, object>();
            arguments["HeroID"] = HeroId;
            arguments["Level"] = statsData.Traits[entityTemplateId];
            Dictionary<string, int> deltas = traitConfig.TraitRequirement.GetConsumeAmounts("LevelUp", arguments);
            foreach (KeyValuePair<string, int> pair in deltas)
            {
                ProgressLabel.text = pair.Value.ToString("N0");
                break;
            }
            // Restores full colour on the sprites, labels and container for the unlocked state.
            UpgradeSprite.DoColor();
            BackgroundSprite.DoColor();
            IconContainer.GetComponent<UIWidget>().color = new Color(1, 1, 1, 1);
            TitleLabel.color = new Color(1, 1, 1, 1);
            CostTitleLabel.color = new Color(1, 1, 1, 1);
            if (Icon != null)
            {
                Icon.DoColor();
            }
            CostIconContainer.SetActive(true);
            UpgradeButton.gameObject.SetActive(true);
            ProgressLabel.gameObject.SetActive(true);
            LockedLabel.gameObject.SetActive(false);
        }
        else
        {
            // In the locked state the upgrade button, cost icon and progress label are hidden. The
            // red hint for slotIndex 2 reads "trait_slot3_unlock".
            UpgradeSprite.Grayscale();
            BackgroundSprite.Grayscale();
            IconContainer.GetComponent<UIWidget>().color = new Color(1, 1, 1, 0.5f);
            if (Icon != null)
            {
                Icon.Grayscale();
            }
            CostIconContainer.SetActive(false);
            UpgradeButton.gameObject.SetActive(false);
            LevelLabel.text = string.Empty;
            ProgressLabel.gameObject.SetActive(false);
            LockedLabel.gameObject.SetActive(true);
            LockedLabel.text = JB.Loc("trait_slot" + (slotIndex + 1) + "_unlock");
            LockedLabel.color = new Color(1, 0, 0, 1);

            TitleLabel.color = new Color(1, 1, 1, 0.5f);
            CostTitleLabel.color = new Color(1, 1, 1, 0.5f);
        }
        Tooltip.AddListener(gameObject);
    }

    public void UpdateLayout()
    {
        // Works from the ids stored by Setup. Unlike Setup, it always assigns the level text
        // without a pulse and tints the icon through its widget.
        StatisticsData statsData = GameState.Player.Heroes[HeroId].Stats;
        GameObject template = ServiceLocator.EntityTemplates.getEntityTemplateByName(EntityTemplateId);
        TraitComponent traitConfig = template.GetComponent<TraitComponent>();

        if (Icon != null)
        {
            if (statsData.Traits.ContainsKey(EntityTemplateId) == false)
            {
                Icon.GetComponent<UIWidget>().Grayscale();
                Icon.GetComponent<UIWidget>().color = new Color(1, 1, 1, 0.5f);
            }
            else
            {
                Icon.GetComponent<UIWidget>().DoColor();
                Icon.GetComponent<UIWidget>().color = new Color(1, 1, 1, 1);
            }
        }

        TitleLabel.text = JB.Loc(EntityTemplateId, "Traits");

        if (statsData.Traits.ContainsKey(EntityTemplateId))
        {
            string levelText = JB.LocWithParams("level_label", Hash.Create("level", statsData.Traits[EntityTemplateId].ToString("N0")));
            LevelLabel.text = levelText;

            Dictionary<string, object> arguments = new Dictionary<string, object>();
            arguments["HeroID"] = HeroId;
            arguments["Level"] = statsData.Traits[EntityTemplateId];
            // As in Setup, only the first consume amount is shown, and an empty result keeps the
            // old text.
            Dictionary<string, int> deltas = traitConfig.TraitRequirement.GetConsumeAmounts("LevelUp", arguments);
            foreach (KeyValuePair<string, int> pair in deltas)
            {
                ProgressLabel.text = pair.Value.ToString("N0");
                break;
            }
            UpgradeSprite.DoColor();
            BackgroundSprite.DoColor();
            if (Icon != null)
            {
                Icon.DoColor();
            }
            IconContainer.GetComponent<UIWidget>().color = new Color(1, 1, 1, 1);
            // The locked label is recoloured black before being hidden, so a slot that unlocks no
            // longer carries the red from its locked state.
            LockedLabel.color = new Color(0, 0, 0, 1);
            TitleLabel.color = new Color(1, 1, 1, 1);
            CostTitleLabel.color = new Color(1, 1, 1, 1);


            CostIconContainer.SetActive(true);
            UpgradeButton.gameObject.SetActive(true);
            ProgressLabel.gameObject.SetActive(true);
            LockedLabel.gameObject.SetActive(false);
        }
        else
        {
            UpgradeSprite.Grayscale();
            BackgroundSprite.Grayscale();
            IconContainer.GetComponent<UIWidget>().color = new Color(1, 1, 1, 0.5f);
            if (Icon != null)
            {
                Icon.Grayscale();
            }
            CostIconContainer.SetActive(false);
            UpgradeButton.gameObject.SetActive(false);
            LevelLabel.text = string.Empty;
            ProgressLabel.gameObject.SetActive(false);
            LockedLabel.gameObject.SetActive(true);
            // Uses the stored SlotIndex with the same one-based key as Setup.
            LockedLabel.text = JB.Loc("trait_slot" + (SlotIndex + 1) + "_unlock");
            LockedLabel.color = new Color(1, 0, 0, 1);

            TitleLabel.color = new Color(1, 1, 1, 0.5f);
            CostTitleLabel.color = new Color(1, 1, 1, 0.5f);
        }
    }

    public void OnUpgradeTrait()
    {
        // Requires the hero to own the trait, because reading statsData.Traits for the stored id
        // throws otherwise. The upgrade button is hidden in the locked state.
        GameObject template = ServiceLocator.EntityTemplates.getEntityTemplateByName(EntityTemplateId);
        TraitComponent traitConfig = template.GetComponent<TraitComponent>();
        Dictionary<string, object> arguments = new Dictionary<string, object>();
        StatisticsData statsData = GameState.Player.Heroes[HeroId].Stats;
        string heroName = GameState.Player.Heroes[HeroId].GetNameLabel();
        arguments["HeroID"] = HeroId;
        arguments["Level"] = statsData.Traits[EntityTemplateId];

        EntityPersistentData person = GameState.Player.Heroes[HeroId];
        GameObject templateHero = ServiceLocator.EntityTemplates.getEntityTemplateByName(person.EntityTemplateId);
        StatisticsComponent statsComp = templateHero.GetComponent<StatisticsComponent>();
        int index = statsComp.GetEquipmentIndexForTrait(EntityTemplateId);
        // The trait may reach at most hero level minus the trait's base plus one. With Level 20
        // and a base of 10, a trait at 10 passes (11 < 11 is false), but a trait at 11 fails (11 <
        // 12). It then shows an error and consumes nothing.
        if (statsData.Level - MasterTuningComponent.Instance.TraitBases[index] + 1 < statsData.Traits[EntityTemplateId] + 1)
        {
            ServiceLocator.UIManager.ShowFlyupText(JB.LocWithParams("error_need_equal_hero_level_train", Hash.Create("characterName", heroName)), FlyupTextBehavior.ERROR, "FlyupText", 0f);
            return;
        }

        // Affordability is checked before Process, so nothing is consumed unless the whole cost
        // can be paid.
        bool canAfford = traitConfig.TraitRequirement.Check("LevelUp", null, arguments).Success;

        if (canAfford)
        {

            // Defensive power is sampled before the change so the gain can be measured afterwards.
            int power = GameState.Player.GetDefensivePower();
            traitConfig.TraitRequirement.Process("LevelUp", null, arguments);
            // The level rises only after Process has consumed the cost, and the updated stats are
            // then assigned back to the hero.
            statsData.Traits[EntityTemplateId] += 1;
            GameState.Player.Heroes[HeroId].Stats = statsData;
            ServiceLocator.SoundManager.PlayClip("GM_xp_collect_rewards_appear_01");
            if (UpgradeFx != null)
            {
                UpgradeFx.SetActive(true);
                UpgradeFx.GetComponent<ParticleSystem>().Play();
            }
            int levelUpTrait = statsData.Traits[EntityTemplateId];
            ServiceLocator.Stats.Count("hero", "trait_up", person.EntityTemplateId, levelUpTrait.ToString(), statsComp.Class, statsComp.Sex, EntityTemplateId);
            //track counter for story
            if (GameState.Player.GetCounterValue("leveled_up_trait") == 0)
            {
                // Only the first upgrade ever sets the counter; later upgrades leave it at its
                // current value.
                GameState.Player.SetCounterValue("leveled_up_trait", 1);
            }

            // The popup is synced and its trait stats pumped first. This slot then reruns Setup
            // with isUpgrade true, so the level label pulses.
            HeroDetailsPopup.Instance.SyncPopup();
            HeroDetailsPopup.Instance.PumpTraitStats(EntityTemplateId);
            Setup(SlotIndex, EntityTemplateId, HeroId, this.Parent, true);
            ServiceLocator.UIHookManager.PumpScriptedUI();

            // The transaction is queued after the local state has already changed.
            HeroTraitLevelUpTransaction tx = new HeroTraitLevelUpTransaction( HeroId, EntityTemplateId);
            tx.queue();
       
            int powerdelta = GameState.Player.GetDefensivePower() - power;
            // Only a positive gain is tracked: 1500 before and 1530 after records 30.
            if (powerdelta > 0)
            {
                ServiceLocator.EventManager.Track("e_resource_power", powerdelta, string.Empty);
            }
        }
        else
        {
            // When the cost cannot be paid, the missing-resource deltas go to the out-of-resource
            // UI. This component and the name of this method are passed with them.
            Dictionary<string, int> deltas = traitConfig.TraitRequirement.GetConsumeDeltas("LevelUp", arguments);

            ServiceLocator.UIManager.ShowOutOfResource(deltas, "trait_up", EntityTemplateId, this, "OnUpgradeTrait");
        }
    }

    public void ShowTooltip()
    {
        GameObject template = ServiceLocator.EntityTemplates.getEntityTemplateByName(EntityTemplateId);
        TraitComponent traitConfig = template.GetComponent<TraitComponent>();
        StatisticsData statsData = GameState.Player.Heroes[HeroId].Stats;

        // An unowned trait falls back to level 1, so a locked slot's description shows its level-1
        // amount.
        int level = statsData.Traits.ContainsKey(EntityTemplateId) ? statsData.Traits[EntityTemplateId] : 1;

        double trainingLevel = level;
        // The level is converted to a double before formatting, so level 3 fills "amount" with
        // "3".
        Tooltip.Show(JB.LocWithParams(EntityTemplateId + "_desc", "Traits", Hash.Create("amount", trainingLevel.ToString())), gameObject, -313);
    }
}
