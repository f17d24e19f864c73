/*
 * Plays game sound through Master Audio: names starting with GM_VO are voice lines, loaded from a
 * voice bundle and played on prefab instances tracked in PlayingClips, and every other name goes
 * to Master Audio as a sound group. Music and ambience each use their own named playlist
 * controller, and isPaused and AmbiencePlaying keep their state between calls. Volume follows
 * player preferences: Init only silences muted channels, while MusicLevelChanged sets both
 * channels. InitializeVoiceBundle must finish loading before any voice line plays, and Update must
 * run regularly so that finished voice sources get destroyed.
 */
using UnityEngine;
using DarkTonic.MasterAudio;
using System.Collections.Generic;
using System;

public class SoundManager
{
    /// <summary>
    /// Stays null until InitializeVoiceBundle runs, so LoadVoice, and any GM_VO clip, needs that
    /// call first.
    /// </summary>
    protected CompositeBundle VoiceBundle;
    /// <summary>
    /// Held while the bundle loads, then invoked by OnVoiceBundleLoaded to let boot continue.
    /// </summary>
    protected Callback VoiceBundleReadyCallback;

    /// <summary>
    /// Applied by MusicLevelChanged when a channel is enabled; Init never uses these values.
    /// </summary>
    public static float SOUND_VOLUME = 1f;
    public static float MUSIC_VOLUME = 0.9f;

    /// <summary>
    /// Filled on the first read of MutedListenerCoordinates and reused after that.
    /// </summary>
    protected Vector3? m_MutedListenerCoordinates = null;

    /// <summary>
    /// Set by RemoveBackgroundMusic so that the next AddBackgroundMusic resumes the stopped
    /// playlist before it triggers a clip.
    /// </summary>
    protected bool isPaused = false;
    private bool AmbiencePlaying = false;

    public List<AudioSource> BackgroundMusic = new List<AudioSource>();
    /// <summary>
    /// Voice sources started by PlayClip; Update removes them and destroys their objects once they
    /// stop.
    /// </summary>
    protected List<AudioSource> PlayingClips = new List<AudioSource>();

    public Vector3 ListenerCoordinates
    {
        get
        {
            // With no gameboard camera the listener falls back to (5500, 3500, -5000); with a
            // camera, all three axes come from its position, which replaces the -5000 depth.
            float x = 0f;
            float y = 0f;
            float z = -5000f;

            if (ServiceLocator.GameboardCamera != null)
            {
                x = ServiceLocator.GameboardCamera.gameObject.transform.position.x;
                y = ServiceLocator.GameboardCamera.gameObject.transform.position.y;
                z = ServiceLocator.GameboardCamera.gameObject.transform.position.z;
            }
            else
            {
                x = 5500f;
                y = 3500f;
            }
            Vector3 position = new Vector3(x, y, z);
            return position;
        }
    }

    public Vector3 MutedListenerCoordinates
    {
        get
        {
            if (m_MutedListenerCoordinates == null)
            {
                // Built once from the screen constants at a very distant depth, then cached, so
                // later reads return the same vector.
                m_MutedListenerCoordinates = new Vector3(GameConstants.SCREEN_CENTER, GameConstants.SCREEN_HEIGHT / 2, -500000f);
            }
            return m_MutedListenerCoordinates.Value;
        }
    }

    public bool LowPass
    {
        get
        {
            // Without a low-pass filter on the Ears object, the getter reports false and the
            // setter does nothing.
            AudioLowPassFilter filter = ServiceLocator.MainGame.Ears.GetComponent<AudioLowPassFilter>();

            if (filter != null)
            {
                return filter.enabled;
            }
            return false;
        }
        set
        {
            AudioLowPassFilter filter = ServiceLocator.MainGame.Ears.GetComponent<AudioLowPassFilter>();
            if (filter != null)
            {
                filter.enabled = value;
            }
        }
    }

    public string Name
    {
        get
        {
            return "SoundManager";
        }
    }

    // Use this for initialization
    public void Init()
    {
        // Only zeroes a channel whose stored level is 0; for any other level it leaves Master
        // Audio's current volume untouched.
        if (PlayerPreferences.SoundLevel == 0)
        {
            MasterAudio.MasterVolumeLevel = 0f;
        }
        if (PlayerPreferences.MusicLevel == 0)
        {
            MasterAudio.PlaylistMasterVolume = 0f;
        }
    }

