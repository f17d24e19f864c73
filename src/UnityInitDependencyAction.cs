/*
 * Sets up engine-level settings before the rest of startup. These are the frame rate and time
 * scale, log capture, the asset-bundle disk cache limit, and the platform and asset URL values in
 * GameConstants that later asset requests read. It depends only on ServiceLocatorDependencyAction
 * and completes in one synchronous Execute call.
 */
using UnityEngine;
using System.Collections.Generic;

public class UnityInitDependencyAction : IDependencyAction
{
    #region IDependencyAction
    private DependencyExecutor m_executor;
    public DependencyExecutor Executor
    {
        get { return m_executor; }
        set { m_executor = value; }
    }

    public string Name
    {
        get { return "UnityInitDependencyAction"; }
    }

    public string FriendlyName
    {
        get { return "Preparing Unity"; }
    }

    public List<string> Dependencies
    {
        get
        {
            List<string> result = new List<string>();
            result.Add("ServiceLocatorDependencyAction");
            return result;
        }
    }

    public void Execute()
    {
        // The higher rate needs more than 2100 MB of memory, more than one processor core, and the
        // high-FPS flag. Failing any one of them gives the lower rate.
        if(SystemInfo.systemMemorySize > 2100 && 
           SystemInfo.processorCount > 1 &&
           GameConstants.ENABLE_HIGH_FPS_ANDROID)
        {
            // Both rates scale with SPEED_SCALE. For example, a scale of 2 gives 120 fps, and
            // Time.timeScale is set to 2 below.
            Application.targetFrameRate = 60 * GameConstants.SPEED_SCALE;
        }
        else
        {
            Application.targetFrameRate = 30 * GameConstants.SPEED_SCALE;
        }

        GameLog.warn("Framerate set to " + Application.targetFrameRate);
        Time.timeScale = (float)GameConstants.SPEED_SCALE;
        Application.RegisterLogCallback(GameLog.HandleUnityLog);

        //Setup the caching limit
        //cap the fastcache size at 512 MB on low memory devices
        if(GameConstants.IS_LOW_MEM_DEVICE)
        {
            // 512 MB is 536,870,912 bytes. The largest limit, 1536 MB, is 1,610,612,736 bytes,
            // which still fits in an int.
            Caching.maximumAvailableDiskSpace = 512 * 1024 * 1024;
        }
        else if(GameConstants.ASSET_PLATFORM == "1x")
        {
            Caching.maximumAvailableDiskSpace = 768 * 1024 * 1024;
        }
        else
        {
            Caching.maximumAvailableDiskSpace = 1536 * 1024 * 1024;
        }

        //if we're working in the editor - clear the cache after every play
        if(GameConstants.isEditor)
        {
            Caching.CleanCache();
        }

        //update the build platform, this is used for assetbundle urls
        switch(Application.platform)
        {
            case RuntimePlatform.WindowsPlayer:
            case RuntimePlatform.WindowsEditor:
            GameConstants.BUILD_PLATFORM = "StandaloneWindows";
            break;
            case RuntimePlatform.OSXPlayer:
            case RuntimePlatform.OSXEditor:
            GameConstants.BUILD_PLATFORM = "StandaloneOSXIntel";
            break;
            case RuntimePlatform.IPhonePlayer:
            GameConstants.BUILD_PLATFORM = "iPhone";
            break;
            case RuntimePlatform.Android:
            GameConstants.BUILD_PLATFORM = "Android";
            break;
            default:
            break;
        }
        // For example, Android with ASSET_PLATFORM "1x" gives "Android/1x". Platforms not listed
        // in the switch keep whatever BUILD_PLATFORM already held.
        GameConstants.TARGET_ASSET_PLATFORM = GameConstants.BUILD_PLATFORM + "/" + GameConstants.ASSET_PLATFORM;

        GameConstants.ASSET_URL = GameConstants.BASE_STATIC_URL + "assets/versioned/";
        if(GameEnvironment.ENVIRONMENT == "dev")
        {
            GameConstants.ASSET_URL += "dev/";
        }
        if(GameEnvironment.ENVIRONMENT == "prod")
        {
            GameConstants.ASSET_URL += "prod/";
        }
        if(GameEnvironment.ENVIRONMENT == "staging")
        {
            // Staging reads assets from the prod path.
            GameConstants.ASSET_URL += "prod/";
        }

        // Android adds the texture-variant folder before "Android/", for example BASE_STATIC_URL +
        // "assets/versioned/prod/atc/Android/". Every other platform, editors included, uses
        // "iPhone/".
        if(Application.platform == RuntimePlatform.Android)
        {
            if(GameEnvironment.BUILD_VARIANT == "atc")
            {
                GameConstants.ASSET_URL += "atc/";
            }
            if(GameEnvironment.BUILD_VARIANT == "dxt5")
            {
                GameConstants.ASSET_URL += "dxt5/";
            }
            if(GameEnvironment.BUILD_VARIANT == "pvrtc")
            {
                GameConstants.ASSET_URL += "pvrtc/";
            }
            GameConstants.ASSET_URL += "Android/";
        }
        else
        {
            GameConstants.ASSET_URL += "iPhone/";
        }

        //reset the safe mode key here
        PlayerPrefs.SetInt("SAFEMODE", 1);
        // Save writes the preference to disk immediately.
        PlayerPrefs.Save();

        Executor.onActionComplete(this);
    }
    #endregion
}
