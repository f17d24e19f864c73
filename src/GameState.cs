/*
 * Holds static game state shared across the program: the signed-in player, the maps used for
 * viewing, replay and combat, session values and interaction timing. CombatPlayerMap and
 * CombatPlayer choose replay or live data from the PvP manager's replay flag, so combat code can
 * read one property in both modes. UpdateInteractive and OnIdle together limit soft refreshes of
 * the active map scene's interactions to one per idle cycle.
 */
using System.Collections.Generic;
using UnityEngine;

public class GameState
{
    public static GameStateLoaded OnStateLoaded;
    public static float LastInteractionTime = 0;
    public static bool FriendsDirtyBit = false;
    public static int NumberOfAutoPopMOTDs = 0;
    public static int NumberOfUnseenMOTDs = 0;
    public static bool FailedPVP = false;
    public static bool SuspendShieldDisplay = false;

    public static SocialNetworkUser UserProfile;
    public static Authentication Authentication = new Authentication();
    public static bool IsViewingAnotherPlayer = false;
    public static bool DidSoftRefresh = false;
    public static bool AutoPopQuestDetails = false;
    public static bool IsRestarting = false;
    public static Session Session = new Session();
    public static CrossSceneState CrossSceneState = new CrossSceneState();
    public static AlphaState Alpha = new AlphaState();

    public static string SessionId;
    public static string LastCampaignEngaged;

    public static Player Player;
    public static Map Map;
    public static Map ReplayMap;
    public static Map PlayerMap;

    public static Map ViewMap;
    public static Player ViewPlayer;
    public static Player ReplayPlayer;
    public static int ViewRank;

    public static Dictionary<string, object> MOTDV2Matrix;

    public static float SessionStartTime = 0;

    public static Map CombatPlayerMap
    {
        get
        {
            // ServiceLocator.PvpManager must be set before either combat getter is read.
            if (ServiceLocator.PvpManager.IsReplay)
            {
                return ReplayMap;
            }

            return PlayerMap;
        }
    }

    public static Player CombatPlayer
    {
        get
        {
            if (ServiceLocator.PvpManager.IsReplay)
            {
                return ReplayPlayer;
            }

            return Player;
        }
    }

    public static void Clear()
    {
        // Only Player is reset; the maps, session and every other field keep their values.
        Player = null;
    }

    public static void UpdateInteractive(bool hardRefresh = false)
    {
        LastInteractionTime = Time.realtimeSinceStartup;

        // A soft call refreshes once and is then blocked until OnIdle clears DidSoftRefresh; a
        // hard call always refreshes and leaves the flag alone. The flag is set only when a
        // MapScene is active, so a soft call made while another scene is showing does not use up
        // the next refresh.
        if (hardRefresh || !DidSoftRefresh)
        {
            MapScene mapScene = null;
            if (ServiceLocator.SceneManager != null)
            {
                mapScene = ServiceLocator.SceneManager.GetActiveScene() as MapScene;

                if (mapScene != null)
                {
                    if (!hardRefresh)
                    {
                        DidSoftRefresh = true;
                    }

                    mapScene.RefreshAllInteractions();
                }
            }
        }
    }

    public static void OnIdle()
    {
        DidSoftRefresh = false;
    }
}