    public void AddBackgroundMusic(string name)
    {
        AddBackgroundMusic(name, true);
    }

    public void MusicLevelChanged()
    {
        // Only a level of exactly 1 enables a channel; for example, MusicLevel 1 gives 0.9, while
        // 0 or 2 gives 0.
        if (PlayerPreferences.MusicLevel == 1)
        {
            MasterAudio.PlaylistMasterVolume = SoundManager.MUSIC_VOLUME;
        }
        else
        {
            MasterAudio.PlaylistMasterVolume = 0f;
        }

        if (PlayerPreferences.SoundLevel == 1)
        {
            MasterAudio.MasterVolumeLevel = SoundManager.SOUND_VOLUME;
        }
        else
        {
            MasterAudio.MasterVolumeLevel = 0f;
        }
    }

    public void InitializeVoiceBundle (Callback callback)
    {
        this.VoiceBundleReadyCallback = callback;

        // Make a new bundle
        this.VoiceBundle = new CompositeBundle();
        this.VoiceBundle.bundleName = "Voice";

        // Load it with the callback
        this.VoiceBundle.Load(this.OnVoiceBundleLoaded);
    }

    public AudioClip LoadVoice (string assetName)
    {
        // The cast through object turns the bundle's result into an AudioClip; a null result stays
        // null, and a non-clip object throws.
        return (AudioClip)(object)this.VoiceBundle.GetGameObject(assetName);
    }

    protected void OnVoiceBundleLoaded (CompositeBundle bundle)
    {
        // Call the callback that is waiting to continue boot
        this.VoiceBundleReadyCallback();
    }

    public void AddBackgroundMusic(string name, bool loop)
    {
        AddBackgroundMusic(name, loop, 1f, 0f);
    }

    public void EnableAmbience()
    {
        // Prevents retriggering the ambience clip and restarting its 5-second fade-in while it is
        // already playing.
        if (AmbiencePlaying)
        {
            return;
        }
        if (GameConstants.isEditor && !GameConstants.playSoundsInEditor)
            return;

        AmbiencePlaying = true;
        MasterAudio.TriggerPlaylistClip("AmbiencePlaylistController", "TownAmbience");
        MasterAudio.FadePlaylistToVolume("AmbiencePlaylistController", 1f, 5f);
    }

    public void DisableAmbience()
    {
        if (GameConstants.isEditor && !GameConstants.playSoundsInEditor)
        {
            return;
        }
        // Clears the flag at once even though the fade lasts 1 second, so an EnableAmbience call
        // during the fade triggers the clip again.
        AmbiencePlaying = false;
        MasterAudio.FadePlaylistToVolume("AmbiencePlaylistController", 0f, 1f);
    }

    public void PlayDialogOpen ()
    {
        PlayClip("UI_overlay_appear");
    }

    /// <summary>
    /// Every AddBackgroundMusic overload ends here. It resumes the master playlist if
    /// RemoveBackgroundMusic stopped it, then triggers the named clip.
    /// </summary>
    public void AddBackgroundMusic(string name, bool loop, float duration, float offset)
    {
        if (GameConstants.isEditor && !GameConstants.playSoundsInEditor)
            return;

        if (isPaused)
        {
            MasterAudio.ResumePlaylist("MasterPlaylistController");
        }
        isPaused = false;
        MasterAudio.TriggerPlaylistClip("MasterPlaylistController", name);
    }

    public void RemoveBackgroundMusic()
    {
        if (GameConstants.isEditor && !GameConstants.playSoundsInEditor)
            return;

        isPaused = true;
        MasterAudio.StopPlaylist("MasterPlaylistController");
    }

    public void PlayClip(string name)
    {
        PlayClip(name, false);
    }

    public void PlayClip(string name, float delay)
    {
        // The mute and editor checks run when the timeout fires, not when it is scheduled.
        ServiceLocator.CoroutineEngine.SetTimeout(delay, delegate
        {
            PlayClip(name);
        });
    }

    public void PlayClip(string name, Vector3 location)
    {
        PlayClip(name, false, location, false);
    }

