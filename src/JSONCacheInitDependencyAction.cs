using System.Collections.Generic;

/// <summary>
/// Startup step that gives the JSON cache its empty store, which fetchOrParse needs, and
/// initialises it.
/// </summary>
public class JSONCacheInitDependencyAction : IDependencyAction
{
	private DependencyExecutor m_executor;

	public DependencyExecutor Executor
	{
		get { return m_executor; }
		set { m_executor = value; }
	}

	public string Name
	{
		get { return "JSONCacheInitDependencyAction"; }
	}

	public string FriendlyName
	{
		get { return "Preparing Data Cache"; }
	}

	public List< string > Dependencies
	{
		get { return new List< string >() { "ServiceLocatorDependencyAction" }; }
	}

	public void Execute()
	{
		if (ServiceLocator.JSONCache.dataCache == null)
		{
			ServiceLocator.JSONCache.dataCache = new Dictionary< int, Dictionary< string, object > >();
		}
		ServiceLocator.JSONCache.init();
		Executor.onActionComplete( this );
	}
}
