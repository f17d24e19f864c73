/*
 * Runs in-app purchases against the Amazon store. Init creates a persistent host object,
 * subscribes to Amazon's static events and requests item data for the local Android-marked
 * catalog. A successful answer trims the catalog to Amazon's SKUs and then requests the user id,
 * whose arrival completes Init. A purchase keeps its item and extra data in fields until Amazon
 * reports success or failure. On success a transaction id is built from the receipt token and the
 * user id, recorded on the player and queued as a confirmation transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;



/// <summary>
/// Provides access to the Amazon IAP store.
/// </summary>
public class KindleIAPManager : IIAPManager
{
    protected Callback m_InitCallback;
    protected IAPCompleteCallback m_CompleteCallback;

    protected string source = string.Empty;
    protected string sourceId = string.Empty;

    private InAppPurchaseComponent m_CurrentItem;
    private object m_extraData;

    protected List<InAppPurchaseComponent> Catalog;
    private bool m_TestMode; //Based on catalog platform
    private string m_AmazonUserId;

    /// <summary>
    /// Guards loadCatalogFromAmazon so the item query runs once per Init; Reset clears it so the
    /// query can run again.
    /// </summary>
    private bool m_Initted;
    private AmazonIAPManager m_Instance;

    public KindleIAPManager() : base() {}

    public void Init(Callback callback)
    {
        m_InitCallback = callback;

        GameLog.warn("KINDLE_IAP: INIT START");
        // The host object survives scene loads. Each Init, including one run through Reset,
        // creates another one and subscribes the handlers again.
        GameObject kindleReference = new GameObject();
        kindleReference.name = "AmazonIAP";
        kindleReference.AddComponent<AmazonIAPManager>();
        GameObject.DontDestroyOnLoad(kindleReference);

        AmazonIAP.kickIt();

        AmazonIAPManager.itemDataRequestFailedEvent += queryInventoryFailedEvent;
        AmazonIAPManager.itemDataRequestFinishedEvent += queryInventorySucceededEvent;

        AmazonIAPManager.purchaseFailedEvent += purchaseFailedEvent;
        AmazonIAPManager.purchaseSuccessfulEvent += purchaseSuccessfulEvent;

        AmazonIAPManager.onGetUserIdResponseEvent += onGetUserIdResponseEvent;

        loadCatalogFromAmazon(false); //Will get updated pricing, only once
    }

	public void Reset(Callback callback)
	{
        m_Initted = false;
		Init(callback);
	}

    private void loadCatalogFromAmazon(bool testMode)
    {
        if(m_Initted)
            return;

        loadCatalog();
        m_Initted = true;
        m_TestMode = testMode;

        GameLog.warn("KINDLE_IAP: Billing supported verified, querying Amazon test mode: " + testMode);

        List<string> skus = new List<string>();
        foreach ( InAppPurchaseComponent IAP in Catalog ) 
        {   
            skus.Add(IAP.SkuName);
        }

        // Results arrive through itemDataRequestFinishedEvent or itemDataRequestFailedEvent.
        AmazonIAP.initiateItemDataRequest(skus.ToArray());
    }

    private void onGetUserIdResponseEvent(string userId)
    {
        GameLog.warn("KINDLE_IAP: Successfully loaded user id:" + userId);
        m_AmazonUserId = userId;

        // Cleared before invoking, so a repeated user id response does not complete Init twice.
        if(this.m_InitCallback != null)
        {
            Callback cb = this.m_InitCallback;
            this.m_InitCallback = null;
            cb();
        }
    }

    protected void loadCatalog()
    {
        Catalog = new List<InAppPurchaseComponent>();

        List<GameObject> entities = ServiceLocator.EntityTemplates.Index.GetEntitiesByTag("iap");
        for (int i = 0; i < entities.Count; i++ )
        {
            InAppPurchaseComponent item = entities[i].GetComponent<InAppPurchaseComponent>();
                
            // Uses the same Android-marked entries as the Google manager.
            if (item.Platform == RuntimePlatform.Android.ToString() 
                && item.Available )
            {
                item.EntityTemplateId = entities[i].GetEntityTemplateId();
                Catalog.Add(item);
            }
        } //Add only valid packages. If Kindle returns more, we'll ignore them.

        Catalog.Sort(SortIAP);
    }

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
        return Catalog;
    }

    /// <summary>
    /// Update the list of purchases with what Amazon return to us.  Clobbers
    /// any information that was in the master catalog if we have it.
    /// </summary>
    /// <param name="unavaibleSkus"></param>
    /// <param name="skus"></param>
    private void queryInventorySucceededEvent(List<string> unavaibleSkus, List<AmazonItem> skus)
    {
        GameLog.warn("KINDLE_IAP: Query successful, found: " + skus.ToArray() + " and " + unavaibleSkus.Count + " unsupported skus");

        foreach(string unsupported in unavaibleSkus)
            GameLog.warn("Unsupported: " + unsupported);

        // Keeps only catalog entries whose SkuName matches an Amazon sku, and uses Amazon's title
        // for both the name and the description.
        List<InAppPurchaseComponent> cleanedCatalog = new List<InAppPurchaseComponent>();
        foreach(AmazonItem sku in skus)
        {
            GameLog.warn("KINDLE_IAP: Checking sku " + sku.ToString());
            foreach(InAppPurchaseComponent IAP in Catalog)
            {
                if(sku.sku == IAP.SkuName)
                {
                    IAP.FormattedPrice = sku.price;
                    IAP.ItemName = sku.title;
                    IAP.ItemDescription = sku.title;
                    IAP.DeriveCurrencyCodeAndPrice();
                    cleanedCatalog.Add(IAP);
                }
            }
        }

        Catalog = cleanedCatalog;
        Catalog.Sort(SortIAP);

        // Init completes only after this user id arrives, and purchaseSuccessfulEvent uses the id
        // to build transaction ids.
        AmazonIAP.initiateGetUserIdRequest();
    }

    private void queryInventoryFailedEvent()
    {
        Catalog = new List<InAppPurchaseComponent>(); //Catalog is invalid without update
        GameLog.warn("KINDLE_IAP: Android IAP Query Failed:");
        // Unlike onGetUserIdResponseEvent, this invokes the callback without a null check and
        // without clearing it.
        this.m_InitCallback();
    }

    public void BeginPurchase(InAppPurchaseComponent purchase, string source, string sourceId, IAPCompleteCallback resultCallback, object extraData, string ltoId)
    {
        m_CurrentItem = purchase;
        m_extraData = extraData;

        // Source and sourceId are neither stored nor passed to the stats counter here.
        ServiceLocator.Stats.Count("PurchaseDiamonds.Start", m_CurrentItem.PremiumCurrencyAmount.ToString(), m_CurrentItem.GetEntityTemplateId());

        m_CompleteCallback = resultCallback;
        AmazonIAP.initiatePurchaseRequest(purchase.SkuName);
        GameLog.warn("KINDLE_IAP: Starting purchase on " + purchase.SkuName);
    }

    private void purchaseSuccessfulEvent(AmazonReceipt rec)
    {
        IAPResult result = new IAPResult();
        result.Successful = true;
        ServiceLocator.Stats.Count("PurchaseDiamonds.Complete", m_CurrentItem.PremiumCurrencyAmount.ToString(), m_CurrentItem.GetEntityTemplateId());

        GameLog.info("KINDLE_IAP: Enqueueing a transaction to do a grant");
        // Amazon does not provide reliable user ids, so make one up from purchase token + amazon user
        string unifiedUid = m_AmazonUserId;
        // For example, token "t1" and user "u9" give "t1:u9".
        string transactionId = rec.token + ":" + unifiedUid;
        GameLog.warn("[PURCHASE] Enqueueing a purchase user id: " + unifiedUid + " sig: " + transactionId);

        GameState.Player.RecordIAPComplete(m_CurrentItem.SkuName, transactionId);
        IAPConfirmAmazonTransaction transaction = new IAPConfirmAmazonTransaction(transactionId, m_CurrentItem.SkuName, m_CurrentItem.CurrencyCode, m_CurrentItem.Price, false, true, m_extraData);
        transaction.IAPPurchased = m_CurrentItem;
        // With DoGrantOnSuccess false, onIAPConfirmComplete records stats but grants nothing.
        transaction.DoGrantOnSuccess = false;
        transaction.SuccessCallback += onIAPConfirmComplete;
        transaction.queue();

        m_CompleteCallback(result); //Tell the referral we're done; although the transaction has been queued
        m_CurrentItem = null;
    }

    public void onIAPConfirmComplete(BaseTransaction bt)
    {
        IAPConfirmAmazonTransaction actualTransaction = bt as IAPConfirmAmazonTransaction; 
        
        // It always must be successful, otherwise their purchases will not show up in Amazon
        if(bt != null && actualTransaction.Successful)
        {
            ServiceLocator.Stats.BuyIn(actualTransaction.IAPPurchased.PremiumCurrencyAmount, actualTransaction.IAPPurchased.DefaultMSRP, "USD", "Amazon", string.Empty, string.Empty);
            if (actualTransaction.DoGrantOnSuccess)
            {
                GameLog.warn("[PURCHASE] RECOVERED PURCHASE FOR " + actualTransaction.IAPPurchased.PremiumCurrencyAmount + " Gems!");
                GameState.Player.RecordIAPComplete(actualTransaction.IAPPurchased.SkuName, actualTransaction.TransactionId);
                GameState.Player.GrantResource("e_resource_premium", actualTransaction.IAPPurchased.PremiumCurrencyAmount);
            }
        }
    }

    public void ReconcilePurchaseHistory(bool aggressive)
    {
        
    }

    private void purchaseFailedEvent(string error)
    {
        // Failure is reported without a Cancelled flag; Amazon's error text is passed through as
        // Message.
        ServiceLocator.Stats.Count("PurchaseDiamonds.Fail", m_CurrentItem.PremiumCurrencyAmount.ToString(), m_CurrentItem.GetEntityTemplateId());

        GameLog.warn("KINDLE_IAP: Failed to purchase with error: " + error);

        IAPResult result = new IAPResult();
        result.Successful = false;
        result.Message = error;

        m_CompleteCallback(result);

        m_CurrentItem = null;
    }
}
