/*
 * Batches read-only service calls into one POST to the "readonlybatch" endpoint, verifies and
 * dispatches the replies, and retries or panics on failure. addTransaction stamps each transaction
 * with a sequence id and queues it in m_Queue. checkOrFlush runs on Update and after enqueues,
 * moves queued items into m_CurrentBatch, and has postUpCurrentBatch serialize and send them. Only
 * one batch is out at a time, and OnRequestSuccess or attemptRetry must clear or rebuild
 * m_CurrentBatch before new items can go. Init must run first, since it creates the queues, the
 * request and the hasher.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using MiniJSON;
using JsonFx.Json;
using System.Text;

public class ReadOnlyTransactionManager : BaseUpdateable {
	protected double m_LastBatchPostTime = 0;
	/// <summary>
	/// Client time in ms of the last fully successful batch. A value of 0 means there has been none
	/// yet, which makes checkOrFlush send at once and makes SecondsSinceLastTransaction return 0.
	/// </summary>
	public double m_LastBatchReceivedAbsoluteTime = 0;
	/// <summary>
	/// Set once a fatal transaction runs out of retries; from then on checkOrFlush returns without
	/// doing anything.
	/// </summary>
	protected bool m_IsStopped = false;
	/// <summary>
	/// True while m_CurrentBatch waits to be resent; checkOrFlush then resends that batch instead
	/// of pulling items from m_Queue.
	/// </summary>
	protected bool m_isRetrying = false;
	/// <summary>
	/// Next TransactionId. The server echoes it back as SequenceNum, which is how replies are
	/// matched to calls.
	/// </summary>
	protected int m_SequenceNumber = 0;
	protected int m_BatchNumber = 0;
	protected string m_LastError = "Unknown";
	protected string m_ErrorService = "Unknown Service";
	protected string m_ErrorMethod = "Unknown Method";
	/// <summary>
	/// Client time in ms before which nothing is sent; -1 means there is no wait.
	/// </summary>
	protected double m_NextRetryTime = -1;
	/// <summary>
	/// Cleared when a reply carries a version-behind error code; attemptRetry then raises a version
	/// panic instead of retrying.
	/// </summary>
	protected bool m_versionValid = true;
	protected bool m_manifestVersionValid = true;
	private MD5CryptoServiceProvider m_Md5 = null;

	/// <summary>
	/// m_Queue holds transactions not yet sent, and m_CurrentBatch holds the single batch that is
	/// in flight or waiting for a retry.
	/// </summary>
	protected Queue<ReadOnlyTransaction> m_Queue;
	protected Queue<ReadOnlyTransaction> m_CurrentBatch;
	protected HTTPRequest m_Request;
	public bool FirstTransactionQueued = false;

	public ReadOnlyTransactionManager() {
	}

	public void Init() {
		m_Md5 = new MD5CryptoServiceProvider();
		m_Request = new HTTPRequest( GameConstants.BASE_SERVER_URL + "readonlybatch" );
		m_Request.IsPost = true;
		m_Request.OnError += OnRequestError;
		m_Request.OnSuccess += OnRequestSuccess;

		QueueForUpdates();

		m_Queue = new Queue<ReadOnlyTransaction>();
		m_CurrentBatch = new Queue<ReadOnlyTransaction>();
	}

	public double SecondsSinceLastTransaction {
		get {
			if(m_LastBatchReceivedAbsoluteTime > 0) {
				// For example, a current time of 125000 ms and a last batch at 120000 ms give 5.0
				// seconds.
				return (ServiceLocator.time.clientAbsoluteTimeInMilliseconds - m_LastBatchReceivedAbsoluteTime )/1000.0f;
			}
			return 0;
		}
	}

	public override string Name {
		get { return "ReadOnlyTransactionManager"; }
	}

	public override void Update(int delta) {
		checkOrFlush(false);
	}

	public void addTransaction(ReadOnlyTransaction transaction) {
		// Ids rise by one per transaction across all batches, so no two replies in a batch share
		// an id.
		transaction.TransactionId = m_SequenceNumber++;
		transaction.EnqueueTime = ServiceLocator.time.clientAbsoluteTimeInMilliseconds;
		m_Queue.Enqueue(transaction);
		// HoldTheDoor transactions wait in m_Queue for a later enqueue or Update to flush them.
		// FlushImmediately forces a send past the delay check.
		if(!transaction.HoldTheDoor) {
			checkOrFlush(transaction.FlushImmediately);
		}
	}

	public void checkOrFlush(bool force) {
		if (m_IsStopped) {
			return;
		}
		// With nothing queued and no retry pending, there is nothing to send.
		if( m_Queue.Count == 0 && !m_isRetrying ) {
			return;
		}
		// During a backoff every call returns here, forced ones included.
		if( m_NextRetryTime > 0 && m_NextRetryTime > ServiceLocator.time.clientAbsoluteTimeInMilliseconds ) {
			return;
		}

		m_NextRetryTime = -1;
		bool sendNow = force || m_isRetrying;
		if( !sendNow ) {
			// Without force, a send waits until TRANSACTION_QUEUE_DELAY_MS has passed since the
			// last successful batch, so calls close together share a batch. For example, with a
			// 2000 ms delay, a call made 500 ms after a reply waits for a later Update.
			if(m_LastBatchReceivedAbsoluteTime == 0 || 
					(ServiceLocator.time.clientAbsoluteTimeInMilliseconds - m_LastBatchReceivedAbsoluteTime > GameConstants.TRANSACTION_QUEUE_DELAY_MS) ) {
				sendNow = true;
			}
		}

		if( sendNow ) {
			// A new batch starts only when none is in flight. A non-empty m_CurrentBatch without
			// m_isRetrying means a request is still outstanding, so nothing is sent.
			if(m_CurrentBatch.Count == 0 || m_isRetrying) {
				if( !m_isRetrying && m_Queue.Count > 0 ) {
					while( m_Queue.Count > 0 ) {
						ReadOnlyTransaction t = m_Queue.Dequeue();
						t.BatchTime = ServiceLocator.time.clientAbsoluteTimeInMilliseconds;
						t.onBatched();
							m_CurrentBatch.Enqueue(t);
							// The size check comes after the enqueue, so a batch ends once its
							// count exceeds TRANSACTION_MAX_BATCH_SIZE. Items left over stay in
							// m_Queue for the next flush.
							if(m_CurrentBatch.Count > GameConstants.TRANSACTION_MAX_BATCH_SIZE) {
								break;
							}
					}
					// The batch number rises only for new batches; a retry resends the same batch
					// under the same BatchId.
					m_BatchNumber++;
				}
				m_isRetrying = false;
				if(m_CurrentBatch.Count > 0) {
					postUpCurrentBatch();
				}
			}
		}
	}

	public void postUpCurrentBatch() {
		m_isRetrying = false;
		List<Dictionary<string, object>> callList = new List<Dictionary<string, object>>();
		Dictionary<string, object> batch = new Dictionary<string, object>();
		Dictionary<string, object> postData = new Dictionary<string, object>();
		// Each call's Args go into a new dictionary, so the payload is built from its own map
		// rather than the transaction's.
		foreach(ReadOnlyTransaction t in m_CurrentBatch) {
			Dictionary<string, object> callItem = new Dictionary<string, object>();
			callItem.Add("MethodInvoked", t.Method);
			callItem.Add("ServiceInvoked", t.Service);
			callItem.Add("SequenceNum", t.TransactionId);
			callItem.Add("ClientVersion", GameConstants.APP_VERSION);
			Dictionary<string, object> args = new Dictionary<string, object>();
			foreach(var kvp in t.Args) {
				args.Add(kvp.Key, kvp.Value);
			}
			callItem.Add("Args", args);
			callList.Add(callItem);
		}

		batch.Add("Calls", callList);
		postData.Add("Batch", batch);

		postData.Add("ManifestVersion", GameConstants.MANIFEST_VERSION);
		postData.Add("SessionId", GameState.SessionId);
		postData.Add("Userid", GameState.Authentication.PlatformUserId);
		postData.Add("AuthHash", GameState.Authentication.AuthenticationToken );
		postData.Add("DeviceId", GameConstants.deviceUniqueIdentifier );
		postData.Add("DeviceAdvertisingIdentifier", GameConstants.deviceAdvertisingIdentifier );
		postData.Add("LocaleCode", Language.CurrentLanguage().ToString() );

		if(GameConstants.IS_KINDLE) {
			postData.Add("ClientPlatform", "Kindle");
		} else {
			postData.Add("ClientPlatform", UnityEngine.Application.platform.ToString());
		}

		postData.Add("BatchId", m_BatchNumber);
		postData.Add("FirstSession", GameConstants.FIRST_SESSION.ToString());
		postData.Add("AppVersion", GameConstants.APP_VERSION);
		postData.Add("LogicalVersion", GameConstants.LOGICAL_VERSION);
		postData.Add("DeviceModel", UnityEngine.SystemInfo.deviceModel );
		if(!string.IsNullOrEmpty(GameState.Authentication.ScreenName)) {
			postData.Add("Screenname", GameState.Authentication.ScreenName);
		}else {
			postData.Add("Screenname", "none");
		}
		if(GameConstants.COMBO_BREAK) {
			postData.Add("ReferralId", "ap20");
		}else {
			postData.Add("ReferralId", "fr50");
		}
		
		// The whole payload is written as JSON with JsonFx, put through Zip() and set as the
		// request body; one HTTPRequest object serves every batch.
		StringBuilder sb = new StringBuilder();
		JsonWriter writer = new JsonWriter(sb);
		writer.Write(postData);

		String j = sb.ToString();

		m_Request.Bytes = j.Zip();
		m_Request.Perform();
	}

	/// <summary>
	/// Rebuilds the expected digest from the user id, app version, manifest version,
	/// GameConstants.PHASMERS_EMBERS and the body, then compares it with the server's string. The
	/// comparison is exact, and Hash emits lowercase hex.
	/// </summary>
	protected bool HashCheck( string body, string hash ) {
		bool retVal = true;
		string tmp = GameState.Authentication.PlatformUserId;
		tmp += GameConstants.APP_VERSION;
		tmp += GameConstants.MANIFEST_VERSION;
		tmp += GameConstants.PHASMERS_EMBERS;
		tmp += body;
		string bodyHash = Hash( tmp );
		if( bodyHash != hash ) {
			retVal = false;
		}
		return retVal;
	}

	/// <summary>
	/// Returns the MD5 of the input's UTF-8 bytes as 32 lowercase hex characters, two per byte.
	/// </summary>
	private string Hash(string input)
	{
		byte[] inputBytes = System.Text.Encoding.UTF8.GetBytes(input);
		byte[] hashBytes = m_Md5.ComputeHash(inputBytes);
		StringBuilder sb = new StringBuilder();
		for (int i = 0; i < hashBytes.Length; i++)
				sb.Append(hashBytes[i].ToString("x2"));
		return sb.ToString();
	}

	protected void OnRequestSuccess( HTTPRequest request ) {
		string wholeResponse = request.ResponseBody;
		try {
			// The response is cut at fixed offsets: the hash is the 32 characters ending 2 before
			// the end, and the body starts at index 5 and leaves off the last 40 characters. For a
			// 100-character response, the hash is indices 66–97 and the body is indices 5–59. A
			// response too short for these offsets throws, and the catch block then retries.
			string sentHash = wholeResponse.Substring(wholeResponse.Length - 32 - 2, 32);
			string body = wholeResponse.Substring( 5, wholeResponse.Length - 32 - 5 - 8);
			
			Dictionary<string, object> dictionary = Json.Deserialize(body) as Dictionary<string,object>;
			// Maintenance is checked before the hash, so an appDown reply panics even if its hash
			// would fail.
			if(dictionary.ContainsKey("appDown")) {
				ServiceLocator.MainGame.PanicExplicit("AppDown", "Server Maintenance", "The Stormborn servers are currently undergoing scheduled maintenance. Please try again soon!");
				return;
			}
			// A hash mismatch is handled like a lost reply and the batch is retried; the warning
			// is logged only in the editor or the dev environment.
			if( !HashCheck( body, sentHash ) ) {
				if(GameConstants.isEditor || GameEnvironment.ENVIRONMENT == "dev")
					GameLog.warn("Hash check failure");
				attemptRetry();
				return;
			}
			if(dictionary.ContainsKey("softSyncRequested")) {
				bool soft = Convert.ToBoolean(dictionary["softSyncRequested"]);
				if(soft == true) {
					GameState.CrossSceneState.SoftSyncRequested = soft;
				}
			}
			if(dictionary.ContainsKey("guildLastUpdated")) {
				double val = Convert.ToDouble(dictionary["guildLastUpdated"]);
				GameState.CrossSceneState.LastGuildUpdatedTime = val;
			}

			// A ban reply returns before the server time is applied or any transaction is handled.
			long time = (long)dictionary["Time"];
			double bannedDouble = Convert.ToDouble(dictionary["Banned"]);
			if(bannedDouble != 0) {
				ServiceLocator.MainGame.BanPanic();
				return;
			}
			ServiceLocator.time.serverAbsoluteTimeInMilliseconds = time;
			ServiceLocator.time.updateTimers();
			bool success = true;
			bool gotAllReplies = true;
			Dictionary<int /*seqNum*/, Dictionary<string,object> /*data*/> replies = new Dictionary<int, Dictionary<string,object>>();
			List<object> callResponses = dictionary["CallResponses"] as List<object>;
			foreach( object o in callResponses ) {
				Dictionary<string, object> callResponse = o as Dictionary<string, object>;
				// A call response without Data fails the batch and adds no reply, so its
				// transaction also counts as missing.
				if (callResponse.ContainsKey("Data") && callResponse["Data"] != null) {
					Dictionary<string, object> message = callResponse["Data"] as Dictionary<string, object>;
					// Any positive errorCode fails the batch. The service, method and message of
					// the last such error are kept for stats and for panic text.
					if(message.ContainsKey("errorCode") && (int)message["errorCode"] > 0) {
						success = false;
						if(message.ContainsKey("errorMessage")) {
							m_LastError = message["errorMessage"] as string;
						} else {
							m_LastError = "Unknown call failure";
						}
						if(callResponse.ContainsKey("ServiceInvoked")) {
							m_ErrorService = callResponse["ServiceInvoked"] as string;
						} else {
							m_ErrorService = "Unknown Service";
						}
						if(callResponse.ContainsKey("MethodInvoked")) {
							m_ErrorMethod = callResponse["MethodInvoked"] as string;
						} else {
							m_ErrorMethod = "Unknown Method";
						}
						if( (int)message["errorCode"] == GameConstants.ERROR_APP_VERSION_BEHIND) {
							m_versionValid = false;
						}
						if((int)message["errorCode"] == GameConstants.MANIFEST_ERROR_APP_VERSION_BEHIND) {
							m_manifestVersionValid = false;
						}
						// USER_OUT_OF_DATE panics and returns at once, leaving m_CurrentBatch as
						// it is with no retry scheduled.
						if((int)message["errorCode"] == GameConstants.USER_OUT_OF_DATE) {
							ServiceLocator.MainGame.PanicExplicit("DataSync", "Data Sync", "We've updated your game state and need you to refresh!");
							return;
						}
						ServiceLocator.Stats.Count("SYSTEM.TransactionFailed", m_ErrorService, m_ErrorMethod, m_LastError);
					}
					// Replies are keyed by the server's SequenceNum; if a number repeats, the
					// later reply wins.
					replies[(int)callResponse["SequenceNum"]] = message;
				} else {
					success = false;
				}
			}
			// Every transaction in the batch needs a reply matched by its TransactionId, otherwise
			// the whole batch is retried.
			foreach(ReadOnlyTransaction t in m_CurrentBatch) {
				if(!replies.ContainsKey(t.TransactionId)) {
					m_LastError = "Missing seq num " + t.TransactionId;
					GameLog.warn(m_LastError);
					gotAllReplies = false;
				}
			}
			if(gotAllReplies && success) {
				if(dictionary.ContainsKey("LiveSettings") && dictionary["LiveSettings"] != null) {
					loadLatestLiveGameSettings(dictionary.GetSubtree("LiveSettings"));
				}
				foreach(ReadOnlyTransaction t in m_CurrentBatch) {
					t.ResponseTime = ServiceLocator.time.clientAbsoluteTimeInMilliseconds;
					// A reply marked seqMismatch is skipped without calling onHandleSuccess, and
					// the transaction is still cleared along with the batch.
					if(!replies[t.TransactionId].ContainsKey("seqMismatch")) {
						try {
							t.onHandleSuccess(replies[t.TransactionId]);
						} catch ( Exception e ) {
							ServiceLocator.Stats.Count("SYSTEM.TransactionFailed",t.Service, t.Method, e.Message);
							GameLog.error( "Caught exception processing response for " + t.Service 
								+ ":" + t.Method + ", " + e.Message + " - " + e.StackTrace );
							if(t.Fatal) {
								ServiceLocator.MainGame.Panic("Exception handling response " + t.Service 
									+ " - " + t.Method );
							}
						}
					}
				}
				// Clearing the batch lets checkOrFlush(true) send anything queued while this
				// request was out, without waiting for the queue delay.
				m_LastBatchReceivedAbsoluteTime = ServiceLocator.time.clientAbsoluteTimeInMilliseconds;
				m_CurrentBatch = new Queue<ReadOnlyTransaction>();
				checkOrFlush(true);
			} else {
				if(!gotAllReplies)
					GameLog.warn("Didn't receive a reply for all requests");
				attemptRetry();
			}
		} catch ( Exception e ) {
			GameLog.exception(e, "TransactionManager");
			attemptRetry();
		}
	}

	protected void loadLatestLiveGameSettings(Dictionary<string, object> liveGameSettings) {
		if(liveGameSettings != null) {
			// Each flag falls back to false when its key is absent.
			GameConstants.RATE_APP_ENABLED = liveGameSettings.SafeGetBool("RATE_APP_ENABLED", false);
			GameConstants.RATE_APP_INCENTIVE_ENABLED = liveGameSettings.SafeGetBool("RATE_APP_INCENTIVE_ENABLED", false);
			GameConstants.REPLAY_ENABLED = liveGameSettings.SafeGetBool("REPLAY_ENABLED", false);
			if(liveGameSettings.ContainsKey("MOTDV2_MATRIX") && liveGameSettings["MOTDV2_MATRIX"] != null) {
				GameState.MOTDV2Matrix = MiniJSON.Json.Deserialize(liveGameSettings["MOTDV2_MATRIX"].ToString()) as Dictionary<string,object>;
			}
			if(liveGameSettings.ContainsKey("FRIENDS_DIRTY_BIT")) {
				// These friends flags are only raised here, never cleared, so a false value keeps
				// an earlier true.
				GameState.FriendsDirtyBit = GameState.FriendsDirtyBit || liveGameSettings.SafeGetBool("FRIENDS_DIRTY_BIT", false);
				GameState.Player.HasNewFriends = GameState.Player.HasNewFriends || GameState.FriendsDirtyBit;
			}
		}
	}

	protected void attemptRetry() {
		bool dontStopMe = true;
		double retryBackOff = 0;
		Queue<ReadOnlyTransaction>  retryQueue = new Queue<ReadOnlyTransaction>();
		// Every transaction's RetryCount grows by one. Those past RetryMax leave the batch,
		// non-fatal ones silently, while a fatal one stops retrying for the whole manager.
		foreach(ReadOnlyTransaction t in m_CurrentBatch) {
			t.RetryCount++;
			if( t.RetryCount > t.RetryMax ) {
				if(t.Fatal) {
					dontStopMe = false;
				} else {
					//Retry loop fire and forget
				}
			} else {
				retryQueue.Enqueue(t);
			}
			// The backoff is the largest value of 1 + RetryBackoffMs × RetryCount in the batch,
			// dropped items included. For example, backoffs of 500 and 1000 at RetryCount 2 give
			// 2001 ms.
			double testBackoff = 1 + t.RetryBackoffMs * t.RetryCount;
			if( testBackoff > retryBackOff ) {
				retryBackOff = testBackoff;
			}
		}
		m_CurrentBatch = retryQueue;
		// The version panics take priority over both the retry and the fatal stop, and they leave
		// m_isRetrying unset.
		if(!m_versionValid ) {
			ServiceLocator.Stats.Count("SYSTEM.OOS", m_ErrorService, m_ErrorMethod, m_LastError);
			ServiceLocator.MainGame.VersionPanic();
		}else if(!m_manifestVersionValid ) {
			ServiceLocator.Stats.Count("SYSTEM.OOS", m_ErrorService, m_ErrorMethod, m_LastError);
			ServiceLocator.MainGame.ManifestVersionPanic();
		} else if( dontStopMe ) {
			m_NextRetryTime = ServiceLocator.time.clientAbsoluteTimeInMilliseconds + retryBackOff;
			m_isRetrying = true;
		} else {
			// The stop and its panic happen once; later failures only rebuild the batch.
			if(!m_IsStopped) {
				m_IsStopped = true;
				ServiceLocator.Stats.Count("SYSTEM.OOS", m_ErrorService, m_ErrorMethod, m_LastError);
				ServiceLocator.MainGame.Panic("OOS: " + m_ErrorService + ":" + m_ErrorMethod + " - " + m_LastError);
			}
		}
	}

	/// <summary>
	/// Transport errors take the same retry path as bad replies.
	/// </summary>
	protected void OnRequestError(HTTPRequest request) {
		m_LastError = request.Error;
		GameLog.warn("Request error : " + m_LastError);
		attemptRetry();
	}

	public override int FrameFrequency {
		get {
			return 60;
		}
	}
}
