/*
 * Per-frame MonoBehaviour tick: OnUpdate runs once more than FrameFrequency Unity frames have
 * passed, every frame at 0.
 */
using UnityEngine;

public abstract class BaseAIState : MonoBehaviour
{
	private int currFrame = 0, lastFrame = 0;

	public virtual int FrameFrequency
	{
		get
		{
			return 0;
		}
	}

	void Update()
	{
		currFrame++;
		int delta = currFrame - lastFrame;
		if (delta > FrameFrequency)
		{
			lastFrame = currFrame;
			OnUpdate(delta);
		}
	}

	public abstract void OnUpdate(int delta);
}
