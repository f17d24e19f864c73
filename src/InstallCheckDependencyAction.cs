using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Startup step that tells a fresh install from a returning one: the first launch after install
/// has no install record yet, so it runs as the first session (sent with account creation and
/// every batch) and the record is written for later launches.
/// </summary>
public class InstallCheckDependencyAction : IDependencyAction
{
	// PlayerPrefs key holding the UTC time of the first launch of this install.
	private const string INSTALL_KEY = "INSTALL_TIME";

	private DependencyExecutor m_executor;

	public DependencyExecutor Executor
	{
		get { return m_executor; }
		set { m_executor = value; }
	}

	public string Name
	{
		get { return "InstallCheckDependencyAction"; }
	}

	public string FriendlyName
	{
		get { return "Checking Install"; }
	}

	public List< string > Dependencies
	{
		get { return new List< string >(); }
	}

	public void Execute()
	{
		string installTime = PlayerPrefs.GetString( INSTALL_KEY, string.Empty );
		if (string.IsNullOrEmpty( installTime ))
		{
			GameConstants.FIRST_SESSION = true;
			PlayerPrefs.SetString( INSTALL_KEY, DateTime.UtcNow.ToString( "o" ) );
			PlayerPrefs.Save();
			GameLog.info( "First launch of this install" );
		}
		else
		{
			GameLog.info( "Installed since " + installTime );
		}

		Executor.onActionComplete( this );
	}
}
