/*
 * Runs a named startup action by looking up a public method of that name via reflection and
 * invoking it; an unknown name or a method that throws is logged as a warning rather than
 * propagated.
 */
using System.Collections.Generic;

// ReSharper disable InconsistentNaming
public class StartupController
{
	public StartupController()
	{
	}
	
	public void Init(string action)
	{
		try
		{
			GetType().GetMethod(action).Invoke(this, null);
		}
		catch 
		{
			GameLog.warn("Could not invoke startup action: "+action);
		}
	}

	public void Default() {}

	public void ShowHeroDetails()
	{
		string firstHeroId = null;
		foreach (KeyValuePair<string, EntityPersistentData> kv in GameState.Player.Heroes)
		{
			firstHeroId = kv.Key;
			break;
		}

		YourHeroesPopup confirm = ServiceLocator.UIManager.OpenPopupImmediate<YourHeroesPopup>("YourHeroesPopup", true, true) as YourHeroesPopup;
		confirm.Init();
	}
}
// ReSharper restore InconsistentNaming
