/*
 * Holds process-wide settings as public static fields: feature toggles, server and store settings,
 * transaction retry tuning, platform and error codes, render layer numbers and screen metrics.
 * Every field is writable, so any code can change a value at run time and every later reader sees
 * it, with no locking around access. Read-only properties derive screen crop offsets and centers
 * from SCREEN_WIDTH and SCREEN_HEIGHT against a 1280 by 800 reference, and pick device identifiers
 * by platform. GetCameraForLayer maps layer numbers to cameras held by ServiceLocator.
 * SetConstantsForDevelopmentEnvironment overwrites a few fields, so it changes only reads made
 * after it runs.
 */
using System.Collections;
using UnityEngine;

public class GameConstants
{
    public static long FAST_CACHE_SIZE = 0L;

    public static string PHOTO_API_KEY = "YOUR_PHOTO_API_KEY";

    public static float GLOBAL_MIP_BIAS = -5f;

    public static bool ENABLE_PVP_GUIDE = false;

    public static bool ENABLE_BAKED_CONTENT = true;

    public static int SPEED_SCALE = 1;

    public static bool ENABLE_RAFFLE = false;

    public static bool DISPLAY_RAFFLE = false;

    public static bool ENABLE_EVERYPLAY = false;

    public static bool ENABLE_IAP = true;

    public static bool IS_IPAD_PRO = false;

    public static bool NEEDS_SAFE_AREA = false;

    public static bool OOS_IN_EDITOR_ON_FATAL = true;

    public static bool USE_DOUBLE_DOUBLE = false;

    public static bool ENABLE_DEV_PANEL = false;

    public static bool SUPPORT_SHIELD_LN = true;

    public static string GAME_NAME = "StormBorn";

    public static bool ENABLE_HIGH_FPS_ANDROID = true;

    public static bool ENABLE_HIGH_FPS_IOS = true;

    public static string RUSH_HOST = "rush.gamehost.example";

    /// <summary>
    /// Font state starts as not loaded, with fonts required and no FontBundle. FontBundle stays
    /// null until something assigns it.
    /// </summary>
    public static int GlobalFontVersionNum = 0;

    public static bool HasLoadedFonts = false;

    public static bool RequiresFonts = true;

    public static CompositeBundle FontBundle = null;

    /// <summary>
    /// These two fields have no initializer, so they are null until assigned.
    /// </summary>
    public static string BUILD_PLATFORM;

    public static string TARGET_ASSET_PLATFORM;

    public static string ENVIRONMENT = "dev";

    public static bool ENABLE_PREMIUM_PURCHASES = true;

    public static bool ENABLE_SESSION_LOG = false;

    public static int NUM_LOADING_TIPS = 40;

    public static string ANDROID_ADVERTISING_ID = "missing";

    public static bool ENABLE_RITUALS = false;

    public static bool ENABLE_CHAT = true;

    public static bool SHOW_PERF_PANEL = false;

    public static string SERVER_ENVIRONMENT = "unknown";

    /// <summary>
    /// Computed once, during static initialization, by appending a folder to Application.dataPath.
    /// It then stays a fixed string unless reassigned.
    /// </summary>
    public static string BASE_BUNDLE_PATH = Application.dataPath + "/Bundled/";

    public static bool USE_SHARED_BUNDLES = false;

    public static double UI_ITEM_DRAG_THRESHOLD = 50.0;

    public static bool SPACE_BREAK = false;

    public static bool BATTLE_SCENE_DEBUG = false;

    public static bool USE_EXT_PERSIST = true;

    public static bool USE_EXT_LEADERBOARD = true;

    public static string APSKLAL = "YOUR_LICENSE_PUBLIC_KEY";

    public static bool SURFACE_ALL_LTOS = false;

    public static bool IS_AUTOBUILD = false;

    public static bool ENABLE_REPLAYKIT = true;

    public static bool USE_AUTO_RUN = true;

    public static bool IS_LOW_MEM_DEVICE = false;

    public static bool USE_BUNDLE_PREFABS = true;

    public static bool IS_STAGE_DEVICE = false;

    public static bool isEditor = false;

    public static bool playSoundsInEditor = false;

    public static bool rebuildTk2dSpriteIndexInEditor = false;

    public static bool OBNOXIOUS_EDITOR_ERRORS = false;

    public static bool BATTLE_LAG_STORM = false;

    public static bool ENABLE_GUILDS = false;

    public static bool ENABLE_VIP = false;

    public static bool ENABLE_FREE_VIP_ACTIVATION = false;

    public static bool ENABLE_GUILD_INVESTMENT = false;

    public static bool ENABLE_W2E = true;

