/*
 * Asks the server whether the current platform user already has an account, as one startup step
 * reporting to DependencyExecutor. A failed request is retried with a doubling delay until the
 * retry limit, then raises a panic. A reply without an error code queues the user-state,
 * achievement and retention steps. A reply with an error code queues account setup when the dev
 * panel is enabled, and raises a panic otherwise.
 */
using System;
using System.Collections.Generic;

public class AccountCheckDependencyAction : IDependencyAction
{
	/// <summary>
	/// Counts failed requests for this instance across all retries; it is incremented before the
	/// limit test.
	/// </summary>
	private int retryCount = 0;
	private DependencyExecutor m_executor;
	private int MAX_RETRIES = 5;
	private int retryBackOffMs = 500;

	public DependencyExecutor Executor
	{
		get { return m_executor; }
		set { m_executor = value; }
	}

	public string Name
	{
		get { return "AccountCheckDependencyAction"; }
	}

	public string FriendlyName
	{
		get { return "Checking Accounts"; }
	}
	
	public List< string > Dependencies
	{
		get { return new List< string >() { "ServiceLocatorDependencyAction" }; }
	}

	public void Execute()
	{
		GameLog.debug( "Executing Account Check Dependency Action" );

		CheckAccount();
	}

	public void CheckAccount()
	{
		// The query carries the platform constant and the authenticated platform user id;
		// CheckAccount is also the callback that each retry runs.
		JSONHTTPRequest request = new JSONHTTPRequest( GameConstants.BASE_SERVER_URL + "accountCheck?platformId=" + GameConstants.PRIRIVAN_PLATFORM + "&platformUserId=" + GameState.Authentication.PlatformUserId );
		request.OnSuccess += onAccountStatusReceived;
		request.OnError += OnAccountStatusError;
		request.Perform();

	}

	protected void OnAccountStatusError( HTTPRequest request )
	{
		retryCount++;

		if (retryCount < MAX_RETRIES)
		{
			// With 500 ms and a limit of 5, failures 1 to 4 wait 1000, 2000, 4000 and 8000 ms; the
			// fifth failure panics.
			double backOffTime = retryBackOffMs * System.Math.Pow(2, retryCount);
			MonoBehaviorExtensions.SetTimeout( ServiceLocator.CoroutineEngine, (float)backOffTime/1000f, CheckAccount );
		}
		else
		{
			ServiceLocator.MainGame.PanicExplicit( "AccountSetupError", "Account Setup Error", "There was an issue creating your account. Please try again.", false );
		}
	}

	protected void onAccountStatusReceived( HTTPRequest request )
	{
		JSONHTTPRequest jsonRequest = request as JSONHTTPRequest;
		Dictionary< string, object > echoDictionary = jsonRequest.JSONData[ "Data" ] as Dictionary< string, object >;

		if (!echoDictionary.ContainsKey("errorCode") || string.IsNullOrEmpty(echoDictionary["errorCode"] as string))
		{
			ServiceLocator.MainGame.queueDependency( new LoadUserStateDependencyAction() );
			ServiceLocator.MainGame.queueDependency( new AchievementLoadDependencyAction() );
			ServiceLocator.MainGame.queueDependency( new UserRetentionDependencyAction() );

			Executor.onActionComplete( this );
		}
		else
		{
			if( GameConstants.ENABLE_DEV_PANEL ) {
				ServiceLocator.MainGame.queueDependency( new AccountSetupDependencyAction() );
				Executor.onActionComplete( this );
			} else {
				// This branch never calls onActionComplete, so the executor keeps this step marked
				// as executing.
				ServiceLocator.MainGame.PanicExplicit( "AccountSetupError", "Account Check", "There was an issue connecting to your account. Please try again later.", false );
			}
		}
	}
}
