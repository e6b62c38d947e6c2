/*
 * Entry point and install detection for the setup program: Main picks the uninstall or install
 * wizard from the command line, and DetectInstall builds the InstallState the install wizard
 * reads. Detection opens the per-user uninstall registry key and replaces a blank or different
 * stored location with the default install folder. It reads the version from the registry or,
 * failing that, from the executable. CompareAppVersions and TryParseAppVersion turn the two
 * versions into a signed result, DetermineInstallAction maps it to install, repair, update or
 * replace, and InstallState supplies the matching wording.
 */
using System.Diagnostics;
using System.IO.Compression;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace EasyBookkeeperSetup;

internal static class Program {
    internal const string ProductName = "Easy Bookkeeper";
    internal const string Publisher = "Brightleaf Apps";
    internal const string UpgradeCode = "{A8B8A1CC-46DC-4B76-8D1B-25C5985D94CE}";
    internal const string LegalCenterUrl = "https://brightleaf.example/apps/legal/";
    internal const string TermsUrl = "https://brightleaf.example/apps/legal/terms.php";
    internal const string PrivacyUrl = "https://brightleaf.example/apps/legal/privacy-policy.php";
    internal const string AdsUrl = "https://brightleaf.example/apps/legal/ad-disclosure.php";
    /// <summary>
    /// Per-user location under the LocalApplicationData Programs folder; DefaultInstallPath below
    /// is the only install path DetectInstall accepts.
    /// </summary>
    internal static readonly string CompanyFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Programs", "Brightleaf Apps");
    internal static readonly string DefaultInstallPath = Path.Combine(CompanyFolder, "Easy Bookkeeper");
    /// <summary>
    /// Data folder under the Personal (Documents) folder, kept apart from the install folder.
    /// </summary>
    internal static readonly string DataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Easy Bookkeeper");
    /// <summary>
    /// Uninstall entry keyed by UpgradeCode; DetectInstall opens it under HKEY_CURRENT_USER and
    /// treats its existence as "registered".
    /// </summary>
    internal static readonly string UninstallKeyPath = $@"Software\Microsoft\Windows\CurrentVersion\Uninstall\{UpgradeCode}";

    /// <summary>
    /// Build metadata after '+' is dropped, e.g. "1.4.0+abc123" gives "1.4.0"; "0.0.0" is used when
    /// the assembly has no informational version attribute.
    /// </summary>
    internal static string Version => Assembly.GetExecutingAssembly().GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion.Split('+')[0] ?? "0.0.0";

    /// <summary>
    /// Windows Forms needs a single-threaded apartment on the UI thread.
    /// </summary>
    [STAThread]
    private static void Main(string[] args) {
        ApplicationConfiguration.Initialize();
        // A "/uninstall" argument in any letter case, anywhere in the list, runs the uninstall
        // wizard; otherwise installation starts.
        if (args.Any(arg => arg.Equals("/uninstall", StringComparison.OrdinalIgnoreCase))) {
            Application.Run(new UninstallWizard());
            return;
        }

        Application.Run(new InstallWizard());
    }

    internal static InstallState DetectInstall() {
        // A missing key gives null, meaning not registered; the reads below tolerate that through
        // the ?. operator.
        using var key = Registry.CurrentUser.OpenSubKey(UninstallKeyPath);
        var registered = key is not null;
        var installLocation = key?.GetValue("InstallLocation") as string;
        var displayVersion = key?.GetValue("DisplayVersion") as string;
        if (string.IsNullOrWhiteSpace(installLocation)) {
            installLocation = DefaultInstallPath;
        }
        // Any stored location that does not resolve to DefaultInstallPath is discarded, so
        // detection always points at the default folder.
        if (!IsSafeInstallPath(installLocation)) {
            installLocation = DefaultInstallPath;
        }

        var exePath = Path.Combine(installLocation, "EasyBookkeeper.exe");
        var appFilesPresent = File.Exists(exePath);
        // The registry's DisplayVersion wins; the executable's ProductVersion, then FileVersion,
        // is only a fallback when the registry has none.
        if (string.IsNullOrWhiteSpace(displayVersion) && appFilesPresent) {
            var versionInfo = FileVersionInfo.GetVersionInfo(exePath);
            displayVersion = versionInfo.ProductVersion ?? versionInfo.FileVersion;
        }

        // Null when nothing is found; a found install whose version does not parse also gets null,
        // which DetermineInstallAction treats as Repair.
        var comparison = registered || appFilesPresent ? CompareAppVersions(displayVersion, Version) : null;
        // IsInstalled counts either a registry entry or an existing executable; a null version is
        // stored as an empty string.
        return new InstallState(
            registered || appFilesPresent,
            appFilesPresent,
            installLocation,
            displayVersion ?? "",
            comparison,
            DetermineInstallAction(registered || appFilesPresent, appFilesPresent, comparison)
        );
    }

    internal static bool IsSafeInstallPath(string path) {
        // Equal only when both full paths match, ignoring case and a trailing separator, e.g. the
        // default path with a final backslash still matches; paths GetFullPath rejects return
        // false.
        try {
            return string.Equals(
                Path.TrimEndingDirectorySeparator(Path.GetFullPath(path)),
                Path.TrimEndingDirectorySeparator(Path.GetFullPath(DefaultInstallPath)),
                StringComparison.OrdinalIgnoreCase
            );
        } catch (Exception ex) when (ex is ArgumentException or NotSupportedException or PathTooLongException) {
            return false;
        }
    }

