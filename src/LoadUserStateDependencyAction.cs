using System.Collections.Generic;

/// <summary>
/// Startup step that loads the player's state from the server (InitUserTransaction: player, map,
/// guild, chat configuration) and completes when it has been applied. A failure is handled by the
/// transaction manager, since the transaction is fatal.
/// </summary>
public class LoadUserStateDependencyAction : IDependencyAction
{
	private DependencyExecutor m_executor;

	public DependencyExecutor Executor
	{
		get { return m_executor; }
		set { m_executor = value; }
	}

	public string Name
	{
		get { return "LoadUserStateDependencyAction"; }
	}

	public string FriendlyName
	{
		get { return "Loading Your Town"; }
	}

	/// <summary>
	/// Waits for the account check (queued before this step on both the new and the returning
	/// account path) and for the data the player's state is built from.
	/// </summary>
	public List< string > Dependencies
	{
		get
		{
			return new List< string >() {
				"ServiceLocatorDependencyAction",
				"AccountCheckDependencyAction",
				"EntityTemplateDependencyAction",
				"GameTuningDependencyAction",
				"JSONCacheInitDependencyAction",
				"ManifestLoadDependencyAction"
			};
		}
	}

	public void Execute()
	{
		InitUserTransaction transaction = new InitUserTransaction();
		transaction.SuccessCallback = OnUserStateLoaded;
		transaction.queue();
	}

	private void OnUserStateLoaded( BaseTransaction transaction )
	{
		GameLog.info( "User state loaded" );
		Executor.onActionComplete( this );
	}
}
