/*
 * Runs a startup screen that prepares settings and then switches to the main scene. Start runs
 * screen setup, logs device info and asks GameEnvironment.Load to call OnEnvironmentLoaded. That
 * callback sets language and font flags, runs the package signature check and advertising id
 * lookup on most builds, picks a quality level, and starts an additive async load of "RootScreen"
 * with activation held back. Each frame Update fixes screen orientation. Once the shared static
 * load is far enough along and more than 2 seconds have passed, it activates the scene once, fades
 * the jingle and schedules DestroyScene.
 */
using UnityEngine;
using System;
using System.Text;
public class PreloaderScreen : MonoBehaviour
{
    public AudioSource Jingle;
    public GameObject AudioListener;
    public GameObject Logo;
    public GameObject LogoImage;
    public GameObject LogoTextImage;

    /// <summary>
    /// Static so other code can reach the pending load; it stays null until OnEnvironmentLoaded
    /// assigns it.
    /// </summary>
    public static AsyncOperation async;

    /// <summary>
    /// StartTime is taken when the scene load begins. StartedLoad makes sure activation happens
    /// only once.
    /// </summary>
    protected float StartTime;
    protected bool StartedLoad;

    /// <summary>
    /// Nullable cache, so the device model comparison runs only on the first IsKindle read.
    /// </summary>
    private bool? m_isKindle;

    private void Start ()
    {
        ScreenSetup.Execute ();
        GameLog.warn ("System Info - Memory Size: " + SystemInfo.systemMemorySize + " - Resolution: " + Screen.width + "x" + Screen.height + "@" + Screen.dpi);
        GameEnvironment.Load (new Callback (OnEnvironmentLoaded));
    }

    public void OnEnvironmentLoaded()
    {
        GameConstants.CurrentLanguage = Language.DeriveCurrentLanguage ();

		// Only Japanese marks fonts as not yet loaded; both branches set RequiresFonts to true.
		if (GameConstants.CurrentLanguage == LanguageCode.JA)
		{
			// We can't initialize font dependent components until
			// we've loaded the font asset bundle for Japanese.
			GameConstants.HasLoadedFonts = false;
			GameConstants.RequiresFonts = true;
		}
		else
		{
			GameConstants.HasLoadedFonts = true;
            GameConstants.RequiresFonts = true;
        }

        // Exact string comparison. On that variant both calls are skipped, so COMBO_BREAK and
        // ANDROID_ADVERTISING_ID are not set here.
        if (GameEnvironment.BUILD_VARIANT != "Amazon")
        { 
            contentCheck ();
            getAndroidAdvertisingId ();
        }

        if(GameConstants.IS_LOW_MEM_DEVICE) {
            GameConstants.DEFAULT_QUALITY_LEVEL = "Fastest";
        } else {
            GameConstants.DEFAULT_QUALITY_LEVEL = "Good";
        }
        // The stored override only counts when it equals "Fastest", so it can only lower quality.
        // For example, a device that is not low on memory gets "Good", but a stored "Fastest"
        // turns it into "Fastest". Empty or other stored values keep the default.
        string overrideQualityLevel = PlayerPrefs.GetString("HDOVERIDE");
        if(!String.IsNullOrEmpty(overrideQualityLevel) && overrideQualityLevel == "Fastest") { 
            GameConstants.DEFAULT_QUALITY_LEVEL = overrideQualityLevel;
        }
        // Falls back to index 0 when no quality name matches. The loop does not break, so the last
        // matching name wins.
        int level = 0;

        for( int i = 0; i < QualitySettings.names.Length; i++ ) {
            if(QualitySettings.names[i] == GameConstants.DEFAULT_QUALITY_LEVEL) {
                level = i;
            }   
        }

        GameConstants.CURRENT_QUALITY_LEVEL = GameConstants.DEFAULT_QUALITY_LEVEL;
        QualitySettings.SetQualityLevel(level);

        async = Application.LoadLevelAdditiveAsync("RootScreen");
        
        async.allowSceneActivation = false;

        // Measured from the start of the load, not from Start, so Update's 2 second minimum counts
        // from here.
        StartTime = Time.time;

        // The jingle plays only when both music and sound levels are above zero.
        if(PlayerPreferences.MusicLevel > 0 && PlayerPreferences.SoundLevel > 0 && Jingle != null) {
            Jingle.Play ();
        }
    }

    private bool IsKindle {
        get {
            if (!m_isKindle.HasValue) {
                if ( SystemInfo.deviceModel == "Amazon KFAPWA" || 
                    SystemInfo.deviceModel == "Amazon KFAPWI" ||
                    SystemInfo.deviceModel == "Amazon KFTHWA" ||
                    SystemInfo.deviceModel == "Amazon KFTHWI" ||
                    SystemInfo.deviceModel == "Amazon KFSOWI") {
                    m_isKindle = true;
                } else {
                    m_isKindle = false;
                }
            }

            return m_isKindle.Value;
        }
    }

