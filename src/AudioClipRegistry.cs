using System.Collections.Generic;
using UnityEngine;

public class AudioClipRegistry
{
	// Private sfx cache - necessary to avoid AudioClip spamming from occuring when we frequently look up sfx
	// from the resources folder.
	Dictionary<string, AudioClip> m_registry = new Dictionary<string, AudioClip>();
	
	/// <summary>
	/// The first lookup loads and caches the clip. A missing clip is cached as null and is not
	/// looked up again until purge.
	/// </summary>
	public AudioClip getClip(string clipName)
	{
		if (!m_registry.ContainsKey(clipName))
		{
			m_registry[clipName] = Resources.Load(clipName) as AudioClip;
		}
		
		return m_registry[clipName];
	}

	public void purge()
	{
		// purge replaces the dictionary. Clips that were already handed out stay valid.
		m_registry = new Dictionary<string, AudioClip>();
	}
}
