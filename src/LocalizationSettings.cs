using UnityEngine;
using System;

[Serializable]
public class LocalizationSettings : ScriptableObject
{
    public string[] sheetTitles;
    public bool useSystemLanguagePerDefault = true;
    public string defaultLangCode = "EN";

    /// <summary>
    /// Upper-cases the code and matches it against enum member names, so only upper-case members
    /// can match. A null code throws; an unknown one logs and yields EN.
    /// </summary>
    public static LanguageCode GetLanguageEnum(string langCode)
    {
        langCode = langCode.ToUpper();

        foreach (LanguageCode value in Enum.GetValues(typeof(LanguageCode)))
        {
            //Need to append this empty string because value is not a string and will cause the compare to fail
            if (value + string.Empty == langCode)
                return value;
        }

        Debug.LogError("ERORR: There is no language: [" + langCode + "]");
        return LanguageCode.EN;
    }
}
