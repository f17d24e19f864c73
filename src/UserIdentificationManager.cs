/*
 * Establishes the player's server identity and keeps its credentials in persistence. identifyUser
 * reads the stored user id and auth token and queues either an account-setup or an account-check
 * dependency; on the returning path it also loads the credentials into GameState.Authentication
 * and raises UserIdentified through RaiseIdentified. A new account comes from a createAccount
 * request whose success, like LoadUserData, goes through recordAccountCredentials and then
 * loadSnInfoFromPersistence. Failed requests retry with exponential backoff, and server error
 * codes go to UserIdentifyFailed.
 */
using System;
using System.Collections.Generic;

public class UserIdentificationManager 
{
	public static string SCREENNAME_MAPPING_TYPE = "ScreenName";
	public static string EMAIL_MAPPING_TYPE = "EMAIL";
	public static string FB_MAPPING_TYPE = "FB";
	private static string ACCOUNT_ID_PROPERTY_NAME = "DEVICE_ACCOUNT_ID";
	/// <summary>
	/// identifyUser treats the device as a returning user only when values exist under both this
	/// key and the platform user id key.
	/// </summary>
	public static string ACCOUNT_AUTH_TOKEN = "DEVICE_ACCOUNT_AUTH_TOKEN";
	private static string ACCOUNT_AUTH_PIN = "DEVICE_ACCOUNT_AUTH_PIN";
	public static string ACCOUNT_PLATFORM_USER_ID = "DEVICE_PLATFORM_USER_ID";
	public static string ACCOUNT_PLATFORM_ID = "DEVICE_PLATFORM_ID";
	private static string ACCOUNT_SN_INFO = "DEVICE_SN_INFO";
	private static string ACCOUNT_ENVIRONMENT_ID = "DEVICE_ENVIRONMENT_ID";

	public event Callback UserAccountCreationError;
	public event UserIdentifiedHandler UserIdentified;
	public event UserFailedIdentifyHandler UserIdentifyFailed;

	/// <summary>
	/// Failed createAccount requests counted on this instance; it sets both the backoff delay and
	/// the cap of five attempts.
	/// </summary>
	private int retryCount = 0;
	private int MAX_RETRIES = 5;
	private int retryBackOffMs = 500; 

	public UserIdentificationManager() 
	{
	}

	public void identifyUser()
	{
		// Flushes before any lookup below, so the reads see the flushed store.
		if (GameConstants.RESET_REQUESTED)
		{
			GameLog.warn("RESET REQUESTED!!!!, FLUSHING PERSISTENCE");
			ServiceLocator.persistence.flush();
		}

		string accountId = ServiceLocator.persistence.getProperty(ACCOUNT_PLATFORM_USER_ID);
		// In the editor, a non-empty debug id replaces the stored id, lowercased.
		if(!string.IsNullOrEmpty(ServiceLocator.RootScreen.DebugID) && GameConstants.isEditor)
		{
			accountId = ServiceLocator.RootScreen.DebugID.ToLower();
		}

		string authToken = ServiceLocator.persistence.getProperty(ACCOUNT_AUTH_TOKEN);
		// A missing id or a missing token is enough to take the new-account path.
		if (string.IsNullOrEmpty(accountId) || string.IsNullOrEmpty(authToken))
		{
			// create account!
			GameLog.warn("No user id found!! Assuming new user or disconnected deviced " + accountId);
			ServiceLocator.MainGame.queueDependency(new AccountSetupDependencyAction());
		}
		else
		{
			// do it all again
			GameLog.warn("Returning user! " + accountId);
			// The queued check runs later, but loadSnInfoFromPersistence raises UserIdentified
			// right away with the stored credentials.
			ServiceLocator.MainGame.queueDependency(new AccountCheckDependencyAction());
			loadSnInfoFromPersistence();
		}  

	}
		
	public void loadSnInfoFromPersistence()
	{
		GameState.Authentication.AuthenticationToken = ServiceLocator.persistence.getProperty(ACCOUNT_AUTH_TOKEN);
		GameState.Authentication.PlatformUserId = ServiceLocator.persistence.getProperty(ACCOUNT_PLATFORM_USER_ID);
		// Repeats identifyUser's debug override so the in-memory id matches the id it chose.
		if(!string.IsNullOrEmpty(ServiceLocator.RootScreen.DebugID) && GameConstants.isEditor)
		{
			GameState.Authentication.PlatformUserId = ServiceLocator.RootScreen.DebugID.ToLower();
		}
		RaiseIdentified();
	}

