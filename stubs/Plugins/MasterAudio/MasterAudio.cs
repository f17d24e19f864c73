// Stand-in for the Master Audio plug-in: the static MasterAudio API the game calls. No audio is heard; it keeps
// which sound groups are playing (by name), the playlist controllers' clip, play state and volume (a fade moves
// the volume over frame time), and the master and playlist master volumes.
using System.Collections.Generic;
using UnityEngine;

namespace DarkTonic.MasterAudio
{
	public class MasterAudio : MonoBehaviour
	{
		class Playlist
		{
			public string clip;
			public bool playing;
			public float volume = 1f;
			public float fadeFrom = 1f, fadeTo = 1f, fadeStart, fadeTime;

			public float Volume
			{
				get
				{
					if (fadeTime <= 0f) return volume;
					float t = Mathf.Clamp01((Time.time - fadeStart) / fadeTime);
					if (t >= 1f) { volume = fadeTo; fadeTime = 0f; return volume; }
					return Mathf.Lerp(fadeFrom, fadeTo, t);
				}
			}
		}

		static float sMasterVolume = 1f;
		static float sPlaylistMasterVolume = 1f;
		static readonly HashSet<string> sPlaying = new HashSet<string>();
		static readonly Dictionary<string, Playlist> sPlaylists = new Dictionary<string, Playlist>();

		public static float MasterVolumeLevel
		{
			get { return sMasterVolume; }
			set { sMasterVolume = Mathf.Clamp01(value); }
		}

		public static float PlaylistMasterVolume
		{
			get { return sPlaylistMasterVolume; }
			set { sPlaylistMasterVolume = Mathf.Clamp01(value); }
		}

		static Playlist GetPlaylist(string controllerName)
		{
			Playlist p;
			if (!sPlaylists.TryGetValue(controllerName ?? "", out p))
			{
				p = new Playlist();
				sPlaylists[controllerName ?? ""] = p;
			}
			return p;
		}

		/// <summary>Starts the sound group at the position; it plays (is kept) until stopped.</summary>
		public static void PlaySound3DAtVector3(string sType, Vector3 sourcePosition)
		{
			if (!string.IsNullOrEmpty(sType)) sPlaying.Add(sType);
		}

		public static void StopAllOfSound(string sType)
		{
			if (sType != null) sPlaying.Remove(sType);
		}

		/// <summary>Switches the controller to the clip and plays it.</summary>
		public static void TriggerPlaylistClip(string playlistControllerName, string clipName)
		{
			Playlist p = GetPlaylist(playlistControllerName);
			p.clip = clipName;
			p.playing = true;
		}

		public static void StopPlaylist(string playlistControllerName)
		{
			Playlist p = GetPlaylist(playlistControllerName);
			p.playing = false;
		}

		/// <summary>Plays the controller's clip again after a stop.</summary>
		public static void ResumePlaylist(string playlistControllerName)
		{
			Playlist p = GetPlaylist(playlistControllerName);
			if (p.clip != null) p.playing = true;
		}

		/// <summary>Moves the controller's volume to the target over the time.</summary>
		public static void FadePlaylistToVolume(string playlistControllerName, float targetVolume, float fadeTime)
		{
			Playlist p = GetPlaylist(playlistControllerName);
			float now = p.Volume;
			p.volume = now;
			p.fadeFrom = now;
			p.fadeTo = Mathf.Clamp01(targetVolume);
			p.fadeStart = Time.time;
			p.fadeTime = fadeTime;
			if (fadeTime <= 0f) { p.volume = p.fadeTo; p.fadeTime = 0f; }
		}
	}
}
