using System.Collections.Generic;

/// <summary>
/// Startup step that, when the live settings ask for it (ENABLE_IAP_WARNING), tells a player
/// whose store offers nothing that purchases are unavailable on this device.
/// </summary>
public class IAPWarningDependencyAction : IDependencyAction
{
	private DependencyExecutor m_executor;

	public DependencyExecutor Executor
	{
		get { return m_executor; }
		set { m_executor = value; }
	}

	public string Name
	{
		get { return "IAPWarningDependencyAction"; }
	}

	public string FriendlyName
	{
		get { return "Checking Store"; }
	}

	/// <summary>
	/// The live settings arrive with the user state; the store must have answered.
	/// </summary>
	public List< string > Dependencies
	{
		get { return new List< string >() { "IAPDependencyAction", "LoadUserStateDependencyAction" }; }
	}

	public void Execute()
	{
		if (GameConstants.ENABLE_IAP_WARNING)
		{
			List< InAppPurchaseComponent > available = ServiceLocator.IAP.GetAvailablePurchases();
			if (available == null || available.Count == 0)
			{
				OneButtonPopup popup = ServiceLocator.UIManager.OpenPopupImmediate< OneButtonPopup >( "DefaultPopup" );
				popup.Setup( "Store Unavailable", "Purchases are not available on this device right now. Please check your store account and try again later.", JB.Loc("button_label_ok"), ServiceLocator.MainGame, "OnAlertClosed" );
			}
		}

		Executor.onActionComplete( this );
	}
}
