/*
 * Shows one hero's healing progress in the hospital popup and hands rush and discharge actions
 * back to that popup. Init stores the hero and hospital ids and fills the static labels. After
 * that, the per-frame Update reads TimeLeft to drive the bar, the countdown and the gem price.
 * Remaining time is the hero's injury duration minus the seconds elapsed since the hero's hospital
 * bed entry. A missing bed entry, like expired time, counts as zero and makes Update ask the popup
 * to discharge the hero.
 */
using UnityEngine;

public class HospitalHealSlotItem : MonoBehaviour {
    public HeroChiclet HeroChiclet;
    public UILabel NameLabel;
    public UILabel ClassLabel;
    public UILabel TimerLabel;
    public UILabel RushLabel;
    public UIProgressBar TimerBar;

    protected string heroEntityId;
    protected string hospitalEntityId;
    protected HospitalPopup ParentPopup;

    public void Init(string heroId, string hospitalId, HospitalPopup parent)
    {
        heroEntityId = heroId;
        hospitalEntityId = hospitalId;
        ParentPopup = parent;
        // The hero id must be a key of the player's heroes, or this indexer throws before any
        // label is set.
        EntityPersistentData heroStats = GameState.Player.Heroes[heroId];

        NameLabel.text = heroStats.GetNameLabel();
        ClassLabel.text = heroStats.GetLevelLabel();

        setHeroChiclet();
        // Update runs once here so the bar and labels are filled before the first frame, and the
        // bar display can then be synced to that value.
        Update();

        TimerBar.SyncDisplayValue();        
    }

    public string HeroEntityId
    {
        get
        {
            return heroEntityId;
        }
    }

    /// <summary>
    /// Seconds of healing left, or 0 when no hero is set or the hero has no bed in this hospital.
    /// </summary>
    public double TimeLeft
    {
        get
        {
            if (!string.IsNullOrEmpty(heroEntityId))
            {
                StatisticsData s = GameState.Player.Heroes[heroEntityId].Stats;
                HospitalData h = GameState.Map.Fixtures[hospitalEntityId].Hospital;

                if (h.HospitalBeds.ContainsKey(heroEntityId))
                {
                    // The bed value is compared with server time converted to seconds. For
                    // example, with a duration of 600, a server time of 1,000,000 ms (1000 s) and
                    // a bed value of 700, the elapsed time is 300 and the result is 300; a
                    // negative result means healing has finished.
                    double timeLeft = s.InjuryDuration - ((ServiceLocator.time.projectedServerTimeInMilliseconds / 1000d) - h.HospitalBeds[heroEntityId]);
                    return timeLeft;
                }
            }

            return 0;       
        }
    }

    protected void setHeroChiclet()
    {
        this.HeroChiclet.Init(GameState.Player.Heroes[heroEntityId], true, false, true);
    }

    /// <summary>
    /// Unity calls this every frame. It is also called directly from Init.
    /// </summary>
    public void Update()
    {
        if (!string.IsNullOrEmpty(heroEntityId))
        {
            double timeLeft = TimeLeft;

            if (timeLeft > 0)
            {
                // We have time left on heal, update the timer bar
                StatisticsData s = GameState.Player.Heroes[heroEntityId].Stats;
                // The bar fills as healing proceeds: 300 left of 600 gives 0.5.
                TimerBar.value = 1f - (float)timeLeft / (float)s.InjuryDuration;

                TimerLabel.text = Util.FormatTime(timeLeft, true, false);
                // The gem price is quoted for the whole seconds left, truncated by the int cast.
                RushLabel.text = JB.LocWithParams("heal_now_label", Hash.Create(new object[] { "quantity", ServiceLocator.PremiumCurrencyManager.GetGemCostForResource("e_resource_time_seconds", (int)timeLeft, false, false).ToString("N0") }));
            }
            else
            {
                // Completed rush via regular time

                // Force the hospital to cure this hero
                ParentPopup.OnForceDischargeHero(heroEntityId);
            }
        }
    }

    public void OnRush()
    {
        ParentPopup.OnRushHero(heroEntityId);
    }
}
