/*
 * Gives AudioSource a shortcut that passes it to AudioFader.FadeAudio with the fixed arguments 0,
 * 2 and true.
 */
using UnityEngine;

public static class AudioSourceExtensions
{
	public static void FadeAndKill(this AudioSource audio)
	{
		AudioFader.FadeAudio(audio, 0f, 2f, true);
	}
}
