/*
 * Wraps one HTTP request made through Unity's WWW: either a GET or POST whose response comes back
 * as text and bytes, or an asset-bundle load shared by every request for the same URL. Perform
 * picks the path. A bundle request joins the static WaitQueue list for its URL, and only the first
 * one starts a loader coroutine, which later delivers a single result to all waiters. Other
 * requests build a URL or form and start WaitForRequest, which polls for completion or timeout.
 * Results reach callers through the HandleSuccess or HandleError hook and then the OnSuccess or
 * OnError event, with the coroutines running on ServiceLocator.CoroutineEngine.
 */
using UnityEngine;
using System.Collections;
using System.IO;
using System.Collections.Generic;
using System;
using System.IO.Compression;

/**
 * Base class for HTTPRequests
 * 
 * DO NOT MODIFY DIRECTLY
**/
public class HTTPRequest
{
	/// <summary>
	/// Lists the bundle requests waiting on one load, keyed by URL. An entry exists only while its
	/// loader runs, and the loader removes it before handing out results.
	/// </summary>
	public static Dictionary<string, List<HTTPRequest>> WaitQueue = new Dictionary<string, List<HTTPRequest>>();

    //Are we loading an asset?
	public bool AssetBundleRequest;
	
	public event SuccessHandler OnSuccess;
	public event ErrorHandler OnError;
	
	public string ResponseBody {get;set;}
    public byte[] ResponseBytes { get; set; }
    public string Error {get;set;}
	
	protected bool m_isPost = false;
	public bool IsPost {
		get {
			return m_isPost;
		}
		set {
			m_isPost = value;
		}
	}
	
	protected Dictionary<string,string> m_Params;
	
	public Dictionary<string,string> Parameters
	{
		get {
			if(m_Params == null)
				m_Params = new Dictionary<string,string>();
			
			return m_Params;
		}
		set {
			m_Params = value;
		}
	}
	
	/// <summary>
	/// Version passed to Unity's bundle cache. A different number for the same URL is cached and
	/// checked as a separate version.
	/// </summary>
	public int AssetVersion = 1;
            
	protected bool m_CacheBust = true;
    /// <summary>
    /// Fast selects the file-based cache path when GameConstants.ENABLE_FAST_CACHE is on.
    /// IsPrefetch marks requests that only warm the cache and accept success without a bundle.
    /// </summary>
    public bool Fast;
    public bool IsPrefetch;
	
	public bool CacheBust 
	{
		get { return m_CacheBust; }
		set { m_CacheBust = value; }
	}

    public string URL { get; set; }

    public ByteArray Bytes { get; set; }

    /// <summary>
    /// Seconds of Time.time a non-bundle request may run before CheckTimeout disposes it. Zero or
    /// less means no limit.
    /// </summary>
    public float Timeout;
    /// <summary>
    /// ChosenOne marks the request that started the shared bundle load, and Done is set when a
    /// bundle result is delivered. Cached records whether the bundle version was already in Unity's
    /// cache before loading.
    /// </summary>
    public bool ChosenOne;
    public bool Done;
    public bool Cached;
    public static List<HTTPRequest> OutstandingBundleRequests = new List<HTTPRequest>();
    public AssetBundle AssetBundle;
	
	protected WWWForm m_Form;
	public WWW m_WWW;
    /// <summary>
    /// Call stack captured in Perform. It is logged if delivering a bundle result throws, so the
    /// log shows where the request was made.
    /// </summary>
    private string StackTrace;

    public HTTPRequest(string url)
    {
        URL = url;
    }


    public void addParam(string param, string val)
    {
        // Dictionary.Add throws if the same parameter name is added twice.
        this.Parameters.Add(param, val);
    }

	protected bool isDisposed;
    
