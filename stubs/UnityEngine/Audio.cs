// Stand-in for the Unity engine: AudioClip, AudioSource, AudioListener and AudioLowPassFilter; no sound is made, playback time runs with the frames.
namespace UnityEngine
{
	public sealed class AudioClip : Object
	{
		internal AudioClip() { }

		public int samples { get; }
		public int frequency { get; } = 44100;
		public float length { get { return frequency > 0 ? (float)samples / frequency : 0f; } }
	}

	public sealed class AudioSource : Behaviour
	{
		bool m_Playing;
		float m_StartTime;

		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1f;
		public float pitch { get; } = 1f;
		public bool loop { get; set; }

		float Elapsed { get { return (Time.unscaledTime - m_StartTime) * System.Math.Abs(pitch); } }

		/// <summary>True from Play until the clip has run its length (always while looping), unless stopped.</summary>
		public bool isPlaying
		{
			get
			{
				if (!m_Playing || clip == null)
					return false;
				if (!loop && Elapsed >= clip.length)
					m_Playing = false;
				return m_Playing;
			}
		}

		public void Play()
		{
			m_Playing = clip != null;
			m_StartTime = Time.unscaledTime;
		}

		public void Stop()
		{
			m_Playing = false;
		}
	}

	public sealed class AudioListener : Behaviour
	{
		public static bool pause { get; set; }
	}

	public sealed class AudioLowPassFilter : Behaviour
	{
	}
}
