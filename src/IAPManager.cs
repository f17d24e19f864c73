using System.Collections.Generic;


/// <summary>
/// Provides a common interface for a platform IAP manager.  Can expect an IPCompleteCallback to come when
/// the asynchronous call is made to beginPurchase.
/// </summary>
public delegate void IAPCompleteCallback(IAPResult result);

/// <summary>
/// Outcome handed to an IAPCompleteCallback. Cancelled is only set alongside Successful being
/// false.
/// </summary>
public class IAPResult : IPurchaseResult 
{
    public InAppPurchaseComponent AttemptedPurchase;

    public bool Successful { get; set; }
    public bool Cancelled { get; set; }
    public string Message { get; set; }

    public Dictionary<string, int> Items { get; set; }
}
