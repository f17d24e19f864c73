using System.Collections.Generic;

/// <summary>
/// Startup step that sets up the platform's storage outside the device (Kindle's cloud sync, or
/// none elsewhere) and its leaderboards, so the stored account can be found again after a
/// reinstall before the user is identified. Completes once the storage reports ready or not.
/// </summary>
public class ExternalPersistenceDependencyAction : IDependencyAction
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
		get { return "ExternalPersistenceDependencyAction"; }
	}

	public string FriendlyName
	{
		get { return "Connecting to Cloud Storage"; }
	}

	public List< string > Dependencies
	{
		get { return new List< string >(); }
	}

	public void Execute()
	{
		if (GameConstants.IS_KINDLE)
		{
			ServiceLocator.ExternalPersistence = new AmazonExtPersistManager();
			ServiceLocator.ExternalLeaderboards = new AmazonExtLeaderboardManager();
		}
		else
		{
			ServiceLocator.ExternalPersistence = new DefaultExtPersistManager();
			ServiceLocator.ExternalLeaderboards = new DefaultExtLeaderboardManager();
		}

		ServiceLocator.ExternalLeaderboards.Init();
		ServiceLocator.ExternalPersistence.Init( OnExternalPersistenceReady );
	}

	/// <summary>
	/// The platform may report both ready and not ready; only the first report completes the step.
	/// </summary>
	private void OnExternalPersistenceReady()
	{
		if (m_completed)
		{
			return;
		}
		m_completed = true;
		GameLog.info( "External persistence enabled: " + ServiceLocator.ExternalPersistence.IsEnabled() );
		Executor.onActionComplete( this );
	}
}
