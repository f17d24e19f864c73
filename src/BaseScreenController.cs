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
	/// Replaces this screen by the screen prefab of the given name: the new screen is created under
	/// the same parent and this one is destroyed; the new one registers itself on its Start.
	/// </summary>
	public virtual void ChangeScreens(string screenName)
	{
		GameLog.info("ChangeScreens " + gameObject.name + " -> " + screenName);

		Object prefab = Resources.Load(screenName);
		if (prefab == null)
		{
			GameLog.error("ChangeScreens: no screen named " + screenName);
			return;
		}

		GameObject screen = (GameObject) Instantiate(prefab);
		screen.name = screenName;
		screen.transform.parent = transform.parent;

		if (ServiceLocator.currentScreen == this)
		{
			ServiceLocator.currentScreen = null;
		}

		Destroy(gameObject);
	}
}
