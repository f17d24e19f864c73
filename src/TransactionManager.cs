/*
 * Batches game transactions into one POST to the server's batch endpoint and passes each part of
 * the reply back to its transaction. addTransaction numbers and queues work. checkOrFlush runs
 * from Update or on enqueue, moves queued items into m_CurrentBatch and posts them through one
 * shared HTTPRequest. OnRequestSuccess checks the framed, hashed reply, applies server flags and
 * time, gives each call's data to its transaction, then clears the batch and flushes again. Every
 * failure goes through attemptRetry, which drops exhausted transactions and then either schedules
 * a backoff or stops and panics.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using JsonFx.Json;
using MiniJSON;

public class TransactionManager : BaseUpdateable
{
	protected double m_LastBatchPostTime;
	/// <summary>
	/// Client time in ms when the last fully successful reply was handled. It stays zero until
	/// then, so the first unforced flush sends at once and SecondsSinceLastTransaction reports 0.
	/// </summary>
	public double    m_LastBatchReceivedAbsoluteTime;

	protected bool          m_IsStopped;
	/// <summary>
	/// Set after a failed post when the same m_CurrentBatch is to be resent. checkOrFlush then
	/// posts the trimmed old batch instead of building a new one.
	/// </summary>
	protected bool          m_isRetrying;
	/// <summary>
	/// Next TransactionId to hand out, starting at 0. The server echoes it back as SequenceNum.
	/// </summary>
	protected int           m_SequenceNumber;
	/// <summary>
	/// Incremented only when a new batch is built, so a resent batch keeps its BatchId.
	/// </summary>
	protected int           m_BatchNumber;
	
	private MD5CryptoServiceProvider m_Md5;

	/// <summary>
	/// Transactions accepted but not yet moved into a batch.
	/// </summary>
	protected Queue<BaseTransaction> m_Queue;
	/// <summary>
	/// Transactions that were posted and still await a reply. The batch stays non-empty while a
	/// request is in flight, which stops checkOrFlush from posting a second one; it is replaced
	/// only on success or by attemptRetry.
	/// </summary>
	protected Queue<BaseTransaction> m_CurrentBatch;
	
	/// <summary>
	/// One request object is reused. It is rebuilt in attemptRetry and on the staging switch, each
	/// time with the same settings and handlers.
	/// </summary>
	protected HTTPRequest m_Request;

	protected string m_LastError = "Unknown";
	protected string m_ErrorService = "Unknown Service";
	protected string m_ErrorMethod = "Unknown Method";

	public bool FirstTransactionQueued;
	/// <summary>
	/// While true, Update stops flushing on its own; only an enqueued FlushImmediately transaction
	/// starts sending again.
	/// </summary>
	public bool WaitForExplicitFlush;
	
	/// <summary>
	/// Client time in ms before which no post is tried; -1 means no backoff is pending.
	/// </summary>
	protected double m_NextRetryTime = -1;

	/// <summary>
	/// These are cleared when a call reports a version-behind error code, and attemptRetry then
	/// panics instead of retrying. No shown code sets them back.
	/// </summary>
	protected bool m_versionValid = true;
	protected bool m_manifestVersionValid = true;

	/// <summary>
	/// Init must run before addTransaction, because it creates both queues. Any later replacement
	/// of m_Request has to subscribe the handlers again.
	/// </summary>
	public void Init()
	{
		m_Md5 = new MD5CryptoServiceProvider();
		
		m_Request = new HTTPRequest( GameConstants.BASE_SERVER_URL + "batch" );
		m_Request.Timeout = 20; // shorter timeout for batches
		m_Request.IsPost = true;
		m_Request.OnError += OnRequestError;
		m_Request.OnSuccess += OnRequestSuccess;
		
		QueueForUpdates();
		
		m_Queue = new Queue<BaseTransaction>();
		m_CurrentBatch = new Queue<BaseTransaction>();
	}
	public double SecondsSinceLastTransaction
	{
		get
		{
			if ( m_LastBatchReceivedAbsoluteTime > 0 )
			{
				// Example: a last receipt at 10,000 ms and a current time of 14,500 ms give 4.5
				// seconds.
				return ( ServiceLocator.time.clientAbsoluteTimeInMilliseconds - m_LastBatchReceivedAbsoluteTime ) / 1000;
			}
			return 0;
		}
	}

	public override string Name
	{
		get { return "TransactionManager"; }
	}

	public override void Update( int delta )
	{
		// Polling sends transactions that were queued during the delay window or while a batch was
		// in flight.
		if ( !WaitForExplicitFlush )
		{
			checkOrFlush( false );
		}
	}

	public void addTransaction( BaseTransaction transaction )
	{
		// Until an init transaction is accepted, every other transaction is discarded with a
		// warning, so the init call is always the first one queued.
		if ( !FirstTransactionQueued && !transaction.IsInitTransaction )
		{
			GameLog.warn( "Dropping " + transaction.GetType() + " on the floor, transaction wasn't init" );
			return;
		}

		if ( transaction.IsInitTransaction )
		{
			FirstTransactionQueued = true;
		}
		
		// Ids rise in enqueue order, so the SequenceNum in the reply can be matched back to each
		// transaction.
		transaction.TransactionId = m_SequenceNumber++;
		transaction.EnqueueTime = ServiceLocator.time.clientAbsoluteTimeInMilliseconds;
		m_Queue.Enqueue( transaction );
		// HoldTheDoor transactions wait in the queue for a later flush. A FlushImmediately
		// transaction also cancels WaitForExplicitFlush and forces a send that ignores the queue
		// delay.
		if ( !transaction.HoldTheDoor )
		{
			if ( !WaitForExplicitFlush || transaction.FlushImmediately )
			{
				WaitForExplicitFlush = false;
				checkOrFlush( transaction.FlushImmediately );
			}
		}
	}

	public void checkOrFlush( bool force )
	{
		// After DANGERALLSTOP, or after a fatal transaction runs out of retries, nothing is ever
		// sent again.
		if ( m_IsStopped )
		{
			return;
		}
		
		// A pending retry goes ahead even with an empty queue, because the batch to resend is
		// already in m_CurrentBatch.
		if ( m_Queue.Count == 0 && !m_isRetrying )
		{
			return;
		}
		
		// This keeps to the backoff set by attemptRetry; once that time has passed, the deadline
		// is cleared.
		if ( m_NextRetryTime > 0 && m_NextRetryTime > ServiceLocator.time.clientAbsoluteTimeInMilliseconds )
		{
			return;
		}
		m_NextRetryTime = -1;
		
		bool shouldRetry = force || m_isRetrying;
		
		//Check if we should send
		if ( !shouldRetry ) // not forced, not retrying
		{
			// An unforced send waits until TRANSACTION_QUEUE_DELAY_MS has passed since the last
			// successful reply, or goes at once if no reply has come yet. Example: with a 2000 ms
			// delay and a reply 1500 ms ago, the queue keeps collecting until a later poll.
			if ( m_LastBatchReceivedAbsoluteTime == 0 ||
			     ServiceLocator.time.clientAbsoluteTimeInMilliseconds - m_LastBatchReceivedAbsoluteTime > GameConstants.TRANSACTION_QUEUE_DELAY_MS )
			{
				shouldRetry = true;
			}
		}
		
		if ( shouldRetry)
		{
			// A non-empty m_CurrentBatch with no pending retry means a request is still
			// outstanding, so nothing new is posted.
			if ( m_CurrentBatch.Count == 0 || m_isRetrying)
			{
				if ( !m_isRetrying)
				{
					if ( m_Queue.Count > 0 )
					{
						while (m_Queue.Count > 0)
						{
							BaseTransaction transaction = m_Queue.Dequeue();
							transaction.BatchTime = ServiceLocator.time.clientAbsoluteTimeInMilliseconds;
							transaction.onBatched();
							m_CurrentBatch.Enqueue( transaction );
							
							// The check comes after the enqueue, so a batch can hold one more than
							// TRANSACTION_MAX_BATCH_SIZE. With a limit of 10, the eleventh
							// transaction ends the batch and the rest wait in m_Queue.
							if ( m_CurrentBatch.Count > GameConstants.TRANSACTION_MAX_BATCH_SIZE )
							{
								break;
							}
						}
						m_BatchNumber++;
					}
				}
				// Cleared here so each retry is used only once; a later failure sets it again.
				m_isRetrying = false;
				
				if ( m_CurrentBatch.Count > 0 )
				{
					postUpCurrentBatch();
				}
			}
		}
	}

	/// <summary>
	/// Serialises m_CurrentBatch without removing anything from it; the batch stays in place until
	/// a reply or attemptRetry decides what happens to it.
	/// </summary>
	public void postUpCurrentBatch()
	{
		m_isRetrying = false;

		List<Dictionary<string, object>> calls = new List<Dictionary<string, object>>();
		
		Dictionary<string, object> batch = new Dictionary<string, object>();
		batch.Add( "Calls", calls );
		
		Dictionary<string, object> top = new Dictionary<string, object>();
		top.Add( "Batch", batch );
		top.Add( "ManifestVersion", GameConstants.MANIFEST_VERSION);
		top.Add( "SessionId", GameState.SessionId );
		top.Add( "Userid", GameState.Authentication.PlatformUserId );
		top.Add( "AuthHash", GameState.Authentication.AuthenticationToken );
		top.Add( "DeviceId", GameConstants.deviceUniqueIdentifier );
		top.Add( "DeviceAdvertisingIdentifier", GameConstants.deviceAdvertisingIdentifier);
		top.Add( "LocaleCode", Language.CurrentLanguage().ToString() );
		
		if (GameConstants.IS_KINDLE)
		{
			top.Add("ClientPlatform","Kindle");
		}
		else
		{
			top.Add("ClientPlatform",Application.platform.ToString());
		}
		
		top.Add( "BatchId", m_BatchNumber );
		top.Add( "FirstSession", GameConstants.FIRST_SESSION.ToString() );
		top.Add( "AppVersion", GameConstants.APP_VERSION);
		top.Add( "LogicalVersion", GameConstants.LOGICAL_VERSION);
		top.Add( "DeviceModel", SystemInfo.deviceModel );
		
		if (!String.IsNullOrEmpty(GameState.Authentication.ScreenName))
		{
			top.Add( "Screenname", GameState.Authentication.ScreenName );
		}
		else
		{
			top.Add( "Screenname", "none" );
		}

		if (GameConstants.COMBO_BREAK)
		{
			top.Add("ReferralId", "ap20");
		}
		else
		{
			top.Add("ReferralId", "fr50");
		}
		
		// Each call carries its TransactionId as SequenceNum, which OnRequestSuccess uses to pair
		// replies with transactions.
		foreach ( BaseTransaction transaction in m_CurrentBatch )
		{
			Dictionary<string, object> call = new Dictionary<string, object>();
			call.Add( "MethodInvoked", transaction.Method );
			call.Add( "ServiceInvoked", transaction.Service );
			call.Add( "SequenceNum", transaction.TransactionId );
			call.Add( "ClientVersion", GameConstants.APP_VERSION );		
			
			Dictionary<string, object> args = new Dictionary<string, object>();
			// Args are copied into a new dictionary for each call rather than the transaction's
			// own map being placed in the envelope.
			foreach ( KeyValuePair<string, object> pair in transaction.Args )
			{
				args.Add( pair.Key, pair.Value );
			}			
			call.Add( "Args", args );
			calls.Add( call );
		}
		
		StringBuilder builder = new StringBuilder();
		JsonWriter writer = new JsonWriter( builder ) ;
		writer.Write( top );

		var bodyStr = builder.ToString();
		
		// The JSON text goes through the Zip extension and is sent as the raw request bytes.
		m_Request.Bytes = ( bodyStr.Zip() );
		m_Request.Perform();
	}
	
	/// <summary>
	/// Rebuilds the expected digest from the user id, app version, manifest version, a constant and
	/// the response body, in that order. It then compares the result exactly with the hash cut from
	/// the response.
	/// </summary>
	protected bool HashCheck( string body, string hash )
	{
		var isHashValid = true;
		
		string trueHash = GameState.Authentication.PlatformUserId;
		trueHash += GameConstants.APP_VERSION;
		trueHash += GameConstants.MANIFEST_VERSION;
		trueHash += GameConstants.PHASMERS_EMBERS;
		trueHash += body;
		string serverComparisonHashString = this.Hash( trueHash );
		if ( serverComparisonHashString != hash )
		{
			// dont kick user if mismatch, could cause a user not to login from an app version mismatch
			isHashValid = false;
		}

		return isHashValid;
	}
	
	/// <summary>
	/// Returns the MD5 digest of the UTF-8 bytes as lowercase hex. The result is always 32
	/// characters, the same length as the slice OnRequestSuccess cuts out.
	/// </summary>
	private string Hash(string input)
	{
		Byte[] dataToHash = Encoding.UTF8.GetBytes(input);
		Byte[] hashvalue = m_Md5.ComputeHash(dataToHash);
		
		StringBuilder sb = new StringBuilder();
		for (int i=0; i<hashvalue.Length; i++) 
		{
			sb.Append(hashvalue[i].ToString("x2"));
		}
		return sb.ToString();
	}

	protected void OnRequestSuccess( HTTPRequest request )
	{		
		string responseBody = request.ResponseBody;
		
		try
		{
			// The reply is framed as a 5-character prefix, the JSON body, 6 further characters, a
			// 32-character hash and 2 trailing characters. Example: in a 100-character reply the
			// hash is characters 66 to 97 and the body is characters 5 to 59. A reply shorter than
			// 45 characters makes Substring throw, and the catch turns that into a retry.
			var responseHash = responseBody.Substring( responseBody.Length - 32 - 2, 32);
			var responseHashBody = responseBody.Substring( 5, responseBody.Length - 32 - 5 - 8);
			
			Dictionary<string, object> dict = Json.Deserialize(responseHashBody) as Dictionary<string, object>;

			// Maintenance, client update and content update are checked before the hash, so these
			// panics fire even when the hash does not match.
			if ( dict.ContainsKey("AppDown") )
			{
				bool bIsServerDown = Convert.ToBoolean(dict["AppDown"]);
				if ( bIsServerDown )
				{
					string message = string.Empty;
				
					// A message was sent along with the Server response, perform a message popup
					if ( dict.ContainsKey("AppDownMessage") )
						message = dict["AppDownMessage"] as string;
		
					if ( !String.IsNullOrEmpty( message ) )
						ServiceLocator.MainGame.PanicExplicit( "AppDown", "Server Maintenance", message );
					else
						ServiceLocator.MainGame.PanicExplicit( "AppDown", "Server Maintenance", "The Stormborn servers are currently undergoing scheduled maintenance. Please try again soon!" );
				
					return;
				}
			}

			if ( dict.ContainsKey("ClientUpdateRequired") )
			{
				bool clientUpdateRequired = Convert.ToBoolean(dict["ClientUpdateRequired"]);
				if ( clientUpdateRequired )
				{
					ServiceLocator.MainGame.VersionPanic();
					return;
				}
			}

			if ( dict.ContainsKey("ContentUpdateRequired") )
			{
				bool contentUpdateRequired = Convert.ToBoolean(dict["ContentUpdateRequired"]);
				if ( contentUpdateRequired )
				{
					ServiceLocator.MainGame.ManifestVersionPanic();
					return;
				}
			}

			// A hash mismatch discards the whole reply and resends the batch under the normal
			// retry limits.
			if ( !HashCheck(responseHashBody, responseHash) )
			{
                if ( GameConstants.isEditor ||
                     GameEnvironment.ENVIRONMENT == "dev" )
				{
					GameLog.warn( "Hash check failure" );
				}
                
				attemptRetry();
				
				return;
			}

			if ( dict.ContainsKey("SoftSyncRequested") )
			{
				bool bIsSoftSyncRequested = Convert.ToBoolean(dict["SoftSyncRequested"]);
				if ( bIsSoftSyncRequested == true )
				{
					GameState.CrossSceneState.SoftSyncRequested = bIsSoftSyncRequested;
				}
			}

			if ( dict.ContainsKey("guildLastUpdated") )
			{
				double lastGuildUpdatedTime = Convert.ToDouble(dict["guildLastUpdated"]);
				GameState.CrossSceneState.LastGuildUpdatedTime = lastGuildUpdatedTime;
			}

			// Time and Banned are read without a key check, so a reply lacking either one throws
			// and is retried through the catch.
			long newServerTime = (long)(dict["Time"]);
			
			double banned = Convert.ToDouble(dict["Banned"]);
			if ( banned != 0 )
			{
				ServiceLocator.MainGame.BanPanic();
				return;
			}
			
			// The staging flag switches this device to dev mode once and saves that choice. It
			// restarts the game if the server URL changes, then rebuilds the request against the
			// current base URL.
			if ( dict.ContainsKey("Stage") &&
			     ((bool)(dict["Stage"]) == true) &&
			     GameConstants.IS_STAGE_DEVICE == false )
			{
				GameLog.warn( "TransactionManager: got staging enable!");
				GameConstants.IS_STAGE_DEVICE = true;
				GameConstants.ENABLE_DEV_PANEL = true;
				ServiceLocator.Stats.ChangeApiKeysToDev();
				ServiceLocator.persistence.setProperty("DEV_DEVICE", "TRUE");
				ServiceLocator.persistence.saveAll();
				
				var oldUrl = GameConstants.BASE_SERVER_URL;
				var newUrl = GameConstants.BASE_SERVER_URL_OVERRIDE ?? "https://api-staging.game-server.example/";
				if ( newUrl != oldUrl )
				{
					GameLog.warn( "TransactionManager: changed to staging huh?");
					ServiceLocator.MainGame.Restart();
				}
				
				m_Request = new HTTPRequest( GameConstants.BASE_SERVER_URL + "batch" );
				m_Request.IsPost = true;
				m_Request.Timeout = 20; // shorter timeout for batches
				m_Request.OnError += OnRequestError;
				m_Request.OnSuccess += OnRequestSuccess;
			}
			
			// Server time is applied after ban and staging handling and before any transaction
			// sees its response.
			ServiceLocator.time.serverAbsoluteTimeInMilliseconds = newServerTime;
			ServiceLocator.time.updateTimers();
			
			bool hasAllResponses = true;
			bool hasAllRequests = true;

			Dictionary<int, Dictionary<string, object>> data = new Dictionary<int, Dictionary<string, object>>();
			Dictionary<int, Dictionary<string, object>> fullObjs = new Dictionary<int, Dictionary<string, object>>();

			
			// Housekeeping. Make sure we got our expected number of sequence numbers back.
			List<object> calls = dict["CallResponses"] as List<object>;

			// Each call reply is checked for an error code. A failing call marks the batch
			// unsuccessful, but its data is still stored under its SequenceNum.
			foreach ( object obj in calls )
			{
				Dictionary<string, object> seqResponse = obj as Dictionary<string, object>;

				if ( seqResponse.ContainsKey( "Data" ) && seqResponse["Data"] != null )
				{
					Dictionary<string, object> callResponse = seqResponse["Data"] as Dictionary<string, object>;
					
					if ( callResponse.ContainsKey("errorCode") )
					{
						if ( (int)(callResponse["errorCode"]) > 0 )
						{
							// error somewhere
							hasAllResponses = false;
							
							if ( callResponse.ContainsKey("errorMessage") )
							{
								m_LastError = callResponse["errorMessage"] as string;
							}
							else
							{
								m_LastError = "Unknown call failure";
							}
							
							if ( seqResponse.ContainsKey("ServiceInvoked") )
							{
								m_ErrorService = seqResponse["ServiceInvoked"] as string;
							}
							else
							{
								m_ErrorService = "Unknown Service";
							}

							if ( seqResponse.ContainsKey("MethodInvoked") )
							{
								m_ErrorMethod = seqResponse["MethodInvoked"] as string;
							}
							else
							{
								m_ErrorMethod = "Unknown Method";
							}
							
							// These version flags make the following attemptRetry panic rather
							// than resend.
							if ( (int)(callResponse["errorCode"]) == GameConstants.ERROR_APP_VERSION_BEHIND )
							{
								m_versionValid = false;
							}

							if ( (int)(callResponse["errorCode"]) == GameConstants.MANIFEST_ERROR_APP_VERSION_BEHIND )
							{
								m_manifestVersionValid = false;
							}
							
							// An out-of-date user panics at once and returns, leaving
							// m_CurrentBatch and the retry state untouched.
							if ( (int)(callResponse["errorCode"]) == GameConstants.USER_OUT_OF_DATE )
							{
								ServiceLocator.MainGame.PanicExplicit( "DataSync", "Data Sync", "We've updated your game state and need you to refresh!" );
								return;
							}
							
							ServiceLocator.Stats.Count( "SYSTEM.TransactionFailed", m_ErrorService, m_ErrorMethod, m_LastError );
						}
					}					
					
					data[(int)seqResponse["SequenceNum"]] = callResponse;
					fullObjs[(int)seqResponse["SequenceNum"]] = seqResponse;
				}
				else
				{
					// A call with no Data also marks the batch as incomplete.
					hasAllResponses = false;
				}
			}
			
			
			// check for holes in our response sequence
			if ( hasAllResponses )
			{
				// Only when every reply was free of errors does the code look for transactions
				// whose id the server never echoed; any gap forces a retry of the whole batch.
				foreach ( BaseTransaction trans in m_CurrentBatch )
				{
					if ( !data.ContainsKey( trans.TransactionId ) )
					{
						m_LastError = "Missing seq num " + trans.TransactionId;
						GameLog.warn( m_LastError );
						hasAllRequests = false;
					}
				}
				
			}
			
			if ( hasAllRequests && hasAllResponses )
			{

				// Live settings are applied before the transaction handlers run, so the handlers
				// see the new flags.
				if ( dict.ContainsKey("LiveSettings") && dict["LiveSettings"] != null )
				{
					loadLatestLiveGameSettings( DictionaryExtensions.GetSubtree( dict, "LiveSettings") );
				}

				foreach ( BaseTransaction trans in m_CurrentBatch )
				{
					trans.ResponseTime = ServiceLocator.time.clientAbsoluteTimeInMilliseconds;

					// Transactions whose reply carries seqMismatch get no handler call but are
					// still cleared along with the batch.
					if(!data[trans.TransactionId].ContainsKey("seqMismatch"))
					{
						// A handler exception is counted and logged. Only a Fatal transaction
						// panics; the rest of the batch is still processed.
						try {
							trans.onHandleSuccess(data[trans.TransactionId], fullObjs[trans.TransactionId]);
						} catch (Exception e)
						{
							ServiceLocator.Stats.Count( "SYSTEM.TransactionFailed", trans.Service, trans.Method, e.Message );
							GameLog.error( "Caught exception processing response for " + trans.Service + ":" + trans.Method + ", " + e.Message + " - " + e.StackTrace);
							if ( trans.Fatal )
							{
								ServiceLocator.MainGame.Panic( "Exception handling response " + trans.Service + " - " + trans.Method );
							}
						}
					}
				}

				// Starts the next TRANSACTION_QUEUE_DELAY_MS window that checkOrFlush measures
				// against.
				m_LastBatchReceivedAbsoluteTime = ServiceLocator.time.clientAbsoluteTimeInMilliseconds;
				
				if (dict.ContainsKey("guildUpdates") && GameState.Player.Guild != null)
				{
					Dictionary<string, object> guildUpdate = DictionaryExtensions.GetSubtree( dict, "guildUpdates");
					GameState.Player.Guild.ProcessServerUpdates( guildUpdate );
				}

				// Replacing the batch lets checkOrFlush build the next one. The forced call sends
				// anything queued during this round trip without waiting for the delay.
				m_CurrentBatch = new Queue<BaseTransaction>();
				
				checkOrFlush( true );
			}
			else
			{
				if ( !hasAllRequests )
				{
					GameLog.warn( "Didn't receive a reply for all requests" );
				}
				
				// A partial or failed reply resends the whole batch, including calls whose replies
				// were fine.
				attemptRetry();
			}
		}
		catch ( Exception e )
		{
			// catch everything here and retry
			GameLog.exception( e, "TransactionManager" );
			
			attemptRetry();
		}

	}

	protected void loadLatestLiveGameSettings(Dictionary<string, object> liveGameSettings)
	{
		if (liveGameSettings != null)
		{
			if (liveGameSettings.ContainsKey ("MOTDV2_MATRIX") && liveGameSettings ["MOTDV2_MATRIX"] != null)
			{
				// MOTDV2_MATRIX arrives as JSON text inside the settings and is decoded a second
				// time with MiniJSON.
				GameState.MOTDV2Matrix = MiniJSON.Json.Deserialize(liveGameSettings["MOTDV2_MATRIX"].ToString()) as Dictionary<string, object>;
			}

			if (liveGameSettings.ContainsKey("FRIENDS_DIRTY_BIT"))
			{
				// The dirty bit is ORed in, so once set it stays set here until other code clears
				// it.
				GameState.FriendsDirtyBit = (GameState.FriendsDirtyBit || DictionaryExtensions.SafeGetBool(liveGameSettings, "FRIENDS_DIRTY_BIT", false));
				GameState.Player.HasNewFriends = (GameState.Player.HasNewFriends || GameState.FriendsDirtyBit);
			}

			// These flags are overwritten each time settings arrive rather than merged with their
			// previous values.
			GameConstants.RATE_APP_ENABLED = DictionaryExtensions.SafeGetBool(liveGameSettings,"RATE_APP_ENABLED", false);
			GameConstants.RATE_APP_INCENTIVE_ENABLED = DictionaryExtensions.SafeGetBool(liveGameSettings,"RATE_APP_INCENTIVE_ENABLED", false);
            GameConstants.REPLAY_ENABLED = DictionaryExtensions.SafeGetBool(liveGameSettings,"REPLAY_ENABLED", false);
			GameConstants.ENABLE_CHAT = DictionaryExtensions.SafeGetBool(liveGameSettings,"ENABLE_CHAT", true);
			GameConstants.ENABLE_GUILDS = DictionaryExtensions.SafeGetBool(liveGameSettings,"ENABLE_GUILDS", false);
			GameConstants.ENABLE_VIP = DictionaryExtensions.SafeGetBool(liveGameSettings,"ENABLE_VIP", false);
			GameConstants.ENABLE_FREE_VIP_ACTIVATION = DictionaryExtensions.SafeGetBool(liveGameSettings,"ENABLE_FREE_VIP_ACTIVATION", false);
			GameConstants.ENABLE_GUILD_INVESTMENT = DictionaryExtensions.SafeGetBool(liveGameSettings,"ENABLE_GUILD_INVESTMENT", false);
            GameConstants.ENABLE_W2E = DictionaryExtensions.SafeGetBool(liveGameSettings,"ENABLE_W2E", false);
            GameConstants.ENABLE_IAP_WARNING = DictionaryExtensions.SafeGetBool(liveGameSettings,"ENABLE_IAP_WARNING", false);
			GameConstants.ENABLE_FAST_CACHE = DictionaryExtensions.SafeGetBool(liveGameSettings,"ENABLE_FAST_CACHE", false);
			GameConstants.FORUM_URL = DictionaryExtensions.SafeGetString(liveGameSettings,"FORUM_URL", "http://forum.game-studio.example/forum/games/main");

			ServiceLocator.VideoAds.LoadRuntimeSettings(liveGameSettings);
		}
	}

	/// <summary>
	/// Sets the flag that checkOrFlush checks first. No shown code clears it, so sending stays
	/// halted.
	/// </summary>
	public void DANGERALLSTOP()
	{
		m_IsStopped = true;
	}
	
	/// <summary>
	/// Drops each transaction past its RetryMax and keeps the rest for resending. shouldPanic stays
	/// true unless a dropped transaction is Fatal: true schedules a retry, and false stops the
	/// manager and panics once.
	/// </summary>
	protected void attemptRetry()
	{
		bool shouldPanic = true;

		
		double retryBackoffMs = 0;
		
		// stage the current batch for retry
		Queue<BaseTransaction> newCurrentBatch = new Queue<BaseTransaction>();
		foreach ( BaseTransaction trans in m_CurrentBatch )
		{
			trans.RetryCount++;
			if ( trans.RetryCount > trans.RetryMax )
			{
				if ( trans.Fatal )
				{
					shouldPanic = false;
				}
			}
			else
			{
				// retry again
				newCurrentBatch.Enqueue( trans );
			}
			
			// The wait is the largest value of 1 + RetryBackoffMs * RetryCount across the batch.
			// Example: backoffs of 500 and 200 at retry count 2 give 1001 and 401, so the next
			// post waits 1001 ms.
			double newBackoff = 1 + trans.RetryBackoffMs * trans.RetryCount;
			if ( newBackoff > retryBackoffMs )
			{
				retryBackoffMs = newBackoff;
			}
		}
		m_CurrentBatch = newCurrentBatch;

		// Version failures panic before the retry-or-stop decision, whatever the retry counts are.
		if ( !m_versionValid )
		{
			ServiceLocator.Stats.Count( "SYSTEM.OOS", m_ErrorService, m_ErrorMethod, m_LastError );
			ServiceLocator.MainGame.VersionPanic();
			return;
		}
		
		if ( !m_manifestVersionValid )
		{
			ServiceLocator.Stats.Count( "SYSTEM.OOS", m_ErrorService, m_ErrorMethod, m_LastError );
			ServiceLocator.MainGame.ManifestVersionPanic();
			return;
		}

		if ( shouldPanic )
		{
			// A new request replaces the failed one, with the same settings and handlers as in
			// Init.
			m_Request = new HTTPRequest( GameConstants.BASE_SERVER_URL + "batch" );
			m_Request.Timeout = 20; // shorter timeout for batches
			m_Request.IsPost = true;
			m_Request.OnError += OnRequestError;
			m_Request.OnSuccess += OnRequestSuccess;

			m_NextRetryTime = ServiceLocator.time.clientAbsoluteTimeInMilliseconds + retryBackoffMs;
			m_isRetrying = true;
		}
		else
		{
			// The stop flag also keeps this panic from repeating on later failures.
			if ( !m_IsStopped )
			{
				m_IsStopped = true;
				
				ServiceLocator.Stats.Count( "SYSTEM.OOS", m_ErrorService, m_ErrorMethod, m_LastError );
				ServiceLocator.MainGame.Panic( "OOS: " + m_ErrorService + ":" + m_ErrorMethod + " - " + m_LastError );
			}
		}
	}
	
	protected void OnRequestError( HTTPRequest request )
	{
		// Request errors go through the same retry path as bad replies.
		m_LastError = request.Error;
		GameLog.warn( "Request error : " + m_LastError );
		
		attemptRetry();
	}

	public override int FrameFrequency
	{
		get { return 60; }
	}
}
