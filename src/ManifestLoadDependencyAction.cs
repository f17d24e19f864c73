/*
 * Decides which asset manifest the game uses at startup and passes it to the resource cache.
 * Execute asks the server for the current manifest version. HandleVersionLoaded then does one of
 * four things: stops startup with a panic, loads no manifest, reuses the copy saved on disk, or
 * calls FetchManifest to download a gzipped manifest. ProcessManifest saves a downloaded manifest,
 * keeping the previous one as manifest-old, then loads it and runs PerformCleanup. PerformCleanup
 * deletes cached bundles whose entry in the old manifest no longer matches the new one. Failed
 * requests are retried with growing delays, and the executor hears of completion only after a
 * manifest, or none, has been loaded.
 */
using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;
using Ionic.Zlib;

public class ManifestLoadDependencyAction : IDependencyAction
{
    /// <summary>
    /// Holds the manifest version of the last manifest saved to disk. HandleVersionLoaded compares
    /// it with the server's version to decide whether the cached manifest can be reused.
    /// </summary>
    public static string VERSION_LOCAL_PATH = Application.persistentDataPath + "/manifest/version.txt";
    public static string MANIFEST_LOCAL_PATH = Application.persistentDataPath + "/manifest/manifest.txt";
    /// <summary>
    /// The manifest that was current before the latest download. PerformCleanup reads it, and it is
    /// deleted only after a complete pass over it.
    /// </summary>
    public static string OLD_MANIFEST_LOCAL_PATH = Application.persistentDataPath + "/manifest/manifest-old.txt";

    /// <summary>
    /// Shared by the version and manifest requests. It is reset to zero before the manifest
    /// request, so each stage gets its own retries.
    /// </summary>
    private int retryCount = 0;

    #region IDependencyAction
    private DependencyExecutor m_executor;
    public DependencyExecutor Executor
    {
        get { return m_executor; }
        set { m_executor = value; }
    }

    public string Name
    {
        get { return "ManifestLoadDependencyAction";  }
    }

    public string FriendlyName
    {
        get { return "Checking for new content"; }
    }

    /// <summary>
    /// The executor must finish all three of these before Execute is called, because this action
    /// uses ServiceLocator services and the network.
    /// </summary>
    public List<string> Dependencies
    {
        get
        {
            List<string> result = new List<string>();
            result.Add("ServiceLocatorDependencyAction");
            result.Add("InternetConnectivityDependencyAction");
            result.Add("UnityInitDependencyAction");
            return result;
        }
    }

    public void Execute()
    {
        FetchVersion();
    }
    #endregion

    #region local
    public void FetchVersion()
    {
        string platformString = Application.platform.ToString();
        // An editor that points at any server other than the local one reports itself as an
        // iPhone, so it receives the same version answer as devices.
        if (GameConstants.isEditor && GameConstants.BASE_SERVER_URL != "http://localhost:62337/")
        {
            platformString = "IPhonePlayer";
        }

        // Checked after the editor override, so a Kindle build always reports "Kindle".
        if (GameConstants.IS_KINDLE)
        {
            platformString = "Kindle";
        }

        HTTPRequest request = new HTTPRequest(GameConstants.BASE_SERVER_URL + "version" + "?platform=" + platformString + "&clientVersion=" + GameConstants.APP_VERSION);
        request.OnSuccess += HandleVersionLoaded;
        request.OnError += HandleVersionLoadError;
        request.Perform();
    }

    private void HandleVersionLoadError(HTTPRequest request)
    {
        // With MAX_RETRIES 3 and a 500 ms base, the first failure retries after 500 * 2^1 = 1000
        // ms and the second after 2000 ms. The third failure makes retryCount 3 and ends in the
        // panic popup.
        retryCount++;
        if (retryCount < MAX_RETRIES)
        {
            var delay = retryBackOffMs * Math.Pow(2.0, retryCount);
            ServiceLocator.CoroutineEngine.SetTimeout((float)delay / 1000f, FetchVersion);
        }
        else
        {
            ServiceLocator.MainGame.PanicExplicit("ManifestLoadError", "Server Error", "We're sorry, but we're experiencing an intermittent server outage. Please try again in a few moments.", false);
        }
    }

