// Stand-in for the Unity engine: AudioClip, AudioSource, AudioListener and AudioLowPassFilter; no sound is made, playback time runs with the frames.
namespace UnityEngine
{
	public sealed class AudioClip : Object
	{
		internal AudioClip() { }

		public int samples { get; private set; }
		public int channels { get; private set; } = 1;
		public int frequency { get; private set; } = 44100;
		public float length { get { return frequency > 0 ? (float)samples / frequency : 0f; } }
		public bool isReadyToPlay { get { return true; } }

		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
		{
			AudioClip clip = new AudioClip();
			clip.name = name;
			clip.samples = lengthSamples;
			clip.channels = channels;
			clip.frequency = frequency;
			return clip;
		}
	}

	public sealed class AudioSource : Behaviour
	{
		bool m_Playing;
		bool m_Paused;
		float m_StartTime;
		float m_PausedAt;

		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1f;
		public float pitch { get; set; } = 1f;
		public bool loop { get; set; }
		public bool mute { get; set; }
		public bool playOnAwake { get; set; } = true;
		public bool ignoreListenerPause { get; set; }
		public int priority { get; set; } = 128;
		public float minDistance { get; set; } = 1f;
		public float maxDistance { get; set; } = 500f;
		public float panStereo { get; set; }

		float Elapsed { get { return ((m_Paused ? m_PausedAt : Time.unscaledTime) - m_StartTime) * System.Math.Abs(pitch); } }

		/// <summary>True from Play until the clip has run its length (always while looping), unless stopped or paused.</summary>
		public bool isPlaying
		{
			get
			{
				if (!m_Playing || m_Paused || clip == null)
					return false;
				if (!loop && Elapsed >= clip.length)
					m_Playing = false;
				return m_Playing;
			}
		}

		/// <summary>Playback position in seconds within the clip.</summary>
		public float time
		{
			get
			{
				if (!m_Playing || clip == null || clip.length <= 0f)
					return 0f;
				return loop ? Elapsed % clip.length : System.Math.Min(Elapsed, clip.length);
			}
			set { m_StartTime = (m_Paused ? m_PausedAt : Time.unscaledTime) - value / System.Math.Max(0.0001f, System.Math.Abs(pitch)); }
		}

		public void Play()
		{
			m_Playing = clip != null;
			m_Paused = false;
			m_StartTime = Time.unscaledTime;
		}

		public void Play(ulong delay) { Play(); }
		public void PlayDelayed(float delay) { Play(); m_StartTime += delay; }

		public void Stop()
		{
			m_Playing = false;
			m_Paused = false;
		}

		public void Pause()
		{
			if (m_Playing && !m_Paused)
			{
				m_Paused = true;
				m_PausedAt = Time.unscaledTime;
			}
		}

		public void UnPause()
		{
			if (m_Paused)
			{
				m_StartTime += Time.unscaledTime - m_PausedAt;
				m_Paused = false;
			}
		}

		/// <summary>A one-shot overlaps what is playing and does not change isPlaying.</summary>
		public void PlayOneShot(AudioClip clip) { }
		public void PlayOneShot(AudioClip clip, float volumeScale) { }

		public static void PlayClipAtPoint(AudioClip clip, Vector3 position) { }
		public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume) { }
	}

	public sealed class AudioListener : Behaviour
	{
		public static bool pause { get; set; }
		public static float volume { get; set; } = 1f;
	}

	public sealed class AudioLowPassFilter : Behaviour
	{
		public float cutoffFrequency { get; set; } = 5000f;
		public float lowpassResonanceQ { get; set; } = 1f;
	}
}