	public void Perform()
	{
        StackTrace = Environment.StackTrace;

        if (this.AssetBundleRequest == true)
        {
            if (WaitQueue.ContainsKey(URL) == false)
            {
                WaitQueue[URL] = new List<HTTPRequest>();
                // The first request for a URL owns the load and also waits on it, so it receives
                // the result through the same loop as later arrivals.
                ChosenOne = true;
                WaitQueue[URL].Add(this);
                if(this.Fast == true && GameConstants.ENABLE_FAST_CACHE == true) {
                    ServiceLocator.CoroutineEngine.StartCoroutine(FastWaitForAssetBundle(this, URL));
                } else {
                    ServiceLocator.CoroutineEngine.StartCoroutine(WaitForAssetBundle(this, URL));
                }

            }
            else
            {
                // Later requests for the same URL only queue, receive the first load's result and
                // start no download of their own.
                WaitQueue[URL].Add(this);
            }
                
        }
        else {
            if(m_isPost)
            {
                // When Bytes is set, those bytes are posted as the body and Parameters is ignored.
                // Otherwise each parameter becomes a form field.
                if(this.Bytes == null)
                {
                    m_Form = new WWWForm();
				
                    foreach(KeyValuePair<string,string> entry in Parameters)
                    {
                        m_Form.AddField(entry.Key,entry.Value);
                    }
                }

                string URL = this.URL;

                // Appends zzcb set to the current tick count so each POST URL differs, joining
                // with ? or & depending on whether a query already exists.
                if(CacheBust)
                {
                    if(!URL.Contains("?"))
                        URL += "?zzcb="+DateTime.Now.Ticks;
                    else	
                        URL += "&zzcb="+DateTime.Now.Ticks;
                }

                if(this.Bytes == null)
                {
                    m_WWW = new WWW(URL,m_Form);
                }
                else
                {
                    m_WWW = new WWW(URL,this.Bytes.Bytes);

                }

            }
            else
            {
                string URL = this.URL;

                // file: URLs are opened unchanged, with no parameters and no cache busting.
                if(!URL.StartsWith("file:"))
                {
                    if(!URL.Contains("?"))
                        URL += "?";
                    else
                        URL += "&";

                    foreach(KeyValuePair<string,string> entry in Parameters)
                    {
                        URL = URL + WWW.EscapeURL(entry.Key) +"="+WWW.EscapeURL(entry.Value)+"&";
                    }

                    // Every parameter ends with &, so either the cache-bust value closes the list
                    // or the trailing & or ? is trimmed. With a=1 and b=2, base becomes
                    // base?a=1&b=2&zzcb=<ticks>, or base?a=1&b=2 without busting.
                    if(CacheBust)
                    {					
                        URL = URL + "zzcb="+DateTime.Now.Ticks;
                    }
                    else
                    {
                        URL = URL.TrimEnd('&', '?');
                    }
                }
                m_WWW = new WWW(URL);
            }
            // GET and POST both finish here, while bundle loads are awaited by their own
            // coroutines.
            ServiceLocator.CoroutineEngine.StartCoroutine(WaitForRequest(this, m_WWW));
        }
	}
	
	public virtual void HandleSuccess()
	{
		 
	}
    
    public virtual void HandleError(){}