    private void HandleVersionLoaded(HTTPRequest request)
    {
        // Both timestamps are looked up by this action's Name, so Name must match the key the
        // executor recorded.
        double timeInQueue = Executor.currentTime - Executor.dependencyStartEnqueueTime[Name];
        double timeInExec = Executor.currentTime - Executor.dependencyStartExecuteTime[Name];
        GameLog.warnSample("Manifest version fetch completed after time queued: " + timeInQueue + " MS, exec: " + timeInExec + " MS");

        // The response is expected to wrap its fields in a "Data" object; only the fields inside
        // it are read below.
        Dictionary<string, object> response = Json.Deserialize(request.ResponseBody) as Dictionary<string, object>;
        response = response["Data"] as Dictionary<string, object>;

        if(response.ContainsKey("appDeployment"))
        {
            GameConstants.SERVER_ENVIRONMENT = response["appDeployment"] as string;
        }

        // The presence of "appDown" alone stops startup, whatever its value. The server message is
        // used if one is present, and the executor is never told this action finished.
        if(response.ContainsKey("appDown"))
        {
            string appDownMessage = string.Empty;
            if(response.ContainsKey("appDownMessage"))
                appDownMessage = response["appDownMessage"] as string;
            if(!string.IsNullOrEmpty(appDownMessage))
                ServiceLocator.MainGame.PanicExplicit("AppDown", "Server Maintenance", appDownMessage, false);
            else
                ServiceLocator.MainGame.PanicExplicit("AppDown", "Server Maintenance", "The Stormborn servers are currently undergoing scheduled maintenance. Please try again soon!",
                    false);
            return;
        }

        // A set invalidVersion flag hands control to VersionPanic and also leaves the action
        // incomplete.
        if(response.ContainsKey("invalidVersion") && Convert.ToBoolean(response["invalidVersion"]))
        {
            ServiceLocator.MainGame.VersionPanic();
            return;
        }

        GameConstants.SERVER_VERSION = response["serverVersion"] as string;
        GameConstants.MANIFEST_VERSION = response["manifestVersion"] as string;
        GameLog.info("Manifest version: " + GameConstants.MANIFEST_VERSION);

        // With an "unknown" server version, the resource cache gets a null manifest and the action
        // completes at once. Nothing is saved to disk and no cleanup runs.
        if (GameConstants.SERVER_VERSION == "unknown")
        {
            ServiceLocator.ResourceCache.LoadAssetManifest(null);
            Executor.onActionComplete(this);
            return;
        }

        //retrieve the version of data we already have in the fast-cache
        string localVersion = null;
        try
        {
            // A missing or unreadable version file leaves localVersion null, which forces a
            // download below.
            localVersion = File.ReadAllText(VERSION_LOCAL_PATH).Trim();
        }
        catch(Exception)
        {
        }

        if (localVersion == GameConstants.MANIFEST_VERSION)
        {
            //same version, attempt to load from cache
            try
            {
                string manifest = File.ReadAllText(MANIFEST_LOCAL_PATH);
                // An empty cached manifest counts as missing and falls through to the download.
                if (manifest.Length > 0)
                {
                    ProcessManifest(manifest, false);
                    return;
                }
            }
            catch(Exception)
            {

            }
        }
        
        //if all else fails, fetch manifest from server
        //there are new assets available; pull down the manifest
        retryCount = 0;
        FetchManifest();
        return;
    }
    #endregion