    public static bool ENABLE_FAST_CACHE = false;

    public static string FORUM_URL = "http://forum.studio.example/forum/games/stormborn";

    public static bool RATE_APP_ENABLED = false;

    public static bool RATE_APP_INCENTIVE_ENABLED = false;

    public static string GOOGLE_GAME_APP_ID = "YOUR_GOOGLE_GAME_APP_ID";

    public static string LOGICAL_VERSION = "1.7.0";

    public static bool DEBUG_MODE = false;

    public static bool PARSE_ENTITY_TEMPLATES = false;

    public static bool REPLAY_ENABLED = true;

    public static string CONNECTIVITY_TEST_URL = "https://static-secure.gamehost.example/ping.txt";

    public static string BASE_SERVER_URL = "https://api-dev.gamehost.example/";

    public static string BASE_SERVER_URL_OVERRIDE = null;

    public static string PHASMERS_EMBERS = "YOUR_SECRET_KEY";

    public static string BASE_STATIC_URL = "https://static-secure.gamehost.example/guildmaster/";

    public static bool ENABLE_IAP_WARNING = false;

    public static string KINDLE_LINK = "http://www.amazon.com/gp/mas/dl/android?p=com.examplestudio.guildmaster";

    public static string IOS_APPSTORE_LINK = "https://itunes.apple.com/us/app/guildmaster/idYOUR_APPSTORE_APP_ID?ls=1&mt=8";

    public static string IOS_APPSTORE_APPID = "YOUR_APPSTORE_APP_ID";

    public static string IOS_GAMECENTER_LINK = "gamecenter:";

    public static string GOOGLE_PLAY_LINK = "market://details?id=com.examplestudio.guildmaster";

    public static string ASSET_URL = null;

    public static int TRANSACTION_MAX_BATCH_SIZE = 18;

    public static int TRANSACTION_QUEUE_DELAY_MS = 2000;

    /// <summary>
    /// Retry tuning defaults to 1000 ms between attempts and 3 attempts.
    /// SetConstantsForDevelopmentEnvironment lowers the backoff to 1 ms and raises the attempts to
    /// 5.
    /// </summary>
    public static int TRANSACTION_RETRY_BACKOFF_MS = 1000;

    public static int TRANSACTION_RETRY_MAX_ATTEMPTS = 3;

    public static bool TRANSACTION_BODY_COMPRESS = true;

    /// <summary>
    /// Created empty at static initialization. An ArrayList holds untyped objects, so readers must
    /// cast each element.
    /// </summary>
    public static ArrayList TEST_FBIDS = new ArrayList();

    public static int PRIRIVAN_PLATFORM = 1;

    public static int FACEBOOK_PLATFORM = 2;

    public static int GAMECENTER_PLATFORM = 3;

    public static int GPGS_PLATFORM = 4;

    public static int SN_PROFILE_REFRESH_RATE = 1209600000;

    public static string APP_VERSION = "dev";

    public static string RELEASE_VERSION = "1.0";

    public static string SERVER_VERSION = "dev";

    public static string MANIFEST_VERSION = "dev";

    public static string FONT_NAME_DAMAGE = "DamageFont";

    public static int LOG_PUSH_LEVEL = 3;

    public static bool CAN_BUY_PREMIUMGEMS = true;

    public static int PVP_CANDIDATE_LOAD_FREQUENCY_MILLISECONDS = 600000;

    public static int DEBUG_INITIAL_HEALTH = 0;

    public static int PVP_CANDIDATE_ATTEMPT_FREQUENCY_MILLISECONDS = 60000;

    public static int MESSAGE_INBOX_VERSION = 2;

    public static int PVP_CANDIDATE_SINGLE_MATCH_COOLDOWN_MS = 300000;

    public static int PVP_PVE_MATCH_COOLDOWN = 2;

    public static int PUSH_NOTIF_TYPE_LOCALIZED = 2;

    public static int PUSH_NOTIF_TYPE_PVP = 3;

    public static string INITIAL_SCREEN = "RootScreen";

    public static string INITIAL_SCENE = "WorldMap";

    public static float CAMERA_DEFAULT_ZOOMSCALE = 1f;

    public static bool LOG_ENABLED = true;

    public static bool BATTLE_LOG_ENABLED = false;

    public static bool BATTLE_LOG_VERBOSE_ENABLED = false;

    public static bool ENABLE_MUSIC_IN_EMULATOR = true;

    public static string DEFAULT_QUALITY_LEVEL = "Beautiful";

    /// <summary>
    /// Starts equal to DEFAULT_QUALITY_LEVEL but is a separate field, so assigning one leaves the
    /// other unchanged.
    /// </summary>
    public static string CURRENT_QUALITY_LEVEL = "Beautiful";

