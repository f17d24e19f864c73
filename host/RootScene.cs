// The root scene Unity would load ("RootScreen"), built as EngineHost.SceneBuilder: the cameras and UI roots
// the game looks up (by name, by layer, and through its ServiceLocator registrations), the EasyTouch object that
// turns the finger into gestures, the persistent roots
// MainGame.cleanupScene keeps, and the RootScreen object with its RootScreenController, LoadingScreen and
// PanicPopup. As in a scene file, every object and reference is in place before the first Awake.
using System;
using UnityEngine;

public static class RootScene
{
	public const string Name = "RootScreen";

	// The layers of GameConstants (HUD_LAYER, DIALOG_2_LAYER ...).
	const int HudLayer = 21;
	const int Dialog2Layer = 31;
	const int Dialog3Layer = 19;
	const int ToasterLayer = 18;
	const int SlideOutLayer = 10;
	const int SlideOutMaskLayer = 11;

	public static void Build(string level)
	{
		if (level != Name)
		{
			Debug.LogWarning("Host: no scene " + level);
			return;
		}

		GameObject cameras = new GameObject("Cameras");
		GameObject gameboard = Tk2dCamera(cameras, "_GameboardCamera", 0, "GameboardCamera");
		// The camera that sees the board is the scene's main camera: EasyTouch picks what a finger touches through it.
		gameboard.tag = "MainCamera";
		UiCamera(cameras, "HUDCamera", HudLayer, "HUDCamera");
		Tk2dCamera(cameras, "BlurCamera", 0, "BlurCamera");
		Tk2dCamera(cameras, "Dialog2Camera", Dialog2Layer, "Dialog2Camera");
		Tk2dCamera(cameras, "Dialog3Camera", Dialog3Layer, "Dialog3Camera");
		Tk2dCamera(cameras, "ToasterCamera", ToasterLayer, "ToasterCamera");
		Tk2dCamera(cameras, "TOPCamera", ToasterLayer, "TOPCamera");
		Tk2dCamera(cameras, "SlideOutCamera", SlideOutLayer, "SlideOutCamera");
		Tk2dCamera(cameras, "SlideOutMaskCamera", SlideOutMaskLayer, "SlideOutMaskCamera");
		Tk2dCamera(cameras, "LoadingScreenCamera", 0, "LoadingScreenCamera");
		GameboardSprite(gameboard, "GameboardSpotlight");

		GameObject uiRoots = new GameObject("UI Roots");
		GameHost.SetServiceLocator("HUDUIRoot", UiRoot(uiRoots, "UI Root (HUD)", HudLayer));
		GameHost.SetServiceLocator("GameboardUIRoot", UiRoot(uiRoots, "UI Root (Gameboard)", 0));

		new GameObject("Prefabs");
		new GameObject("Scripts");
		new GameObject("Stats");
		new GameObject("AudioListener").AddComponent<AudioListener>();
		new GameObject("EasyTouch").AddComponent<EasyTouch>();

		// RootScreen is built inactive, so its scripts wake up once their references are set.
		GameObject root = new GameObject(Name);
		root.SetActive(false);
		Component controller = root.AddComponent("RootScreenController");
		if (controller == null)
		{
			Debug.LogError("Host: the game has no RootScreenController");
			return;
		}
		GameObject loadingScreen = Child(root, "LoadingScreen");
		loadingScreen.SetActive(false);
		GameObject panicPopup = Child(root, "PanicPopup");
		panicPopup.SetActive(false);
		SetField(controller, "LoadingScreen", loadingScreen);
		SetField(controller, "PanicPopup", panicPopup);
		root.SetActive(true);
	}

	/// <summary>The prefab of that name from Resources, instantiated under the parent.</summary>
	static GameObject Child(GameObject parent, string prefab)
	{
		GameObject go = (GameObject)UnityEngine.Object.Instantiate(Resources.Load(prefab), parent.transform);
		go.name = prefab;
		return go;
	}

	static GameObject Tk2dCamera(GameObject parent, string name, int layer, string binding)
	{
		GameObject go = CameraObject(parent, name, layer);
		GameHost.SetServiceLocator(binding, go.AddComponent<tk2dCamera>());
		return go;
	}

	static GameObject UiCamera(GameObject parent, string name, int layer, string binding)
	{
		GameObject go = CameraObject(parent, name, layer);
		GameHost.SetServiceLocator(binding, go.AddComponent<UICamera>());
		return go;
	}

	static GameObject CameraObject(GameObject parent, string name, int layer)
	{
		GameObject go = new GameObject(name);
		go.transform.SetParent(parent.transform, false);
		go.layer = layer;
		Camera camera = go.AddComponent<Camera>();
		camera.cullingMask = 1 << layer;
		return go;
	}

	static void GameboardSprite(GameObject parent, string name)
	{
		GameObject go = new GameObject(name);
		go.transform.SetParent(parent.transform, false);
		GameHost.SetServiceLocator(name, go.AddComponent<tk2dSprite>());
	}

	static GameObject UiRoot(GameObject parent, string name, int layer)
	{
		GameObject go = new GameObject(name);
		go.transform.SetParent(parent.transform, false);
		go.layer = layer;
		go.AddComponent<UIRoot>();
		return go;
	}

	static void SetField(Component component, string field, object value)
	{
		component.GetType().GetField(field).SetValue(component, value);
	}
}
