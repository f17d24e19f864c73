/*
 * Marks login as done: once the services, install check, external persistence and Unity setup have
 * finished, it asks the user identification manager to identify the user. It reports completion
 * only when that manager raises UserIdentified.
 */
using UnityEngine;
using System.Collections.Generic;


public class UserIdentityDependencyAction : IDependencyAction
{
    #region IDependencyAction
    private DependencyExecutor m_executor;
    public DependencyExecutor Executor
    {
        get { return m_executor; }
        set { m_executor = value; }
    }

    public string Name
    {
        get { return "UserIdentityDependencyAction"; }
    }

    public string FriendlyName
    {
        get { return "Logging In"; }
    }

    public List<string> Dependencies
    {
        get
        {
            List<string> result = new List<string>();
            result.Add("ServiceLocatorDependencyAction");
            result.Add("InstallCheckDependencyAction");
            result.Add("ExternalPersistenceDependencyAction");
            result.Add("UnityInitDependencyAction");
            return result;
        }
    }

    public void Execute()
    {
        // The handler is subscribed before identifyUser is called, so it still runs if the event
        // is raised during that call.
        ServiceLocator.userIdManager.UserIdentified += onUserIdentified;
        ServiceLocator.userIdManager.identifyUser();
    }
    #endregion

    private void onUserIdentified()
    {
        Executor.onActionComplete(this);
    }
}
