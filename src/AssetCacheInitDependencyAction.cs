/*
 * Startup step gated on the service locator, Unity init and manifest load steps; Execute reports
 * completion before returning, so the executor marks it complete in the same update that started
 * it.
 */
using System.Collections.Generic;
using UnityEngine;

public class AssetCacheInitDependencyAction : IDependencyAction
{
	private DependencyExecutor m_executor;

	public DependencyExecutor Executor
	{
		get { return m_executor; }
		set { m_executor = value; }
	}

	public string Name
	{
		get { return "AssetCacheInitDependencyAction"; }
	}

	public string FriendlyName
	{
		get { return "Refreshing priority cached assets"; }
	}
	
	public List< string > Dependencies
	{
		get { return new List< string >() { "ServiceLocatorDependencyAction", "UnityInitDependencyAction", "ManifestLoadDependencyAction" }; }
	}

	public void Execute()
	{
		if (!GameConstants.PARSE_ENTITY_TEMPLATES)
		{
		}

		Executor.onActionComplete( this );
	}
}
