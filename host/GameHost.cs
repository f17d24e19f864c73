// The host: does Unity's part for the game and no more. It builds the root scene Unity would load
// (RootScene), hands the game its server the way a web page host does (ExternalInterface.ReceiveEnvironment),
// runs the frame loop, and delivers a player's input: taps the way NGUI's UICamera sends them, text typed
// into a UIInput, the button of a platform alert, a finger touching or dragging at a point of the screen
// (the engine's Input, read by EasyTouch and the board's sprite buttons). Show() prints the screen as text.
// The game's classes are reached by name, as a Unity scene and a web page reach them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using UnityEngine;

public class GameHost
{
	public const float FrameSeconds = 1f / 30f;

	public string ResourcesRoot;
	public string PersistentDataPath;

	public GameHost(string resourcesRoot = null, string persistentDataPath = null)
	{
		ResourcesRoot = resourcesRoot ?? Path.Combine(AppContext.BaseDirectory, "Resources");
		PersistentDataPath = persistentDataPath;
	}

	public bool QuitRequested
	{
		get { return Application.quitRequested; }
	}

	/// <summary>
	/// Starts the game against the server at serverUrl (e.g. "http://127.0.0.1:62337/"), as a freshly
	/// launched player does: the PlayerPrefs saved in PersistentDataPath are read back. (A process that ran
	/// the engine before calls EngineHost.Reset() first, which also starts PlayerPrefs empty.)
	/// </summary>
	public void Start(string serverUrl)
	{
		EngineHost.ResourcesRoot = ResourcesRoot;
		if (PersistentDataPath != null)
			EngineHost.PersistentDataPath = PersistentDataPath;
		EngineHost.BundleAssets = new GameDataBundle().Asset;
		Assembly.Load("Assembly-CSharp");

		ReceiveEnvironment("{\"BASE_SERVER_URL\": \"" + serverUrl + "\"}");
		// The connectivity test (InternetConnectivityTester: any answer without an error) asks the same server.
		SetGameConstant("CONNECTIVITY_TEST_URL", serverUrl + "version");
		// The asset manifest and the asset bundles come from the server stand-in's static files.
		SetGameConstant("BASE_STATIC_URL", serverUrl + "static/");

		// What the preloader scene does for the screen before the root scene loads (PreloaderScreen.Start):
		// the game's screen sizes follow the device's.
		System.Type.GetType("ScreenSetup, Assembly-CSharp").GetMethod("Execute").Invoke(null, null);

		EngineHost.SceneBuilder = RootScene.Build;
		Application.LoadLevel(RootScene.Name);
		EngineHost.RunFrame(0f);
	}

	/// <summary>
	/// What the web page does: sends the environment to the game's ExternalInterface object. The object is
	/// made before the first scene, so the game's environment loading (GameEnvironment.Load) finds it.
	/// </summary>
	public void ReceiveEnvironment(string environmentJson)
	{
		GameObject bridge = new GameObject("ExternalInterface");
		Component component = bridge.AddComponent("ExternalInterface");
		UnityEngine.Object.DontDestroyOnLoad(bridge);
		SetServiceLocator("ExternalInterface", component);
		bridge.SendMessage("ReceiveEnvironment", environmentJson);
	}

	/// <summary>Runs frames of FrameSeconds for the given game time (stops early when the game quits).</summary>
	public void RunSeconds(float seconds)
	{
		for (float t = 0f; t < seconds && !Application.quitRequested; t += FrameSeconds)
			Frame();
	}

	/// <summary>One frame, kept to the wall clock as Unity's are.</summary>
	public void Frame()
	{
		System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
		EngineHost.RunFrame(FrameSeconds);
		int left = (int)(FrameSeconds * 1000f - clock.ElapsedMilliseconds);
		if (left > 0)
			System.Threading.Thread.Sleep(left);
	}

	/// <summary>Runs frames until the condition holds or maxSeconds of game time have passed.</summary>
	public bool RunUntil(Func<bool> condition, float maxSeconds)
	{
		for (float t = 0f; t < maxSeconds && !Application.quitRequested; t += FrameSeconds)
		{
			if (condition())
				return true;
			Frame();
		}
		return condition();
	}

	/// <summary>The tap NGUI's UICamera sends to the object at the hierarchy path; false when no active object is there.</summary>
	public bool Tap(string path)
	{
		return UICamera.Click(FindPath(path));
	}

