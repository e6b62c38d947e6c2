using System.Windows;

namespace BookkeepingApp;

public partial class MainWindow
{
    /// <summary>
    /// The app has no App.xaml, so its start is here: one Application running this window, which
    /// also ends the process when the window closes.
    /// </summary>
    [STAThread]
    public static void Main() => new Application().Run(new MainWindow());
}
