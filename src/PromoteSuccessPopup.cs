/*
 * Applies a hero promotion and shows the hero before and after it. Init first fills slot 0 from
 * the unpromoted data. It then folds the hero's current gear bonuses into permanent stat bonuses,
 * raises the equipment level, unlocks any trait for the new level, clears equipment and grants a
 * material refund, and fills slot 1 from the result. Opening the popup fades in and slams the new
 * border. The slam callback plays the effect and starts the queued stat flyups. Close disposes of
 * that flyup queue.
 */
using UnityEngine;
using System.Collections.Generic;

public class PromoteSuccessPopup : PopupBehavior
{
    public UILabel TitleLabel;
    public HeroChiclet[] HeroChiclets;
    public UISprite NewHeroBorder;
    public UIParticleSystem PromoteEffect;

    public GameObject StatsRoot;
    public UILabel[] MaxHpStats;
    public UILabel[] PowerStats;

    public GameObject TraitRoot;
    public GameObject FlyupRoot;
    public UILabel TraitTitle;
    public UILabel TraitName;
    public UILabel TraitDescription;
    public UISprite TraitSprite;

    public GameObject RefundedEnchantmentMaterialRoot;
    public UILabel RefundedEnchantmentMaterialLabel;

    protected PumpQueue statsPump;

    public void Init(string heroEntityId)
    {
        // Bump hero state.
        EntityPersistentData heroData = GameState.Player.Heroes[heroEntityId];
        GameObject heroTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(heroData.EntityTemplateId, false);
        StatisticsComponent heroStats = heroTemplate.GetComponent<StatisticsComponent>();

        TitleLabel.text = JB.Loc("hero_promoted");
        // Power is read before any mutation so the gain can be tracked at the end.
        int oldPower = GameState.Player.GetDefensivePower();
        setData(0, heroData, heroStats);

        // Every key read below must exist in this dictionary, or the indexer throws partway
        // through the promotion.
        Dictionary<string, float> oldGearStats = heroStats.GetGearAttributesForDisplay(heroData.Stats);
        heroData.Stats.StrengthBonus += oldGearStats["Strength"];
        heroData.Stats.AgilityBonus += oldGearStats["Agility"];
        heroData.Stats.IntellectBonus += oldGearStats["Intellect"];
        heroData.Stats.PhysicalAttackBonus += oldGearStats["PhysicalAttack"];
        heroData.Stats.ArmorBonus += oldGearStats["Armor"];
        heroData.Stats.MagicPowerBonus += oldGearStats["MagicPower"];
        heroData.Stats.MagicResistanceBonus += oldGearStats["MagicResistance"];
        heroData.Stats.HitPointsBonus += oldGearStats["MaxHitPoints"];
        heroData.Stats.LifeStealBonus += oldGearStats["LifeSteal"];
        heroData.Stats.HealingPowerBonus += oldGearStats["HealingPower"];
        heroData.Stats.DodgeBonus += oldGearStats["Dodge"];
        heroData.Stats.ArmorPenetrationBonus += oldGearStats["ArmorPenetration"];
        heroData.Stats.SpellPenetrationBonus += oldGearStats["SpellPenetration"];

        // The new level indexes EquipmentLevels, so the template must have an entry for it.
        heroData.Stats.EquipmentLevel++;

        string traitName = heroStats.EquipmentLevels[(int)heroData.Stats.EquipmentLevel].TraitUnlock;
        if (!string.IsNullOrEmpty(traitName))
        {
            heroData.Stats.Traits[traitName] = heroStats.GetEquipmentLevelForTrait(traitName);
        }

        // Equipment is cleared only after its gear bonuses have been moved into the permanent
        // bonus fields above.
        heroData.Stats.ResetEquipment();

        double refund = ServiceLocator.EnchantmentManager.GrantEnchantmentMaterialForPromotion(heroData.Stats);

        if (refund > 0)
        {
            RefundedEnchantmentMaterialLabel.text = JB.LocWithParams("enchantment_promote_refund", Hash.Create(new object[] { "refundAmount", refund.ToString("N0") }));
            RefundedEnchantmentMaterialRoot.SetActive(true);
        }
        else
        {
            RefundedEnchantmentMaterialRoot.SetActive(false);
        }

        setData(1, heroData, heroStats);

        // The chiclet still shows the previous level's border. The new level's border is kept
        // hidden until OnOpen slams it in over the chiclet.
        HeroChiclets[1].SetBorder((int)heroData.Stats.EquipmentLevel - 1);
        NewHeroBorder.spriteName = HeroChiclet.GetBorderSpriteName((int)heroData.Stats.EquipmentLevel);
        NewHeroBorder.gameObject.SetActive(false);

        if (!string.IsNullOrEmpty(traitName))
        {
            // Setup trait graphics.
            TraitTitle.text = JB.Loc("trait_unlocked");
            TraitName.text = JB.Loc(traitName, "Traits");
            TraitDescription.text = JB.Loc(traitName + "_desc", "Traits");
            GameObject traitTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(traitName, false);
            // The icon is created asynchronously and parented under the trait sprite when it
            // arrives.
            ServiceLocator.ResourceCache.Create(traitTemplate.GetComponent<AssetComponent>().Icon, gameObject, delegate(GameObject go) {
                TraitSprite.gameObject.AddChild(go);
                go.transform.localPosition = Vector3.zero;
                go.transform.localScale = Vector3.one;
            }, false
            );
        }
        else
        {
            // No trait unlock this time. 
            TraitRoot.SetActive(false);
        }

        // Set up flyup stat text.
        statsPump = new PumpQueue();
        // Flyups queued below appear one at a time, 0.45 seconds apart, once Start is called in
        // OnSlam.
        statsPump.Interval = 0.45f;

        foreach (KeyValuePair<string, float> e in oldGearStats)
        {
            if (e.Value > 0)
            {
                // For example, a Strength value of 30 produces "+30 " followed by the stat's
                // friendly name. Zero and negative values are skipped.
                AddStatFlyup("+" + e.Value + " " +  StatisticsComponent.StatFriendlyName(e.Key));
            }
        }

        int newPower = GameState.Player.GetDefensivePower();

        if (newPower - oldPower > 0)
        {
            // Only a positive change in defensive power is tracked.
            ServiceLocator.EventManager.Track("e_resource_power", newPower - oldPower, string.Empty);
        }

        ServiceLocator.UIManager.OnPopupReady(this);
    }

