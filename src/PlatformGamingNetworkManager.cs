/*
 * Wraps Play Game Services through the Prime31 plugin for sign-in, leaderboard score submission
 * and achievements. The sign-in methods only record that an attempt started and call the plugin.
 * The platform user id is supplied separately through SetPlatformUID, which stores it, persists
 * the "ShouldPlatformAuth" flag, refreshes the HUDs and queues a transaction carrying the id.
 * IsAuthenticated depends only on that stored id, while IsSignedIn asks the plugin directly. The
 * achievement methods look up an achievement template by name and pass its GPGSId to the plugin.
 */
using UnityEngine;
using LitJson;
using System;
using Prime31;

public class PlatformGamingNetworkManager {

#region Instance Vars *********************

    // Disk Vars
    protected string PlatformUID;
    
    public bool FailedGCAuth = false;
    /// <summary>
    /// Both Authenticate and HardAuthenticate set this before calling the plugin, so it marks that
    /// an attempt began, not that it succeeded.
    /// </summary>
    public bool AttemptedInitialAuth = false;
    public bool HasPlatformAccount = false;

    // GC && GPGS

    
	protected GameCenterEventListener GameCenterEventListener;
	protected GPGSEventListener GPGSEventListener;
	

    /// <summary>
    /// Checked only by UpdateAchievement; CompleteAchievement unlocks regardless of this flag.
    /// </summary>
    public bool CanTrackCheevos = true;


    #endregion ***********************

    #region constructor/init

    public PlatformGamingNetworkManager() {
        
        // The listener is created and initialised here and released through Disable.
        GPGSEventListener = new GPGSEventListener();
        GPGSEventListener.Init();


    }

    #endregion

    #region Shutdown

    public void Disable() {
		if(GPGSEventListener != null) {
			GPGSEventListener.Disable();
		}
	}

	#endregion

    #region Authentication methods


    public void Authenticate() {

        AttemptedInitialAuth = true;

		// Silent sign-in involves no user interaction; HardAuthenticate uses the interactive flow
		// instead.
		PlayGameServices.attemptSilentAuthentication();

    }


    public void HardAuthenticate()
    {

        AttemptedInitialAuth = true;

		PlayGameServices.authenticate();

    }

    public void Disconnect()
    {
		// Clearing the id makes IsAuthenticated return false at once, whatever the plugin's
		// sign-out does.
		PlatformUID = null;
		
		PlayGameServices.signOut();

    }

    #endregion

    #region Leaderboards

    public void ReportScore(long score) {

        PlayGameServices.submitScore("YOUR_LEADERBOARD_ID", score, string.Empty);

    }
	
	
	#endregion
	
    #region Public Accessors

    public void SetPlatformUID(String uid)
    {
        // Only a new or changed id is acted on, so repeating the same id neither refreshes the
        // HUDs nor queues another transaction.
        if (PlatformUID == null || PlatformUID != uid) {

            PlatformUID = uid;

            // Saving "TRUE" here and "FALSE" in OnAuthFailed leaves the outcome of the last
            // authentication in PlayerPrefs.
            PlayerPrefs.SetString("ShouldPlatformAuth", "TRUE");
            PlayerPrefs.Save();
            
            // The combat HUD is synced only while the PvP map scene is active.
            if (ServiceLocator.SceneManager.ActiveScene != null && ServiceLocator.SceneManager.ActiveScene == "PvpMapScene")
            {
                if(ServiceLocator.CombatManager.CombatHUD != null)
                    ServiceLocator.CombatManager.CombatHUD.SyncFTUEHud();
            }
            
            if(ServiceLocator.UIManager.TownHUD != null)
                ServiceLocator.UIManager.TownHUD.SyncHUD(false);
            
            ProcessPlatformIdTransaction trans = new ProcessPlatformIdTransaction(uid);
            trans.queue();

        }
    }

    public void OnAuthFailed()
    {
        PlayerPrefs.SetString("ShouldPlatformAuth", "FALSE");
        PlayerPrefs.Save();

    }


    #endregion

   #region Platform Accessors ************

    public string PlatformUserID { get { return this.PlatformUID; } }

    public bool IsAuthenticated() {
        // An empty id counts as not authenticated, the same as null.
        return !String.IsNullOrEmpty(this.PlatformUID);
    }

    public bool IsSignedIn() {

		return PlayGameServices.isSignedIn();

	}

	
    #endregion Platform Accessors

    #region Achievements

    public void ResetAchievements() {
		if (GameConstants.ENVIRONMENT == "dev") {

		}
	}

    public void UpdateAchievement(string etId, int increment)
    {

        // Zero or negative increments are ignored.
        if ((increment > 0) && (CanTrackCheevos))
        {

            GameObject gameObjAchievement = ServiceLocator.EntityTemplates.getEntityTemplateByName(etId, false);
            AchievementComponent achievement = gameObjAchievement.GetComponent<AchievementComponent>();
            double cur = GameState.Player.GetPlayerHistoryValue(achievement.Task.CounterName) + 0;
            float percentComplete = (float)cur / (float)achievement.Task.Value;
            // The plugin receives the raw increment under the achievement's GPGSId.
            PlayGameServices.incrementAchievement(achievement.GPGSId, increment);
        }
    }

    public void CompleteAchievement(string etId) {
		
        GameObject gameObjAchievement = ServiceLocator.EntityTemplates.getEntityTemplateByName(etId, false);
        AchievementComponent achievement = gameObjAchievement.GetComponent<AchievementComponent>();

        GameLog.warn("Platform unlocking achievement " + etId);
		PlayGameServices.unlockAchievement(achievement.GPGSId, true);

    }

    public void ShowAchievementCompleteToaster(string etId)
    {
        GameObject gameObjAchievement = ServiceLocator.EntityTemplates.getEntityTemplateByName(etId, false);
        AchievementComponent achievement = gameObjAchievement.GetComponent<AchievementComponent>();
		
		PlayGameServices.unlockAchievement(achievement.GPGSId, true);
    }
	
	#endregion
}
