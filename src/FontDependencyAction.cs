using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Startup step that loads the font bundle for languages the built-in fonts cannot show
/// (GameConstants.HasLoadedFonts false, e.g. Japanese). Each reference font (the Resources font
/// prefabs MainGame.Restart resets) that the bundle holds a font of the same name for is pointed
/// at that font, so every label using it switches over.
/// </summary>
public class FontDependencyAction : IDependencyAction
{
	/// <summary>
	/// The reference font prefabs in Resources, as MainGame.Restart names them.
	/// </summary>
	private static readonly string[] REFERENCE_FONTS = new string[] { "Default-Font", "Default-Default", "Flavored1-Font", "Flavored2" };

	private DependencyExecutor m_executor;

	public DependencyExecutor Executor
	{
		get { return m_executor; }
		set { m_executor = value; }
	}

	public string Name
	{
		get { return "FontDependencyAction"; }
	}

	public string FriendlyName
	{
		get { return "Loading Fonts"; }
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
		if (!GameConstants.RequiresFonts || GameConstants.HasLoadedFonts)
		{
			Executor.onActionComplete( this );
			return;
		}

		CompositeBundle bundle = new CompositeBundle();
		bundle.bundleName = "Fonts-" + GameConstants.CurrentLanguage;
		bundle.Load( OnFontBundleLoaded );
	}

	private void OnFontBundleLoaded( CompositeBundle bundle )
	{
		if (bundle.Failed || bundle.Bundle == null)
		{
			GameLog.error( "Font bundle " + bundle.bundleName + " failed to load, keeping the built-in fonts" );
			Executor.onActionComplete( this );
			return;
		}

		GameConstants.FontBundle = bundle;

		int replaced = 0;
		foreach (string fontName in REFERENCE_FONTS)
		{
			GameObject reference = Resources.Load( fontName ) as GameObject;
			GameObject loaded = bundle.GetGameObject( fontName ) as GameObject;
			if (reference == null || loaded == null)
			{
				continue;
			}

			UIFont referenceFont = reference.GetComponent< UIFont >();
			UIFont loadedFont = loaded.GetComponent< UIFont >();
			if (referenceFont != null && loadedFont != null)
			{
				referenceFont.replacement = loadedFont;
				replaced++;
			}
		}

		GameConstants.HasLoadedFonts = true;
		GameConstants.GlobalFontVersionNum++;
		GameLog.info( "Loaded fonts for " + GameConstants.CurrentLanguage + ", replaced " + replaced + " fonts" );
		Executor.onActionComplete( this );
	}
}
