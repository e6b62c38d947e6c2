/// <summary>
/// Applies Windows Forms visual styles, GDI text rendering and system-aware DPI scaling; Main runs
/// it before any wizard form exists.
/// </summary>
internal static class ApplicationConfiguration {
    public static void Initialize() {
        System.Windows.Forms.Application.EnableVisualStyles();
        System.Windows.Forms.Application.SetCompatibleTextRenderingDefault(false);
        System.Windows.Forms.Application.SetHighDpiMode(System.Windows.Forms.HighDpiMode.SystemAware);
    }
}
