/*
 * Bootstraps a minimal runtime. On Start it registers itself as the coroutine engine, sets editor
 * flags, binds cameras and creates the core services, then runs a chain of dependency actions that
 * ends by calling Test. Each frame it drives the log, the update queue and the sound manager.
 */
using UnityEngine;

public class TestController : MonoBehaviour {

	protected DependencyExecutor m_dependencyExecutor;
	
	private void Start()
	{
		Init();
	}
	
	private void Init ()
	{
		ServiceLocator.CoroutineEngine = this;
		
		GameConstants.SIMULATE_NETWORK_DELAY = false;
		
		GameConstants.isEditor = ( Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.OSXEditor );

		BindCamera();
		
		ServiceLocator.ResourceCache = new ResourceCache();
		
		ServiceLocator.time = new GameTime();
		ServiceLocator.UpdateQueue = new UpdateQueue();
		
		m_dependencyExecutor = new DependencyExecutor();
		m_dependencyExecutor.addAction(new UnityInitDependencyAction());
		m_dependencyExecutor.addAction(new AssetPrefetchDependencyAction());		
		m_dependencyExecutor.addAction(new ServiceLocatorDependencyAction());		
		m_dependencyExecutor.addAction(new EntityTemplateDependencyAction());		
		m_dependencyExecutor.addAction(new GameTuningDependencyAction());		
		m_dependencyExecutor.addAction(new ManifestLoadDependencyAction());
		m_dependencyExecutor.addAction(new JSONCacheInitDependencyAction());
		// DependenciesComplete is hooked before execute so that a completion raised during execute
		// is not missed.
		m_dependencyExecutor.DependenciesComplete += Test;
		m_dependencyExecutor.execute();
	}

	public void BindCamera()
	{
		foreach (var cam in Camera.allCameras)
		{
			// Camera names are matched case-insensitively by substring. A camera whose name holds
			// several keys fills several slots, and a later match overwrites an earlier one.
			if (cam.name.ToUpper().Contains("HUD"))
				ServiceLocator.HUDCamera = cam.GetComponent<UICamera>();

			if (cam.name.ToUpper().Contains("GAMEBOARD"))
				ServiceLocator.GameboardCamera = cam.GetComponent<tk2dCamera>();

			if (cam.name.ToUpper().Contains("BLUR"))
				ServiceLocator.BlurCamera = cam.GetComponent<tk2dCamera>();
		}
	}
	
	public void Test()
	{
	}
	
	private void OnAssetReady(GameObject go)
	{
	}
	
	private void onTemplatesLoaded()
	{		
		Test();
	}
	
	private void Update()
	{
		GameLog.Update();
		ServiceLocator.UpdateQueue.Update();
		if (ServiceLocator.SoundManager != null)
			ServiceLocator.SoundManager.Update();

		GameLog.checkBatch ();

		// Space pauses the editor for inspection.
		if(Input.GetKeyDown(KeyCode.Space)) 
		{
			Debug.Break();
		}
	}
}
