/*
 * Wraps PlayerPrefs keys in static properties; the sound and music levels are read once into a
 * nullable cache, while the other two settings go to PlayerPrefs on every access.
 */
using UnityEngine;
using System.Collections.Generic;

public class PlayerPreferences
{
    /// <summary>
    /// Null means not yet loaded; the first getter call fills it from PlayerPrefs with a default of
    /// 1, and the setter updates both the cache and storage.
    /// </summary>
    public static int? m_SoundLevel = null;
    public static int SoundLevel
    {
        get
        {
            if (m_SoundLevel == null)
            {
                m_SoundLevel = PlayerPrefs.GetInt("PREFS_SOUND_LEVEL", 1);
            }

            return m_SoundLevel.GetValueOrDefault();
        }

        set
        {
            m_SoundLevel = value;
            PlayerPrefs.SetInt("PREFS_SOUND_LEVEL", value);
        }
    }

    public static int? m_MusicLevel = null;
    public static int MusicLevel
    {
        get
        {
            if (m_MusicLevel == null)
            {
                m_MusicLevel = PlayerPrefs.GetInt("PREFS_MUSIC_LEVEL", 1);
            }

            return m_MusicLevel.GetValueOrDefault();
        }

        set
        {
            m_MusicLevel = value;
            PlayerPrefs.SetInt("PREFS_MUSIC_LEVEL", value);
        }
    }

    public static bool NotifsOn {
        get {
            // Stored as 1 or 0; any stored value of 1 or more reads as on, and a missing key
            // defaults to on.
            return PlayerPrefs.GetInt("PREFS_NOTIFS_ON", 1) >= 1;
        }
        set {
            PlayerPrefs.SetInt("PREFS_NOTIFS_ON", value ? 1 : 0);
        }
    }

    public static int WarnSampling {
        get {
            return PlayerPrefs.GetInt("WARN_SAMPLING", 0);
        }
        set {
            // Values above 100 are stored as 0, so 150 saves as 0 while 100 saves unchanged;
            // negative values are not clamped.
            PlayerPrefs.SetInt("WARN_SAMPLING", (value > 100)? 0 : value);
        }
    }


}
