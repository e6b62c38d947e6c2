using System.Text.Json;

namespace BookkeepingApp.Localization;

public sealed class LocalizationService
{
    // Each language is one flat key-to-text JSON file embedded in the assembly, read once per
    // process.
    private static readonly Dictionary<string, Dictionary<string, string>> Languages = new(StringComparer.OrdinalIgnoreCase)
    {
        ["en"] = Load("en"),
        ["es"] = Load("es")
    };

    private Dictionary<string, string> _strings = Languages["en"];

    public LocalizationService(string language) => ChangeLanguage(language);

    /// <summary>
    /// A key missing in the current language falls back to English, then to the key itself, so an
    /// untranslated label still shows something readable.
    /// </summary>
    public string T(string key) =>
        _strings.TryGetValue(key, out var text) || Languages["en"].TryGetValue(key, out text) ? text : key;

    public void ChangeLanguage(string language) =>
        _strings = Languages.TryGetValue(language, out var strings) ? strings : Languages["en"];

    private static Dictionary<string, string> Load(string language)
    {
        using var stream = typeof(LocalizationService).Assembly.GetManifestResourceStream($"BookkeepingApp.Localization.Strings.{language}.json")
            ?? throw new InvalidOperationException($"The {language} strings are not embedded.");
        return JsonSerializer.Deserialize<Dictionary<string, string>>(stream) ?? [];
    }
}
