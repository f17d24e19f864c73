using System.Collections.Generic;

/// <summary>
/// Startup step that starts downloading, in the background, the bundles the player is likely to
/// need soon (the portraits and icons of the player's heroes), so they are more likely to be in
/// the cache when shown. It does not wait for the downloads. Low-memory devices skip it.
/// </summary>
public class BundlePrefetchDependencyAction : IDependencyAction
{
	private DependencyExecutor m_executor;

	public DependencyExecutor Executor
	{
		get { return m_executor; }
		set { m_executor = value; }
	}

	public string Name
	{
		get { return "BundlePrefetchDependencyAction"; }
	}

	public string FriendlyName
	{
		get { return "Preparing Assets"; }
	}

	public List< string > Dependencies
	{
		get { return new List< string >() { "ServiceLocatorDependencyAction", "ManifestLoadDependencyAction", "EntityTemplateDependencyAction", "LoadUserStateDependencyAction" }; }
	}

	public void Execute()
	{
		if (!GameConstants.IS_LOW_MEM_DEVICE)
		{
			foreach (EntityPersistentData hero in GameState.Player.Heroes.Values)
			{
				Util.PrefetchHeroRevealAssets( hero );
			}
		}

		Executor.onActionComplete( this );
	}
}
