using System.Collections.Generic;

/// <summary>
/// Startup step that loads the text of the player's language: its Localization bundle goes to
/// Language, which then switches to the language. When the bundle cannot be loaded the step falls
/// back to English once; without any bundle only the built-in System texts are available.
/// </summary>
public class LocalizationInitDependencyAction : IDependencyAction
{
	private DependencyExecutor m_executor;

	public DependencyExecutor Executor
	{
		get { return m_executor; }
		set { m_executor = value; }
	}

	public string Name
	{
		get { return "LocalizationInitDependencyAction"; }
	}

	public string FriendlyName
	{
		get { return "Loading Text"; }
	}

	/// <summary>
	/// The bundle is fetched at the version the manifest gives.
	/// </summary>
	public List< string > Dependencies
	{
		get { return new List< string >() { "ServiceLocatorDependencyAction", "ManifestLoadDependencyAction" }; }
	}

	public void Execute()
	{
		LoadLanguage( GameConstants.CurrentLanguage );
	}

	private void LoadLanguage( LanguageCode language )
	{
		CompositeBundle bundle = new CompositeBundle();
		bundle.bundleName = "Localization-" + language;
		bundle.Load( OnLocalizationBundleLoaded );
	}

	private void OnLocalizationBundleLoaded( CompositeBundle bundle )
	{
		if (bundle.Failed || bundle.Bundle == null || bundle.GetGameObject( "Settings" ) == null)
		{
			GameLog.error( "Localization bundle " + bundle.bundleName + " could not be loaded" );
			if (GameConstants.CurrentLanguage != LanguageCode.EN)
			{
				GameConstants.CurrentLanguage = LanguageCode.EN;
				LoadLanguage( LanguageCode.EN );
				return;
			}

			Executor.onActionComplete( this );
			return;
		}

		Language.LoadBundle( bundle );
		if (Language.SwitchLanguage( GameConstants.CurrentLanguage ))
		{
			GameConstants.LOCALIZATION_LOADED = true;
		}
		else
		{
			// SwitchLanguage fell back to the first language the bundle offers.
			GameConstants.CurrentLanguage = Language.CurrentLanguage();
			GameConstants.LOCALIZATION_LOADED = GameConstants.CurrentLanguage != LanguageCode.N;
		}

		GameLog.info( "Localization loaded: " + GameConstants.CurrentLanguage );
		Executor.onActionComplete( this );
	}
}
