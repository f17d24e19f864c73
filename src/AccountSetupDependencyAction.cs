/*
 * Creates a new account as a startup step. Execute subscribes to the user id manager's identified
 * and creation-error events before calling createAccount, so neither callback is missed. On
 * success it clears the reset flag, queues a fresh account check and user-state load, then reports
 * completion. On failure it raises a panic and does not complete.
 */
using System.Collections.Generic;

public class AccountSetupDependencyAction : IDependencyAction
{
	private DependencyExecutor m_executor;

	public DependencyExecutor Executor
	{
		get { return m_executor; }
		set { m_executor = value; }
	}

	public string Name
	{
		get { return "AccountSetupDependencyAction"; }
	}

	public string FriendlyName
	{
		get { return "Creating Account"; }
	}
	
	public List< string > Dependencies
	{
		get { return new List< string >() { "ServiceLocatorDependencyAction" }; }
	}

	public void Execute()
	{
		ServiceLocator.userIdManager.UserIdentified += onUserIdentified;
		ServiceLocator.userIdManager.UserAccountCreationError += onUserCreationFailed;
		ServiceLocator.userIdManager.createAccount();
	}

	public void onUserCreationFailed()
	{
		ServiceLocator.MainGame.PanicExplicit( "AccountSetupError", "Account Setup Error", "There was an issue creating your account. Please try again.", false );
	}

	private void onUserIdentified()
	{
		GameConstants.RESET_REQUESTED = false;
		ServiceLocator.MainGame.queueDependency( new AccountCheckDependencyAction() );
		ServiceLocator.MainGame.queueDependency( new LoadUserStateDependencyAction() );

		Executor.onActionComplete( this );
	}
}
