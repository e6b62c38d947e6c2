using System.IO;
using System.Reflection;

namespace BookkeepingApp.Services;

/// <summary>
/// Everything the app stores lives under Documents > Easy Bookkeeper, the folder the setup shows
/// and offers to remove, so an uninstall that keeps data keeps all of it.
/// </summary>
public static class AppPaths
{
    public static string DataDirectory { get; } =
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Easy Bookkeeper");

    public static string AttachmentsDirectory => Path.Combine(DataDirectory, "Attachments");

    public static string LogosDirectory => Path.Combine(DataDirectory, "Logos");

    public static string AdCacheDirectory => Path.Combine(DataDirectory, "Ad Cache");
}

public static class AppIdentity
{
    // Computed as the setup computes its own Program.Version, so both show the same number.
    public static string Version =>
        Assembly.GetExecutingAssembly().GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion.Split('+')[0] ?? "0.0.0";
}
