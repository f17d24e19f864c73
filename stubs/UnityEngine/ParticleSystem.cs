// Stand-in for the Unity engine: ParticleSystem, keeping its settings; playback time runs with the frames, no particles are made.
namespace UnityEngine
{
	public sealed class ParticleSystem : Component
	{
		bool m_Playing;
		float m_Elapsed;
		float m_LastTime;

		public float duration { get; } = 5f;
		public bool loop { get; set; } = true;
		public float startDelay { get; set; }
		public float startLifetime { get; } = 5f;
		public float startSize { get; set; } = 1f;
		public float playbackSpeed { get; } = 1f;

		void Advance()
		{
			if (m_Playing)
				m_Elapsed += (Time.time - m_LastTime) * playbackSpeed;
			m_LastTime = Time.time;
			if (m_Playing && !loop && m_Elapsed >= startDelay + duration + startLifetime)
				m_Playing = false;
		}

		/// <summary>True from Play until a non-looping system has run its duration and its particles' lifetime.</summary>
		public bool isPlaying { get { Advance(); return m_Playing; } }

		/// <summary>Playback position within the duration.</summary>
		public float time
		{
			get
			{
				Advance();
				float t = System.Math.Max(0f, m_Elapsed - startDelay);
				if (duration <= 0f)
					return 0f;
				return loop ? t % duration : System.Math.Min(t, duration);
			}
		}

		public void Play() { Play(true); }
		public void Play(bool withChildren)
		{
			Advance();
			if (!m_Playing)
				m_Elapsed = 0f;
			m_Playing = true;
			ForChildren(withChildren, p => p.Play(false));
		}

		public void Stop() { Stop(true); }
		public void Stop(bool withChildren)
		{
			Advance();
			m_Playing = false;
			ForChildren(withChildren, p => p.Stop(false));
		}

		void ForChildren(bool withChildren, System.Action<ParticleSystem> action)
		{
			if (!withChildren || gameObject == null)
				return;
			foreach (ParticleSystem p in gameObject.GetComponentsInChildren<ParticleSystem>())
				if (p != this)
					action(p);
		}
	}
}