    private IEnumerator WaitForAssetBundle(HTTPRequest request, string URL)
    {
        // LoadFromCacheOrDownload needs the cache system ready, so this yields one frame at a time
        // until it is.
        while (Caching.ready == false)
        { 
        yield return null; 
        }
        bool cached = Caching.IsVersionCached(URL, request.AssetVersion);
        request.Cached = cached;
        this.m_WWW = WWW.LoadFromCacheOrDownload(URL, request.AssetVersion);
        yield return m_WWW;
        // In the editor, uncached loads can be held back 1.2 to 3 seconds to imitate a slow
        // network.
        if (GameConstants.isEditor && GameConstants.SIMULATE_NETWORK_DELAY && !cached)
        {
            yield return new WaitForSeconds(UnityEngine.Random.RandomRange(1.2f,3.0f));
        }

        int retryCount = 0;
        bool success = true;
        // Retries while the load has an error or produced no bundle. retryCount allows three
        // reloads, and on the fourth pass the loop exits with whatever the last load left.
        while (m_WWW.error != null || m_WWW.assetBundle == null)
        {
            success = false;
            if (retryCount > 2)
            {
                break;
            }
            retryCount ++;
            GameLog.warn("[HTTP FAIL] EMPTY BUNDLE, ATTEMPTING RELOAD " + URL + m_WWW.error);
            bool suspectCorrupt = false;
            // No error but no bundle is handled by reloading with a fixed CRC argument and setting
            // suspectCorrupt for the check after the reload.
            if (m_WWW.error == null)
            { 
                GameLog.warn("[HTTP FAIL] SUSPECT CORRUPT "+ URL);
                m_WWW.Dispose();
                suspectCorrupt = true;
                m_WWW = WWW.LoadFromCacheOrDownload(URL, request.AssetVersion, 1);

            }
            else
            { 
                GameLog.warn("[HTTP FAIL] RETRYING ON ERROR" + URL + ":" + m_WWW.error);
                // For CRC errors, the sixth space-separated word of the message, with periods
                // removed, is parsed as hex and passed as the expected CRC for the reload. A
                // message that is too short or not hex makes this throw.
                if (m_WWW.error.Contains("CRC"))
                {
                    string[] parts = m_WWW.error.Split(' ');
                    UInt32 crc = 0;
                    crc = Convert.ToUInt32(parts[5].Replace(".", ""), 16);
                    GameLog.warn("NEW CRC2 IS " + crc);
                    m_WWW.Dispose();
                    m_WWW = WWW.LoadFromCacheOrDownload(URL, request.AssetVersion, crc);
                }
                else
                {
                    m_WWW.Dispose();
                    m_WWW = WWW.LoadFromCacheOrDownload(URL, request.AssetVersion);
                }
            }

            yield return m_WWW;
            GameLog.warn("[HTTP FAIL] RETRYING COMPLETED " + URL);
            if (m_WWW.error != null)
            {
                // If the corrupt-entry reload itself fails with a CRC error, the CRC parsed from
                // that message gets one more load within the same pass.
                if (suspectCorrupt && m_WWW.error.Contains("CRC"))
                {
                    GameLog.warn("[HTTP FAIL] CRC CHECK " + URL + m_WWW.error);
                string[] parts = m_WWW.error.Split(' ');
                UInt32 crc = 0;
                crc = Convert.ToUInt32(parts[5].Replace(".", ""), 16);
                m_WWW.Dispose();
                m_WWW = WWW.LoadFromCacheOrDownload(URL, request.AssetVersion, crc);

                yield return m_WWW;
                }
                else
                {
                    GameLog.warn("[HTTP FAIL] RETRY HIT ERROR " + URL+m_WWW.error);
                }
            }
            else
            {
                // Success ends the loop early. An error-free reload that still has no bundle goes
                // back to the loop condition and tries again.
                if(m_WWW.assetBundle != null)
                {
                    GameLog.warn("[HTTP FAIL] RETRY SUCCEEDED "+m_WWW.assetBundle);
                    success = true;
                    break;
                }
                
            }
   
             
            
        }

        // A prefetch only fills the cache. When every waiter is a prefetch, the bundle and its
        // loaded objects are unloaded, and waiters get success without a bundle.
        if(this.IsPrefetch == true && m_WWW.assetBundle != null && WaitQueue[URL].TrueForAll(r => r.IsPrefetch))
        {
            m_WWW.assetBundle.Unload(true);
        }
        try {
            
            // Removing the key before notifying means a handler that requests the same URL again
            // starts a fresh load instead of joining this finished one.
            List<HTTPRequest> waiters = WaitQueue[URL];
            WaitQueue.Remove(URL); 
            for (int i = 0; i < waiters.Count; i++)
            {
                waiters[i].HandleAssetBundleResponse(this.m_WWW);
            }
            // The shared WWW is disposed only after every waiter's hook and event have run.
            this.m_WWW.Dispose();
            
        }
        catch (Exception ex)
        {

            GameLog.error("HTTP LOAD FAIL:: " + URL + " TRACE: " + ex.StackTrace + " MSG: " + ex.Message);
            GameLog.error("HTTP LOAD FAIL:: " + URL + " bTRACE: " + request.StackTrace);
        }
        }

