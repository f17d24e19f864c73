/*
 * Works out which messages of the day are live at the current game time, using "motd"-tagged
 * entity templates. CheckForNewMOTDs only counts them, storing how many would auto-pop and how
 * many are unseen in GameState. GetAllDailyMessages returns the live messages themselves, ordered
 * by CompareEntriesByTime. Both treat a message as live only strictly between its StartTime and
 * EndTime, in seconds.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MOTDManager {

    public MOTDManager() { }

    public void CheckForNewMOTDs() {
        //findl all the MOTDs that match the current time
        List<DailyMessageComponent> motds = new List<DailyMessageComponent>();
        //pull all the MOTDs per player and global timestamp
        List<GameObject> motdGos = ServiceLocator.EntityTemplates.Index.GetEntitiesByTag("motd");
        double lastSeenMOTDTime = 0;
        // gameTime is divided by 1000 to compare in seconds; a message starting or ending exactly
        // at the current second is not counted.
        double currentTime = ServiceLocator.time.gameTime/1000.0;
        double startTime = 0;
        int autoPopCount = 0;
        int unseenCount = 0;

        foreach (GameObject dailyMessageEntry in motdGos) {
            DailyMessageComponent dm = dailyMessageEntry.GetComponent<DailyMessageComponent>();
            if (dm != null) {
                if (dm.StartTime < currentTime && dm.EndTime > currentTime) {
                    if (dm.ShouldAutoPop()) {
                        autoPopCount++;
                    }
                    if (!dm.HasSeen()) {
                        unseenCount++;
                    }
                }
            }
        }

        GameState.NumberOfAutoPopMOTDs = autoPopCount;
        GameState.NumberOfUnseenMOTDs = unseenCount;
    }

    /// <summary>
    /// Orders higher Priority first, then later StartTime first. For equal priorities with starts
    /// 100 and 200, the 200 message sorts ahead. Start times are rounded to int before comparing,
    /// so starts within the same rounded second compare equal.
    /// </summary>
    public static int CompareEntriesByTime(DailyMessageComponent a, DailyMessageComponent b) {
        if (a.Priority != b.Priority) {
            int aP = a.Priority;
            int bP = b.Priority;
            if (aP > bP) {
                return -1;
            } else if (bP > aP) {
                return 1;
            }
        }

        int aTime = Convert.ToInt32(a.StartTime);
        int bTime = Convert.ToInt32(b.StartTime);

        if (aTime > bTime) {
            return -1;
        } else if (bTime > aTime) {
            return 1;
        } 
        return 0;
    }

    public void RecordImpression(DailyMessageComponent dmc, bool forced) {
    }

    public List<DailyMessageComponent> GetAllDailyMessages() {
        //return sorted, relevant DMs for that player at this time
        List<DailyMessageComponent> altruistEntries = new List<DailyMessageComponent>();

        //don't show or autopop dailies until FTUE is done
        if (!GameState.Player.HasCompletedFTUE) {
            // Before the first-time user experience is complete, an empty list is returned, so
            // nothing is shown or auto-popped.
            return altruistEntries;
        }
        string lastSeenMOTDTime = ServiceLocator.persistence.getProperty("last_motd_message_seen");
        double lastSeenMOTDTimeInSeconds = 0;
        if (!String.IsNullOrEmpty(lastSeenMOTDTime)) {
            // The persisted last-seen time is stored as text; a missing or empty value leaves it
            // at 0.
            lastSeenMOTDTimeInSeconds = Convert.ToDouble(lastSeenMOTDTime);
        }

        //pull all the MOTDs per player and global timestamp
        List<GameObject> motdGos = ServiceLocator.EntityTemplates.Index.GetEntitiesByTag("motd");
        double lastSeenMOTDTime1 = 0;
        double currentTime = ServiceLocator.time.gameTime/1000.0;
        double lastActiveMessageStartTime = 0;

        foreach (GameObject dailyMessageEntry in motdGos) {
            DailyMessageComponent dm = dailyMessageEntry.GetComponent<DailyMessageComponent>();
            if (dm != null) {
                if (dm.StartTime < currentTime && dm.EndTime > currentTime) {
                    //it is an active message.
                    altruistEntries.Add(dm);
                    if (dm.StartTime > lastActiveMessageStartTime) {
                        lastActiveMessageStartTime = dm.StartTime;
                    }
                }
            }
        }

        // Sorting uses CompareEntriesByTime, so the caller gets priority order with newest starts
        // first within a priority.
        altruistEntries.Sort(CompareEntriesByTime);

        return altruistEntries;
    }
}
