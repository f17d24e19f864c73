using System.Collections.Generic;

/// <summary>
/// Startup step that loads the entity templates (from the local catalog or the GameData bundle)
/// through EntityTemplateManager and completes when they are loaded.
/// </summary>
public class EntityTemplateDependencyAction : IDependencyAction
{
	private DependencyExecutor m_executor;

	public DependencyExecutor Executor
	{
		get { return m_executor; }
		set { m_executor = value; }
	}

	public string Name
	{
		get { return "EntityTemplateDependencyAction"; }
	}

	public string FriendlyName
	{
		get { return "Loading Game Data"; }
	}

	/// <summary>
	/// The GameData bundle is fetched at the version the manifest gives.
	/// </summary>
	public List< string > Dependencies
	{
		get { return new List< string >() { "ServiceLocatorDependencyAction", "UnityInitDependencyAction", "ManifestLoadDependencyAction" }; }
	}

	public void Execute()
	{
		EntityTemplateManager templates = ServiceLocator.EntityTemplates;
		if (templates.TemplatesLoaded)
		{
			Executor.onActionComplete( this );
			return;
		}

		// Attached before loading, since a local catalog finishes before loadTemplatesFromPrefab
		// returns.
		templates.onTemplatesLoaded += OnTemplatesLoaded;
		templates.loadTemplatesFromPrefab();
	}

	private void OnTemplatesLoaded()
	{
		ServiceLocator.EntityTemplates.onTemplatesLoaded -= OnTemplatesLoaded;
		GameLog.info( "Entity templates loaded: " + ServiceLocator.EntityTemplates.Templates.Count );
		Executor.onActionComplete( this );
	}
}