    public void PlayClip(string name, bool loop)
    {
        // Calls that give no position play at ListenerCoordinates, that is, at the camera.
        PlayClip(name, loop, ListenerCoordinates, false);
    }

    public void PlayClip(string name, bool loop, Vector3 location)
    {
        PlayClip(name, loop, location, false);
    }

    /// <summary>
    /// ignoreMute bypasses only the player's sound level, not the editor guard below.
    /// </summary>
    public void PlayClip(string name, bool loop, Vector3 location, bool ignoreMute)
    {
        // Check Playback Level
        if (PlayerPreferences.SoundLevel <= 0 && !ignoreMute)
        {
            return;
        }
        //prevent all play back in editor
        if (GameConstants.isEditor && !GameConstants.playSoundsInEditor)
        {
            return;
        }
        if (name.StartsWith("GM_VO"))
        {
            // Voice
            AudioClip busico = this.LoadVoice(name);
            // If the bundle has no clip by that name, nothing plays.
            if (busico != null)
            {
                GameObject go = ServiceLocator.ResourceCache.FetchPrefabFromDisk("GenericSoundSource");
                go.name = name;
                go.transform.position = location;
                AudioSource source = go.GetComponent<AudioSource>();
                source.clip = busico;
                source.loop = false;
                source.Play();
                // Tracked so that Update can destroy the game object after playback ends.
                PlayingClips.Add(source);
            }
        }
        else
        {
            // Master Audio
            MasterAudio.PlaySound3DAtVector3(name, location);
        }
    }

    /// <summary>
    /// Debug keys A, S, D and F each play one test sound. This must run every frame, since
    /// GetKeyDown is true only on the frame the key goes down.
    /// </summary>
    public void CheckForSoundBoard()
    {
        if (Input.GetKeyDown(KeyCode.A))
        {
            ServiceLocator.SoundManager.PlayClip("GM_Crypt_Get_Gear_Stinger_01");
        }
        if (Input.GetKeyDown(KeyCode.S))
        {
            ServiceLocator.SoundManager.PlayClip("GM_buy_chest_open_basic_01");
        }
        if (Input.GetKeyDown(KeyCode.D))
        {
            ServiceLocator.SoundManager.PlayClip("GM_buy_chest_open_premium_01");
        }
        if (Input.GetKeyDown(KeyCode.F))
        {
            ServiceLocator.SoundManager.PlayClip("GM_buy_chest_open_ultimate_01");
        }
    }

    public void StopClip(string name)
    {
        //prevent all play back in editor
        if (GameConstants.isEditor && !GameConstants.playSoundsInEditor)
        {
            return;
        }
        // Acts on Master Audio sound groups by name; GM_VO voice sources started by PlayClip are
        // separate AudioSources and are not reached by this call.
        MasterAudio.StopAllOfSound(name);
    }

    /// <summary>
    /// Behaves the same as StopClip.
    /// </summary>
    public void Stop(string name)
    {
        //prevent all play back in editor
        if (GameConstants.isEditor && !GameConstants.playSoundsInEditor)
        {
            return;
        }
        MasterAudio.StopAllOfSound(name);
    }

    public void SlideIn()
    {
        PlayClip("UI_overlay_appear");
    }

    public void SlideOut()
    {
        PlayClip("GM_ui_overlay_screen_slide_out_01");
    }

    public void Rush()
    {
        PlayClip("GM_UI_rush_complete_01");
    }

    public void ButtonClick()
    {
        PlayClip("GM_UI_Click_Basic_08");
    }

    public void Update()
    {
        // Collects entries first and removes them afterwards, so the list is not changed while
        // being indexed. A source whose object was already destroyed compares equal to null under
        // Unity's equality, so it is removed without another Destroy call.
        List<AudioSource> clipsToRemove = new List<AudioSource>();
        for (int i = 0; i < PlayingClips.Count; i++)
        {
            if (PlayingClips[i] == null || PlayingClips[i].isPlaying == false)
            {
                clipsToRemove.Add(PlayingClips[i]);
            }
        }
        for (int i = 0; i < clipsToRemove.Count; i++)
        {
            PlayingClips.Remove(clipsToRemove[i]);
            if (clipsToRemove[i] != null)
            {
                GameObject.Destroy(clipsToRemove[i].gameObject);
            }
        }
    }
}