    private IEnumerator FastWaitForAssetBundle(HTTPRequest request, string URL) {
        // Maps the bundle URL to a file under persistentDataPath/assets by dropping the ASSET_URL
        // prefix. ASSET_URL + ui/a.bundle is stored at persistentDataPath/assets/ui/a.bundle and
        // downloaded from ASSET_URL + ui/a.bin.
        string localPath = Application.persistentDataPath+"/assets/"+URL.Replace(GameConstants.ASSET_URL, string.Empty);
        AssetBundle assetBundle = null;
        WWW www = null;

        int retryCount = 0;
        while(assetBundle == null) {
            // Each pass uses up one try, including passes whose download, write or load fails.
            // After three tries the request goes to WaitForAssetBundle, which then serves and
            // removes the same WaitQueue entry.
            if(retryCount > 2) {
                GameLog.warn("[FAST CACHE FAIL] Falling back to standard loading after too many retries: "+URL);
                if(www != null) www.Dispose();
                ServiceLocator.CoroutineEngine.StartCoroutine(WaitForAssetBundle(request, URL));
                yield break;
            }
            ++retryCount;

            if(File.Exists(localPath) == false) {
                string ext = ".bin";
                string remotePath = URL.Replace(".bundle", ext);
                www = new WWW(remotePath);
                yield return www;
                if(www.error == null) {
                    byte[] bytes = null;
                    TimeTracker.StartTime("Exec.DecompressAssetBundle");
                    // Decompress treats .bin as LZMA, and the decompressed bytes are what get
                    // written to disk.
                    bytes = Decompress(www.bytes, ext);
                    TimeTracker.DeltaTime("Exec.DecompressAssetBundle", false);
                    // The new cache size is worked out first but stored only after the file has
                    // been fully written.
                    long newCacheSize = GameConstants.FAST_CACHE_SIZE + bytes.Length;
                    string[] folders = localPath.Split('/');
                    // Cuts the file name off the path to get the directory, which is created
                    // before File.Create.
                    string dirPath = localPath.Replace(folders[folders.Length-1], string.Empty);
                    try {
                        TimeTracker.StartTime("Exec.WriteAssetBundle");
                        Directory.CreateDirectory(dirPath);
                        FileStream fs = File.Create(localPath);
                        fs.Write(bytes, 0, bytes.Length);
                        fs.Close();
                        GameConstants.FAST_CACHE_SIZE = newCacheSize;
                        TimeTracker.DeltaTime("Exec.WriteAssetBundle", false);
                    }
                    catch(Exception err) {
                        GameLog.warn("[FAST CACHE FAIL] Write to disk failed: "+localPath+" "+err.Message);
                        continue;
                    }
                }
                else {
                    GameLog.warn("[FAST CACHE FAIL] Download failed: "+remotePath+" "+www.error);
                    continue;
                }
            }

            // A prefetch with only prefetch waiters stops once the file exists and never loads it,
            // so assetBundle stays null; FastHandleAssetBundleResponse counts that as success.
            if(this.IsPrefetch == false || WaitQueue[URL].TrueForAll(r => r.IsPrefetch) == false) {
                try {
                    assetBundle = AssetBundle.LoadFromFile(localPath);
                    // A file that fails to load is deleted so the next pass downloads it again.
                    if(assetBundle == null) {
                        GameLog.warn("[FAST CACHE FAIL] CreateFromFile failed: "+localPath);
                        File.Delete(localPath);
                    }
                }
                catch(Exception err) {
                    GameLog.warn("[FAST CACHE FAIL] Cache read failed: "+localPath+" "+err.Message);
                    assetBundle = null;
                    File.Delete(localPath);
                }
            }
            else {
                break;
            }
        }

        try {
            List<HTTPRequest> waiters = WaitQueue[URL];
            WaitQueue.Remove(URL);
            for(int i=0; i<waiters.Count; ++i) {
                waiters[i].FastHandleAssetBundleResponse(assetBundle);
            }
            if(www != null) www.Dispose();
        }
        catch(Exception ex) {
            GameLog.error("HTTP LOAD FAIL:: "+URL+" TRACE: "+ex.StackTrace+" MSG: "+ex.Message);
            GameLog.error("HTTP LOAD FAIL:: "+URL+" bTRACE: "+request.StackTrace);
        }
    }

    public void FastHandleAssetBundleResponse(AssetBundle assetBundle) {
        
        this.Done = true;
        // A prefetch counts as success even with a null bundle, because the fast path can stop
        // before loading the file.
        if (assetBundle != null || this.IsPrefetch)
        {

            this.AssetBundle = assetBundle;
            HandleSuccess();
            if (OnSuccess != null)
            {
                OnSuccess(this);
            }
        }
        else
        {
            GameLog.error("NULL BUNDLE " + URL);
            this.Error = "NULL BUNDLE " + URL;
            HandleError();
            if (OnError != null)
            {
                OnError(this);
            }
        }
    }

