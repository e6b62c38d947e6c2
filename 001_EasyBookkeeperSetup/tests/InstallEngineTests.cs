/*
 * Tests InstallEngine.Install and Uninstall against the default install path and the per-user
 * uninstall key, then check the results on disk, in the registry and through
 * Program.DetectInstall. Each test inherits the TemporaryHomeTests constructor, so it starts with
 * no registration, no install folder and no data folder. The DetectInstall checks tie the engine
 * to the detection rules: after an install or update the recommendation must be Repair, and after
 * an uninstall it must be Install.
 */
using System.Diagnostics;
using Microsoft.Win32;

namespace EasyBookkeeperSetup.Tests;

/// <summary>
/// Runs the real install and uninstall on the payload embedded in the setup under test.
/// </summary>
public class InstallEngineTests : TemporaryHomeTests
{
    [Fact]
    public void Install_places_app_and_uninstaller_and_registers_them()
    {
        InstallEngine.Install(Program.DefaultInstallPath, createDesktopShortcut: true);

        // The install also puts a copy of the setup exe in the install folder, and UninstallString
        // calls that copy with /uninstall, its path quoted so a path with spaces stays one
        // argument.
        var setupCopy = Path.Combine(Program.DefaultInstallPath, "EasyBookkeeperSetup.exe");
        Assert.True(File.Exists(AppExe));
        Assert.True(File.Exists(setupCopy));
        using (var key = Registry.CurrentUser.OpenSubKey(Program.UninstallKeyPath)!)
        {
            Assert.Equal(Program.Version, key.GetValue("DisplayVersion"));
            Assert.Equal(Program.Publisher, key.GetValue("Publisher"));
            Assert.Equal($"\"{setupCopy}\" /uninstall", key.GetValue("UninstallString"));
        }
        Assert.Equal(InstallAction.Repair, Program.DetectInstall().RecommendedAction);
    }

    [Fact]
    public void Update_over_an_older_version_removes_files_the_payload_no_longer_has()
    {
        Register("0.9.0", withAppFiles: true);
        // The obsolete file gets its own subfolder so the test can check that the folder is
        // removed too, not just the file.
        var obsolete = Path.Combine(Program.DefaultInstallPath, "Retired", "Retired.dll");
        Directory.CreateDirectory(Path.GetDirectoryName(obsolete)!);
        File.WriteAllText(obsolete, "");
        // Registered 0.9.0 plus app files is the Update case, confirmed before the engine runs so
        // the test starts from the intended state.
        Assert.Equal(InstallAction.Update, Program.DetectInstall().RecommendedAction);

        InstallEngine.Install(Program.DefaultInstallPath, createDesktopShortcut: false);

        Assert.False(Directory.Exists(Path.GetDirectoryName(obsolete)));
        // StartsWith lets the file's product version carry text after Program.Version.
        Assert.StartsWith(Program.Version, FileVersionInfo.GetVersionInfo(AppExe).ProductVersion);
        Assert.Equal(InstallAction.Repair, Program.DetectInstall().RecommendedAction);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void Uninstall_removes_app_and_registration_and_the_data_only_when_asked(bool removeData)
    {
        InstallEngine.Install(Program.DefaultInstallPath, createDesktopShortcut: false);
        var books = Path.Combine(Program.DataPath, "workspace.json");
        Directory.CreateDirectory(Program.DataPath);
        File.WriteAllText(books, "{}");

        InstallEngine.Uninstall(Program.DefaultInstallPath, removeData);

        Assert.False(File.Exists(AppExe));
        Assert.Null(Registry.CurrentUser.OpenSubKey(Program.UninstallKeyPath));
        // The data file must outlive the uninstall exactly when removeData is false.
        Assert.Equal(!removeData, File.Exists(books));
        Assert.Equal(InstallAction.Install, Program.DetectInstall().RecommendedAction);
    }
}