    public void FetchManifest()
    {
        // Example: manifest version 12 on Android with variant "atc" in "staging" gives
        // BASE_STATIC_URL + "assets/versioned/manifest/12/android_manifest_shared-atc-prod.txtgz".
        string url = GameConstants.BASE_STATIC_URL + "assets/versioned/manifest/" + GameConstants.MANIFEST_VERSION + "/";

        if (Application.platform == RuntimePlatform.Android)
        {
            url += "android_";
        }
        else
        {
            url += "ios_";
        }

        string env = GameEnvironment.ENVIRONMENT;
        string variant = GameEnvironment.BUILD_VARIANT;

        // Staging builds download the prod manifest.
        if (env == "staging")
        {
            env = "prod";
        }
        url += "manifest_shared";

        // Any other build variant adds no suffix, so the URL ends in "manifest_shared-" plus the
        // environment.
        if (variant == "pvrtc" || variant == "dxt5" || variant == "atc")
        {
            url = url + "-" + variant;
        }
        url = url + "-" + env;

        url += ".txtgz";


        GameLog.info("Manifest URL: " + url);

        HTTPRequest request = new HTTPRequest(url);
        request.OnSuccess += HandleManifestLoaded;
        request.OnError += HandleManifestLoadError;
        request.Perform();
    }

    private void HandleManifestLoaded(HTTPRequest request)
    {
        double timeInQueue = Executor.currentTime - Executor.dependencyStartEnqueueTime[Name];
        double timeInExec = Executor.currentTime - Executor.dependencyStartExecuteTime[Name];
        GameLog.warnSample("Manifest content fetch completed after time queued: " + timeInQueue + " MS, exec: " + timeInExec + " MS");

        // The download is gzip bytes; it is inflated and read as UTF-8 text before it is
        // processed.
        string manifest = System.Text.Encoding.UTF8.GetString(Decompress(request.ResponseBytes));
        ProcessManifest(manifest, true);
    }

    private void HandleManifestLoadError(HTTPRequest request)
    {
        retryCount++;
        if (retryCount < MAX_RETRIES)
        {
            var delay = retryBackOffMs * Math.Pow(2.0, retryCount);
            // Same back-off as the version request: 1 s, then 2 s, then the panic on the third
            // failure.
            ServiceLocator.CoroutineEngine.SetTimeout((float)delay / 1000f, FetchManifest);
        }
        else
        {
            ServiceLocator.MainGame.PanicExplicit("ManifestLoadError", "Server Error", "We're sorry, but we're experiencing an intermittent server outage. Please try again in a few moments.", false);
        }
    }

    protected void ProcessManifest(string manifest, bool isNew)
    {
        if (isNew)
        {
            Directory.CreateDirectory(Application.persistentDataPath + "/manifest/");

            try
            {
                // The current manifest is kept as the old one before it is overwritten, so
                // PerformCleanup can compare old and new entries.
                System.IO.File.Copy(MANIFEST_LOCAL_PATH, OLD_MANIFEST_LOCAL_PATH, true);
            }
            catch(Exception)
            {//just catch, this will fail if there's no old manifest
            }

            try
            {
                // The version is written before the manifest text. A save failure is only logged,
                // and the manifest is still loaded from memory.
                System.IO.File.WriteAllText(VERSION_LOCAL_PATH, GameConstants.MANIFEST_VERSION);

                System.IO.File.WriteAllText(MANIFEST_LOCAL_PATH, manifest);
            }
            catch(Exception e)
            {
                GameLog.warn("[FAST CACHE FAIL] ERROR SAVING MANIFEST: " + e.Message);
            }
        }

        // LoadAssetManifest must run before PerformCleanup, because cleanup compares against
        // ServiceLocator.ResourceCache.assetVersions, which the new manifest fills.
        ServiceLocator.ResourceCache.LoadAssetManifest(manifest);
        GameLog.info("After resourcecache.LoadAssetManifest");

        PerformCleanup();

        Executor.onActionComplete(this);
    }

