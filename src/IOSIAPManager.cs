using System.Collections.Generic;


/// <summary>
/// Provides api for iOS specific IAPs. Currently, this class is a place holder.  Implement if it turns out we need to do this on iOS.
/// </summary>
public class IOSIAPManager : IIAPManager
{


    public IOSIAPManager()
    {
    }

    public void Init(Callback callback)
    {

    }

	public void Reset(Callback callback)
	{
		
	}

    public List<InAppPurchaseComponent> GetAvailablePurchases()
    {
        // A new empty list on every call.
        return new List<InAppPurchaseComponent>();
    }

    public void ReconcilePurchaseHistory(bool aggressive)
    {
        
    }

    public void BeginPurchase(InAppPurchaseComponent purchase, string source, string sourceId, IAPCompleteCallback resultCallback, object extraData, string ltoId)
    {
    }
}
