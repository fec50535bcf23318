using System.Collections.Generic;
using System.IO;
using System.Text.Json;

/// <summary>
/// One language: its code, the strings file's name (en.json is "en"), and its texts by key.
/// </summary>
public class LanguageData
{
    public string code;
    public Dictionary<string, string> strings;

    public LanguageData(string path)
    {
        code = Path.GetFileNameWithoutExtension(path);
        strings = JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path));
    }
}
