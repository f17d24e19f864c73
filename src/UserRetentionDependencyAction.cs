/*
 * Does no work of its own. It completes as soon as it runs, so it only holds its place in the
 * startup order until the services, entity templates, JSON cache, localization and fonts are
 * ready.
 */
using System.Collections.Generic;
using UnityEngine;

public class UserRetentionDependencyAction : IDependencyAction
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
        get { return "UserRetentionDependencyAction"; }
    }

    public string FriendlyName
    {
        get { return "Checking for retention actions"; }
    }

    public List<string> Dependencies
    {
        get
        {
            List<string> result = new List<string>();
            result.Add("ServiceLocatorDependencyAction");
            result.Add("EntityTemplateDependencyAction");
            result.Add("JSONCacheInitDependencyAction");
            result.Add("LocalizationInitDependencyAction");
            result.Add("FontDependencyAction");
            return result;
        }
    }

    public void Execute()
    {
        Executor.onActionComplete(this);
    }
    #endregion
}
