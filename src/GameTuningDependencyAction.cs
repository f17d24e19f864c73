using System.Collections.Generic;

/// <summary>
/// Startup step that reads the tuning tables (injury times, storage capacities, opponent costs)
/// from the master tuning template into GameTuningManager, and the growth curves (account and
/// hero levels) into GrowthCurveManager, and the premium and currency exchange rates into
/// PremiumCurrencyManager and CurrencyExchangeManager, and the quests' success curve into QuestManager.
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
		ServiceLocator.PremiumCurrencyManager = new PremiumCurrencyManager();
		ServiceLocator.CurrencyExchange = new CurrencyExchangeManager();
		ServiceLocator.CurrencyExchange.Init();
		ServiceLocator.QuestManager.Init();
		Executor.onActionComplete( this );
	}
}
