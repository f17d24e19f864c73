/*
 * Initialises the video ads service after user state has loaded, then completes at once. Its Name,
 * "InitializeWatchToEarn", differs from the class name, and other actions must use that Name to
 * depend on it.
 */
using System.Collections.Generic;
using UnityEngine;

public class VideoAdsDependencyAction : IDependencyAction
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
        get { return "InitializeWatchToEarn"; }
    }

    public string FriendlyName
    {
        get { return "Initializing WatchToEarn"; }
    }

    public List<string> Dependencies
    {
        get
        {
            return new List<string>() { "LoadUserStateDependencyAction" };
        }
    }

    public void Execute()
    {
        ServiceLocator.VideoAds.init();
        Executor.onActionComplete(this);
    }

    #endregion
}