	public void RaiseIdentified()
	{
		// Stats and push notifications are set up before listeners hear the event; each call
		// creates a new PushNotifManager.
		ServiceLocator.Stats.Init();
		ServiceLocator.PushNotifManager = new PushNotifManager();
		ServiceLocator.PushNotifManager.init();
		// notify the object that's listening for the user identified event
		if (UserIdentified != null)
		{
			UserIdentified();
		}
	}	
	
	public void CreateAccount()
	{
		// Also the target of the retry timer, so every retry uses this default platform id,
		// whatever id the first call passed.
		CreateAccount(GameConstants.PRIRIVAN_PLATFORM);
	}

	public void CreateAccount( int platformId )
	{
		// The editor sends rebind=false; device builds send true.
		string rebind = "true";
		if(GameConstants.isEditor)
		{
			rebind = "false";
		}

		// Device and session details go in the query string and again in the JSON body;
		// firstSession here carries the value from before the assignment below.
		string url = GameConstants.BASE_SERVER_URL+"createAccount?deviceId="+GameConstants.deviceAdvertisingIdentifier+"&appVersion="+GameConstants.APP_VERSION+"&platformId="+platformId+"&clientPlatform="+UnityEngine.Application.platform.ToString()+"&deviceModel="+
		UnityEngine.WWW.EscapeURL(UnityEngine.SystemInfo.deviceModel)+"&manifestVersion="+GameConstants.MANIFEST_VERSION+"&firstSession="+GameConstants.FIRST_SESSION+"&localeCode="+Language.CurrentLanguage()+"&reset="+GameConstants.RESET_REQUESTED+"&rebind="+rebind;
		JSONHTTPRequest jReq = new JSONHTTPRequest(url);

		// Set after the URL is built, so the body's firstSession is always "True" even when the
		// query sent "False".
		GameConstants.FIRST_SESSION = true;
		Dictionary<string,object> extraInfo = new Dictionary<string,object>();
		extraInfo.Add("clientPlatform", UnityEngine.Application.platform.ToString());
		extraInfo.Add("deviceModel", UnityEngine.SystemInfo.deviceModel);
		extraInfo.Add("manifestVersion", GameConstants.MANIFEST_VERSION);
		extraInfo.Add("deviceId", GameConstants.deviceAdvertisingIdentifier);
		extraInfo.Add("firstSession", GameConstants.FIRST_SESSION.ToString());
		extraInfo.Add("appVersion", GameConstants.APP_VERSION);
		extraInfo.Add("localeCode", Language.CurrentLanguage().ToString());
		
		string extraJson = Json.Serialize(extraInfo);
		jReq.OnSuccess += new SuccessHandler(onCreateAccountReceived);
		jReq.OnError += new ErrorHandler(onCreateAccountRequestError);
		// The body is the Zip() result of the JSON, not the plain text.
		jReq.Bytes = extraJson.Zip();
		jReq.Perform();
	}

	public void onCreateAccountRequestError(HTTPRequest request)
	{
		retryCount++;
		if (retryCount < MAX_RETRIES)
		{
			// Backoff doubles per failure: 500 ms times 2^retryCount gives 1 s, 2 s, 4 s and 8 s
			// after failures one to four.
			double createAccountDelay = retryBackOffMs * Math.Pow(2, retryCount);
			ServiceLocator.CoroutineEngine.SetTimeout((float)createAccountDelay/1000, CreateAccount);
		}
		else
		{
			// On the fifth failure no retry is scheduled and the game panics with an account
			// error.
			ServiceLocator.MainGame.PanicExplicit("AccountCreationError", "Account Error", "There was an issue loading your account. Please try again.", false);
		}
	}

