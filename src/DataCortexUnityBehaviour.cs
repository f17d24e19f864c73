/*
 * Unity component that hands each frame update and the application quit to its assigned stats
 * manager, doing nothing while none is assigned.
 */
using UnityEngine;

public class DataCortexUnityBehaviour : MonoBehaviour {

    public DataCortexStatsManager Instance;

	public void OnApplicationQuit()
    {
        if (Instance != null)
        {
            Instance.TrackClose();
            Instance.IsQuitting = true;
        }
    }

	// Update is called once per frame
	public void Update () {
        if (Instance != null)
        {
            Instance.PostCurrentBatch();
        }
    }
}