	public byte[] Decompress(byte[] data, string ext)
	{
        // Reads the gzip stream in 4 KB chunks until Read returns 0.
        if (ext == ".gz")
        {
            using (GZipStream decompressionStream = new GZipStream(new MemoryStream(data),
                                          CompressionMode.Decompress))
            {

                byte[] buffer = new byte[4096];
                using (var memory = new MemoryStream())
                {
                    int count = 0;
                    do
                    {
                        count = decompressionStream.Read(buffer, 0, 4096);
                        if (count > 0)
                        {
                            memory.Write(buffer, 0, count);
                        }
                    }
                    while (count > 0);
                    return memory.ToArray();
                }
            }
        }
        else if(ext == ".bin" || ext == ".lzma")
        {
            return LZMAtools.DecompressLZMAByteArrayToByteArray(data);
        }
        return null;
	}

    public void HandleAssetBundleResponse(WWW www)
    {
        this.Done = true;

        this.m_WWW = www;
        if (this.m_WWW.error == null)
        {
            // A prefetch waiter succeeds without keeping the bundle, because a prefetch-only load
            // unloads it before delivery.
            if (m_WWW.assetBundle != null || this.IsPrefetch)
            {
                if (this.IsPrefetch == false)
                {
                    this.AssetBundle = this.m_WWW.assetBundle;
                }
                HandleSuccess();
                if (OnSuccess != null)
                {
                    OnSuccess(this);
                }
            }
            else
            {
                GameLog.warn("[HTTP FAIL] FAILED TO LOAD " + URL + this.m_WWW.error);
                if (this.m_WWW.assetBundle == null)
                {
                    GameLog.error("NULL BUNDLE " + URL);
                }
                this.Error = m_WWW.error;
                HandleError();
                if (OnError != null)
                {
                    OnError(this);
                }
            }
        }
        else
        {
            GameLog.warn("[HTTP FAIL] FAILED TO LOAD " + URL + this.m_WWW.error);
            if (this.m_WWW.assetBundle == null)
            {
                GameLog.error("NULL BUNDLE " + URL);
            }
            this.Error = m_WWW.error;
            HandleError();
            if (OnError != null)
            {
                OnError(this);
            }
        }
    }
    
    private IEnumerator WaitForRequest(HTTPRequest request, WWW www)
    {
        // Waits for CheckTimeout, which returns once the download finishes or the request has been
        // disposed.
        yield return ServiceLocator.CoroutineEngine.StartCoroutine(CheckTimeout());
        
        // isDisposed being set here means ForceDispose ran, from the timeout or an outside call.
        // The request is then reported as a "Timeout" error and the flag is cleared.
        if(this.isDisposed == true)
        {
            request.Error = "Timeout";
            request.HandleError();
            if(request.OnError != null)
			{
                GameLog.warn("TIMED OUT!!!");
				request.OnError (request);
			}
            this.isDisposed = false;
        }
        else{
            if(www.error == null)
            {
                request.ResponseBody = www.text;         
                request.ResponseBytes = www.bytes;   
                request.HandleSuccess();
                if(request.OnSuccess != null)
                    request.OnSuccess(request);
            }
            else
            {
                GameLog.error("[HTTP FAIL] " + request.URL + " " + www.error);
                request.Error = www.error;
                request.HandleError ();
               if(request.OnError != null)
                   request.OnError (request);
            }
        }
        www.Dispose();
    }


    private IEnumerator CheckTimeout()
    {
        float startTime = Time.time;
        while(!this.isDisposed && !this.m_WWW.isDone)
        {
            // Time.time follows Time.timeScale, so the timeout measures scaled game time. With
            // Timeout 10, the request is disposed on the first frame at least 10 seconds after the
            // wait began.
            if(this.Timeout > 0.0f && (Time.time - startTime) >= Timeout)
            {
                ForceDispose();
                break;
            }
            yield return null;
        }

        yield return null;
        

    }

    public void ForceDispose()
    {

        // Repeat calls do nothing, and the flag tells WaitForRequest that the request was cut
        // short.
        if(!this.isDisposed)
        {
            this.isDisposed = true;
            this.m_WWW.Dispose();
        }
        
    }
}
