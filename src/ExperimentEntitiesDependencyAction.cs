using System.Collections.Generic;

/// <summary>
/// Startup step that builds the entity templates the player's experiments change, once the
/// templates and the player's state (which carries the experiment data) are loaded.
/// </summary>
public class ExperimentEntitiesDependencyAction : IDependencyAction
{
	private DependencyExecutor m_executor;

	public DependencyExecutor Executor
	{
		get { return m_executor; }
		set { m_executor = value; }
	}

	public string Name
	{
		get { return "ExperimentEntitiesDependencyAction"; }
	}

	public string FriendlyName
	{
		get { return "Preparing Experiments"; }
	}

	public List< string > Dependencies
	{
		get { return new List< string >() { "ServiceLocatorDependencyAction", "EntityTemplateDependencyAction", "LoadUserStateDependencyAction" }; }
	}

	public void Execute()
	{
		ServiceLocator.Experiments.BuildExperimentTemplates();
		Executor.onActionComplete( this );
	}
}
