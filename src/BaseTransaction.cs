/*
 * Holds the request (service, method, arguments) together with the retry, timing and status fields
 * shared by every server transaction, and runs the common success path. A subclass fills Service,
 * Method and Args in its constructor. The caller then calls queue(), which starts a timer named
 * after the method and hands the object to the transaction manager. When a response arrives,
 * onHandleSuccess stores the raw results, applies inbox additions and prunes from the wrapper,
 * runs the subclass's onComplete, stops the timer and then invokes SuccessCallback.
 */
using System.Collections.Generic;
using UnityEngine;

public class BaseTransaction
{
    /// <summary>
    /// The constructor never sets this, so it stays false unless a caller sets it.
    /// </summary>
    public bool IsInitTransaction;
    /// <summary>
    /// These are the defaults every subclass inherits: no retries used yet, an empty argument map,
    /// deferred flushing, failures treated as fatal, and retry limits from game constants.
    /// Subclasses overwrite only what they need.
    /// </summary>
    public BaseTransaction()
    {
        RetryCount = 0;
        Args = new Dictionary<string, object>();
        FlushImmediately = false;
        Fatal = true;
        RetryMax = GameConstants.TRANSACTION_RETRY_MAX_ATTEMPTS;
        RetryBackoffMs = GameConstants.TRANSACTION_RETRY_BACKOFF_MS;
        HoldTheDoor = false;
    }

    public static string TRANSACTION_STATUS_UNKNOWN = "UNKNOWN";
    public static string TRANSACTION_STATUS_ENQUEUED = "ENQUEUED";
    public static string TRANSACTION_STATUS_BATCHED = "BATCHED";
    public static string TRANSACTION_STATUS_INFLIGHT = "INFLIGHT";
    public static string TRANSACTION_STATUS_SUCCESS = "SUCCESS";
    public static string TRANSACTION_STATUS_FAILED = "FAILURE";

    public double EnqueueTime { get; set; }
    public double BatchTime { get; set; }
    public List<InboxItem> NewInboxItems { get; set; }
	public List<string> PrunedInboxItems { get; set; }
	public double ResponseTime { get; set; }
    public bool Fatal { get; set; }
    public int TransactionId { get; set; }
    public string Service { get; set; }
    public string Method { get; set; }
    public Dictionary<string, object> Args { get; set; }
    public Dictionary<string, object> ResultsRaw { get; set; }
    public TransactionSuccessHandler SuccessCallback { get; set; }
    public TransactionFailedHandler FailureCallback { get; set; }
    public bool FlushImmediately { get; set; }
    public bool HoldTheDoor { get; set; }
    public int RetryCount { get; set; }
    public int RetryMax { get; set; }
    public int RetryBackoffMs { get; set; }
    public string Status { get; set; }

    public virtual void onQueue() { }
    public virtual void onBatched() { }
    public virtual void onComplete() { }

    public void onHandleSuccess(Dictionary<string, object> rawResponse, Dictionary<string, object> wrapper)
    {
        {
            // Only a MapScene is refreshed. Any other active scene gives null from the cast and is
            // skipped.
            MapScene scene = ServiceLocator.SceneManager.GetActiveScene() as MapScene;

            if (scene != null)
            {
                scene.RefreshAllInteractions();
            }
        }


        ResultsRaw = rawResponse;
        processNewMessages(wrapper);
        // onComplete runs after ResultsRaw and the inbox updates are in place but before
        // SuccessCallback, so a callback can read fields the override parsed, such as Found or
        // Successful.
        this.onComplete();
        // This uses the same key as queue(), so Method must not change between queueing and the
        // response, or the start and delta timings will not pair up.
        TimeTracker.DeltaTime("Transaction." + this.Method, true);
        if(this.SuccessCallback != null)
        {
            this.SuccessCallback(this);
        }
    }

    public virtual void processNewMessages(Dictionary<string, object> wrapper)
    {
        {
            // A new list is built on every call, so NewInboxItems holds only this response's
            // items. If the key exists but is not a list, an empty list is still passed to the
            // inbox.
            NewInboxItems = new List<InboxItem>();
            if (wrapper.ContainsKey("NewMessages"))
            {
                List<object> newItems = wrapper["NewMessages"] as List<object>;
                if (newItems != null)
                {
                    foreach (object newItem in newItems)
                    {
                        NewInboxItems.Add(
                            InboxItem.LoadFromServerData(
                                newItem as Dictionary<string, object>));
                    }
                }

                ServiceLocator.Inbox.AddInboxItems(NewInboxItems);
            }
        }

        {
            PrunedInboxItems = new List<string>();
            if (wrapper.ContainsKey("PrunedMessages"))
            {
                List<object> prunedItems =
                    wrapper["PrunedMessages"] as List<object>;
                if(prunedItems != null)
                {
                    foreach (object prunedItem in prunedItems)
                    {
                        PrunedInboxItems.Add(prunedItem as string);
                    }
                }
            }

            // This is called even when the wrapper has no PrunedMessages, in which case the inbox
            // receives an empty list.
            ServiceLocator.Inbox.ClearPrunedItems(PrunedInboxItems);
        }
    }

    public void queue()
    {
        TimeTracker.StartTime("Transaction." + this.Method);
        ServiceLocator.TransactionManager.addTransaction(this);
    }
}