	/// <summary>
	/// The active object at the hierarchy path. A part "Name#N" is the N-th active child of that name (in the order
	/// `show` lists same-named siblings).
	/// </summary>
	public static GameObject FindPath(string path)
	{
		string[] parts = path.Split('/');
		int first = Array.FindIndex(parts, p => p.Contains('#'));
		if (first < 0)
			return GameObject.Find(path);
		GameObject parent = first > 0 ? GameObject.Find(string.Join("/", parts, 0, first)) : null;
		for (int i = first; i < parts.Length && parent != null; i++)
		{
			int hash = parts[i].LastIndexOf('#');
			string name = hash < 0 ? parts[i] : parts[i].Substring(0, hash);
			int index = hash < 0 ? 1 : int.Parse(parts[i].Substring(hash + 1));
			GameObject next = null;
			foreach (Transform child in parent.transform)
				if (child.name == name && child.gameObject.activeInHierarchy && --index == 0)
				{
					next = child.gameObject;
					break;
				}
			parent = next;
		}
		return parent;
	}

	/// <summary>A finger that lands at the screen point (pixels, origin bottom left) and lifts a frame later.</summary>
	public void Touch(Vector2 point)
	{
		Drag(point, point);
	}

	/// <summary>A finger that lands at one screen point, moves to the other over a few frames and lifts there.</summary>
	public void Drag(Vector2 from, Vector2 to)
	{
		const int steps = 10;
		EngineHost.PointerDown(from);
		Frame();
		for (int i = 1; i <= steps && from != to; i++)
		{
			EngineHost.PointerMove(from + (to - from) * ((float)i / steps));
			Frame();
		}
		EngineHost.PointerUp();
		Frame();
	}

	/// <summary>
	/// Types the text into the UIInput at the path and submits it. The line is "PATH TEXT": the path is the
	/// shortest leading part of it naming an active object with a UIInput.
	/// </summary>
	public bool Type(string pathAndText)
	{
		for (int space = pathAndText.IndexOf(' '); space > 0; space = pathAndText.IndexOf(' ', space + 1))
		{
			GameObject go = FindPath(pathAndText.Substring(0, space));
			UIInput input = go != null ? go.GetComponent<UIInput>() : null;
			if (input == null)
				continue;
			UICamera.selectedObject = go;
			input.value = pathAndText.Substring(space + 1);
			input.Submit();
			return true;
		}
		return false;
	}

	/// <summary>A tap on the button of the platform alert on screen; false when none is open.</summary>
	public bool ClickAlert(string buttonLabel)
	{
		if (EtceteraAndroid.CurrentAlert == null)
			return false;
		EtceteraAndroid.ClickAlertButton(buttonLabel);
		return true;
	}

	/// <summary>
	/// The screen as text: the active scene, the open popups, the platform alert, each fixture on the board
	/// with its entity and the screen point that touches it, then each visible label (active and enabled, with
	/// text) as "path: text", the text as drawn (without NGUI's colour codes).
	/// </summary>
	public string Show()
	{
		StringBuilder sb = new StringBuilder();
		sb.Append("scene: ").Append(ActiveSceneName() ?? "(none)").Append('\n');
		foreach (MonoBehaviour popup in FindDerived("PopupBehavior"))
			sb.Append("popup: ").Append(PathOf(popup.transform)).Append(" (").Append(popup.GetType().Name).Append(")\n");
		EtceteraAndroid.Alert alert = EtceteraAndroid.CurrentAlert;
		if (alert != null)
			sb.Append("alert: ").Append(alert.Title).Append(" | ").Append(alert.Message)
				.Append(" [").Append(alert.PositiveButton).Append("] [").Append(alert.NegativeButton).Append("]\n");
		foreach (MonoBehaviour fixture in FindDerived("InteractionController", "ExcavateInteractionController"))
		{
			Vector2 point;
			if (FixturePoint(fixture, out point))
				sb.Append("fixture ").Append(Field(fixture, "EntityId")).Append(" (").Append(Field(fixture, "EntityTemplateId"))
					.Append(") at ").Append(Mathf.RoundToInt(point.x)).Append(' ').Append(Mathf.RoundToInt(point.y)).Append('\n');
		}
		// The labels in hierarchy order (the roots as made, children in order), the order in which Name#N counts.
		List<UILabel> labels = new List<UILabel>();
		foreach (Transform root in UnityEngine.Object.FindObjectsOfType<Transform>())
			if (root.parent == null)
				labels.AddRange(root.GetComponentsInChildren<UILabel>());
		foreach (UILabel label in labels)
		{
			if (!label.enabled || !label.gameObject.activeInHierarchy || string.IsNullOrEmpty(label.text))
				continue;
			string text = NGUIText.StripSymbols(label.text).Replace("\n", "\\n");
			sb.Append("label ").Append(PathOf(label.transform)).Append(": ").Append(text).Append('\n');
		}
		return sb.ToString();
	}

