/*
 * Reads the bundled key=value environment text into static build settings, lets a stored device
 * preference replace a prod environment, copies the results into GameConstants, then passes the
 * caller's callback to the external interface's LoadEnvironment. Load only overwrites the defaults
 * below for keys that appear in the file, so those copies hold file values only after Load has
 * run. GetUsedMemory and CurrentMemoryUsed report managed plus profiler heap usage in whole
 * megabytes.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.Profiling;

public class GameEnvironment
{
    /// <summary>
    /// These defaults stay in place for any key missing from the environment file; TEXTURE_VARIANT
    /// has no default and stays null.
    /// </summary>
    public static string ENVIRONMENT = "unknown";
    public static string APP_VERSION = "unknown";
    public static string BUILT_ON = "unknown";
    public static string BUILD_VARIANT = "none";
    public static string TEXTURE_VARIANT;

    public static string TrafficKingdom;
    public static string TrafficPhylum;
    public static string TrafficClass;
    public static string TrafficOrder;

    [DllImport("__Internal")]
    private static extern int HWUtils_getFreeMemory();

    [DllImport("__Internal")]
    private static extern int HWUtils_getUsedMemory();

    public static void Load(Callback cb)
    {
        // Resources.Load returns null when no asset exists at Data/environment under a Resources
        // folder, so the asset must be present for the next line to read its text.
        TextAsset environmentFile = (TextAsset) Resources.Load("Data/environment");
        string environmentString = environmentFile.text;

        string[] lines = environmentString.Split('\n');
        foreach (string currentLine in lines)
        {
            // Only lines with exactly one '=' are used, so blank lines and values that themselves
            // contain '=' are skipped. Trim also strips a trailing '\r' from CRLF files. A
            // repeated key keeps its last value, and unknown keys are ignored.
            string[] keyValue = currentLine.Split('=');

            if (keyValue.Length == 2)
            {
                string key = keyValue[0].Trim();
                string value = keyValue[1].Trim();

                switch (key)
                {
                    case "environment":
                        ENVIRONMENT = value;
                        break;
                    case "version":
                        APP_VERSION = value;
                        break;
                    case "builtOn":
                        BUILT_ON = value;
                        break;
                    case "buildVariant":
                        BUILD_VARIANT = value;
                        break;
                    case "textureVariant":
                        TEXTURE_VARIANT = value;
                        break;
                    case "releaseVersion":
                        GameConstants.RELEASE_VERSION = value;
                        break;
                }
            }
        }

        // PlayerPrefs.GetString returns an empty string for a key that was never set, so the
        // override applies only to a prod build whose device has a stored, different id; for
        // example, a stored 'dev' turns ENVIRONMENT into 'dev'.
        if ((ENVIRONMENT == "prod") && (PlayerPrefs.GetString("DEVICE_ENVIRONMENT_ID") != "prod") && (PlayerPrefs.GetString("DEVICE_ENVIRONMENT_ID") != string.Empty))
        {
            GameLog.warn("ENVIRONMENT OVERRIDE TRIGGERED!!!!!");
            ENVIRONMENT = PlayerPrefs.GetString("DEVICE_ENVIRONMENT_ID");
        }

        GameLog.info("Environment Loaded");
        GameLog.warnSample("App Version: " + APP_VERSION);
        GameLog.warnSample("Environment: " + ENVIRONMENT);
        GameLog.warnSample("Built On: " + BUILT_ON);
        GameLog.warnSample("BUILD VARIANT: " + BUILD_VARIANT);

        GameConstants.APP_VERSION = GameEnvironment.APP_VERSION;
        GameConstants.ENVIRONMENT = GameEnvironment.ENVIRONMENT;

        if (BUILD_VARIANT == "Amazon")
        {
            GameConstants.IS_KINDLE = true;
        }
        else
        {
            GameConstants.IS_KINDLE = false;
        }

        // The external interface is created only if none is registered yet. cb is not called here
        // but handed on, so LoadEnvironment decides when loading is reported as finished.
        if (ServiceLocator.ExternalInterface == null)
        {
            ServiceLocator.ExternalInterface = ExternalInterface.Init();
        }

        ServiceLocator.ExternalInterface.LoadEnvironment(cb);
    }

    public static float GetUsedMemory()
    {
        int memory;

        // The byte total is cast to int before dividing by 1048576, so the result is whole
        // megabytes, truncated: 150 MB managed plus 50 MB profiler heap is 209715200 bytes and
        // returns 200.
        memory = (int)(GC.GetTotalMemory(false) + Profiler.usedHeapSize) / (1024 * 1024);

        return memory;
    }

    public static int CurrentMemoryUsed
    {
        get
        {
            return (int)GetUsedMemory();
        }
    }
}
