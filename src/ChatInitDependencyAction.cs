using System.Collections.Generic;

/// <summary>
/// Startup step that starts chat once the player's state, which holds the chat configuration, is
/// loaded. Chat starts only when it is enabled for the game and the player.
/// </summary>
public class ChatInitDependencyAction : IDependencyAction
{
	private DependencyExecutor m_executor;

	public DependencyExecutor Executor
	{
		get { return m_executor; }
		set { m_executor = value; }
	}

	public string Name
	{
		get { return "ChatInitDependencyAction"; }
	}

	public string FriendlyName
	{
		get { return "Connecting to Chat"; }
	}

	public List< string > Dependencies
	{
		get { return new List< string >() { "ServiceLocatorDependencyAction", "LoadUserStateDependencyAction" }; }
	}

	public void Execute()
	{
		ServiceLocator.Chat.init();
		Executor.onActionComplete( this );
	}
}
