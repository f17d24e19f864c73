/*
 * Connects persistence to the AGS service on Kindle builds with external persistence on. Init
 * creates a scene-surviving GameObject with GameCircleManager, subscribes both readiness events
 * and starts the client. Either handler records whether the service is supported and runs the
 * stored callback, so startup continues whether or not the service comes up. Other builds run the
 * callback at once. Reads and writes go through the latest synced string for a key in the shared
 * game data map.
 */
using UnityEngine;

public class AmazonExtPersistManager : IExtPersistManager
{
	Callback m_InitCallback;
	bool m_Supported;
	
	public AmazonExtPersistManager()
	{
	}
	
	public void Init(Callback cb)
	{
		if(GameConstants.IS_KINDLE && GameConstants.USE_EXT_PERSIST)
		{
			GameObject gcGameObject = new GameObject();
			gcGameObject.name = "GameCircleManager";
			gcGameObject.AddComponent<GameCircleManager>();
			MonoBehaviour.DontDestroyOnLoad(gcGameObject);
			
			// Stored before subscribing and calling Init, so the callback is already set when
			// either readiness handler fires.
			m_InitCallback = cb;
			
			
			AGSClient.ServiceReadyEvent += serviceReadyHandler;
			AGSClient.ServiceNotReadyEvent += serviceNotReadyHandler;
		    AGSClient.Init(true, false, true); 
		}
		else
		{
			cb();
		}
	}
	
	public void serviceReadyHandler()
	{
		GameLog.warn("Ext Persist is ready!! ");
		m_Supported = true;
		if(m_InitCallback != null)
		{
			m_InitCallback();
		}
	}
		
	public void serviceNotReadyHandler(string reason)
	{
		GameLog.warn("Ext Persist - NOT READY! " + reason);
		m_Supported = false;
		if(m_InitCallback != null)
		{
			m_InitCallback();
		}
	}
	
	public bool IsEnabled()
	{
		// Needs both a prior ready event and current readiness; a later service drop turns this
		// false.
		return m_Supported && AGSClient.IsServiceReady();
	}

	public string getProperty(string key)
	{
		// Returns null when the key has no synced string; the using blocks dispose the map and the
		// value after each read.
		using(AGSGameDataMap gameData = AGSWhispersyncClient.GetGameData())
		{
			using(AGSSyncableString value = gameData.GetLatestString(key))
			{
				if(value != null)
				{
					return value.GetValue();
				}
			}
		}
		return null; 
	}
	
	public void setProperty(string key, string val)
	{
		using(AGSGameDataMap gameData = AGSWhispersyncClient.GetGameData())
		{
			using(AGSSyncableString value = gameData.GetLatestString(key))
			{
				value.Set(val);
			}
		}
	}
}
