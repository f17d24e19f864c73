using System.Collections.Generic;

/// <summary>
/// Startup step that reads the tuning tables (injury times, storage capacities, opponent costs)
/// from the master tuning template into GameTuningManager, the growth curves (account and
/// hero levels) into GrowthCurveManager, and the gem exchange rates into PremiumCurrencyManager.
/// </summary>
public class GameTuningDependencyAction : IDependencyAction
{
	private DependencyExecutor m_executor;

	public DependencyExecutor Executor
	{
		get { return m_executor; }
		set { m_executor = value; }
	}

	public string Name
	{
		get { return "GameTuningDependencyAction"; }
	}

	public string FriendlyName
	{
		get { return "Loading Game Tuning"; }
	}

	public List< string > Dependencies
	{
		get { return new List< string >() { "ServiceLocatorDependencyAction", "EntityTemplateDependencyAction" }; }
	}

	public void Execute()
	{
		ServiceLocator.GameTuningManager.init();
		ServiceLocator.GrowthCurveManager.init();
		// The gem prices of time and resources (rushes, missing resources), read from their templates.
		ServiceLocator.PremiumCurrencyManager = new PremiumCurrencyManager();
		Executor.onActionComplete( this );
	}
}