	protected void onCreateAccountReceived( HTTPRequest request)
	{

		JSONHTTPRequest jsonReq = request as JSONHTTPRequest;
		Dictionary<string, object> jsonObj = jsonReq.JSONData["Data"] as Dictionary<string, object>;

		// A missing errorCode key or an empty one counts as success.
		if (!jsonObj.ContainsKey("errorCode") || string.IsNullOrEmpty(jsonObj["errorCode"] as string))
		{
			string platformUserId = jsonObj["platformUserId"] as string;
			string authHash = jsonObj["authHash"] as string;
			// Credentials are saved first, so loadSnInfoFromPersistence reads back the new values
			// before raising UserIdentified.
			recordAccountCredentials(platformUserId, authHash);
			loadSnInfoFromPersistence();
		}
		else
		{
			if(UserIdentifyFailed != null)
			{
				// The error code is converted to an int for listeners; nothing is written to
				// persistence on this path.
				UserIdentifyFailed(Convert.ToInt32(jsonObj["errorCode"]));
			}
		}
	}

	public void Login(string platformUserId, int platformId, string userPIN) {

		// Ids and PIN go in the query string, and only a success handler is attached.
		JSONHTTPRequest jReq = new JSONHTTPRequest(GameConstants.BASE_SERVER_URL+"login?platformId="+platformId+"&platformUserId="+platformUserId+"&userPIN="+userPIN);

		jReq.OnSuccess += new SuccessHandler(onLoginRequestSuccess);
		jReq.Perform();
	}

	protected void onLoginRequestSuccess(HTTPRequest request)
	{	
		JSONHTTPRequest jsonReq = request as JSONHTTPRequest;
		Dictionary<string, object> jsonObj = jsonReq.JSONData["Data"] as Dictionary<string, object>;

		if (!jsonObj.ContainsKey("errorCode") || string.IsNullOrEmpty(jsonObj["errorCode"] as string))
		{
			string authHash = jsonObj["authHash"] as string;
			string mapping = jsonObj["mapping"] as string;
			string platformId = jsonObj["platformId"] as string;
			string platformUserId = jsonObj["platformUserId"] as string;
			// Raises UserIdentified with the persisted credentials first, then replaces the
			// in-memory token and id with the server's; these are not written to persistence.
			loadSnInfoFromPersistence();
			GameState.Authentication.AuthenticationToken = authHash;
			GameState.Authentication.PlatformUserId = platformUserId;
		}
		else
		{
			if(UserIdentifyFailed != null)
			{
				UserIdentifyFailed(Convert.ToInt32(jsonObj["errorCode"]));
			}
		}
	}

	public void LoadUserData(Dictionary<string, object> serverData)
	{
		// Values are converted with ToString, then follow the same save-and-identify path as a
		// successful account creation.
		string authHash = serverData["authHash"].ToString();
		string platformUserId = serverData["platformUserId"].ToString();
		recordAccountCredentials(platformUserId, authHash);
		loadSnInfoFromPersistence();
	}
	
	public void RecordScreenname(string screenname)
	{
		GameState.Authentication.ScreenName = screenname;
	}

	public void StoreMapping(string platformId, string platformUserId)
	{
		// The platform id string is used as the persistence key, and the store is saved at once.
		ServiceLocator.persistence.setProperty(platformId, platformUserId);
		ServiceLocator.persistence.saveAll();
	}
	public void SetEnvironment(string environment)
	{
		// Writes without saving; it is stored only when a later saveAll runs.
		ServiceLocator.persistence.setProperty(ACCOUNT_ENVIRONMENT_ID,environment);
	}
	
	public string GetEnvironment()
	{
		return ServiceLocator.persistence.getProperty(ACCOUNT_ENVIRONMENT_ID);
	}
	
	public void recordAccountCredentials(string platformUserId, string authHash)
	{
		// Both credentials are saved before GameState is updated; the "prod" environment is
		// written after that save.
		ServiceLocator.persistence.setProperty(ACCOUNT_AUTH_TOKEN, authHash);
		ServiceLocator.persistence.setProperty(ACCOUNT_PLATFORM_USER_ID, platformUserId);
		ServiceLocator.persistence.saveAll();
		GameState.Authentication.AuthenticationToken = authHash;
		GameState.Authentication.PlatformUserId = platformUserId;
		this.SetEnvironment("prod");
	}

	public void createAccount()
	{
		// Logs the device identifier, then creates an account on the default platform.
		GameLog.info(GameConstants.deviceUniqueIdentifier + " appears to be a new device, creating an account");
		this.CreateAccount(GameConstants.PRIRIVAN_PLATFORM);
	}

	public void checkIfMappingExists()
	{
	}	
	

}
