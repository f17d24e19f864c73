using UnityEngine;

/// <summary>
/// Plays the particle systems of its object on the NGUI layer, drawn DepthOffset above the target
/// widget. With AutoStop the object switches itself off once every system has finished.
/// </summary>
public class UIParticleSystem : MonoBehaviour
{
	public UIWidget m_target;

	public int DepthOffset = 1;

	public bool AutoStop = true;

	protected ParticleSystem[] systems;

	protected bool playing;

	public void Play()
	{
		gameObject.SetActive(true);
		systems = GetComponentsInChildren<ParticleSystem>();
		SyncDepth();
		foreach (ParticleSystem system in systems)
		{
			system.Stop();
			system.Play();
		}
		playing = true;
	}

	/// <summary>
	/// Sorts the particle renderers just above the target widget's depth.
	/// </summary>
	protected void SyncDepth()
	{
		int depth = (m_target != null ? m_target.depth : 0) + DepthOffset;
		foreach (Renderer renderer in GetComponentsInChildren<Renderer>())
		{
			renderer.sortingOrder = depth;
		}
	}

	private void LateUpdate()
	{
		if (!playing)
		{
			return;
		}

		SyncDepth();

		if (!AutoStop || systems == null)
		{
			return;
		}

		foreach (ParticleSystem system in systems)
		{
			if (system != null && system.isPlaying)
			{
				return;
			}
		}

		playing = false;
		gameObject.SetActive(false);
	}
}
