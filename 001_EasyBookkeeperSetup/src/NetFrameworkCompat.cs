using System.Collections.ObjectModel;
using System.Diagnostics;

/// <summary>
/// The newer .NET members the setup calls, supplied for net48 so the calling lines stay as written.
/// </summary>
internal static class NetFrameworkCompat
{
    extension(Path)
    {
        public static string TrimEndingDirectorySeparator(string path) =>
            path.Length > 1 && path[^1] is '\\' or '/' && path != Path.GetPathRoot(path) ? path[..^1] : path;

        // Plain segment matching rather than Uri, which would escape the space in "Easy Bookkeeper".
        public static string GetRelativePath(string relativeTo, string path)
        {
            var separator = Path.DirectorySeparatorChar;
            var comparison = separator == '\\' ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
            var from = Path.GetFullPath(relativeTo).TrimEnd(separator).Split(separator);
            var to = Path.GetFullPath(path).TrimEnd(separator).Split(separator);
            var common = 0;
            while (common < from.Length && common < to.Length && string.Equals(from[common], to[common], comparison))
            {
                common++;
            }
            var relative = string.Join(separator.ToString(), Enumerable.Repeat("..", from.Length - common).Concat(to.Skip(common)));
            return relative.Length == 0 ? "." : relative;
        }
    }

    extension(Environment)
    {
        // Under Mono the running process is mono itself, so the setup exe is named by its own assembly.
        public static string? ProcessPath => typeof(NetFrameworkCompat).Assembly.Location;

        public static int ProcessId => Process.GetCurrentProcess().Id;
    }

    extension(Application)
    {
        // net48 takes its DPI awareness from the manifest, so the mode is reported as not applied.
        public static bool SetHighDpiMode(HighDpiMode highDpiMode) => false;
    }

    extension(ProcessStartInfo info)
    {
        public Collection<string> ArgumentList => new ArgumentAppender(info);
    }

    extension(string text)
    {
        public int IndexOf(char value, StringComparison comparisonType) => text.IndexOf(value.ToString(), comparisonType);

        public string[] Split(char separator, StringSplitOptions options) => text.Split([separator], options);
    }

    /// <summary>
    /// Each added argument is quoted as needed and appended to Arguments, which is all net48 passes on.
    /// </summary>
    private sealed class ArgumentAppender(ProcessStartInfo info) : Collection<string>
    {
        protected override void InsertItem(int index, string item)
        {
            base.InsertItem(index, item);
            var quoted = item.Length > 0 && item.IndexOfAny([' ', '\t', '"']) < 0 ? item : $"\"{item.Replace("\"", "\\\"")}\"";
            info.Arguments = info.Arguments.Length == 0 ? quoted : $"{info.Arguments} {quoted}";
        }
    }
}

namespace System.Windows.Forms
{
    internal enum HighDpiMode
    {
        DpiUnaware,
        SystemAware,
        PerMonitor,
        PerMonitorV2,
        DpiUnawareGdiScaled,
    }
}
