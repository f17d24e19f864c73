/*
 * Shows a hero's evolution result. Init builds display stats for the current and the next evolve
 * level, fills two hero chiclets with the growth values of the old and new levels, and queues one
 * flyup for each base stat that rises. It also increments the evolve level on the hero's stats
 * between the two chiclet fills. Playback is then chained by callbacks: OnOpen slams in the second
 * chiclet, OnHeroSlam reveals the new star after a short delay, and OnStarSlam plays the particle
 * effect and starts the queued flyups.
 */
using System.Collections.Generic;
using UnityEngine;

public class EvolveSuccessPopup : PopupBehavior
{
    public UILabel TitleLabel;

    public HeroChiclet[] HeroChiclets;

    public GameObject StatsRoot;
    public GameObject FlyupRoot;
    public UILabel[] StrengthStats;
    public UILabel[] IntellectStats;
    public UILabel[] AgilityStats;

    public UIParticleSystem EvolveEffect;
    public GameObject Tooltip;
    public UILabel TooltipLabel;

    /// <summary>
    /// The star for the newly reached evolve level on the second chiclet. Init hides it and
    /// OnHeroSlam reveals it.
    /// </summary>
    protected GameObject star;

    /// <summary>
    /// Spaces the stat flyups 0.45 seconds apart. Init fills it, OnStarSlam starts it and Close
    /// destroys it.
    /// </summary>
    protected PumpQueue statsPump;
    protected bool isTooltipVisible;

    public EvolveSuccessPopup() { }

    public void Init(string heroEntityId)
    {
        EntityPersistentData heroData = GameState.Player.Heroes[heroEntityId];
        GameObject heroTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(heroData.EntityTemplateId);
        StatisticsComponent heroStatsComponent = heroTemplate.GetComponent<StatisticsComponent>();
        StatisticsData heroStats = heroData.Stats;

        // Both stat sets are built before the evolve level is incremented below. The second passes
        // the current hero level, derived from XP, and the evolve level plus one, so their
        // difference is the gain from this evolution.
        Dictionary<string, Dictionary<string, float>> statsBefore = heroStatsComponent.GetAllStatsForDisplay(heroStats);
        Dictionary<string, Dictionary<string, float>> statsAfter = heroStatsComponent.GetAllStatsForDisplay(
            heroStats, 
            ServiceLocator.GrowthCurveManager.GetCurrentHeroLevel((int) heroStats.XP), 
            ((int) heroStats.EvolveLevel) + 1);

        TitleLabel.text = JB.Loc("hero_evolved");
        TooltipLabel.text = JB.Loc("evolve_success_tooltip");

        // Read before the flyups are queued and again afterwards. Only a positive difference is
        // reported to the event manager.
        int defensivePowerBefore = GameState.Player.GetDefensivePower();

        // Column 0 is filled at the old evolve level and column 1 after the increment. setData
        // indexes growth data at level minus one, so the level must be at least 1 here.
        setData(0, heroData, heroStatsComponent);
        heroStats.EvolveLevel++;
        setData(1, heroData, heroStatsComponent);

        // Hidden so that OnOpen can reveal it with the slam animation.
        HeroChiclets[1].gameObject.SetActive(false);
        // The star index is the new level minus one. For example, evolving from 2 to 3 hides star
        // 2, the third star.
        star = HeroChiclets[1].EvolveStars[((int) heroStats.EvolveLevel) - 1].gameObject;
        star.SetActive(false);

        // Queue up the stats for layout
        statsPump = new PumpQueue();
        statsPump.Interval = 0.45f;
        foreach (KeyValuePair<string, Dictionary<string, float>> stat in statsBefore)
        {
            // Compares only the "base" entry of each stat. Every key of the before set is looked
            // up in the after set, so both must hold the same stats.
            float delta = statsAfter[stat.Key]["base"] - statsBefore[stat.Key]["base"];
            if (delta > 0)
            {
                // A fractional gain such as 1.5 uses the two-decimal "N2" format. A whole gain
                // uses plain "N". Gains of zero or less get no flyup.
                if ((delta % 1) > 0)
                {
                    AddStatFlyup("+" + delta.ToString("N2") + " " + StatisticsComponent.StatFriendlyName(stat.Key));
                }
                else
                {
                    AddStatFlyup("+" + delta.ToString("N") + " " + StatisticsComponent.StatFriendlyName(stat.Key));
                }
            }
        }

        int defensivePowerAfter = GameState.Player.GetDefensivePower();
        if (defensivePowerAfter - defensivePowerBefore > 0)
        {
            ServiceLocator.EventManager.Track("e_resource_power", defensivePowerAfter - defensivePowerBefore);
        }

        ServiceLocator.UIManager.OnPopupReady(this);
    }

    /// <summary>
    /// Fills one column of the popup, index 0 or 1. It takes the growth values from the template's
    /// per-evolve-level table at the hero's stored level minus one.
    /// </summary>
    protected void setData(int i, EntityPersistentData heroData, StatisticsComponent stats)
    {
        this.HeroChiclets[i].Init(heroData, true, false, true);
        AttributeEvolveLevel evolveStats = stats.AttributeEvolveLevels[((int) heroData.Stats.EvolveLevel) - 1];
        this.StrengthStats[i].text = evolveStats.StrengthGrowth.ToString("N");
        this.IntellectStats[i].text = evolveStats.IntellectGrowth.ToString("N");
        this.AgilityStats[i].text = evolveStats.AgilityGrowth.ToString("N");
    }

    public override void OnOpen()
    {
        this.HeroChiclets[1].gameObject.SetActive(true);
        // The completion callback is found by method name on this object, so renaming OnHeroSlam
        // breaks the chain.
        TweenUtil.Slam(this.HeroChiclets[1].gameObject, 2f, 0.15f, 0, this.gameObject, "OnHeroSlam");
    }

    public void ShowTooltip()
    {
        this.isTooltipVisible = true;
        TweenUtil.FadeIn(this.Tooltip, 0.25f);
    }

    public override void HideTooltips()
    {
        // The fade runs only when the tooltip is actually shown, so repeated hide calls do not
        // restart it.
        if (this.isTooltipVisible)
        {
            this.isTooltipVisible = false;
            TweenUtil.FadeOut(this.Tooltip, 0.25f);
        }
    }

    public void OnHeroSlam()
    {
        // Waits 0.1 seconds after the chiclet lands, then slams the star. Its completion calls
        // OnStarSlam by name.
        this.SetTimeout(0.1f,
            delegate () {
            this.star.SetActive(true);
            TweenUtil.Slam(this.star, 5f, 0.25f, 0, this.gameObject, "OnStarSlam");
            return;
        });
    }

    public void OnStarSlam()
    {
        this.EvolveEffect.Play();
        this.statsPump.Start();
    }

    protected void AddStatFlyup(string text)
    {
        this.statsPump.AddMiniFlyupText(text, this.FlyupRoot.gameObject);
    }

    public override void Close()
    {
        base.Close();
        // statsPump is only created in Init, so Close guards against it being missing.
        if (this.statsPump != null)
        {
            this.statsPump.Destroy();
        }
    }

}
