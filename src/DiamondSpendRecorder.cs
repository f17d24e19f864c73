/// <summary>
/// Records a premium-currency spend made to cover a shortage: gemCost of paidResource bought
/// quantity of requiredResource.
/// </summary>
public delegate void DiamondSpendRecorder(string requiredResource, string paidResource, int gemCost, int quantity);
