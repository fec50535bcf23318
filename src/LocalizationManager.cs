using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// Loads every language from Resources/Strings beside the program, one JSON file of texts by key
/// for each, listed in file-name order. The choice is saved under SettingsManager's Language key as
/// its place in that list, and restored at Start.
/// </summary>
public class LocalizationManager : MonoBehaviour
{
    public static LocalizationManager instance;

    public string defaultLanguage = "en";
    public List<LanguageData> languages = new List<LanguageData>();
    public LanguageData currentLanguage;

    void Awake()
    {
        instance = this;

        string[] files = Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "Resources", "Strings"), "*.json");
        Array.Sort(files, StringComparer.Ordinal);
        foreach (var file in files)
        {
            languages.Add(new LanguageData(file));
        }
        currentLanguage = languages.Find(language => language.code == defaultLanguage);
    }

    /// <summary>
    /// SettingsManager is only sure to be awake by Start.
    /// </summary>
    void Start()
    {
        int index = SettingsManager.Instance.GetInt(SettingsManager.SaveKey.Language, languages.IndexOf(currentLanguage));
        currentLanguage = languages[index];
    }

    public void SetLanguage(LanguageData language)
    {
        currentLanguage = language;
        SettingsManager.Instance.SetInt(SettingsManager.SaveKey.Language, languages.IndexOf(language));
        SettingsManager.Instance.Save();
    }
}