    private void contentCheck() {
        // Starts false, so a thrown exception, an empty signature list or no matching key all end
        // with COMBO_BREAK set.
        bool valid = false;
        try {
            AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
            AndroidJavaObject packageMgr = currentActivity.Call<AndroidJavaObject>("getPackageManager");
            string packageName = currentActivity.Call<string>("getPackageName");
            int GET_SIGNATURES = 64; // PackageManager.GET_SIGNATURES constant is not exposed in AndroidJavaObject, so we hardcode it.
            AndroidJavaObject packageInfo = packageMgr.Call<AndroidJavaObject>("getPackageInfo", packageName, GET_SIGNATURES);
            // Each signature is parsed as an X.509 certificate, and its public key is
            // Base64-encoded and compared with GameConstants.APSKLAL. One match is enough.
            foreach (AndroidJavaObject signature in packageInfo.Get<AndroidJavaObject[]>("signatures"))
            { 
                byte[] certificateArray = signature.Call<byte[]>("toByteArray");

                AndroidJavaObject inputStream = new AndroidJavaObject("java.io.ByteArrayInputStream", certificateArray);
                AndroidJavaClass CertFactoryClass = new AndroidJavaClass("java.security.cert.CertificateFactory");
                AndroidJavaObject certFactory = CertFactoryClass.CallStatic<AndroidJavaObject>("getInstance", "X509");
                AndroidJavaObject cert = certFactory.Call<AndroidJavaObject>("generateCertificate", inputStream);
                AndroidJavaObject publicKey = cert.Call<AndroidJavaObject>("getPublicKey");

                byte[] encoded = publicKey.Call<byte[]>("getEncoded");

                string result = Convert.ToBase64String(encoded);    
                
                if(result == GameConstants.APSKLAL) {
                    valid = true;
                }
            }
        } catch (System.Exception e) {
            GameLog.warn ("Caught an exception checking signature" + e.Message);
        }

        if(!valid) { 
            GameConstants.COMBO_BREAK = true;
        }
    }

    public static void getAndroidAdvertisingId()
    {
        // The device unique identifier stays as the result if any of the calls below throws.
        // Otherwise the value returned by getId replaces it unchecked.
        string advertId = SystemInfo.deviceUniqueIdentifier;

        try {
            AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");

            AndroidJavaObject currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
                        AndroidJavaObject appContext = currentActivity.Call<AndroidJavaObject>("getApplicationContext");

            AndroidJavaClass clientProvider = new AndroidJavaClass("com.google.android.gms.ads.identifier.AdvertisingIdClient");
            AndroidJavaObject adInfo = clientProvider.CallStatic<AndroidJavaObject>("getAdvertisingIdInfo", appContext);

            // http://developer.android.com/reference/com/google/android/gms/ads/identifier/AdvertisingIdClient.html
            string id = adInfo.Call<string>("getId");

            advertId = id;
        }
        catch (Exception e) {
            GameLog.warn ("Caught an exception getting android advertising id " + e.Message);
        }

        GameConstants.ANDROID_ADVERTISING_ID = advertId;
    }

    /// <summary>
    /// On devices where IsKindle is true the mapping is swapped: device LandscapeLeft sets screen
    /// LandscapeRight. Portrait, flat or unknown orientations leave Screen.orientation unchanged.
    /// </summary>
    private void CheckOrientation() 
    {
        if(IsKindle) {
            if (Input.deviceOrientation == DeviceOrientation.LandscapeLeft)
            {
                Screen.orientation = ScreenOrientation.LandscapeRight;
            }
            else if (Input.deviceOrientation == DeviceOrientation.LandscapeRight)
            {
                Screen.orientation = ScreenOrientation.LandscapeLeft;
            }
        } else {
            if (Input.deviceOrientation == DeviceOrientation.LandscapeLeft)
            {
                Screen.orientation = ScreenOrientation.LandscapeLeft;
            }
            else if (Input.deviceOrientation == DeviceOrientation.LandscapeRight)
            {
                Screen.orientation = ScreenOrientation.LandscapeRight;
            }
        }
    }

    private void Update() 
    {
        CheckOrientation ();

        // async is assigned only in OnEnvironmentLoaded, so until GameEnvironment.Load calls back
        // this check is skipped. With allowSceneActivation false, progress
        // stops at 0.9, so the 0.85 threshold is the point where loading is as far as it can go.
        if (!StartedLoad && async != null && async.progress >= 0.85f) 
        {
            // For example, with StartTime 1.0 and now 3.5 the gap is 2.5, which is more than 2, so
            // activation proceeds on this frame.
            float now = Time.time;
            if(now - StartTime > 2) {
                StartedLoad = true;
                async.allowSceneActivation = true;

                // Fades the volume to 0 with a 6.2 value for duration.
                if(Jingle != null) { 
                    // fade out
                    AudioFader.FadeAudio(Jingle, 0.0f, 6.2f, false);
                }

                // Uses a 7 timeout, longer than the 6.2 fade, before DestroyScene removes the
                // logo.
                MonoBehaviorExtensions.SetTimeout(this, 7, DestroyScene);
            }
        }
    }

    public void DestroyScene ()
    {
        // Guarded because the LogoImage field may be unset, or already destroyed by an earlier
        // call.
        if(LogoImage != null) {
            LogoImage.DestroyAllChildren();
            GameObject.Destroy(LogoImage);
        }
    }
}
