/*
 * Checks the localization service, then scans the app's own .cs files to confirm that every string
 * key it uses has English and Spanish text. The source folder is found by walking up parent
 * directories. The string tables are read directly from Localization/Strings.en.json and
 * Strings.es.json under that folder, so the check runs on the files as they are on disk.
 */
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.RegularExpressions;
using BookkeepingApp.Localization;
using BookkeepingApp.Models;

namespace BookkeepingApp.Tests;

public sealed class LocalizationTests
{
    [Fact]
    public void Unknown_languages_fall_back_to_english_and_unknown_keys_to_the_key()
    {
        // Spanish gives its own text for Save. After the switch to fr, lookups fall back to
        // English, and a key found in neither table comes back unchanged.
        var localization = new LocalizationService("es");
        Assert.Equal("Guardar", localization.T("Save"));

        localization.ChangeLanguage("fr");

        Assert.Equal("Save", localization.T("Save"));
        Assert.Equal("NoSuchKey", localization.T("NoSuchKey"));
    }

    /// <summary>
    /// Besides every literal key in the window's T(...) and IconLabel(..., "...") calls, the keys
    /// the window builds from values: enum names, page titles with their subtitles, the restore
    /// confirmations chosen by scope, the accounting bases and the report group names.
    /// </summary>
    [Fact]
    public void Every_key_the_sources_use_has_english_and_spanish_text()
    {
        var source = SourceFolder();
        // Three alternatives share one named group: a literal T("key"); the quoted second argument
        // of IconLabel, whose first argument has no commas, parentheses or newlines; and both
        // branches of T(condition ? "a" : "b"). Captures collects both keys of the conditional
        // form.
        var pattern = new Regex("""\bT\(\s*"(?<key>[^"]+)"\s*\)|IconLabel\([^,()\n]+,\s*"(?<key>[^"]+)"\s*\)|\bT\([^()";]*\?\s*"(?<key>[^"]+)"\s*:\s*"(?<key>[^"]+)"\s*\)""");
        string[] pages = ["Dashboard", "Transactions", "AccountsPayableEntries", "Invoices", "Reports", "Settings", "About", "HelpCenter", "Policies"];
        var keys = Directory.EnumerateFiles(source, "*.cs", SearchOption.AllDirectories)
            .SelectMany(file => pattern.Matches(File.ReadAllText(file)))
            .SelectMany(match => match.Groups["key"].Captures.Select(capture => capture.Value))
            .Concat(Enum.GetNames<InvoiceStatus>())
            .Concat(Enum.GetNames<InvoiceLineType>())
            .Concat(Enum.GetNames<TaxSystem>())
            .Concat(pages)
            .Concat(pages.Select(page => page + "Subtitle"))
            .Concat(["ConfirmRestoreAllCompanies", "ConfirmRestoreCurrentCompany", "CashBasis", "AccrualBasis", "Customer", "Category", "Status", "Vendor"])
            .ToHashSet();
        var english = Strings(source, "en");
        var spanish = Strings(source, "es");

        // A key is missing when either language lacks it or has only whitespace, or when only one
        // of the two texts contains a {0 placeholder. The || order means english[key] is indexed
        // only after both lookups have succeeded.
        var missing = keys.Where(key => string.IsNullOrWhiteSpace(english.GetValueOrDefault(key)) ||
            string.IsNullOrWhiteSpace(spanish.GetValueOrDefault(key)) ||
            english[key].Contains("{0") != spanish[key].Contains("{0")).Order();

        // Checks the scan itself: if the regex stopped matching, keys would shrink and the
        // empty-missing assertion would pass without testing anything.
        Assert.True(keys.Count > 300, "The key scan found too few keys; the patterns no longer match the sources.");
        Assert.Empty(missing);
    }

    private static Dictionary<string, string> Strings(string source, string language) =>
        JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(Path.Combine(source, "Localization", $"Strings.{language}.json")))!;

    // Walks up from the test assembly, then from this file, to the app's source folder.
    private static string SourceFolder([CallerFilePath] string testFile = "")
    {
        // The build output folder is tried first, then the compile-time location of this file from
        // CallerFilePath, for when the output sits outside the repository tree.
        foreach (var start in new[] { AppContext.BaseDirectory, Path.GetDirectoryName(testFile)! })
        {
            for (var folder = new DirectoryInfo(start); folder is not null; folder = folder.Parent)
            {
                var source = Path.Combine(folder.FullName, "002_BookkeepingApp", "src");
                if (File.Exists(Path.Combine(source, "BookkeepingApp.csproj")))
                {
                    return source;
                }
            }
        }

        throw new DirectoryNotFoundException("002_BookkeepingApp/src was not found above the test assembly.");
    }
}
