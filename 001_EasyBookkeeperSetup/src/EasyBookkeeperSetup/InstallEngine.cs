/*
 * Installs, repairs and removes the app for the current user only, writing to HKCU and per-user
 * shell folders. Install closes any running app, unpacks the embedded zip into a temp folder,
 * checks its version against setup's own, copies it over the install folder and deletes leftovers
 * from earlier builds. It then copies this setup executable beside the app, creates shortcuts and
 * writes the uninstall entry that points back to that copy. Uninstall undoes these steps, deletes
 * what it can at once and leaves a script that removes the install folder after this process
 * exits.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.IO.Compression;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace EasyBookkeeperSetup;

internal static class InstallEngine
{
    /// <summary>
    /// The order matters: the path check runs before anything is touched, the app is closed so its
    /// files are not locked, and the registry entry comes last so its size includes the setup copy
    /// and its commands point at a file that exists.
    /// </summary>
    public static void Install(string installPath, bool createDesktopShortcut)
    {
        EnsureSafeInstallPath(installPath);
        CloseRunningApp();
        Directory.CreateDirectory(installPath);
        ExtractPayload(installPath);

        var setupCopy = Path.Combine(installPath, "EasyBookkeeperSetup.exe");

        // Skip the copy when this process is already running from the install
        // location, e.g. when the user launches the relocated setup copy
        // themselves to fix an installation. Copying onto a running
        // executable would otherwise fail with a file-in-use error.
        if (!string.Equals(Environment.ProcessPath, setupCopy, StringComparison.OrdinalIgnoreCase))
        {
            File.Copy(Environment.ProcessPath!, setupCopy, overwrite: true);
        }

        CreateShortcuts(installPath, createDesktopShortcut);
        RegisterUninstall(installPath, setupCopy);
    }

    public static void Uninstall(string installPath, bool removeData)
    {
        EnsureSafeInstallPath(installPath);
        CloseRunningApp();
        DeleteShortcuts();
        // Passing false means a second uninstall, or one with no registry entry, does not throw.
        Registry.CurrentUser.DeleteSubKeyTree(Program.UninstallKeyPath, throwOnMissingSubKey: false);

        if (Directory.Exists(installPath))
        {
            // Files held open, such as this setup copy when started from the install folder,
            // survive this pass, so the folder itself is removed by the script once this process
            // has exited.
            TryDeleteDirectoryLaterAware(installPath);
            ScheduleDirectoryRemovalAfterExit(installPath);
        }

        // Unlike the install folder, the data folder is deleted in one call, so any locked file
        // makes Uninstall throw here.
        if (removeData && Directory.Exists(Program.DataPath))
        {
            Directory.Delete(Program.DataPath, recursive: true);
        }
    }

    /// <summary>
    /// Asks each process with this name to close its main window so it can finish saving, waits up
    /// to 30 seconds, and throws rather than killing it. A process without a main window cannot be
    /// asked, so it reaches the timeout.
    /// </summary>
    private static void CloseRunningApp()
    {
        foreach (var process in Process.GetProcessesByName("EasyBookkeeper"))
        {
            using (process)
            {
                try
                {
                    process.CloseMainWindow();
                    if (!process.WaitForExit(30_000))
                    {
                        throw new InvalidOperationException("Easy Bookkeeper is still completing its encrypted save and backup. Close the app normally, wait for it to finish, and run setup again.");
                    }
                }
                catch (InvalidOperationException) { throw; }
                catch (Exception ex) when (ex is System.ComponentModel.Win32Exception or NotSupportedException)
                {
                    throw new InvalidOperationException("Setup could not close Easy Bookkeeper safely. Close the app manually and run setup again.", ex);
                }
            }
        }
    }

    /// <summary>
    /// The resource is written to a uniquely named temp zip and unpacked beside it, so the version
    /// check runs before the install folder is changed, and parallel runs do not collide.
    /// </summary>
    private static void ExtractPayload(string installPath)
    {
        using var payloadStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("payload.zip")
            ?? throw new InvalidOperationException("Installer payload is missing.");

        var zipPath = Path.Combine(Path.GetTempPath(), $"EasyBookkeeperPayload-{Guid.NewGuid():N}.zip");
        var extractDir = Path.Combine(Path.GetTempPath(), $"EasyBookkeeperPayload-{Guid.NewGuid():N}");

        try
        {
            using (var file = File.Create(zipPath))
            {
                payloadStream.CopyTo(file);
            }

            Directory.CreateDirectory(extractDir);
            ZipFile.ExtractToDirectory(zipPath, extractDir);

            var payloadApp = Path.Combine(extractDir, "EasyBookkeeper.exe");
            if (!File.Exists(payloadApp))
            {
                throw new InvalidOperationException("The installer payload is incomplete: EasyBookkeeper.exe is missing.");
            }

            // Build metadata after '+' is dropped before comparing, for example "1.4.0+abc123"
            // becomes "1.4.0". Any comparison result other than 0, including an unreadable
            // version, aborts the install.
            var payloadVersion = FileVersionInfo.GetVersionInfo(payloadApp)
                .ProductVersion?.Split('+')[0];
            if (Program.CompareAppVersions(payloadVersion, Program.Version) != 0)
            {
                throw new InvalidOperationException(
                    $"The installer payload version ({payloadVersion ?? "unknown"}) does not match setup version {Program.Version}.");
            }

            // Relative paths are compared without case, as Windows paths are. The setup name is
            // added up front because the setup copy is written only after this method returns and
            // must not be swept away as obsolete.
            var expectedFiles = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
            {
                "EasyBookkeeperSetup.exe"
            };

            foreach (var source in Directory.GetFiles(extractDir, "*", SearchOption.AllDirectories))
            {
                var relative = Path.GetRelativePath(extractDir, source);
                expectedFiles.Add(relative);
                var destination = Path.Combine(installPath, relative);
                Directory.CreateDirectory(Path.GetDirectoryName(destination)!);
                // Overwriting lets repair and update replace files already in place.
                File.Copy(source, destination, overwrite: true);
            }

            // This runs only after every copy succeeded, so a file from an older build that the
            // payload no longer has, such as a dropped DLL, is removed.
            RemoveObsoleteInstalledFiles(installPath, expectedFiles);
        }
        finally
        {
            // Temp cleanup ignores IO and access errors so it cannot hide the exception that ended
            // the try block.
            TryDeleteFile(zipPath);
            if (Directory.Exists(extractDir))
            {
                try { Directory.Delete(extractDir, true); }
                catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { }
            }
        }
    }

    /// <summary>
    /// File deletion is best effort, so a locked obsolete file simply stays. Directories are
    /// visited longest path first, so a child like "lib\x64" is removed before "lib", which lets a
    /// parent that just became empty go too.
    /// </summary>
    private static void RemoveObsoleteInstalledFiles(string installPath, HashSet<string> expectedFiles)
    {
        foreach (var path in Directory.GetFiles(installPath, "*", SearchOption.AllDirectories))
        {
            var relative = Path.GetRelativePath(installPath, path);
            if (!expectedFiles.Contains(relative))
            {
                TryDeleteFile(path);
            }
        }

        foreach (var dir in Directory.GetDirectories(installPath, "*", SearchOption.AllDirectories)
                     .OrderByDescending(path => path.Length))
        {
            if (Directory.Exists(dir) && Directory.GetFileSystemEntries(dir).Length == 0)
            {
                Directory.Delete(dir);
            }
        }
    }

    /// <summary>
    /// Fills the per-user Add/Remove Programs entry. UninstallString adds /uninstall to the quoted
    /// setup copy, while ModifyPath starts it with no arguments. QuietUninstallString is removed so
    /// an earlier value cannot linger.
    /// </summary>
    private static void RegisterUninstall(string installPath, string setupCopy)
    {
        using var key = Registry.CurrentUser.CreateSubKey(Program.UninstallKeyPath);
        key.SetValue("DisplayName", "Easy Bookkeeper");
        key.SetValue("DisplayVersion", Program.Version);
        key.SetValue("Publisher", Program.Publisher);
        key.SetValue("InstallLocation", installPath);
        key.SetValue("DisplayIcon", Path.Combine(installPath, "EasyBookkeeper.exe"));
        key.SetValue("UninstallString", $"\"{setupCopy}\" /uninstall");
        key.DeleteValue("QuietUninstallString", throwOnMissingValue: false);
        key.SetValue("ModifyPath", $"\"{setupCopy}\"");
        key.SetValue("URLInfoAbout", "https://www.publisher.example/apps/");
        key.SetValue("URLUpdateInfo", "https://www.publisher.example/apps/");
        key.SetValue("InstallDate", DateTime.Today.ToString("yyyyMMdd"));

        // EstimatedSize is kilobytes stored as a DWORD: 52,428,800 bytes becomes 51,200, and the
        // clamp keeps huge totals within Int32 range.
        var size = Directory.GetFiles(installPath, "*", SearchOption.AllDirectories)
            .Sum(path => new FileInfo(path).Length);
        key.SetValue("EstimatedSize", Math.Min(size / 1024, int.MaxValue), RegistryValueKind.DWord);
        // Zero lets the control panel offer Modify and Repair.
        key.SetValue("NoModify", 0, RegistryValueKind.DWord);
        key.SetValue("NoRepair", 0, RegistryValueKind.DWord);
    }

    /// <summary>
    /// Shortcuts go in a Start Menu folder named after the publisher. The uninstall shortcut
    /// targets the setup copy with /uninstall.
    /// </summary>
    private static void CreateShortcuts(string installPath, bool createDesktopShortcut)
    {
        var appPath = Path.Combine(installPath, "EasyBookkeeper.exe");
        var startMenu = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.StartMenu), "Programs", Program.Publisher);
        Directory.CreateDirectory(startMenu);
        CreateShortcut(Path.Combine(startMenu, "Easy Bookkeeper.lnk"), appPath, installPath);
        CreateShortcut(Path.Combine(startMenu, "Uninstall Easy Bookkeeper.lnk"), Path.Combine(installPath, "EasyBookkeeperSetup.exe"), installPath, "/uninstall");

        if (createDesktopShortcut)
        {
            CreateShortcut(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), "Easy Bookkeeper.lnk"), appPath, installPath);
        }
    }

    /// <summary>
    /// The desktop shortcut is deleted whether or not it was chosen at install. The publisher
    /// folder is removed only when empty, so other entries in it survive.
    /// </summary>
    private static void DeleteShortcuts()
    {
        var startMenu = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.StartMenu), "Programs", Program.Publisher);
        DeleteFile(Path.Combine(startMenu, "Easy Bookkeeper.lnk"));
        DeleteFile(Path.Combine(startMenu, "Uninstall Easy Bookkeeper.lnk"));
        DeleteFile(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), "Easy Bookkeeper.lnk"));
        if (Directory.Exists(startMenu) && Directory.GetFileSystemEntries(startMenu).Length == 0)
            Directory.Delete(startMenu);
    }

    /// <summary>
    /// Uses late-bound COM through dynamic. Both objects are released in finally, and shortcut
    /// stays null if CreateShortcut threw, which ReleaseComObject ignores. Setting IconLocation to
    /// the target reuses the executable's own icon.
    /// </summary>
    private static void CreateShortcut(string shortcutPath, string targetPath, string workingDirectory, string arguments = "")
    {
        // Without Windows Script Host no shortcuts are created, and installation still carries on.
        // Mono has none either, and throws where Windows returns null.
        Type? shellType = null;
        try { shellType = Type.GetTypeFromProgID("WScript.Shell"); }
        catch (NotImplementedException) { }
        if (shellType is null)
        {
            return;
        }

        dynamic shell = Activator.CreateInstance(shellType)!;
        dynamic? shortcut = null;
        try
        {
            shortcut = shell.CreateShortcut(shortcutPath);
            shortcut.TargetPath = targetPath;
            shortcut.Arguments = arguments;
            shortcut.WorkingDirectory = workingDirectory;
            shortcut.IconLocation = targetPath;
            shortcut.Save();
        }
        finally
        {
            ReleaseComObject(shortcut);
            ReleaseComObject(shell);
        }
    }

    /// <summary>
    /// Tries a recursive delete first, then on any failure deletes files one at a time, skipping
    /// locked ones. Directories are left for the exit script.
    /// </summary>
    private static void TryDeleteDirectoryLaterAware(string path)
    {
        try
        {
            Directory.Delete(path, true);
        }
        catch
        {
            foreach (var file in Directory.GetFiles(path, "*", SearchOption.AllDirectories))
            {
                try
                {
                    File.Delete(file);
                }
                catch
                {
                }
            }
        }
    }

    /// <summary>
    /// The script polls tasklist for this PID once a second. findstr requires the PID between
    /// spaces, so only a real task row matches, not a message line. Once the process is gone it
    /// removes the folder and deletes itself through %~f0.
    /// </summary>
    internal static void ScheduleDirectoryRemovalAfterExit(string path)
    {
        var cleanupPath = Path.Combine(Path.GetTempPath(), $"EasyBookkeeper-Uninstall-{Guid.NewGuid():N}.cmd");
        var currentProcessId = Environment.ProcessId;
        // With $$ the {{...}} pairs are interpolation holes. The path is placed inside quotes so
        // spaces survive.
        File.WriteAllText(cleanupPath, $$"""
            @echo off
            :wait
            tasklist /FI "PID eq {{currentProcessId}}" /NH 2>nul | findstr /R /C:"[ ]{{currentProcessId}}[ ]" >nul
            if not errorlevel 1 (
              timeout /t 1 /nobreak >nul
              goto wait
            )
            rmdir /s /q "{{path}}"
            del "%~f0"
            """);
        // Falls back to cmd.exe in the system folder when ComSpec is unset. /d skips AutoRun
        // commands and /c exits after the script. ArgumentList quotes the script path.
        var info = new ProcessStartInfo(Environment.GetEnvironmentVariable("ComSpec") ?? Path.Combine(Environment.SystemDirectory, "cmd.exe"))
        {
            UseShellExecute = false,
            CreateNoWindow = true,
            WindowStyle = ProcessWindowStyle.Hidden,
        };
        info.ArgumentList.Add("/d");
        info.ArgumentList.Add("/c");
        info.ArgumentList.Add(cleanupPath);
        // Dispose only frees the handle; the script keeps running after setup exits.
        Process.Start(info)?.Dispose();
    }

    /// <summary>
    /// Install and Uninstall both call this first, since both copy and delete recursively under the
    /// path.
    /// </summary>
    private static void EnsureSafeInstallPath(string path)
    {
        if (!Program.IsSafeInstallPath(path))
        {
            throw new InvalidOperationException("Setup refused an unexpected install location to protect user files.");
        }
    }

    /// <summary>
    /// FinalReleaseComObject drops every runtime reference at once; null and non-COM values are
    /// skipped.
    /// </summary>
    private static void ReleaseComObject(object? value)
    {
        if (value is not null && Marshal.IsComObject(value))
        {
            Marshal.FinalReleaseComObject(value);
        }
    }

    /// <summary>
    /// Swallows only IO and access errors, so other failures still surface.
    /// </summary>
    private static void TryDeleteFile(string path)
    {
        try
        {
            if (File.Exists(path))
                File.Delete(path);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { }
    }

    /// <summary>
    /// Swallows every exception, so removing shortcuts never stops an uninstall.
    /// </summary>
    private static void DeleteFile(string path)
    {
        try
        {
            if (File.Exists(path))
                File.Delete(path);
        }
        catch
        {
        }
    }
}
