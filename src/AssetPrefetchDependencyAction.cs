/*
 * Startup step that cannot start until the service locator, Unity init, entity template and JSON
 * cache steps complete; Execute then calls onActionComplete directly, so it finishes within the
 * update that starts it.
 */
using System.Collections.Generic;
using UnityEngine;

public class AssetPrefetchDependencyAction : IDependencyAction
{
	private DependencyExecutor m_executor;
	
	public DependencyExecutor Executor
	{
		get { return m_executor; }
		set { m_executor = value; }
	}
	
	public string Name
	{
		get { return "AssetPrefetchDependencyAction"; }
	}
	
	public string FriendlyName
	{
		get { return "Loading Assets"; }
	}

	public List< string > Dependencies
	{
		get { return new List< string >() { "ServiceLocatorDependencyAction", "UnityInitDependencyAction", "EntityTemplateDependencyAction", "JSONCacheInitDependencyAction" }; }
	}
	
	public void Execute()
	{
		if (!GameConstants.IS_LOW_MEM_DEVICE)
		{
		}

		Executor.onActionComplete( this );
	}
}
