using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

/// Client-side logic for handling the Daily Bonus system.
/// Responsible for keeping track of the player's current bonus for each day.
public class DailyBonusManager
{
    /// The current calendar date.
    public DateTime Today;

    /// <summary>
    /// Reads the player's DailyBonusDate counter; zero when no player is loaded.
    /// </summary>
    public double StartOfDay
    {
        get
        {
            return GameState.Player != null ? GameState.Player.GetCounterValue("DailyBonusDate") : 0;
        }
    }

    /// <summary>
    /// Initialize the manager with today's date.
    /// The date may be in the future or past in case the player changes their system clock
    /// to cheat the bonus.
    /// </summary>
    public void Init(int day, int month, int year)
    {
        // Only the date is kept, at midnight UTC, so all lookups within one day resolve the same
        // month.
        Today = new DateTime(year, month, day, 0, 0, 0, DateTimeKind.Utc);
    }

    /// <summary>
    /// Returns a list of bonuses available for today based on the current date.
    /// </summary>
    public List<DailyBonusElement> GetDailyBonuses()
    {
        return GetDailyBonuses(Today);
    }

    /// <summary>
    /// Returns a list of bonuses available for next month based on the current date.
    /// </summary>
    public List<DailyBonusElement> GetNextDailyBonuses()
    {
        // AddMonths keeps the day where it can and clamps it, so 31 January becomes 28 or 29
        // February.
        return GetDailyBonuses(Today.AddMonths(1));
    }

    /// <summary>
    /// Returns the bonuses available every day in this month's DailyBonus config.
    /// Caller should check whether the player is allowed to view this bonus.
    /// </summary>
    public List<DailyBonusElement> GetDailyBonuses(DateTime dateTime)
    {
		// when the default bonus has completed, we switch to the formatted date
		string dailyBonusMonth = !HasCompletedDefaultBonuses() ? "Default" : dateTime.ToString("MMMM", CultureInfo.InvariantCulture);
		
        // Month names come from dateTime.ToString with the invariant culture, so they must match how
        // the component Month values are spelled; the first match is returned.
        List<GameObject> dailybonuses = ServiceLocator.EntityTemplates.Index.GetEntitiesByTag("dailybonus");
        foreach(GameObject dailybonus in dailybonuses) {
            var component  = dailybonus.GetComponent<DailyBonusComponent>();
            if (component != null && component.Month == dailyBonusMonth)
                {
                    return new List<DailyBonusElement>(component.Schedule);
                }
            }
        // only reached if the bonus isn't configured correctly.
        return new List<DailyBonusElement>();
    }

    /// <summary>
    /// Executes a transaction to claim a bonus and update the player's progress.
    /// </summary>
    public void ClaimDailyBonus(DailyBonusElement bonus)
    {
        // Hero rewards show a blank popup until the transaction callback replaces it with the
        // recruit popup.
        if(bonus.IsHero())
        {
            BlankPopup blankPopup = (BlankPopup)ServiceLocator.UIManager.QueuePopup<BlankPopup>("BlankPopup", true);
            blankPopup.Setup();

        }
		DailyBonusTransaction txn = new DailyBonusTransaction();
		txn.SuccessCallback = OnDailyBonusTransactionComplete;
        txn.queue();

        // Update the client copies of the counters used to determine daily bonus.
        // Note that we're updating the expected time of the next bonus (this gets delayed if the player skips days).
        double nextBonusTime = GameState.Player.GetCounterValue("daily_bonus_next_available");
        double gameTimeSec = ServiceLocator.time.gameTime / 1000;
        // The due time only advances when it has already passed, so claiming late moves the next
        // bonus from now.
        if (gameTimeSec >= nextBonusTime)
        {
            // We're already late on delivering a daily reward.
            // Don't allow the player to "save up" rewards for more days
            nextBonusTime = gameTimeSec + 86400;
            GameState.Player.SetCounterValue("daily_bonus_next_available", nextBonusTime);
        }

        // Advances the schedule position and clears the available flag on the client ahead of the
        // server response.
        GameState.Player.incrementCounter("daily_bonus_current_index");

        GameState.Player.SetCounterValue("daily_bonus_available", 0);

        // if the rewards schedule for the month does not include today, it's done
        if( ! HasCompletedDefaultBonuses()  && null == GetDailyBonuses() )
        {
            GameState.Player.SetCounterValue("daily_bonus_default_completed", 1);
        }

        // This resource was just added by the server for premium currency bonuses.
        if (bonus.IsPremium())
        {
            // Premium rewards are granted here to match what the server already added.
            GameState.Player.GrantResource(bonus.Key, bonus.Quantity);
        }
    }

    // bypass the generic success message
    protected void OnDailyBonusTransactionComplete ( BaseTransaction xact )
    {
        // Each HeroGrant item opens the recruit popup and closes whichever popup is current at
        // that moment.
        foreach( InboxItem item in xact.NewInboxItems )
        {
            if( item.MessageType == "HeroGrant" )
            {
                // found our notification that the bonus was handled.
                RecruitSuccessPopup popup = (RecruitSuccessPopup)ServiceLocator.UIManager.QueuePopup<RecruitSuccessPopup>("RecruitSuccessPopup", true);
                popup.SetupGrantClaim(item.Hero);
                ServiceLocator.UIManager.CurrentPopup.Close();
            }
        }
    }

    /// <summary>
    /// Returns true iff the user may see the daily bonus and this month's schedule has bonuses.
    /// </summary>
    public bool CanViewDailyBonus()
    {
        bool hasAnyBonusesLeft = GameState.Player.GetCounterValue("can_see_daily_bonus") > 0 && GetDailyBonuses().Count > 0;
        return hasAnyBonusesLeft;
    }

    /// <summary>
    /// Returns true iff the user should be prompted with the Daily Bonus screen.
    /// </summary>
    public bool IsDailyBonusAvailable()
    {
        bool isTimeForDailyBonus = GameState.Player.GetCounterValue("daily_bonus_available") > 0;
        return isTimeForDailyBonus;
    }

    /// <summary>
    /// Returns true iff the user has completed all the default events.
    /// </summary>
    public bool HasCompletedDefaultBonuses()
    {
        double hasCompletedDefaultBonuses = GameState.Player.GetCounterValue("daily_bonus_default_completed");
        return hasCompletedDefaultBonuses > 0;
    }

	/// Returns the active bonus cycle that the player is in for the daily bonus system.
	public int GetCurrentBonusIndex()
	{
		// The counter is stored as a double and truncated to an int.
		return (int)GameState.Player.GetCounterValue("daily_bonus_current_index");
	}
}
