using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Startup step that fetches the live content (time-limited entities grouped in seasons) from the
/// server and adds it to the entity templates. A failed fetch is retried with a growing delay;
/// after the last attempt the game goes on with the built-in content.
/// </summary>
public class LiveContentDependencyAction : IDependencyAction
{
	private DependencyExecutor m_executor;
	private int retryCount = 0;
	private int MAX_RETRIES = 3;
	private int retryBackOffMs = 500;

	public DependencyExecutor Executor
	{
		get { return m_executor; }
		set { m_executor = value; }
	}

	public string Name
	{
		get { return "LiveContentDependencyAction"; }
	}

	public string FriendlyName
	{
		get { return "Checking for live content"; }
	}

	/// <summary>
	/// The server has been found (manifest step) and the templates exist to be added to.
	/// </summary>
	public List< string > Dependencies
	{
		get { return new List< string >() { "ServiceLocatorDependencyAction", "ManifestLoadDependencyAction", "EntityTemplateDependencyAction" }; }
	}

	public void Execute()
	{
		FetchLiveContent();
	}

	private void FetchLiveContent()
	{
		string platformString = GameConstants.IS_KINDLE ? "Kindle" : Application.platform.ToString();
		JSONHTTPRequest request = new JSONHTTPRequest( GameConstants.BASE_SERVER_URL + "liveContent?platform=" + platformString + "&clientVersion=" + GameConstants.APP_VERSION + "&manifestVersion=" + GameConstants.MANIFEST_VERSION );
		request.OnSuccess += OnLiveContentReceived;
		request.OnError += OnLiveContentError;
		request.Perform();
	}

	private void OnLiveContentReceived( HTTPRequest request )
	{
		JSONHTTPRequest jsonRequest = request as JSONHTTPRequest;
		if (jsonRequest.JSONData == null)
		{
			OnLiveContentError( request );
			return;
		}

		try
		{
			ServiceLocator.EntityTemplates.LoadLiveContent( jsonRequest.JSONData );
		}
		catch (Exception e)
		{
			GameLog.exception( e, "LiveContentDependencyAction" );
		}

		Executor.onActionComplete( this );
	}

	private void OnLiveContentError( HTTPRequest request )
	{
		retryCount++;
		if (retryCount < MAX_RETRIES)
		{
			double delay = retryBackOffMs * Math.Pow( 2, retryCount );
			ServiceLocator.CoroutineEngine.SetTimeout( (float)delay / 1000f, FetchLiveContent );
		}
		else
		{
			GameLog.warn( "Live content could not be loaded (" + request.Error + "), continuing without it" );
			Executor.onActionComplete( this );
		}
	}
}
