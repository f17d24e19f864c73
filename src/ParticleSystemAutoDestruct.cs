using UnityEngine;

/// <summary>
/// Destroys its object once every particle system on it has finished playing, after running
/// OnCompleteCallback.
/// </summary>
public class ParticleSystemAutoDestruct : MonoBehaviour
{
	public TimeoutHandler OnCompleteCallback;

	protected ParticleSystem[] systems;

	private void Start()
	{
		systems = GetComponentsInChildren<ParticleSystem>();
	}

	private void Update()
	{
		if (systems != null)
		{
			foreach (ParticleSystem system in systems)
			{
				if (system != null && system.isPlaying)
				{
					return;
				}
			}
		}

		if (OnCompleteCallback != null)
		{
			TimeoutHandler done = OnCompleteCallback;
			OnCompleteCallback = null;
			done();
		}

		Destroy(gameObject);
		enabled = false;
	}
}
