using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Startup step that checks the connection before anything talks to the server. A device without
/// any network is tested again with a growing delay and, after the last attempt, gets the
/// no-connection panic; a device with a network goes on even when the test request fails, leaving
/// the retrying to the server requests.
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

		// With a network but a failed test request the game goes on: the server requests that
		// follow retry on their own and report an outage themselves.
		if (Application.internetReachability != NetworkReachability.NotReachable)
		{
			GameLog.warn( "Connectivity test failed but the device has a network, continuing" );
			Executor.onActionComplete( this );
			return;
		}

		retryCount++;
		if (retryCount < MAX_RETRIES)
		{
			double delay = retryBackOffMs * Math.Pow( 2, retryCount );
			ServiceLocator.CoroutineEngine.SetTimeout( (float)delay / 1000f, TestConnection );
		}
		else
		{
			ServiceLocator.MainGame.PanicExplicit( "NoInternet", "No Connection", "An internet connection is required to play. Please check your connection and try again.", true );
		}
	}
}