	/// <summary>The name of the active scene object (the game's BaseScene shown by its SceneManager), or null.</summary>
	public string ActiveSceneName()
	{
		foreach (MonoBehaviour scene in FindDerived("BaseScene"))
			return scene.gameObject.name;
		return null;
	}

	/// <summary>
	/// The screen point that touches the fixture: the middle of its collider's shape, through the main camera
	/// (the camera EasyTouch picks with); false when it has no collider, is off screen, or the camera draws into
	/// a texture and not on the screen (behind a popup).
	/// </summary>
	public static bool FixturePoint(MonoBehaviour fixture, out Vector2 point)
	{
		point = Vector2.zero;
		MeshCollider collider = fixture.GetComponent<MeshCollider>();
		Camera camera = Camera.main;
		if (collider == null || !collider.enabled || collider.sharedMesh == null || camera == null || camera.targetTexture != null)
			return false;
		Vector3[] vertices = collider.sharedMesh.vertices;
		if (vertices.Length == 0)
			return false;
		Vector3 sum = Vector3.zero;
		foreach (Vector3 vertex in vertices)
			sum += collider.transform.TransformPoint(vertex);
		Vector3 screen = camera.WorldToScreenPoint(sum / vertices.Length);
		point = new Vector2(screen.x, screen.y);
		return screen.x >= 0f && screen.y >= 0f && screen.x <= Screen.width && screen.y <= Screen.height;
	}

	static object Field(object target, string name)
	{
		FieldInfo field = target.GetType().GetField(name, BindingFlags.Public | BindingFlags.Instance);
		return field != null ? field.GetValue(target) : null;
	}

	/// <summary>Active scripts whose class is, or derives from, a class of those names.</summary>
	public static List<MonoBehaviour> FindDerived(params string[] classNames)
	{
		List<MonoBehaviour> found = new List<MonoBehaviour>();
		foreach (MonoBehaviour behaviour in UnityEngine.Object.FindObjectsOfType<MonoBehaviour>())
			for (System.Type t = behaviour.GetType(); t != null; t = t.BaseType)
				if (Array.IndexOf(classNames, t.Name) >= 0)
				{
					found.Add(behaviour);
					break;
				}
		return found;
	}

	public static string PathOf(Transform t)
	{
		string path = t.name;
		for (Transform p = t.parent; p != null; p = p.parent)
			path = p.name + "/" + path;
		return path;
	}

	/// <summary>Sets one of the game's GameConstants settings.</summary>
	public static void SetGameConstant(string field, object value)
	{
		System.Type constants = System.Type.GetType("GameConstants, Assembly-CSharp");
		FieldInfo info = constants != null ? constants.GetField(field, BindingFlags.Public | BindingFlags.Static) : null;
		if (info == null)
			Debug.LogWarning("Host: no GameConstants." + field + " to set");
		else
			info.SetValue(null, value);
	}

	/// <summary>Sets one of the game's ServiceLocator registrations (as the scene's bindings do).</summary>
	public static void SetServiceLocator(string field, object value)
	{
		System.Type locator = System.Type.GetType("ServiceLocator, Assembly-CSharp");
		FieldInfo info = locator != null ? locator.GetField(field, BindingFlags.Public | BindingFlags.Static) : null;
		if (info == null)
		{
			Debug.LogWarning("Host: no ServiceLocator." + field + " to bind");
			return;
		}
		if (value == null || info.FieldType.IsInstanceOfType(value))
			info.SetValue(null, value);
	}

	/// <summary>Ends the session the way Unity does on quit.</summary>
	public void Quit()
	{
		EngineHost.SendApplicationQuit();
	}
}
