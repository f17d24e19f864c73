/*
 * Builds and runs the daily bonus popup from a list of bonus entries and the index of today's
 * entry taken from the daily bonus manager. Setup first chooses between default (weekly-cycle)
 * text and monthly text, then fills the featured bonus panel and the grid of all entries, and only
 * then reports the popup as ready. While today's bonus is still locked, Update counts down to the
 * next claim time and unlocks the Collect button when it is reached. The claim itself, its stats
 * and its flyup happen in Cleanup, so Collect only has to close the popup.
 */
using System.Collections.Generic;
using UnityEngine;

public class DailyBonusPopup : PopupBehavior
{
    public UILabel Title;
    public UILabel Info;

    public GameObject BonusBannerRoot;
    public UILabel BonusBannerLabel;

    public GameObject BonusIconRoot;
    public UILabel BonusTitle;

    public UIButton CollectButton;
    public UILabel CollectButtonLabel;

    public UIGrid Grid;
    public UILabel TimerText;

    /// <summary>
    /// Entries shown in the grid; the index into it also decides which entry is featured and
    /// whether the cycle is done.
    /// </summary>
    protected List<DailyBonusElement> Bonuses;
    /// <summary>
    /// Featured entry: today's bonus, or entry 6 of next month's list in preview mode, or null once
    /// the default bonuses are done.
    /// </summary>
    protected DailyBonusElement CurrentBonus;
    protected int CurrentBonusIndex;
    /// <summary>
    /// Set nowhere in this class.
    /// </summary>
    protected bool SentToInbox;
    /// <summary>
    /// True when the manager reports a bonus available and entries remain; Update can also switch
    /// it on later, and Cleanup claims whenever it is true.
    /// </summary>
    protected bool CanClaim;
    protected bool HasCompleted;
    /// <summary>
    /// Guards against a second Collect tap closing twice.
    /// </summary>
    protected bool DidClaim;
    /// <summary>
    /// Set only for a completed month, where the featured slot shows next month's prize instead of
    /// a claimable one.
    /// </summary>
    protected bool ShowPreview;

    public void Setup(List<DailyBonusElement> bonuses)
    {
        Bonuses = bonuses;
        // An index equal to or past the list length means every entry has been handed out.
        CurrentBonusIndex = ServiceLocator.DailyBonusManager.GetCurrentBonusIndex();
        HasCompleted = CurrentBonusIndex >= Bonuses.Count;
        CurrentBonus = (!HasCompleted) ? bonuses[CurrentBonusIndex] : null;
        CanClaim = (ServiceLocator.DailyBonusManager.IsDailyBonusAvailable() && !HasCompleted);
        DidClaim = false;
        ShowPreview = false;

        if (!ServiceLocator.DailyBonusManager.HasCompletedDefaultBonuses())
        {
            // Default bonuses
            Title.text = JB.Loc("daily_bonus_title");

            if (!HasCompleted)
            {
                if (CurrentBonusIndex < Bonuses.Count - 1)
                {
                    // Compute days until reset
                    int numDaysIn = CurrentBonusIndex + 1;
                    // Counts the days left to the next seventh entry: at index 2 (day 3), 3 % 7 =
                    // 3, so 4 days, naming bonuses[6]; at index 6 (day 7), 7 % 7 = 0, giving a
                    // full 7 and naming bonuses[13].
                    int daysUntilReset = 7 - (numDaysIn % 7);
                    string bonusName = GetBonusName(bonuses[CurrentBonusIndex + daysUntilReset]);
                    if (!CanClaim)
                    {
                        // The unlock item is still looked up with the unincremented count. Only
                        // the displayed number gets one more day when today's bonus can't be
                        // claimed.
                        daysUntilReset++;
                    }

                    if (daysUntilReset == 1)
                    {
                        Info.text = JB.LocWithParams("daily_bonus_unlock_singular", Hash.Create("item", bonusName));
                    }
                    else
                    {
                        Info.text = JB.LocWithParams("daily_bonus_unlock_plural", Hash.Create("item", bonusName, "days", daysUntilReset.ToString("N0")));
                    }
                }
                else
                {
                    // Reached on the last entry of the list, where no later bonus is left to
                    // announce.
                    Info.text = JB.Loc("daily_bonus_congrats");
                }
            }
            else
            {
                Info.text = JB.Loc("daily_bonus_default_completed_info");
            }
        }
        else
        {
            // Monthly bonuses
            double timeUntilReset = GameState.Player.GetCounterValue("daily_bonus_next_reset") - ((double)(ServiceLocator.time.gameTime) / 1000d);

            if (!HasCompleted)
            {
                Title.text = JB.LocWithParams("daily_bonus_monthly_title", Hash.Create("month", JB.Loc("month_" + ServiceLocator.DailyBonusManager.Today.Month)));

                if (timeUntilReset > 0)
                {
                    // Truncates to whole days: 1.9 days shows the singular text, and 0.5 days
                    // shows the plural text with "0".
                    int daysUntilReset = (int)(timeUntilReset / 86400d);
                    if (daysUntilReset == 1)
                    {
                        Info.text = JB.Loc("daily_bonus_prize_reset_singular");
                    }
                    else
                    {
                        Info.text = JB.LocWithParams("daily_bonus_prize_reset_plural", Hash.Create("days", daysUntilReset.ToString("N0")));
                    }
                }
                else
                {
                    // The server should have done its job, but the client seems to have a different date.
                    Info.text = JB.Loc("daily_bonus_come_back_soon");
                }
            }
            else
            {
                // Completed month
                Title.text = JB.LocWithParams("daily_bonus_month_completed_title", Hash.Create("month", JB.Loc("month_" + ServiceLocator.DailyBonusManager.Today.Month)));
                Info.text = JB.Loc("daily_bonus_month_completed_info");

                // Show next month's bonus for preview.
                List<DailyBonusElement> nextBonuses = ServiceLocator.DailyBonusManager.GetNextDailyBonuses();
                // Preview always takes the entry at index 6 of next month's list, so that list
                // needs at least seven entries.
                CurrentBonus = nextBonuses[6];
                ShowPreview = true;
            }
        }

        SetupCurrentBonus();
        SetupGrid();
        ServiceLocator.UIManager.OnPopupReady(this);
    }

