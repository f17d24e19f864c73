/*
 * Settings popup for music, sound, notifications and Google Play Games sign-in. Each Enable or
 * Disable method changes PlayerPreferences only when the state would actually change, then
 * UpdateCheckmarks redraws every row from the stored values. Entries is read by position: 0 is
 * music, 1 is sound, 2 is notifications.
 */
using UnityEngine;

public class SettingsPopup : PopupBehavior 
{
    public SettingsPopupEntry[] Entries;
    public SettingsPopupEntry GPGSEntry;
    
    public GameObject AppleIcon;
    public GameObject AndroidIcon;
    public UILabel PlatformPromptLabel;

	/// <summary>
	/// Both platform icons are hidden, then the Android icon and the Play Games prompt are shown;
	/// OnPopupReady is called last.
	/// </summary>
	public void Init ()
	{        
        UpdateCheckmarks();

        AppleIcon.SetActive(false);
        AndroidIcon.SetActive(false);

        AndroidIcon.SetActive(true);
        PlatformPromptLabel.text = JB.Loc("account_gpgs_prompt");

		ServiceLocator.UIManager.OnPopupReady(this);
	}

    /// <summary>
    /// Needs at least three Entries. The sign-in row shows its On button when signed in and its Off
    /// button otherwise.
    /// </summary>
    protected void UpdateCheckmarks()
    {
        this.Entries[0].OnCheck.SetActive(PlayerPreferences.MusicLevel > 0);
        this.Entries[0].OffCheck.SetActive(PlayerPreferences.MusicLevel == 0);

        this.Entries[1].OnCheck.SetActive(PlayerPreferences.SoundLevel > 0);
        this.Entries[1].OffCheck.SetActive(PlayerPreferences.SoundLevel == 0);

        this.Entries[2].OnCheck.SetActive(PlayerPreferences.NotifsOn);
        this.Entries[2].OffCheck.SetActive(!PlayerPreferences.NotifsOn);

        this.GPGSEntry.OnButton.gameObject.SetActive(ServiceLocator.PlatformGamingNetworkManager.IsSignedIn());
        this.GPGSEntry.OffButton.gameObject.SetActive(!ServiceLocator.PlatformGamingNetworkManager.IsSignedIn());
    }

	public void EnableMusic()
	{
		// Music is switched only between levels 0 and 1 here, and the sound manager is told about
		// music changes. The sound setting is only stored.
		if (PlayerPreferences.MusicLevel == 0)
		{
            PlayerPreferences.MusicLevel = 1;
			ServiceLocator.SoundManager.MusicLevelChanged();
			UpdateCheckmarks();
		}
	}

	public void DisableMusic()
	{
		if (PlayerPreferences.MusicLevel > 0)
		{
			PlayerPreferences.MusicLevel = 0;
			ServiceLocator.SoundManager.MusicLevelChanged();
			UpdateCheckmarks();
		}
	}

	public void EnableSound()
	{
		if (PlayerPreferences.SoundLevel == 0)
		{
            PlayerPreferences.SoundLevel = 1;
			UpdateCheckmarks();
		}
	}

	/// <summary>
	/// When signed out, this starts authentication and keeps the popup open; when signed in, it
	/// shows achievements and closes.
	/// </summary>
	public void OnCheevosClicked()
    {
		if (!ServiceLocator.PlatformGamingNetworkManager.IsSignedIn())
		{
			ServiceLocator.PlatformGamingNetworkManager.HardAuthenticate();
		} else
		{
        	PlayGameServices.showAchievements();
			Close ();
		}
    }

	public void DisableSound()
	{
		if (PlayerPreferences.SoundLevel > 0)
		{
			PlayerPreferences.SoundLevel = 0;
			UpdateCheckmarks();
		}
	}

	public void EnableNotifications()
	{
		if (!PlayerPreferences.NotifsOn)
		{
			PlayerPreferences.NotifsOn = true;
			UpdateCheckmarks();
		}
	}

	public void DisableNotifications()
	{
		if (PlayerPreferences.NotifsOn)
		{
			PlayerPreferences.NotifsOn = false;
			UpdateCheckmarks();
		}
	}

	/// <summary>
	/// Checkmarks reflect the sign-in state right after authentication is requested, before the
	/// popup closes.
	/// </summary>
	public void ConnectGPGS()
	{
		ServiceLocator.PlatformGamingNetworkManager.HardAuthenticate();
		UpdateCheckmarks();
		Close();
	}

	/// <summary>
	/// After the refresh, the buttons are forced to the signed-out state whatever IsSignedIn
	/// reports straight after Disconnect.
	/// </summary>
	public void DisconnectGPGS()
	{
		ServiceLocator.PlatformGamingNetworkManager.Disconnect();
		UpdateCheckmarks();
		this.GPGSEntry.OnButton.gameObject.SetActive(false);
		this.GPGSEntry.OffButton.gameObject.SetActive(true);
	}

    public void SendFeedback()
    {
        GameState.Player.SendSupportEmail();
    }
}
