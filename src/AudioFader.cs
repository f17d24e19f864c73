/*
 * Fades an AudioSource's volume linearly over a set duration by letting iTween drive a value from
 * FadeFrom to FadeTo. The static FadeAudio helpers attach and configure the component. Start
 * begins the tween, so the fields must be set before the component's first frame.
 */
using System.Collections;
using UnityEngine;

public class AudioFader : MonoBehaviour
{
	public float FadeTo = 0;
	public float FadeFrom = 1;
	public float Duration = 2;

	public bool DestroyOnDone = true;

	void Start()
	{
		Hashtable opts = new Hashtable();

		opts["from"] = FadeFrom;
		opts["to"] = FadeTo;
		opts["time"] = Duration;
		
		// iTween calls these callbacks by name on this GameObject, so the strings must match the
		// public method names below.
		opts["OnUpdate"] = "AudioFaderUpdateVolume";
		opts["OnComplete"] = "AudioFaderComplete";
		opts["easetype"] = iTween.EaseType.linear;

		iTween.ValueTo(gameObject, opts);
	}

	public void AudioFaderUpdateVolume(float newValue)
	{
		gameObject.GetComponent<AudioSource>().volume = newValue;
	}

	public void AudioFaderComplete()
	{
		gameObject.GetComponent<AudioSource>().volume = FadeTo;
		if (DestroyOnDone)
			Destroy(gameObject);
	}

	public static AudioFader FadeAudio(AudioSource audio)
	{
		return FadeAudio(audio, 0, 2, false);
	}

	public static AudioFader FadeAudio(AudioSource audio, float newVolume, float duration, bool destroy)
	{
		AudioFader fader = audio.gameObject.AddComponent<AudioFader>();
		fader.FadeFrom = audio.volume;
		fader.FadeTo = newVolume;
		fader.Duration = duration;
		fader.DestroyOnDone = destroy;

		return fader;
	}
}
