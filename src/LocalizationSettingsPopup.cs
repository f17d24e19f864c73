using UnityEngine;

/// <summary>
/// Language picker: one button and check mark per supported language, in the order of Languages.
/// The choice is saved in the "LANGUAGE" pref that Language.DeriveCurrentLanguage reads, and the
/// game restarts (after the player confirms) so every text is loaded again in that language.
/// </summary>
public class LocalizationSettingsPopup : PopupBehavior
{
	public static readonly LanguageCode[] Languages = new LanguageCode[]
	{
		LanguageCode.EN,
		LanguageCode.DE,
		LanguageCode.FR,
		LanguageCode.IT,
		LanguageCode.ES,
		LanguageCode.PT,
		LanguageCode.TR,
		LanguageCode.RU
	};

	public GameObject[] LanguageChecks;

	public void Init()
	{
		UpdateChecks();
		ServiceLocator.UIManager.OnPopupReady(this);
	}

	protected void UpdateChecks()
	{
		if (LanguageChecks == null)
		{
			return;
		}
		for (int i = 0; i < LanguageChecks.Length && i < Languages.Length; i++)
		{
			LanguageChecks[i].SetActive(GameConstants.CurrentLanguage == Languages[i]);
		}
	}

	public void SelectLanguage(LanguageCode code)
	{
		if (code == GameConstants.CurrentLanguage)
		{
			return;
		}

		PlayerPrefs.SetString("LANGUAGE", code.ToString());
		PlayerPrefs.Save();
		ServiceLocator.Stats.Count("ui", "touch", "language_" + code);

		// The texts on screen were built in the old language; the restart rebuilds them.
		OneButtonPopup popup = ServiceLocator.UIManager.OpenPopupImmediate<OneButtonPopup>("DefaultPopup", true, false);
		popup.Setup2Buttons(JB.Loc("language_changed_title"), JB.Loc("language_changed_body"), JB.Loc("button_label_later"), JB.Loc("button_label_restart"), ServiceLocator.MainGame, null, "Restart");

		GameConstants.CurrentLanguage = code;
		UpdateChecks();
	}

	public void OnENClicked() { SelectLanguage(LanguageCode.EN); }
	public void OnDEClicked() { SelectLanguage(LanguageCode.DE); }
	public void OnFRClicked() { SelectLanguage(LanguageCode.FR); }
	public void OnITClicked() { SelectLanguage(LanguageCode.IT); }
	public void OnESClicked() { SelectLanguage(LanguageCode.ES); }
	public void OnPTClicked() { SelectLanguage(LanguageCode.PT); }
	public void OnTRClicked() { SelectLanguage(LanguageCode.TR); }
	public void OnRUClicked() { SelectLanguage(LanguageCode.RU); }

	public void OnCloseClicked()
	{
		Close();
	}
}
