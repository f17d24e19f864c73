using UnityEngine;

/// <summary>
/// Base of the screen objects at the root of the app (RootScreenController): registers itself as
/// the current screen and runs OnStart on Unity's Start.
/// </summary>
public class BaseScreenController : MonoBehaviour
{
	private void Start()
	{
		ServiceLocator.currentScreen = this;
		OnStart();
	}

	public virtual void OnStart()
	{
	}

	/// <summary>
	/// Loads the level of the given name in place of this one; its screen registers itself on Start.
	/// </summary>
	public void ChangeScreens(string screenName)
	{
		Application.LoadLevel(screenName);
	}
}
