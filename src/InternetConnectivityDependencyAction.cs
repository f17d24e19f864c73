using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Startup step that waits for a working connection before anything talks to the server. Each
/// failed test is retried with a growing delay; after the last one a device without any network
/// gets the no-connection panic, while a device with a network goes on and leaves the retrying to
/// the server requests.
/// </summary>
public class InternetConnectivityDependencyAction : IDependencyAction
{
	private DependencyExecutor m_executor;
	private int retryCount = 0;
	private int MAX_RETRIES = 4;
	private int retryBackOffMs = 500;

	public DependencyExecutor Executor
	{
		get { return m_executor; }
		set { m_executor = value; }
	}

	public string Name
	{
		get { return "InternetConnectivityDependencyAction"; }
	}

	public string FriendlyName
	{
		get { return "Checking Internet Connection"; }
	}

	/// <summary>
	/// The test request runs as a coroutine on the MainGame, so it only needs Unity set up.
	/// </summary>
	public List< string > Dependencies
	{
		get { return new List< string >() { "UnityInitDependencyAction" }; }
	}

	public void Execute()
	{
		TestConnection();
	}

	private void TestConnection()
	{
		InternetConnectivityTester.Test( OnTestResult );
	}

	private void OnTestResult( bool connected )
	{
		if (connected)
		{
			Executor.onActionComplete( this );
			return;
		}

		retryCount++;
		if (retryCount < MAX_RETRIES)
		{
			double delay = retryBackOffMs * Math.Pow( 2, retryCount );
			ServiceLocator.CoroutineEngine.SetTimeout( (float)delay / 1000f, TestConnection );
		}
		else if (Application.internetReachability != NetworkReachability.NotReachable)
		{
			GameLog.warn( "Connectivity test kept failing but the device has a network, continuing" );
			Executor.onActionComplete( this );
		}
		else
		{
			ServiceLocator.MainGame.PanicExplicit( "NoInternet", "No Connection", "An internet connection is required to play. Please check your connection and try again.", true );
		}
	}
}
