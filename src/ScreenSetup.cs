/*
 * Derives the game's logical screen size, asset scale ("1x", "2x" or "Hx") and quality level from
 * the device's pixel size, memory and saved preferences. Results go into GameConstants and
 * tk2dSystem. Resolution is decided first and quality after, so a "Fastest" quality level, whether
 * from low memory or an override, replaces the asset scale chosen for the resolution with "Hx".
 */
using UnityEngine;

public class ScreenSetup 
{
    public static void Execute()
    {
        float screenWidth = (float)Screen.width;
        float screenHeight = (float)Screen.height;

        // Capped at 800. In the fallback branch, this capped value stays unless the 16:9 downscale
        // applies.
        GameConstants.NATIVE_SCREEN_HEIGHT = (int)screenHeight;
        if (screenHeight > 800f) {
            GameConstants.NATIVE_SCREEN_HEIGHT = 800;
        }

        float nativeRatio = (float)screenWidth / (float)screenHeight;

        // These two iPhone sizes keep full pixel dimensions at 1x and set the safe-area flag.
        if ((Application.platform == RuntimePlatform.IPhonePlayer) &&
            (((screenWidth == 2436.0f) && (screenHeight == 1125.0f)) || ((screenWidth == 2244.0f) && (screenHeight == 1125.0f))))
        {
            tk2dSystem.CurrentPlatform = "1x";
            GameConstants.ASSET_PLATFORM = "1x";
            GameConstants.SCREEN_WIDTH = (int)(screenWidth);
            GameConstants.SCREEN_HEIGHT = (int)(screenHeight);
            GameConstants.NATIVE_SCREEN_HEIGHT = GameConstants.SCREEN_HEIGHT;
            GameLog.warn("ScreenSetup: iPhone X");
            GameConstants.NEEDS_SAFE_AREA = true;
        }
        else if (screenWidth == 2560)
        {
            tk2dSystem.CurrentPlatform = "2x";
            GameConstants.ASSET_PLATFORM = "2x";
            GameConstants.SCREEN_WIDTH = (int)(screenWidth / 2);
            GameConstants.SCREEN_HEIGHT = (int)(screenHeight / 2);
            GameConstants.NATIVE_SCREEN_HEIGHT = GameConstants.SCREEN_HEIGHT;
        }
        else if ((screenWidth == 2048) && (screenHeight == 1536))
        {
            tk2dSystem.CurrentPlatform = "2x";
            GameConstants.ASSET_PLATFORM = "2x";
            GameConstants.SCREEN_WIDTH = 1024;
            GameConstants.SCREEN_HEIGHT = 768;
            GameConstants.NATIVE_SCREEN_HEIGHT = GameConstants.SCREEN_HEIGHT;
        }
        else if ((screenWidth == 2732) && (screenHeight == 2048))
        {
            tk2dSystem.CurrentPlatform = "2x";
            GameConstants.ASSET_PLATFORM = "2x";
            GameConstants.SCREEN_WIDTH = 1067;
            GameConstants.SCREEN_HEIGHT = 800;
            GameConstants.NATIVE_SCREEN_HEIGHT = GameConstants.SCREEN_HEIGHT;
            GameLog.warn("ScreenSetup: IPad Pro Resolution Override");
            GameConstants.IS_IPAD_PRO = true;
        }
        else
        {
            tk2dSystem.CurrentPlatform = "1x";
            GameConstants.ASSET_PLATFORM = "1x";
            // A 16:9 screen wider than 1280 is downscaled; for example, 1920x1080 has ratio 1.7778
            // and becomes 1280x720. The locals are updated so the assignments below write
            // 1280x720.
            if ((nativeRatio >= 1.776f && nativeRatio <= 1.779f) && screenWidth > 1280f)
            {
                GameConstants.SCREEN_WIDTH = 1280;
                GameConstants.SCREEN_HEIGHT = 720;
                screenWidth = 1280f;
                screenHeight = 720f;
                Screen.SetResolution(1280, 720, true);
                GameConstants.NATIVE_SCREEN_HEIGHT = GameConstants.SCREEN_HEIGHT;
            }

            GameConstants.SCREEN_WIDTH = (int)screenWidth;
            GameConstants.SCREEN_HEIGHT = (int)screenHeight;
        }

        // systemMemorySize is in megabytes; a reported 0 does not mark the device as low memory.
        if ((SystemInfo.systemMemorySize < 756) && (SystemInfo.systemMemorySize > 0))
        {
            if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                GameConstants.IS_LOW_MEM_DEVICE = true;
                GameLog.warnSample("ScreenSetup: Device is low mem");
            }
            else
            {
                GameConstants.IS_LOW_MEM_DEVICE = true;
                GameLog.warnSample("ScreenSetup: Device is low mem");
            }
        }

        if (GameConstants.IS_LOW_MEM_DEVICE)
        {
            GameConstants.DEFAULT_QUALITY_LEVEL = "Fastest";
        }
        else
        {
            GameConstants.DEFAULT_QUALITY_LEVEL = "Good";
        }
        

        // A saved quality name replaces the default only when SAFEMODE is 0 or unset.
        string hdQualityOverride = PlayerPrefs.GetString("HDOVERIDE");
        int safeMode = PlayerPrefs.GetInt("SAFEMODE", 0);
        if (!string.IsNullOrEmpty(hdQualityOverride) && safeMode == 0)
        {
            GameConstants.DEFAULT_QUALITY_LEVEL = hdQualityOverride;
        }

        if (GameConstants.DEFAULT_QUALITY_LEVEL == "Fastest")
        {
            tk2dSystem.CurrentPlatform = "Hx";
            GameConstants.ASSET_PLATFORM = "Hx";
        }

        // Uses the last quality name equal to the chosen level, or index 0 when none matches.
        int i = 0;
        for (int j = 0; j < QualitySettings.names.Length; j++)
        {
            if (QualitySettings.names[j] == GameConstants.DEFAULT_QUALITY_LEVEL)
            {
                i = j;
            }
        }

        GameConstants.CURRENT_QUALITY_LEVEL = GameConstants.DEFAULT_QUALITY_LEVEL;
        QualitySettings.SetQualityLevel(i);         
    }
}