    public void SetupCurrentBonus()
    {
        // Null only when the default bonuses are completed; then the banner, timer and title are
        // hidden and no icon is built.
        if (CurrentBonus != null)
        {
            if (ShowPreview)
            {
                BonusBannerRoot.SetActive(false);
                TimerText.color = Color.white;
                TimerText.text = JB.Loc("daily_bonus_next_month_preview");
                // In preview the button reads "ok" and stays enabled; OnCollect closes because
                // HasCompleted is true.
                CollectButtonLabel.text = JB.Loc("ok_label");
                CollectButton.isEnabled = true;
                BonusTitle.text = string.Empty;
            }
            else
            {
                int numDaysIn = CurrentBonusIndex + 1;
                BonusBannerLabel.text = JB.LocWithParams("daily_bonus_current_banner", Hash.Create("day", numDaysIn.ToString("N0")));
                CollectButtonLabel.text = JB.Loc("button_label_collect");
                // Locked until claimable; Update enables it once the countdown reaches zero.
                CollectButton.isEnabled = CanClaim;
                TimerText.text = string.Empty; // updates in Update()
                BonusTitle.text = GetBonusName(CurrentBonus);
            }

            // Looked up for both branches but read only for non-hero bonuses.
            GameObject template = ServiceLocator.EntityTemplates.getEntityTemplateByName(CurrentBonus.Key, false);
            if (CurrentBonus.IsHero())
            {
                GameObject prefab = ServiceLocator.ResourceCache.FetchPrefabFromDisk("HeroChiclet");
                HeroChiclet chiclet = prefab.GetComponent<HeroChiclet>();
                // The last flag is off in preview, so next month's hero chiclet is built with that
                // option disabled.
                chiclet.InitWithTemplate(CurrentBonus.Key, false, false, !ShowPreview);
                chiclet.SetEvolveStars(CurrentBonus.Params.EvolveLevel);
                chiclet.SetBorder(CurrentBonus.Params.EquipmentLevel);
                BonusIconRoot.AddChild(prefab);
                prefab.transform.localPosition = Vector3.zero;
                prefab.transform.localScale = Vector3.one;
                // One above the icon root's widget depth so the chiclet draws over it.
                chiclet.UpdateDepth(BonusIconRoot.GetComponent<UIWidget>().depth + 1);
            }
            else
            {
                AssetComponent asset = template.GetComponent<AssetComponent>();
                if (asset != null)
                {
                    // The framed icon loads asynchronously, and the callback parents and sizes it.
                    // Template lacking an AssetComponent shows no icon.
                    ServiceLocator.ResourceCache.Create(asset.FramedIcon, BonusIconRoot, (GameObject go) =>
                    {
                        BonusIconRoot.AddChild(go);
                        go.transform.localPosition = Vector3.zero;
                        go.transform.localScale = Vector3.one;
                        go.GetComponent<UIWidget>().depth = BonusIconRoot.GetComponent<UIWidget>().depth + 1;
                    }, false);
                }
            }
        }
        else
        {
            BonusBannerRoot.SetActive(false);
            TimerText.gameObject.SetActive(false);
            BonusTitle.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Builds the display name: heroes read as a localized "level + class" label from
    /// StartingLevel, and resources read as their localized name.
    /// </summary>
    public string GetBonusName(DailyBonusElement bonus)
    {
        if (bonus.IsHero())
        {
            string level = bonus.Params.StartingLevel.ToString("N0");
            string heroClass = JB.Loc(bonus.Key, "Classes");
            return JB.LocWithParams("level_class_label", Hash.Create("level", level, "class", heroClass));
        }
        else
        {
            string name = JB.Loc(bonus.Key, "Resources");
            // A quantity of 1 or less is omitted; N0 adds group separators, so 1500 becomes 1,500
            // in an English culture.
            if (bonus.Quantity > 1d)
            {
                name = name + " " + bonus.Quantity.ToString("N0");
            }
            return name;
        }
    }

    /// <summary>
    /// Adds one DailyBonusItem prefab per entry. Earlier entries are Claimed, later ones
    /// NotClaimed, and today's is Current only while claimable.
    /// </summary>
    public void SetupGrid()
    {
        for (int i = 0; i < Bonuses.Count; i++)
        {
            GameObject go = ServiceLocator.ResourceCache.FetchPrefabFromDisk("DailyBonusItem");
            DailyBonusItem item = go.GetComponent<DailyBonusItem>();
            DailyBonusItem.DailyBonusItemState state = DailyBonusItem.DailyBonusItemState.NotClaimed;
            if (i < CurrentBonusIndex)
            {
                state = DailyBonusItem.DailyBonusItemState.Claimed;
            }
            else if (i == CurrentBonusIndex)
            {
                state = (CanClaim) ? DailyBonusItem.DailyBonusItemState.Current : DailyBonusItem.DailyBonusItemState.Claimed;
            }
            item.Setup(i, Bonuses[i], state);
            Grid.AddChild(item.transform);
            item.transform.localScale = Vector3.one;
        }
        // Repositions once after all children are added so the grid lays them out together.
        Grid.Reposition();
    }

    private void Update()
    {
        // Runs only while today's entry is waiting and the cycle isn't done, so a claimable or
        // completed popup skips the counter read.
        if (!CanClaim && !HasCompleted)
        {
            double timeUntilAvailable = GameState.Player.GetCounterValue("daily_bonus_next_available") - ((double)(ServiceLocator.time.gameTime) / 1000d);
            
            if (timeUntilAvailable > 0d)
            {
                TimerText.text = JB.LocWithParams("shop_available_item", Hash.Create("time", Util.FormatTime(timeUntilAvailable, true, false)));
            }
            else
            {
                // Once the next-available time passes, the popup unlocks in place without
                // rebuilding the grid item states.
                TimerText.text = string.Empty;
                CanClaim = true;
                CollectButton.isEnabled = true;
            }
        }
    }

    public void OnCollect()
    {
        // A completed cycle, including the monthly preview, just closes.
        if (HasCompleted)
        {
            Close();
        }
        else
        {
            if (CanClaim)
            {
                if (!DidClaim)
                {
                    // Only the first tap closes; the bonus is granted in Cleanup, not here.
                    DidClaim = true;  // for multitouch
                    Close();
                }
            }
            else
            {
                ServiceLocator.UIManager.ShowFlyupText(JB.Loc("daily_bonus_not_available"), FlyupTextBehavior.ERROR, "FlyupText", 0f);
            }
        }
    }

    /// <summary>
    /// Any teardown while CanClaim is true grants the bonus, whether or not Collect was pressed.
    /// </summary>
    public override void Cleanup()
    {
        if (CanClaim)
        {
            int numDaysIn = CurrentBonusIndex + 1;
            // Stats use keys such as "default_day3". Monthly claims are counted only on the last
            // entry, as the lowercased current month name plus the day, for example "march_day28"
            // in an English culture.
            if (!ServiceLocator.DailyBonusManager.HasCompletedDefaultBonuses())
            {
                ServiceLocator.Stats.Count("daily_bonus", "claimed", "default_day" + numDaysIn);
            }
            else if (CurrentBonusIndex == Bonuses.Count - 1)
            {
                ServiceLocator.Stats.Count("daily_bonus", "claimed", ServiceLocator.DailyBonusManager.Today.ToString("MMMM").ToLower() + "_day" + numDaysIn);
            }

            // The HUD stays paused across the claim and resumes after 0.15 s along with the flyup
            // and a HUD sync.
            ServiceLocator.UIManager.TownHUD.Pause();
            ServiceLocator.DailyBonusManager.ClaimDailyBonus(CurrentBonus);

            ServiceLocator.CoroutineEngine.SetTimeout(0.15f, () =>
            {
                ShowFlyup();
                ServiceLocator.UIManager.TownHUD.Resume();
                ServiceLocator.UIManager.TownHUD.SyncHUD(false);
            });
        }

        base.Cleanup();
    }

    /// <summary>
    /// Hero rewards get no flyup. Premium resources animate as a resource flyup, and others show an
    /// "inbox_defer" text flyup with the amount cast to int and a collect sound.
    /// </summary>
    public void ShowFlyup()
    {
        if (CurrentBonus.IsHero())
        {
        }
        else
        {
            if (CurrentBonus.IsPremium())
            {
                ServiceLocator.UIManager.ShowResourceFlyup(CurrentBonus.Key, CurrentBonus.Quantity, 0f);
            }
            else
            {
                string bonusInfo = JB.LocWithParams("inbox_defer", Hash.Create("item", GameObjectExtensions.FormatResourceAmount(CurrentBonus.Key, (int)CurrentBonus.Quantity)));
                ServiceLocator.UIManager.ShowFlyupText(bonusInfo, FlyupTextBehavior.DEFAULT, "FlyupText", 0f);
                ServiceLocator.SoundManager.PlayClip("GM_collect_generic_item_01");
            }
        }
    }
}