    protected void PerformCleanup()
    {
        //get the current cache size for stats
        GameConstants.FAST_CACHE_SIZE = GetAssetCacheSize();

        //if our cache size is zero - that means the fastcache doesn't have anything in it - we know for a fact then
        //that there's nothing in it to cleanup
        if(GameConstants.FAST_CACHE_SIZE == 0)
            return;

        // badCachePath is used only for the error log. It stays null if the failure comes before
        // any mismatch, such as a missing old manifest file, and then nothing is logged.
        string badCachePath = null;
        string oldLine = null;
        bool performedDelete = false;

        //read in the old manifest, and compare it to our new version
        //if any asset version is lower in the new manifest, we need to delete those
        //to free up fast cache
        try
        {
            Dictionary<string, Dictionary<string, int>> newAssets = ServiceLocator.ResourceCache.assetVersions;
            using(StreamReader oldManifest = new StreamReader(OLD_MANIFEST_LOCAL_PATH))
            {
                //read through it; just a list of name,version per line
                while(true)
                {
                    oldLine = oldManifest.ReadLine();
                    if(oldLine == null)
                    {
                        // The flag is set only when the whole file has been read. Any exception in
                        // the loop leaves it false, so the old manifest stays for the next run.
                        performedDelete = true;
                        break;
                    }

                    string[] splitLine = oldLine.Split(',');
                    // Only lines of the form name,version are used; any other line is skipped.
                    if(splitLine.Length == 2)
                    {
                        string name = splitLine[0];
                        string version = splitLine[1];

                        //break this down into the name, type and extension
                        string[] names = name.Split('/');
                        // Example: "x/hero/knight.png,3" gives type "hero", ext ".png" and skuName
                        // "knight". A name with no '/' throws, which ends the scan.
                        string skuName = names[names.Length - 1];
                        string type = names[names.Length - 2];

                        string[] nameSplit = skuName.Split('.');
                        string ext = "." + nameSplit[nameSplit.Length - 1];
                        skuName = skuName.Replace(ext, string.Empty);

                        //if this asset exists - compare versions
                        if(!newAssets.ContainsKey(type) || !newAssets[type].ContainsKey(skuName) || newAssets[type][skuName] != Convert.ToInt32(version))
                        {
                            //version mismatch - delete from fast cache
                            badCachePath = Application.persistentDataPath + "/assets/" + type + "/" + skuName + ext + "/v" + version + "/" + skuName + ext + "." + type + ".bundle";
                            if(File.Exists(badCachePath))
                            {
                                File.Delete(badCachePath);
                            }
                        }
                    }
                }
            }
        }
        catch(Exception e)
        {
            if(badCachePath != null)
                GameLog.warn("[FAST CACHE FAIL] ERROR DELETING FILE: " + badCachePath + " " + e.Message);
        }

        //yay, if we didn't have the manifest messed up from something, we can delete the old manifest
        if(performedDelete)
        {
            File.Delete(OLD_MANIFEST_LOCAL_PATH);
        }

        // Measured again so FAST_CACHE_SIZE reflects the deletions.
        GameConstants.FAST_CACHE_SIZE = GetAssetCacheSize();

    }

    protected long GetAssetCacheSize()
    {
        try
        {
            // Sums the size of every file under the assets folder, in all subfolders. Any error,
            // such as a missing folder, gives 0, which makes PerformCleanup skip its work.
            string[] allFiles = System.IO.Directory.GetFiles(Application.persistentDataPath + "/assets/", "*.*", System.IO.SearchOption.AllDirectories);
            long result = 0;
            foreach(var file in allFiles)
            {
                System.IO.FileInfo fileInfo = new System.IO.FileInfo(file);
                result += fileInfo.Length;
            }

            return result;
        }
        catch(Exception)
        {
            return 0; //welp
        }
    }

    protected Byte[] Decompress(Byte[] gzip)
    {
        GameLog.info("Decompressing gzip");
        // Create a GZIP stream with decompression mode.
        // ... Then create a buffer and write into while reading from the GZIP stream.
        using(GZipStream stream = new GZipStream(new MemoryStream(gzip), CompressionMode.Decompress))
        {
            // The stream is read in 2048-byte chunks until Read returns 0, because the inflated
            // size is not known in advance.
            const int size = 2048;
            byte[] buffer = new byte[size];
            using(MemoryStream memory = new MemoryStream())
            {
                int count = 0;
                do
                {
                    count = stream.Read(buffer, 0, size);
                    if(count > 0)
                    {
                        memory.Write(buffer, 0, count);
                    }
                }
                while(count > 0);
                return memory.ToArray();
            }
        }
    }
 
    /// <summary>
    /// Counts attempts, not retries: a value of 3 allows two delayed retries after the first
    /// failure.
    /// </summary>
    private int MAX_RETRIES = 3;
    private int retryBackOffMs = 500;
}