    /// <summary>
    /// Both sizes start at 0, which makes ScreenCropSizeX 1280 and ScreenCropSizeY 800 until real
    /// sizes are stored.
    /// </summary>
    public static int SCREEN_WIDTH = 0;

    public static int SCREEN_HEIGHT = 0;

    public static int NATIVE_SCREEN_HEIGHT = 0;

    public static bool HIDE_ENTITY_TEMPLATES = true;

    public static float TURN_BEAT_LENGTH = 0.5f;

    public static string ASSET_PLATFORM = "1x";

    public static bool ENABLE_SHARP_RETINA_FONTS = false;

    public static bool USE_BUNDLES_IN_EDITOR = false;

    public static bool LOCAL_MAPS = false;

    public static bool USE_BUNDLES = true;

    public static bool USE_MANIFEST_IN_EDITOR = false;

    public static bool LOAD_ALL_ENTITY_TEMPLATES = false;

    public static bool IGNORE_PLAYER_MAP_STATE = false;

    public static bool IMMORTAL_KOMBAT = false;

    public static bool IGNORE_ENERGY = false;

    public static bool REPORT_MAP_MOVEMENT = true;

    /// <summary>
    /// TOP_LAYER and TOASTER_LAYER share the value 18. GetCameraForLayer tests the toaster layer
    /// first, so 18 yields ToasterCamera.
    /// </summary>
    public static int TOP_LAYER = 18;

    public static int SPOTLIGHT_LAYER = 30;

    public static int TOASTER_LAYER = 18;

    public static int SLIDE_OUT_LAYER = 10;

    public static int SLIDE_OUT_MASK_LAYER = 11;

    public static LanguageCode CurrentLanguage = LanguageCode.EN;

    public static int HUD_LAYER = 21;

    public static int FOREGROUND_LAYER = 26;

    public static int BACKGROUND_LAYER = 22;

    public static int DIALOG_LAYER = 29;

    public static int DIALOG_2_LAYER = 31;

    public static int DIALOG_3_LAYER = 19;

    public static int NGUI_LAYER = 8;

    public static bool RESET_REQUESTED = false;

    public static int ERROR_OPERATION_FAILED = 1;

    public static int ERROR_INVALID_USER_ID = 2;

    public static int ERROR_INVALID_USER_PIN = 3;

    public static int ERROR_APP_VERSION_BEHIND = 4;

    public static int MANIFEST_ERROR_APP_VERSION_BEHIND = 5;

    public static int USER_OUT_OF_DATE = 6;

    public static bool LOCALIZATION_LOADED = false;

    public static string MAT_ADVERT_ID = "YOUR_MAT_ADVERTISER_ID";

    public static string MAT_CONVERT_KEY = "YOUR_MAT_CONVERSION_KEY";

    public static bool HIDE_HUD_IN_FTUE = false;

    public static bool SIMULATE_NETWORK_DELAY = true;

    public static bool FIRST_SESSION = false;

    public static string FIRST_DARK_MAGE = "e_hero_story_firstdarkmage";

    public static string FIRST_MAGICIAN = "e_hero_story_firstmagician";

    public static string FIRST_FIGHTER = "e_hero_story_firstfighter";

    public static string FIRST_ROGUE = "e_hero_story_firstrogue";

    public static string DARK_MAGE_MALE = "e_hero_darkmage_male";

    public static string MAGICIAN_MALE = "e_hero_magician_male";

    public static string FIGHTER_MALE = "e_hero_fighter_male";

    public static string ROGUE_FEMALE = "e_hero_rogue_female";

    public static bool IS_KINDLE = false;

    public static bool USE_PUBNUB_CHAT = true;

    public static int APP_REVIEW_PROMPT_MIN_LEVEL = 10;

    public static bool APP_REVIEW_PROMPT_PREQUALIFY = true;

    public static bool ENABLE_LOCALIZATION = true;

    public static bool ENABLE_PREFERRED_STAFFING = true;

    public static bool COMBO_BREAK = true;

    public static int UI_SIZE_SMALL = 55;

    public static int UI_SIZE_MEDIUM = 80;

    public static int UI_SIZE_LARGE = 100;

    public static float INTERACTION_IDLE_TIME_SECONDS = 900f;

    public static int PANIC_COUNTER = 0;

    public static int PANIC_COUNTER_MAX = 5;

    /// <summary>
    /// Width left over against a 1280-wide reference. A SCREEN_WIDTH of 1024 gives 256, and a width
    /// above 1280, such as 1920, gives -640.
    /// </summary>
    public static float ScreenCropSizeX => 1280 - SCREEN_WIDTH;

