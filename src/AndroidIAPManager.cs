/*
 * Runs in-app purchases against Google Play billing. It builds a catalog of available Android
 * items from entity templates, asks Google which of those SKUs exist, and keeps only the matches,
 * updated with Google's prices and titles. Init wires Google's static events to private handlers;
 * setup ends when billing is unsupported, when the inventory query fails or when it succeeds, and
 * each of these calls the Init callback. BeginPurchase keeps the purchase in fields until Google
 * answers; a signed result is recorded on the player and queued as a confirmation transaction.
 * ReconcilePurchaseHistory checks Google's owned purchases against the player's purchase orders,
 * consuming the handled ones and re-sending the unrecorded ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class AndroidIAPManager : IIAPManager
{
    /// <summary>
    /// Set by Init and invoked when setup ends, whether billing is unsupported, the query fails or
    /// the query succeeds; only the success path clears it before invoking, so only there is it
    /// fired at most once.
    /// </summary>
    protected Callback m_InitCallback;
    protected IAPCompleteCallback m_CompleteCallback;

    protected string source = string.Empty;
    protected string sourceId = string.Empty;

    /// <summary>
    /// m_CurrentItem, m_extraData and m_ltoId describe the one purchase in flight between
    /// BeginPurchase and Google's answer. m_CurrentItem is nulled when that purchase resolves, and
    /// the verification and failure handlers ignore events while it is null. m_ltoId is not
    /// cleared, and onIAPConfirmComplete later reads it.
    /// </summary>
    private InAppPurchaseComponent m_CurrentItem;
    private object m_extraData;
    private string m_ltoId;

    protected List<InAppPurchaseComponent> Catalog;
    /// <summary>
    /// Replaced by each successful inventory query with the purchases Google reports;
    /// DescribePurchaseHistory and ReconcilePurchaseHistory walk it.
    /// </summary>
    protected List<GooglePurchase> m_PurchaseHistory;

    public AndroidIAPManager() {}

    public void Init(Callback callback)
    {
        m_InitCallback = callback;
        // An empty list means DescribePurchaseHistory and ReconcilePurchaseHistory loop over
        // nothing until the first inventory query returns.
        m_PurchaseHistory = new List<GooglePurchase>(); //Init this so we don't explode elsewhere

        GoogleIAB.init("YOUR_GOOGLE_PLAY_PUBLIC_KEY");

        // Load the master catalog from file first.
        loadCatalog();

        // Handlers are attached after loadCatalog, so billingSupportedEvent, which reads Catalog,
        // finds it already built.
        GoogleIABManager.billingSupportedEvent += billingSupportedEvent;
        GoogleIABManager.billingNotSupportedEvent += billingNotSupportedEvent;

        GoogleIABManager.queryInventorySucceededEvent += queryInventorySucceededEvent;
        GoogleIABManager.queryInventoryFailedEvent += queryInventoryFailedEvent;

        GoogleIABManager.purchaseCompleteAwaitingVerificationEvent += purchaseCompleteAwaitingVerificationEvent;
        GoogleIABManager.purchaseSucceededEvent += purchaseSucceededEvent;
        GoogleIABManager.purchaseFailedEvent += purchaseFailedEvent;

        GameLog.warn("ANDROID_IAP: Completed catalog fetch, waiting for init");
    }

	public void Reset(Callback callback)
	{
		// Detaches all seven handlers before Init attaches them again. Init never detaches
		// anything, so calling it again without this step would deliver each Google event to a
		// handler twice.
		GoogleIABManager.billingSupportedEvent -= billingSupportedEvent;
		GoogleIABManager.billingNotSupportedEvent -= billingNotSupportedEvent;
		
		GoogleIABManager.queryInventorySucceededEvent -= queryInventorySucceededEvent;
		GoogleIABManager.queryInventoryFailedEvent -= queryInventoryFailedEvent;
		
		GoogleIABManager.purchaseCompleteAwaitingVerificationEvent -= purchaseCompleteAwaitingVerificationEvent;
		GoogleIABManager.purchaseSucceededEvent -= purchaseSucceededEvent;
		GoogleIABManager.purchaseFailedEvent -= purchaseFailedEvent;
		
		Init(callback);
	}

    /// <summary>
    /// Called after Google has validated that we can make purchases.  Requests
    /// an inventory update to find out what's available.
    /// </summary>
    private void billingSupportedEvent()
    {
        // Only SKUs in the local catalog are queried, so Google never reports products outside it.
        List<string> skus = new List<string>();
        foreach ( InAppPurchaseComponent IAP in Catalog ) 
        {   
            skus.Add(IAP.SkuName);
        }

        GameLog.warn("ANDROID_IAP: Billing supported verified, querying Google");
        GoogleIAB.queryInventory(skus.ToArray());
    }

    /// <summary>
    /// If we can't talk to Google, sad day.
    /// </summary>
    /// <param name="error"></param>
    private void billingNotSupportedEvent(string error)
    {
        GameLog.warn("ANDROID_IAP: Billing not supported: " + error);
        Catalog = new List<InAppPurchaseComponent>(); //Catalog is invalid without update
        // The callback still runs, with an empty catalog, so callers waiting on Init are released.
        if(this.m_InitCallback != null)
            this.m_InitCallback();
    }

    protected void loadCatalog()
    {
        // Rebuilds the catalog from entity templates tagged iap, keeping entries marked for
        // Android and available and stamping each with its template id. Google's later answer can
        // only shrink this list, never add to it.
        Catalog = new List<InAppPurchaseComponent>();

        List<GameObject> entities = ServiceLocator.EntityTemplates.Index.GetEntitiesByTag("iap");
        for (int i = 0; i < entities.Count; i++ )
        {
            InAppPurchaseComponent item = entities[i].GetComponent<InAppPurchaseComponent>();

            if (item.Platform == RuntimePlatform.Android.ToString() 
                && item.Available)
            {
                item.EntityTemplateId = entities[i].GetEntityTemplateId();
                Catalog.Add(item);
            }
        } //Add only valid packages. If Google returns more, we'll ignore them.

        Catalog.Sort(SortIAP);
    }

    /// <summary>
    /// Orders the catalog by ascending DefaultMSRP; for example 0.99 comes before 4.99. Equal
    /// prices return 0, and List.Sort is not stable, so items with equal prices may come out in any
    /// order.
    /// </summary>
    private int SortIAP(InAppPurchaseComponent a, InAppPurchaseComponent b)
    {
        if(a.DefaultMSRP < b.DefaultMSRP)
            return -1;
        if(a.DefaultMSRP > b.DefaultMSRP)
            return 1;
        return 0;
    }

    public List<InAppPurchaseComponent> GetAvailablePurchases()
    {
        // Returns the live list, not a copy. Query handlers assign a new list to Catalog, so a
        // caller holding an older reference keeps the earlier catalog.
        return Catalog;
    }

    /// <summary>
    /// Update the list of purchases with what Google return to us.  Clobbers
    /// any information that was in the master catalog if we have it.
    /// </summary>
    /// <param name="purchases"></param>
    /// <param name="skus"></param>
    private void queryInventorySucceededEvent(List<GooglePurchase> purchases, List<GoogleSkuInfo> skus)
    {
        GameLog.warn("ANDROID_IAP: Query successful, found: " + skus.ToArray() + " and " + purchases.Count + " prior purchases");

        m_PurchaseHistory = purchases;

        // A catalog entry survives only if its SkuName matches a productId that Google returned;
        // it takes Google's price, title and description. Entries that Google omits are dropped.
        List<InAppPurchaseComponent> cleanedCatalog = new List<InAppPurchaseComponent>();
        foreach(GoogleSkuInfo sku in skus)
        {
            GameLog.warn("ANDROID_IAP: Checking sku " + sku.ToString());
            foreach(InAppPurchaseComponent IAP in Catalog)
            {
                if(sku.productId == IAP.SkuName)
                {
                    IAP.FormattedPrice = sku.price;
                    // Keeps the text before the space that precedes the first parenthesis. For
                    // example, "Gem Pack (Game)" has '(' at index 9, so Substring(0, 8) gives "Gem
                    // Pack".
                    IAP.ItemName = sku.title.Substring(0, sku.title.IndexOf('(') - 1); //Trim the context from the generated title
                    IAP.ItemDescription = sku.description;
                    IAP.DeriveCurrencyCodeAndPrice();
                    cleanedCatalog.Add(IAP);
                }
            }
        }

        Catalog = cleanedCatalog;
        Catalog.Sort(SortIAP);

        if(this.m_InitCallback != null)
        {
            // The callback is cleared before it is invoked, so a later query, such as one from
            // aggressive reconciliation, does not fire Init's callback again.
            Callback cb = this.m_InitCallback;
            this.m_InitCallback = null;
            cb();
        }

        DescribePurchaseHistory();

        // Reconciliation looks up purchase orders on the player and grants to it, so it is skipped
        // while there is no player.
        if (GameState.Player != null)
            ReconcilePurchaseHistory(false);
    }

    private void queryInventoryFailedEvent(string error)
    {
        Catalog = new List<InAppPurchaseComponent>(); //Catalog is invalid without update
        GameLog.warn("ANDROID_IAP: Android IAP Query Failed: " + error);

        if(this.m_InitCallback != null)
            this.m_InitCallback();
    }

    /// <summary>
    /// Stores the item, source, sourceId, extra data and LTO id for the handlers, counts a start
    /// stat and hands the SKU to Google. The result arrives asynchronously through
    /// purchaseCompleteAwaitingVerificationEvent or purchaseFailedEvent.
    /// </summary>
    public void BeginPurchase(InAppPurchaseComponent purchase, string source, string sourceId, IAPCompleteCallback resultCallback, object extraData, string ltoId)
    {
        m_CurrentItem = purchase;
        this.source = source;
        this.sourceId = sourceId;
        m_extraData = extraData;
        m_ltoId = ltoId;

        ServiceLocator.Stats.Count("PurchaseDiamonds.Start", m_CurrentItem.PremiumCurrencyAmount.ToString(), m_CurrentItem.GetEntityTemplateId(), source, sourceId);

        m_CompleteCallback = resultCallback;
        GoogleIAB.purchaseProduct(purchase.SkuName);
        GameLog.debug("ANDROID_IAP: Starting purchase on " + purchase.SkuName);
    }

    /// <summary>
    /// Gets the semi-successful response from Google with the signed response string
    /// </summary>
    /// <param name="purchaseData"></param>
    /// <param name="signature"></param>
    private void purchaseCompleteAwaitingVerificationEvent(string purchaseData, string signature)
    {
        // Ignores the event when no purchase is in flight, for example after the failure handler
        // has already resolved it.
        if(m_CurrentItem == null)
            return;
        IAPResult result = new IAPResult();
        result.Successful = true;

        GameLog.info("ANDROID_IAP: Enqueueing a transaction to do a grant");
        GameLog.warn("[PURCHASE] Enquieing purchase xact: " + purchaseData + " sig: " + signature);

        // The purchase is recorded under Google's signature, the same value that
        // ReconcilePurchaseHistory passes to GetPurchaseOrderById.
        GameState.Player.RecordIAPComplete(m_CurrentItem.SkuName, signature);
        IAPConfirmAndroidTransaction transaction = new IAPConfirmAndroidTransaction(purchaseData, signature, m_CurrentItem.CurrencyCode, m_CurrentItem.Price, false, true, m_extraData, m_ltoId);
        transaction.IAPPurchased = m_CurrentItem;
        // With DoGrantOnSuccess false, onIAPConfirmComplete grants nothing for this purchase; only
        // RecoverLostPurchase sets it to true.
        transaction.DoGrantOnSuccess = false;
        transaction.SuccessCallback = onIAPConfirmComplete;
        transaction.queue();

        m_CompleteCallback(result); //Tell the referral we're done; although the transaction has been queued	
        m_CurrentItem = null;
    }

    /// <summary>
    /// Once the transaction has been processed, this will be called to consume items that aren't consumable server side.
    /// </summary>
    /// <param name="bt"></param>
    public void onIAPConfirmComplete(BaseTransaction bt)
    {
        // Consumes the product on Google as soon as confirmation returns, whether or not the
        // confirmation succeeded. After that it records stats on success and grants premium
        // currency itself only for transactions marked DoGrantOnSuccess.
        IAPConfirmAndroidTransaction actualTransaction = bt as IAPConfirmAndroidTransaction; 
        
        // It always must be successful, otherwise their purchases will not show up in Google Play
        if(bt != null)
        {
            GoogleIAB.consumeProduct(actualTransaction.IAPPurchased.SkuName);

            if (actualTransaction.Successful)
            {
                ServiceLocator.Stats.Count("PurchaseDiamonds.Complete", actualTransaction.IAPPurchased.PremiumCurrencyAmount.ToString(), actualTransaction.IAPPurchased.GetEntityTemplateId(), source, sourceId);
                ServiceLocator.Stats.BuyIn(actualTransaction.IAPPurchased.PremiumCurrencyAmount, actualTransaction.IAPPurchased.DefaultMSRP, "USD", "Google", source, sourceId);

                if (actualTransaction.DoGrantOnSuccess)
                {
                    GameLog.warn("[PURCHASE] RECOVERED PURCHASE FOR " + actualTransaction.IAPPurchased.PremiumCurrencyAmount + " Gems!");
                    GameState.Player.RecordIAPComplete(actualTransaction.IAPPurchased.SkuName, actualTransaction.TransactionId);
                    GameState.Player.GrantResource("e_resource_premium", actualTransaction.IAPPurchased.PremiumCurrencyAmount);
                    
                    // m_ltoId belongs to the latest BeginPurchase, not to this transaction; the
                    // flyup appears only when it is null or empty.
                    if (string.IsNullOrEmpty(m_ltoId))
                    {
                        ServiceLocator.UIManager.ShowResourceFlyup("e_resource_premium", actualTransaction.IAPPurchased.PremiumCurrencyAmount, 0f);
                    }
                }
            }
            else if (actualTransaction.IsRetry)
            {
                GameLog.warn("[PURCHASE] ATTEMPTED TO RECOVER " + actualTransaction.IAPPurchased.PremiumCurrencyAmount + " Gems but retry failed - Assuming it was processed already");
            }
            else
            {
                GameLog.warn("[PURCHASE] PURCHASE FAILED TO BE CONFIRMED FOR " + actualTransaction.IAPPurchased.PremiumCurrencyAmount + " Gems");
            }
        }
    }

    public void DescribePurchaseHistory()
    {
        foreach (GooglePurchase gp in m_PurchaseHistory)
        {
            GameLog.warn("Purchase Order: " + gp.signature);
            GameLog.warn("JSON " + gp.originalJson);
            GameLog.warn("Product ID -- " + gp.productId);
            GameLog.warn("State -- " + gp.purchaseState);
            GameLog.warn("Package -- " + gp.packageName);
        }
    }

    public void ReconcilePurchaseHistory(bool aggressive)
    {
        GameLog.warn("Attempting reconciliation - aggressive? " + aggressive);
        // Aggressive mode re-queries inventory. On success that handler replaces m_PurchaseHistory
        // and, when a player exists, calls back here in non-aggressive mode.
        if (aggressive)
        {
            billingSupportedEvent();
        }
        else
        {
            foreach (GooglePurchase gp in m_PurchaseHistory)
            {
                //Consume any purchases that aren't consumed
                if (gp.purchaseState == GooglePurchase.GooglePurchaseState.Purchased)
                {
                    //If we never processed this, queue up a grant
                    PurchaseOrder po = GameState.Player.GetPurchaseOrderById(gp.signature);
                    // A Purchased entry with no matching purchase order is sent to the server
                    // again; an entry that has one was already handled and only needs consuming on
                    // Google.
                    if (po == null)
                    {
                        RecoverLostPurchase(gp);
                    }
                    else
                    {
                        GoogleIAB.consumeProduct(gp.productId);
                    }

                }
            }
        }
    }

    /// <summary>
    /// Matches the stranded purchase to a catalog item by productId, and the last match wins.
    /// Without a match, nothing is queued and the purchase is only logged.
    /// </summary>
    public void RecoverLostPurchase(GooglePurchase gp)
    {
        GameLog.warn("Recovering lost purchase! " + gp.signature);
        InAppPurchaseComponent IAPPurchase = null;
        foreach(InAppPurchaseComponent IAP in Catalog)
        {
            if (gp.productId == IAP.SkuName)
            {
                IAPPurchase = IAP;
            }
        }
        // Our catalog is invalid, so don't recover this purchase
        if(IAPPurchase != null)
        {
            // Built from Google's stored JSON and signature, with the two flags set opposite to
            // the live purchase path and with no extra data or LTO id. DoGrantOnSuccess makes
            // onIAPConfirmComplete grant the currency.
            IAPConfirmAndroidTransaction xact = new IAPConfirmAndroidTransaction(gp.originalJson, gp.signature, IAPPurchase.CurrencyCode, IAPPurchase.Price, true, false, null, null);
            xact.IAPPurchased = IAPPurchase;
            xact.DoGrantOnSuccess = true;
            xact.SuccessCallback = onIAPConfirmComplete;
            xact.queue();
        }
        else
        {
            GameLog.warn("Unknown stranded purchase " + gp.productId);
        }
    }

    /// <summary>
    /// Purchase was successful, we should consume it.
    /// </summary>
    /// <param name="purchase"></param>
    private void purchaseSucceededEvent(GooglePurchase purchase)
    {
        // Only logs. Consumption happens in onIAPConfirmComplete and in ReconcilePurchaseHistory.
        GameLog.debug("ANDROID_IAP: Starting consume on " + purchase.productId);
    }

    private void purchaseFailedEvent(string error)
    {
        if(m_CurrentItem == null)
            return;
        ServiceLocator.Stats.Count("PurchaseDiamonds.Fail", m_CurrentItem.PremiumCurrencyAmount.ToString(), m_CurrentItem.GetEntityTemplateId(), source, sourceId);
        GameLog.warn("ANDROID_IAP: Failed to purchase with error: " + error);

        IAPResult result = new IAPResult();
        // Cancellation is detected from the error text only: a message containing "-1005" or "User
        // canceled" sets Cancelled, and Successful is false in every case.
        if(error.Contains("-1005") || error.Contains("User canceled")) //Bad -- Google Play Doesn't specifically tell us if its cancelled; but we should call it out anyhow.
        {
            result.Cancelled = true;
        }
        result.Successful = false;
        result.Message = error;

        m_CompleteCallback(result);

        m_CurrentItem = null;

        if (error.Contains("Bad response received")) //The IAB API's internet connection timed out while being sent the purchase key, error report
        {
            // This runs after the caller has already been told of the failure. The re-query lets
            // reconciliation pick up a purchase that Google lists as Purchased but the player has
            // no order for.
            ReconcilePurchaseHistory(true);
        }
    }
}
