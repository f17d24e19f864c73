using System.Collections.Generic;

/// <summary>
/// The platform store ServiceLocator.IAP holds (Android, Kindle, iOS or the editor's). A purchase
/// is asynchronous: BeginPurchase reports through the IAPCompleteCallback.
/// </summary>
public interface IIAPManager
{
	/// <summary>
	/// Connects to the store and loads the purchasable items; the callback runs when done.
	/// </summary>
	void Init(Callback callback);

	List<InAppPurchaseComponent> GetAvailablePurchases();

	void BeginPurchase(InAppPurchaseComponent purchase, string source, string sourceId, IAPCompleteCallback resultCallback, object extraData, string ltoId);
}