    /// <summary>
    /// Half the crop, as a margin on each side: 1024 gives 128 and 1920 gives -320.
    /// </summary>
    public static float SCREEN_OFFSETX => ScreenCropSizeX / 2f;

    /// <summary>
    /// Same as the horizontal crop, against an 800-high reference: a SCREEN_HEIGHT of 768 gives 32.
    /// </summary>
    public static float ScreenCropSizeY => 800 - SCREEN_HEIGHT;

    /// <summary>
    /// Half the vertical crop: 768 gives 16.
    /// </summary>
    public static float SCREEN_OFFSETY => ScreenCropSizeY / 2f;

    /// <summary>
    /// SCREEN_WIDTH / 2 is integer division before the float offset is added. Any even width yields
    /// 640 (1024: 512 + 128), and an odd width such as 1025 yields 512 + 127.5 = 639.5.
    /// </summary>
    public static float SCREEN_CENTER => SCREEN_WIDTH / 2 + SCREEN_OFFSETX;

    /// <summary>
    /// Integer division again: even heights give 400 (768: 384 + 16), and odd ones give 399.5.
    /// </summary>
    public static float SCREEN_CENTERY => SCREEN_HEIGHT / 2 + SCREEN_OFFSETY;

    public static string deviceUniqueIdentifier
    {
        // Returns SystemInfo.deviceUniqueIdentifier on every platform; the Android branch and the
        // fallback give the same value.
        get
        {
            if (Application.platform == RuntimePlatform.Android)
            {
                return SystemInfo.deviceUniqueIdentifier;
            }

            return SystemInfo.deviceUniqueIdentifier;
        }
    }

    public static string deviceAdvertisingIdentifier
    {
        // Checks run in order: Android first, then IS_KINDLE, and each of these returns
        // SystemInfo.deviceUniqueIdentifier. On any other platform with IS_KINDLE false it returns
        // the current ANDROID_ADVERTISING_ID, which starts as "missing".
        get
        {
            if (Application.platform == RuntimePlatform.Android)
            {
                return SystemInfo.deviceUniqueIdentifier;
            }

            if (IS_KINDLE)
            {
                return SystemInfo.deviceUniqueIdentifier;
            }

            return ANDROID_ADVERTISING_ID;
        }
    }

    /// <summary>
    /// Compares against the current values of the layer fields in a fixed order, so the first match
    /// wins. HUD_LAYER returns null, which callers must handle. Any other layer, such as
    /// DIALOG_LAYER, SPOTLIGHT_LAYER, FOREGROUND_LAYER, BACKGROUND_LAYER or NGUI_LAYER, falls
    /// through to ServiceLocator.GameboardCamera.
    /// </summary>
    public static tk2dCamera GetCameraForLayer(int layer)
    {
        if (layer == DIALOG_2_LAYER)
        {
            return ServiceLocator.Dialog2Camera;
        }
        if (layer == DIALOG_3_LAYER)
        {
            return ServiceLocator.Dialog3Camera;
        }
        // With the defaults, layer 18 stops here. The TOP_LAYER check below can only match once
        // one of the two fields is reassigned to a different value.
        if (layer == TOASTER_LAYER)
        {
            return ServiceLocator.ToasterCamera;
        }
        if (layer == TOP_LAYER)
        {
            return ServiceLocator.TOPCamera;
        }
        if (layer == HUD_LAYER)
        {
            return null;
        }
        if (layer == SLIDE_OUT_LAYER)
        {
            return ServiceLocator.SlideOutCamera;
        }
        if (layer == SLIDE_OUT_MASK_LAYER)
        {
            return ServiceLocator.SlideOutMaskCamera;
        }
        // Also covers DIALOG_LAYER (29 by default), which has no camera branch of its own.
        return ServiceLocator.GameboardCamera;
    }

    #region Hardcoded constants

    /// <summary>
    /// Overwrites fields in place, so values that other code read earlier keep their old contents.
    /// The backoff drops from 1000 ms to 1 ms, attempts rise from 3 to 5, and
    /// GameLog.LOG_UPLOAD_FREQ_SECONDS becomes 0.1f. ENABLE_PREMIUM_PURCHASES is set to true, the
    /// same as its initializer.
    /// </summary>
    public static void SetConstantsForDevelopmentEnvironment()
    {
        ENABLE_PREMIUM_PURCHASES = true;
        TRANSACTION_RETRY_BACKOFF_MS = 1;
        TRANSACTION_RETRY_MAX_ATTEMPTS = 5;
        GameLog.LOG_UPLOAD_FREQ_SECONDS = 0.1f;
    }

    #endregion
}