    internal static void OpenUrl(string url) {
        // Only absolute https URLs are handed to the shell; any other input is ignored without an
        // error.
        if (Uri.TryCreate(url, UriKind.Absolute, out var uri) && uri.Scheme == Uri.UriSchemeHttps) {
            Process.Start(new ProcessStartInfo(uri.AbsoluteUri) { UseShellExecute = true });
        }
    }

    private static InstallAction DetermineInstallAction(bool installed, bool appFilesPresent, int? comparison) {
        if (!installed) {
            return InstallAction.Install;
        }

        // Missing files force a repair even when versions differ; null (unparseable) or 0 (same
        // version) also mean repair.
        if (!appFilesPresent || comparison is null or 0) {
            return InstallAction.Repair;
        }

        // Comparison is installed relative to installer: installed 1.1 against installer 1.2 is
        // negative and gives Update; positive gives ReplaceNewerVersion.
        return comparison < 0 ? InstallAction.Update : InstallAction.ReplaceNewerVersion;
    }

    /// <summary>
    /// Negative, zero or positive as installedVersion is older than, equal to or newer than
    /// installerVersion; null when either fails to parse.
    /// </summary>
    internal static int? CompareAppVersions(string? installedVersion, string installerVersion) {
        if (!TryParseAppVersion(installedVersion, out var installed) || !TryParseAppVersion(installerVersion, out var installer)) {
            return null;
        }

        // The four-number core decides first; pre-release tags matter only when all four numbers
        // match.
        var coreComparison = installed.Core.CompareTo(installer.Core);
        if (coreComparison != 0) {
            return coreComparison;
        }

        if (string.Equals(installed.PreRelease, installer.PreRelease, StringComparison.OrdinalIgnoreCase)) {
            return 0;
        }

        // A release outranks a pre-release of the same core: installed "2.0.0" against installer
        // "2.0.0-beta" gives 1, and the reverse gives -1.
        if (string.IsNullOrWhiteSpace(installed.PreRelease)) {
            return 1;
        }

        if (string.IsNullOrWhiteSpace(installer.PreRelease)) {
            return -1;
        }

        // With both tags present this is ordinal text order ignoring case, so "beta" sorts before
        // "rc" and "beta10" before "beta2"; the result can be any signed value.
        return string.Compare(installed.PreRelease, installer.PreRelease, StringComparison.OrdinalIgnoreCase);
    }

    private static bool TryParseAppVersion(string? value, out ParsedAppVersion parsed) {
        parsed = default;
        if (string.IsNullOrWhiteSpace(value)) {
            return false;
        }

        // Text after '+' is dropped and the first '-' splits core from pre-release, e.g. "
        // 1.3.0-rc.1+x " gives core "1.3.0" and pre-release "rc.1".
        var trimmed = value.Trim().Split('+')[0];
        var dashIndex = trimmed.IndexOf('-', StringComparison.Ordinal);
        var core = dashIndex >= 0 ? trimmed[..dashIndex] : trimmed;
        var preRelease = dashIndex >= 0 ? trimmed[(dashIndex + 1)..] : "";
        // Empty segments are skipped, so "1..2" counts as two segments; two to four numeric parts
        // are accepted.
        var segments = core.Split('.', StringSplitOptions.RemoveEmptyEntries);
        if (segments.Length is < 2 or > 4) {
            return false;
        }

        var numbers = new int[4];
        for (var i = 0; i < segments.Length; i++) {
            if (!int.TryParse(segments[i], out numbers[i])) {
                return false;
            }
        }

        parsed = new ParsedAppVersion(new Version(numbers[0], numbers[1], numbers[2], numbers[3]), preRelease);
        return true;
    }
}

/// <summary>
/// Core always has four components; PreRelease is empty for a plain release.
/// </summary>
internal readonly record struct ParsedAppVersion(Version Core, string PreRelease);

internal sealed record InstallState(
    bool IsInstalled,
    bool AppFilesPresent,
    string InstallPath,
    string InstalledVersion,
    int? VersionComparison,
    InstallAction RecommendedAction
) {
    /// <summary>
    /// "Not installed" when nothing was found; "unknown version" when an install exists but no
    /// version could be read.
    /// </summary>
    public string InstalledVersionDisplay => IsInstalled
        ? string.IsNullOrWhiteSpace(InstalledVersion) ? "unknown version" : InstalledVersion
        : "Not installed";

    /// <summary>
    /// ActionName, ActionVerbLower and ActionProgressText give matching wording for the same
    /// action, and each falls back to install wording for any other value.
    /// </summary>
    public string ActionName => RecommendedAction switch {
        InstallAction.Install => "Install",
        InstallAction.Repair => "Repair",
        InstallAction.Update => "Update",
        InstallAction.ReplaceNewerVersion => "Replace newer version",
        _ => "Install"
    };

    public string ActionVerbLower => RecommendedAction switch {
        InstallAction.Install => "install",
        InstallAction.Repair => "repair",
        InstallAction.Update => "update",
        InstallAction.ReplaceNewerVersion => "replace",
        _ => "install"
    };

    public string ActionProgressText => RecommendedAction switch {
        InstallAction.Install => "installing",
        InstallAction.Repair => "repairing",
        InstallAction.Update => "updating",
        InstallAction.ReplaceNewerVersion => "replacing",
        _ => "installing"
    };
}
