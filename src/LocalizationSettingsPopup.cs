using UnityEngine;

/// <summary>
/// Language picker: one check mark per supported language, in the order of Languages, set on the
/// current language.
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
}
