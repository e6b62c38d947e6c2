using Microsoft.Win32;

// The tests share one registry and one install folder.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EasyBookkeeperSetup.Tests;

/// <summary>
/// Mono keeps HKCU, the install folder and the data folder under HOME, which the test command points
/// at a temporary folder; every test starts there with nothing installed.
/// </summary>
public abstract class TemporaryHomeTests
{
    protected static readonly string AppExe = Path.Combine(Program.DefaultInstallPath, "EasyBookkeeper.exe");

    protected TemporaryHomeTests()
    {
        // Stops before anything is written when the test host was given the real HOME.
        Assert.StartsWith(Path.GetTempPath(), Program.DataPath);
        // Mono has no Start menu folder, so the shortcut folder would land in the working directory.
        Environment.CurrentDirectory = Path.GetDirectoryName(Program.DataPath)!;
        Registry.CurrentUser.DeleteSubKeyTree(Program.UninstallKeyPath, throwOnMissingSubKey: false);
        foreach (var folder in new[] { Program.DefaultInstallPath, Program.DataPath }.Where(Directory.Exists))
        {
            Directory.Delete(folder, recursive: true);
        }
    }

    protected static void Register(string? version, bool withAppFiles)
    {
        if (version is not null)
        {
            using var key = Registry.CurrentUser.CreateSubKey(Program.UninstallKeyPath);
            key.SetValue("DisplayVersion", version);
            key.SetValue("InstallLocation", Program.DefaultInstallPath);
        }
        if (withAppFiles)
        {
            Directory.CreateDirectory(Program.DefaultInstallPath);
            File.WriteAllText(AppExe, "");
        }
    }
}

public class DetectInstallTests : TemporaryHomeTests
{
    [Theory]
    [InlineData("1.0.0", "1.0.0", 0)]
    [InlineData("1.0", "1.0.0.0", 0)]
    [InlineData(" 1.0.0+abc ", "1.0.0", 0)]
    [InlineData("1.9.0", "1.10.0", -1)]
    [InlineData("2.0.0-beta", "2.0.0", -1)]
    [InlineData("2.0.0", "2.0.0-beta", 1)]
    [InlineData("2.0.0-RC", "2.0.0-rc", 0)]
    [InlineData("2.0.0-beta", "2.0.0-alpha", 1)]
    [InlineData("1", "1.0.0", null)]
    [InlineData("1.0.0.0.0", "1.0.0", null)]
    [InlineData("1.x", "1.0.0", null)]
    [InlineData(null, "1.0.0", null)]
    public void CompareAppVersions_orders_cores_numerically_and_releases_above_pre_releases(string? installed, string installer, int? expectedSign) =>
        Assert.Equal(expectedSign, Program.CompareAppVersions(installed, installer) is int comparison ? Math.Sign(comparison) : null);

    [Theory]
    [InlineData(null, false, "Install")]
    [InlineData("1.0.0", true, "Repair")]
    [InlineData("1.0.0", false, "Repair")]
    [InlineData(null, true, "Repair")]
    [InlineData("not a version", true, "Repair")]
    [InlineData("0.9.0", true, "Update")]
    [InlineData("2.0.0", true, "ReplaceNewerVersion")]
    public void DetectInstall_recommends_the_action_for_the_registration_and_files_found(string? registeredVersion, bool appFiles, string expected)
    {
        Register(registeredVersion, appFiles);

        var state = Program.DetectInstall();

        Assert.Equal(expected, state.RecommendedAction.ToString());
        Assert.Equal(Program.DefaultInstallPath, state.InstallPath);
    }
}
