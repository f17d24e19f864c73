/*
 * Startup step that can start only once the user state, entity template and JSON cache steps are
 * complete; it initialises the achievement manager and reports completion from inside Execute.
 */
using System.Collections.Generic;

public class AchievementLoadDependencyAction : IDependencyAction
{
	private DependencyExecutor m_executor;

	public DependencyExecutor Executor
	{
		get { return m_executor; }
		set { m_executor = value; }
	}

	public string Name
	{
		get { return "AchievementLoadDependencyAction"; }
	}

	public string FriendlyName
	{
		get { return "Loading Achievements"; }
	}

	public List< string > Dependencies
	{
		get { return new List< string >() { "LoadUserStateDependencyAction", "EntityTemplateDependencyAction", "JSONCacheInitDependencyAction" }; }
	}

	public void Execute()
	{
		ServiceLocator.AchievementManager.init();

		Executor.onActionComplete( this );
	}
}
