/// <summary>
/// Texts by key, in the current language or a given one. upperCase gives the text in capitals, as
/// the menu labels show it. A key the language lacks comes back as the key itself.
/// </summary>
public static class Localization
{
    public static string GetString(string key)
    {
        return GetString(key, false);
    }

    public static string GetString(string key, bool upperCase)
    {
        return GetString(key, upperCase, LocalizationManager.instance.currentLanguage);
    }

    public static string GetString(string key, bool upperCase, LanguageData language)
    {
        string text;
        if (!language.strings.TryGetValue(key, out text))
        {
            text = key;
        }
        return upperCase ? text.ToUpperInvariant() : text;
    }
}
