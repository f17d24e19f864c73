using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Startup step that picks the store for the platform (Amazon on Kindle, Google Play on Android,
/// the App Store on iOS, the editor's store elsewhere), loads its catalog and completes when the
/// store has answered.
/// </summary>
public class IAPDependencyAction : IDependencyAction
{
	private DependencyExecutor m_executor;
	private bool m_completed = false;

	public DependencyExecutor Executor
	{
		get { return m_executor; }
		set { m_executor = value; }
	}

	public string Name
	{
		get { return "IAPDependencyAction"; }
	}

	public string FriendlyName
	{
		get { return "Connecting to Store"; }
	}

	/// <summary>
	/// The catalog is read from the "iap" entity templates.
	/// </summary>
	public List< string > Dependencies
	{
		get { return new List< string >() { "ServiceLocatorDependencyAction", "EntityTemplateDependencyAction" }; }
	}

	public void Execute()
	{
		if (GameConstants.IS_KINDLE)
		{
			ServiceLocator.IAP = new KindleIAPManager();
		}
		else if (Application.platform == RuntimePlatform.Android)
		{
			ServiceLocator.IAP = new AndroidIAPManager();
		}
		else if (Application.platform == RuntimePlatform.IPhonePlayer)
		{
			ServiceLocator.IAP = new IOSIAPManager();
		}
		else
		{
			ServiceLocator.IAP = new EditorIAPManager();
		}

		ServiceLocator.IAP.Init( OnStoreReady );

		// The iOS store answers nothing, so it is ready as soon as it is set up.
		if (ServiceLocator.IAP is IOSIAPManager)
		{
			OnStoreReady();
		}
	}

	/// <summary>
	/// A store may answer more than once (billing supported, then the inventory); only the first
	/// answer completes the step.
	/// </summary>
	private void OnStoreReady()
	{
		if (m_completed)
		{
			return;
		}
		m_completed = true;
		Executor.onActionComplete( this );
	}
}
