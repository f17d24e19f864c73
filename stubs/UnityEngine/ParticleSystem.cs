// Stand-in for the Unity engine: ParticleSystem, keeping its settings; playback time runs with the frames, no particles are made.
namespace UnityEngine
{
	public sealed class ParticleSystem : Component
	{
		bool m_Playing;
		bool m_Paused;
		float m_Elapsed;
		float m_LastTime;

		public float duration { get; set; } = 5f;
		public bool loop { get; set; } = true;
		public bool playOnAwake { get; set; } = true;
		public float startDelay { get; set; }
		public float startLifetime { get; set; } = 5f;
		public float startSpeed { get; set; } = 5f;
		public float startSize { get; set; } = 1f;
		public float startRotation { get; set; }
		public Color startColor { get; set; } = Color.white;
		public float gravityModifier { get; set; }
		public float playbackSpeed { get; set; } = 1f;
		public float emissionRate { get; set; } = 10f;
		public bool enableEmission { get; set; } = true;
		public int maxParticles { get; set; } = 1000;
		public int particleCount { get { return 0; } }

		void Advance()
		{
			if (m_Playing && !m_Paused)
				m_Elapsed += (Time.time - m_LastTime) * playbackSpeed;
			m_LastTime = Time.time;
			if (m_Playing && !loop && m_Elapsed >= startDelay + duration + startLifetime)
				m_Playing = false;
		}

		/// <summary>True from Play until a non-looping system has run its duration and its particles' lifetime.</summary>
		public bool isPlaying { get { Advance(); return m_Playing && !m_Paused; } }
		public bool isPaused { get { Advance(); return m_Paused; } }
		public bool isStopped { get { Advance(); return !m_Playing; } }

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
			set
			{
				Advance();
				m_Elapsed = startDelay + value;
			}
		}

		public void Play() { Play(true); }
		public void Play(bool withChildren)
		{
			Advance();
			if (!m_Playing)
				m_Elapsed = 0f;
			m_Playing = true;
			m_Paused = false;
			ForChildren(withChildren, p => p.Play(false));
		}

		public void Stop() { Stop(true); }
		public void Stop(bool withChildren)
		{
			Advance();
			m_Playing = false;
			m_Paused = false;
			ForChildren(withChildren, p => p.Stop(false));
		}

		public void Pause() { Pause(true); }
		public void Pause(bool withChildren)
		{
			Advance();
			if (m_Playing)
				m_Paused = true;
			ForChildren(withChildren, p => p.Pause(false));
		}

		public void Clear() { Clear(true); }
		public void Clear(bool withChildren) { }

		public void Simulate(float t) { Simulate(t, true, true); }
		public void Simulate(float t, bool withChildren, bool restart)
		{
			Advance();
			if (restart)
				m_Elapsed = 0f;
			m_Elapsed += t;
			m_Playing = true;
			m_Paused = true;
			ForChildren(withChildren, p => p.Simulate(t, false, restart));
		}

		public bool IsAlive() { return IsAlive(true); }
		public bool IsAlive(bool withChildren) { return isPlaying; }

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
