/*
 * Holds one read-only request: service, method, argument map, timing, retry settings and the raw
 * response. queue hands the object to the read-only transaction manager. On success,
 * onHandleSuccess stores the reply, runs the onComplete hook and then the optional success
 * callback. onQueue, onBatched and onComplete are empty virtual hooks for subclasses.
 */
using System.Collections.Generic;

public class ReadOnlyTransaction
{
	/// <summary>
	/// Status labels; the failed label's value is "FAILURE", so compare against these fields rather
	/// than literals.
	/// </summary>
	public static string TRANSACTION_STATUS_UNKNOWN = "UNKNOWN";

	public static string TRANSACTION_STATUS_ENQUEUED = "ENQUEUED";

	public static string TRANSACTION_STATUS_BATCHED = "BATCHED";

	public static string TRANSACTION_STATUS_INFLIGHT = "INFLIGHT";

	public static string TRANSACTION_STATUS_SUCCESS = "SUCCESS";

	public static string TRANSACTION_STATUS_FAILED = "FAILURE";

	public bool IsInitTransaction;

	/// <summary>
	/// Retries start at zero, with limits taken from GameConstants, and failures are fatal by
	/// default. Args starts empty so subclasses can assign keys directly, while ResultsRaw stays
	/// null until a success.
	/// </summary>
	public ReadOnlyTransaction()
	{
		RetryCount = 0;
		Args = new Dictionary<string, object>();
		FlushImmediately = false;
		Fatal = true;
		RetryMax = GameConstants.TRANSACTION_RETRY_MAX_ATTEMPTS;
		RetryBackoffMs = GameConstants.TRANSACTION_RETRY_BACKOFF_MS;
		HoldTheDoor = false;
	}

	public double EnqueueTime { get; set; }

	public double BatchTime { get; set; }

	public double ResponseTime { get; set; }

	public bool Fatal { get; set; }

	public int TransactionId { get; set; }

	public string Service { get; set; }

	public string Method { get; set; }

	public Dictionary<string, object> Args { get; set; }

	public Dictionary<string, object> ResultsRaw { get; set; }

	public ReadOnlyTransactionSuccessHandler SuccessCallback { get; set; }

	public ReadOnlyTransactionFailedHandler FailureCallback { get; set; }

	public bool FlushImmediately { get; set; }

	public bool HoldTheDoor { get; set; }

	public int RetryCount { get; set; }

	public int RetryMax { get; set; }

	public int RetryBackoffMs { get; set; }

	public string Status { get; set; }

	public virtual void onQueue()
	{
	}

	public virtual void onBatched()
	{
	}

	public virtual void onComplete()
	{
	}

	public void onHandleSuccess(Dictionary<string, object> rawResponse)
	{
		// Stored first because onComplete overrides read ResultsRaw.
		ResultsRaw = rawResponse;
		onComplete();
		// Runs after onComplete, so the callback sees the already parsed state.
		if (SuccessCallback != null)
		{
			SuccessCallback(this);
		}
	}

	public void queue()
	{
		ServiceLocator.ReadOnlyTransactionManager.addTransaction(this);
	}
}