    public override void OnOpen()
    {
        NewHeroBorder.gameObject.SetActive(true);
        TweenUtil.FadeIn(NewHeroBorder.gameObject, 0.15f);
        // The slam tween is given this object and "OnSlam" as its completion callback, so the
        // flyups start only after the slam.
        TweenUtil.Slam(NewHeroBorder.gameObject, 2f, 0.25f, 0f, gameObject, "OnSlam");
    }

    public void OnSlam()
    {
        // The chiclet's own border is hidden because the slammed NewHeroBorder now shows the new
        // level.
        HeroChiclets[1].Border.gameObject.SetActive(false);
        PromoteEffect.Play();
        TweenUtil.Pulse(HeroChiclets[1].gameObject, 1.2f, 0.15f);
        statsPump.Start();
    }

    protected void AddStatFlyup(string text)
    {
        statsPump.AddMiniFlyupText(text, FlyupRoot.gameObject, Vector3.zero, new Color(), 30f, 1f);
    }

    public override void Close()
    {
        base.Close();
        // statsPump is null when Init never ran.
        if (statsPump != null)
        {
            statsPump.Destroy();
        }
    }

    /// <summary>
    /// Fills before/after slot i. For slot 0, it removes current gear contributions so the values
    /// shown are those without gear.
    /// </summary>
    protected void setData(int i, EntityPersistentData heroData, StatisticsComponent stats)
    {
        HeroChiclets[i].Init(heroData, false, false, true);

        string[] hpStats = new string[] {
                "MaxHitPoints",
            };

        Dictionary<string, Dictionary<string, float>> allStats = stats.GetAllStatsForDisplay(heroData.Stats);
        Dictionary<string, float> gearStats = stats.GetGearAttributesForDisplay(heroData.Stats);

        float newHpStat = allStats["MaxHitPoints"]["base"];
        if (i == 0)
        {
            // Ignore passives on traits.
            newHpStat -= gearStats["MaxHitPoints"];
        }
        MaxHpStats[i].text = newHpStat.ToString("N0");

        double newPower = stats.GetPower(heroData);
        if (i == 0)
        {
            MasterTuningComponent mtc = ServiceLocator.EntityTemplates.getEntityTemplateByName("e_master_tuning", false).GetComponent<MasterTuningComponent>();
            // Power is reduced by the gear's primary attributes scaled by the tuning modifier.
            // Strength 30, Agility 10 and Intellect 20 with POWERMod 4 lower power by 15.
            newPower -= (gearStats["Strength"] + gearStats["Agility"] + gearStats["Intellect"]) / mtc.POWERMod;
        }

        PowerStats[i].text = newPower.ToString("N0");
    }
}
