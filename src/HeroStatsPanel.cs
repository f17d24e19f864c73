/*
 * Shows a hero's class description and seventeen stat rows. Setup gets display values from
 * StatisticsComponent.GetAllStatsForDisplay and writes each one into a fixed label slot. A row is
 * written directly, or through a PumpQueue that pulses changed values one after another. Each
 * Setup stops the previous queue before creating a new one, so two queues never drive the same
 * labels. StatTitleLabels and StatLabels need at least seventeen entries, indexed 0 to 16 in the
 * order Setup uses.
 */
using UnityEngine;
using System.Collections.Generic;

public class HeroStatsPanel : MonoBehaviour
{

	public UILabel HeaderLabel;
	public UILabel[] StatTitleLabels;
	public UILabel[] StatLabels;

    protected PumpQueue pump;

    public void Setup(string entityTemplateId, StatisticsData statsData, StatisticsComponent statsConfig, bool instant=true)
    {
        HeaderLabel.text = JB.Loc(entityTemplateId + "_classdesc", "Classes");
        int xp = (int)statsData.XP;
        int level = ServiceLocator.GrowthCurveManager.GetCurrentHeroLevel(xp);
        // EvolveLevel is 1-based: level 1 reads entry 0, and a value of 0 would index -1 and
        // throw.
        AttributeEvolveLevel evolveLevel = statsConfig.AttributeEvolveLevels[(int)statsData.EvolveLevel-1]; 
        // The outer key is the stat name and the inner key is the value kind; only "base" is
        // shown.
        Dictionary<string, Dictionary<string, float>> stats = statsConfig.GetAllStatsForDisplay(statsData);

        if(pump != null)
        {
            pump.Stop();
        }
        pump = new PumpQueue();
        pump.Interval = 0.2f; // The amount of time from when one stat ends and the next stat starts animating
        // Growth stats use "N" and keep two decimals, so 1.5 shows as "1.50". The remaining stats
        // use "N0" and are rounded to whole numbers, so 1234.6 shows as "1,235" under a culture
        // that uses commas.
        SetStat(0, JB.Loc("stat_strength_growth"), stats["StrengthGrowth"]["base"].ToString("N"), instant);
        SetStat(1, JB.Loc("stat_agility_growth"), stats["AgilityGrowth"]["base"].ToString("N"), instant);
        SetStat(2, JB.Loc("stat_intellect_growth"), stats["IntellectGrowth"]["base"].ToString("N"), instant);
        SetStat(3, JB.Loc("stat_strength"), stats["Strength"]["base"].ToString("N0"), instant);
        SetStat(4, JB.Loc("stat_agility"), stats["Agility"]["base"].ToString("N0"), instant);
        SetStat(5, JB.Loc("stat_intellect"), stats["Intellect"]["base"].ToString("N0"), instant);
        SetStat(6, JB.Loc("stat_physical_attack"), stats["PhysicalAttack"]["base"].ToString("N0"), instant); 
        SetStat(7, JB.Loc("stat_armor"), stats["Armor"]["base"].ToString("N0"), instant);
        SetStat(8, JB.Loc("stat_magic_power"), stats["MagicPower"]["base"].ToString("N0"), instant);
        SetStat(9, JB.Loc("stat_magic_resist"), stats["MagicResistance"]["base"].ToString("N0"), instant);
        SetStat(10, JB.Loc("stat_maxhp"), stats["MaxHitPoints"]["base"].ToString("N0"), instant);
        SetStat(11, JB.Loc("stat_life_steal"), stats["LifeSteal"]["base"].ToString("N0"), instant);
        SetStat(12, JB.Loc("stat_healing_power"), stats["HealingPower"]["base"].ToString("N0"), instant);
        SetStat(13, JB.Loc("stat_critical_strike"), stats["CriticalStrike"]["base"].ToString("N0"), instant);
        SetStat(14, JB.Loc("stat_dodge"), stats["Dodge"]["base"].ToString("N0"), instant);
        SetStat(15, JB.Loc("stat_armor_penetration"), stats["ArmorPenetration"]["base"].ToString("N0"), instant);
        SetStat(16, JB.Loc("stat_spell_penetration"), stats["SpellPenetration"]["base"].ToString("N0"), instant);

        // Starts the queue only after every pulse has been added, so they play in row order.
        pump.Start();
    }

    // If instant is true, the stat will transition instantly rather than being animated
    public void SetStat(int i, string name, string value, bool instant = false)
    {
        // Row i pairs StatTitleLabels[i] with StatLabels[i]. The animated path needs the queue
        // that Setup creates, so SetStat called before any Setup must pass instant as true or run
        // on an inactive panel.
        UILabel nameLabel = StatTitleLabels[i];
        UILabel valueLabel = StatLabels[i];

        // If the stat is actually changing, animate it
        if(gameObject.activeSelf && valueLabel.text != value && !instant)
        {
            // The label text is not set here. The new value and name are handed to the queue,
            // value first and then name.
            pump.AddPulse(valueLabel.gameObject, 1.2f, 0.15f, value);
            pump.AddPulse(nameLabel.gameObject, 1.2f, 0.15f, name);
        }
        else // The panel is not active or instant=true - just set the stat
        {
            valueLabel.text = value;
            // Resets any scale left by an earlier pulse, so a row does not stay enlarged after its
            // queue was stopped.
            valueLabel.gameObject.transform.localScale = Vector3.one;
            nameLabel.text = name;
            nameLabel.gameObject.transform.localScale = Vector3.one;
        }
    }
}
