using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace BookkeepingApp;

public partial class MainWindow
{
    /// <summary>
    /// Glyphs of the Segoe MDL2 Assets font, which every supported Windows has, for the icon tokens
    /// ApplyLanguage passes to IconLabel and for the ad card's arrows. A token missing here shows
    /// its text without an icon.
    /// </summary>
    private static readonly Dictionary<string, string> IconGlyphs = new()
    {
        ["+"] = "\uE710",
        ["-"] = "\uE738",
        ["*"] = "\uE72E",
        ["dashboard"] = "\uE80F",
        ["transactions"] = "\uE8AB",
        ["payables"] = "\uE825",
        ["invoice"] = "\uE8A5",
        ["report"] = "\uE9D2",
        ["settings"] = "\uE713",
        ["help"] = "\uE897",
        ["edit"] = "\uE70F",
        ["print"] = "\uE749",
        ["receipt"] = "\uE8C7",
        ["export"] = "\uE898",
        ["import"] = "\uE8B5",
        ["check"] = "\uE73E",
        ["save"] = "\uE74E",
        ["scanner"] = "\uE8FE",
        ["folder"] = "\uE8B7",
        ["backup"] = "\uE8F7",
        ["restore"] = "\uE72C",
        ["external"] = "\uE8A7",
        ["previous"] = "\uE892",
        ["next"] = "\uE893"
    };

    private static readonly FontFamily IconFont = new("Segoe MDL2 Assets");

    private void ShowDashboard(object sender, RoutedEventArgs e) => ShowPage(DashboardView, "Dashboard");

    private void ShowTransactions(object sender, RoutedEventArgs e) => ShowPage(TransactionsView, "Transactions");

    private void ShowAccountsPayable(object sender, RoutedEventArgs e) => ShowPage(AccountsPayableView, "AccountsPayableEntries");

    private void ShowInvoices(object sender, RoutedEventArgs e) => ShowPage(InvoicesView, "Invoices");

    private void ShowReports(object sender, RoutedEventArgs e) => ShowPage(ReportsView, "Reports");

    private void ShowSettings(object sender, RoutedEventArgs e) => ShowPage(SettingsView, "Settings");

    private void ShowAbout(object sender, RoutedEventArgs e) => ShowPage(AboutView, "About");

    private void ShowHelpCenter(object sender, RoutedEventArgs e) => ShowPage(HelpView, "HelpCenter");

    private void ShowPolicies(object sender, RoutedEventArgs e) => ShowPage(PoliciesView, "Policies");

    /// <summary>
    /// Each page's title key is also its navigation label, and its subtitle key is the title key
    /// with "Subtitle" appended; ApplyLanguage reads both keys back when the language changes.
    /// </summary>
    private void ShowPage(FrameworkElement view, string titleKey)
    {
        foreach (var page in PageViews())
        {
            page.Visibility = page == view ? Visibility.Visible : Visibility.Collapsed;
        }

        _currentTitleKey = titleKey;
        _currentSubtitleKey = titleKey + "Subtitle";
        PageTitle.Text = _localization.T(_currentTitleKey);
        PageSubtitle.Text = _localization.T(_currentSubtitleKey);
        PageScrollViewer.ScrollToTop();
        SetActiveNavigationButton(_currentTitleKey);
    }

    private FrameworkElement[] PageViews() =>
    [
        DashboardView, TransactionsView, AccountsPayableView, InvoicesView, ReportsView,
        SettingsView, AboutView, HelpView, PoliciesView
    ];

    /// <summary>
    /// The three help pages have no button of their own, so they mark the help button that opens
    /// them; an unknown key marks the dashboard.
    /// </summary>
    private void SetActiveNavigationButton(string titleKey)
    {
        Button active = titleKey switch
        {
            "Transactions" => TransactionsButton,
            "AccountsPayableEntries" => AccountsPayableButton,
            "Invoices" => InvoicesButton,
            "Reports" => ReportsButton,
            "Settings" => SettingsButton,
            "About" or "HelpCenter" or "Policies" => HelpButton,
            _ => DashboardButton
        };
        foreach (var button in new[] { DashboardButton, TransactionsButton, AccountsPayableButton, InvoicesButton, ReportsButton, SettingsButton, HelpButton })
        {
            button.FontWeight = button == active ? FontWeights.Bold : FontWeights.Normal;
        }
    }

    private void ShowHelpMenu(object sender, RoutedEventArgs e)
    {
        HelpButton.ContextMenu.PlacementTarget = HelpButton;
        HelpButton.ContextMenu.Placement = PlacementMode.Bottom;
        HelpButton.ContextMenu.IsOpen = true;
    }

    private void OpenTermsPolicy(object sender, RoutedEventArgs e) => OpenWebAddress(TermsPolicyUrl);

    private void OpenPrivacyPolicy(object sender, RoutedEventArgs e) => OpenWebAddress(PrivacyPolicyUrl);

    private void OpenAdDisclosurePolicy(object sender, RoutedEventArgs e) => OpenWebAddress(AdDisclosurePolicyUrl);

    private void OpenLegalCenter(object sender, RoutedEventArgs e) => OpenWebAddress(LegalCenterUrl);

    /// <summary>
    /// The shell hands the address to the default browser.
    /// </summary>
    private static void OpenWebAddress(string address) =>
        Process.Start(new ProcessStartInfo(address) { UseShellExecute = true });

    /// <summary>
    /// Only the key is translated; the icon token picks a glyph. A new panel is built on every
    /// call because one element can be the content of only one button.
    /// </summary>
    private StackPanel IconLabel(string icon, string key) => new()
    {
        Orientation = Orientation.Horizontal,
        Children =
        {
            new TextBlock { Text = IconGlyphs.GetValueOrDefault(icon, ""), FontFamily = IconFont, Margin = new Thickness(0, 0, 6, 0), VerticalAlignment = VerticalAlignment.Center },
            new TextBlock { Text = _localization.T(key), VerticalAlignment = VerticalAlignment.Center }
        }
    };
}
