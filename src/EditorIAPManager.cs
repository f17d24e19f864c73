/*
 * Simulates the store for editor runs. The catalog is built locally from iPhone-marked entries,
 * priced at their list price, with localized names. Each purchase is queued as an editor
 * confirmation transaction, and when that completes, success is reported to the caller. Init
 * completes synchronously, and ReconcilePurchaseHistory does nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


/// <summary>
/// Provides a mock API approximating access to the IAP store.
/// </summary>
public class EditorIAPManager : IIAPManager
{
    protected Callback m_InitCallback;
    protected IAPCompleteCallback m_CompleteCallback;

    protected string source = string.Empty;
    protected string sourceId = string.Empty;
    protected string m_ltoId = string.Empty;

    private InAppPurchaseComponent m_CurrentItem;

    protected List<InAppPurchaseComponent> Catalog;

    public EditorIAPManager() : base() {}

    public void Init(Callback initCallback)
    {
        m_InitCallback = initCallback;

        GameLog.warn("IAP Init");
        loadCatalog();
        // The callback runs before Init returns, so callers must not rely on it arriving later.
        m_InitCallback();
    }

	public void Reset(Callback callback)
	{
		Init(callback);
	}

    protected void loadCatalog()
    {
        Catalog = new List<InAppPurchaseComponent>();

        List<GameObject> entities = ServiceLocator.EntityTemplates.Index.GetEntitiesByTag("iap");
        for (int i = 0; i < entities.Count; i++ )
        {
            InAppPurchaseComponent item = entities[i].GetComponent<InAppPurchaseComponent>();
                
            // Reads the entries marked for iPhone, not Android, and fills in every display field
            // locally without contacting a store. For example, DefaultMSRP 4.99 gives Price 4.99
            // and FormattedPrice "$4.99" under an en-US culture.
            if (item.Platform == RuntimePlatform.IPhonePlayer.ToString() 
                && item.Available)
            {
                item.EntityTemplateId = entities[i].GetEntityTemplateId();
                item.Price = item.DefaultMSRP;
                item.CurrencySymbol = "$";
                item.ItemDescription = JB.Loc("entity_" + item.EntityTemplateId + "_MarketDescription", "Resources");
                item.ItemName = JB.Loc("entity_" + item.EntityTemplateId + "_MarketName", "Resources");
                item.FormattedPrice = item.CurrencySymbol + item.Price.ToString("N2");
                item.DeriveCurrencyCodeAndPrice();
                Catalog.Add(item);
            }
        }

        Catalog.Sort(SortIAP);
    }

    public void ReconcilePurchaseHistory(bool aggressive)
    {
        
    }

    /// <summary>
    /// Sorts by Price, which loadCatalog sets from DefaultMSRP, so the order matches the other
    /// managers.
    /// </summary>
    private int SortIAP(InAppPurchaseComponent a, InAppPurchaseComponent b)
    {
        if(a.Price < b.Price)
            return -1;
        if(a.Price > b.Price)
            return 1;
        return 0;
    }

    public List<InAppPurchaseComponent> GetAvailablePurchases()
    {
        return Catalog;
    }

    public void BeginPurchase(InAppPurchaseComponent purchase, string source, string sourceId, IAPCompleteCallback resultCallback, object extraData, string ltoId)
    {
        WaitingScreen.OpenScreen(JB.Loc("loading"));


        this.source = source;
        this.sourceId = sourceId;
        m_CurrentItem = purchase;
        m_ltoId = ltoId;
        
        // Each purchase gets a new GUID as its transaction id, so no two editor purchases share
        // one.
        IAPConfirmEditorTransaction transaction = new IAPConfirmEditorTransaction(Guid.NewGuid().ToString(), purchase.SkuName, purchase.CurrencyCode, purchase.Price, extraData, m_ltoId);
        ServiceLocator.Stats.Count("PurchaseDiamonds.Start", m_CurrentItem.PremiumCurrencyAmount.ToString(), m_CurrentItem.GetEntityTemplateId(), source, sourceId);
        
        m_CompleteCallback = resultCallback;
        transaction.SuccessCallback = onFauxPurchaseComplete;
		transaction.queue();
    }

    protected void onFauxPurchaseComplete(BaseTransaction xact)
    {
        // The work runs only after the waiting screen opened in BeginPurchase has closed. The
        // stats line reads m_CurrentItem before it is nulled, and the SKU to record comes from the
        // transaction instead.
        WaitingScreen.CloseScreen(()=>
        {
            ServiceLocator.Stats.Count("PurchaseDiamonds.Complete", m_CurrentItem.PremiumCurrencyAmount.ToString(), m_CurrentItem.GetEntityTemplateId(), source, sourceId);
            m_CurrentItem = null;
            IAPResult result = new IAPResult();
            result.Successful = true;
            IAPConfirmEditorTransaction actualTransaction = xact as IAPConfirmEditorTransaction; //Would be nice to have the IAPComponent passed in, however it's persisted though reboot, so we lose the reference
            GameState.Player.RecordIAPComplete(actualTransaction.SkuName, actualTransaction.TransactionId);
            if(m_CompleteCallback != null)
                m_CompleteCallback(result);
            return;
        });
    }
}
