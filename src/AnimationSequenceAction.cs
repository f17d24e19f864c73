/*
 * Holds one step of an animation sequence read from a config dictionary, with defaults of one loop
 * at speed 1. Copy gives callers a separate instance whose Duration they can change without
 * altering the configured step.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class AnimationSequenceAction
{
	public string Key;
	public int Loop;
	public float Speed;
	public float Duration;
	public float DurationScale;
	
	public AnimationSequenceAction()
	{
	}
	
	public void Initialize(Dictionary<string, object> data)
	{
		Key = data.SafeGetString("Key", string.Empty);
		Loop = data.SafeGetInt("Loop", 1);
		Speed = (float) data.SafeGetDouble("Speed", 1);
		Duration = (float) data.SafeGetDouble("Duration");
		DurationScale = (float) data.SafeGetDouble("DurationScale");
	}

	public AnimationSequenceAction Copy()
	{
		AnimationSequenceAction copy = new AnimationSequenceAction();
		copy.Key = Key;
		copy.Loop = Loop;
		copy.Speed = Speed;
		copy.Duration = Duration;
		copy.DurationScale = DurationScale;
		return copy;
	}
}
