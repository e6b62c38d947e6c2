/*
 * Runs the main window's lifecycle and fills its controls from the active company. The constructor
 * wires the timers and window events. OnLoaded loads the workspace, may require an unlock, binds
 * the UI, then starts ad loading and the backup reminder. OnClosing cancels the first close
 * request, waits for the pending load and ad tasks, saves and backs up, then releases resources
 * and closes again. BindData and the selector helpers rebuild each list while keeping the user's
 * current choice where it still exists.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using BookkeepingApp.Localization;
using BookkeepingApp.Models;
using BookkeepingApp.Services;

namespace BookkeepingApp;

public partial class MainWindow
{
    private readonly LocalizationService _localization = new("en");
    private readonly BookkeepingDataStore _dataStore = new();
    private readonly AdContentService _adContentService = new();
    /// <summary>
    /// Each gate is created with one slot, so at most one holder passes at a time.
    /// </summary>
    private readonly SemaphoreSlim _saveGate = new(1, 1);
    private readonly SemaphoreSlim _refreshGate = new(1, 1);
    /// <summary>
    /// Cancelled when close preparation starts and disposed in ReleaseResources, so it must not be
    /// read after the window has released its resources.
    /// </summary>
    private readonly CancellationTokenSource _lifetimeCancellation = new();
    private readonly List<(DependencyPropertyDescriptor, DataGridColumn, EventHandler)> _columnWidthHandlers = [];
    /// <summary>
    /// Web defaults use camelCase property names and case-insensitive reading; WriteIndented adds
    /// line breaks and indentation to the output.
    /// </summary>
    private readonly JsonSerializerOptions _jsonOptions = new(JsonSerializerDefaults.Web) { WriteIndented = true };
    /// <summary>
    /// Holds the sample workspace until OnLoaded replaces it with the stored books or with a fresh
    /// sample after a failed load.
    /// </summary>
    private BookkeepingWorkspace _workspace = BookkeepingWorkspace.CreateSample();
    private IReadOnlyList<AdItem> _ads = Array.Empty<AdItem>();
    /// <summary>
    /// Localization keys, not display text, so the heading can be translated again when the
    /// language changes.
    /// </summary>
    private string _currentTitleKey = "Dashboard";
    private string _currentSubtitleKey = "DashboardSubtitle";

    /// <summary>
    /// Get-only and initialized once, so bindings always see the same collection instance and only
    /// its contents change.
    /// </summary>
    public ObservableCollection<string> CustomerChoices { get; } = [];
    public ObservableCollection<string> CategoryChoices { get; } = [];
    public ObservableCollection<Choice<InvoiceStatus>> InvoiceStatusChoices { get; } = [];
    public ObservableCollection<Choice<InvoiceLineType>> InvoiceLineTypeChoices { get; } = [];
    public ObservableCollection<CategoryType> CategoryTypeChoices { get; } = [];

    public MainWindow()
    {
        InitializeComponent();
        // Delays a save until 500 ms pass without another request, turns the ad slide every 6.5
        // seconds, and refreshes the ads every 30 minutes.
        _saveDebounceTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(500) };
        _saveDebounceTimer.Tick += SaveDebounceTimerTick;
        _adSlideTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(6500) };
        _adSlideTimer.Tick += AdSlideTimerTick;
        _adRefreshTimer = new DispatcherTimer { Interval = TimeSpan.FromMinutes(30) };
        _adRefreshTimer.Tick += AdRefreshTimerTick;
        Loaded += OnLoaded;
        Closing += OnClosing;
        StateChanged += WindowStateChanged;
        // Attached here because the grids exist once InitializeComponent has run; ReleaseResources
        // detaches it again.
        AttachPageMouseWheelForwarding();
    }

    private async void OnLoaded(object sender, RoutedEventArgs e)
    {
        // The task is kept in a field so OnClosing can await this same load when the window closes
        // before it finishes.
        _workspaceLoadTask = _dataStore.LoadAsync();
        BookkeepingWorkspace workspace;
        try
        {
            workspace = await _workspaceLoadTask;
        }
        catch (Exception exception)
        {
            Trace.WriteLine($"Database load failed after retrying: {exception}");
            MessageBox.Show(
                _localization.T("DatabaseLoadFailed"),
                Title,
                MessageBoxButton.OK,
                MessageBoxImage.Warning);
            // After a failed load the window carries on with sample books instead of staying
            // empty.
            workspace = BookkeepingWorkspace.CreateSample();
        }

        _workspace = workspace;
        // Locked books are not shown before the unlock, which speaks the active company's
        // language; refusing it closes without a save, so nothing is written over the books.
        ApplyActiveCompanyLanguageContext();
        if (_workspace.Security.RequirePassword && _workspace.Security.HasPassword && !ShowUnlockDialog())
        {
            // Setting _canClose first sends the Close call through OnClosing's fast path, which
            // only releases resources, so no save runs.
            _canClose = true;
            Close();
            return;
        }

        // RefreshActiveCompanyUi binds the books and fills every label in their language.
        RefreshActiveCompanyUi();
        // Attached after the first bind, so the column width handlers see the columns that binding
        // created.
        AttachColumnWidthPersistence();
        // The offers load while the reminder is open; the task is stored first so a close in the
        // meantime waits for it.
        _adRefreshTimer.Start();
        _adRefreshTask = LoadAdContentAsync(adoptIfIncomplete: true);
        await ShowMonthlyBackupReminderIfDueAsync();
        await _adRefreshTask;
    }

    /// <summary>
    /// The first request is always cancelled and the real close happens in the finally block.
    /// ReleaseResources detaches this handler before that second Close, so the second Close is not
    /// cancelled again.
    /// </summary>
    private async void OnClosing(object? sender, CancelEventArgs e)
    {
        if (_canClose)
        {
            ReleaseResources();
            return;
        }

        e.Cancel = true;
        // Further close requests made while preparation runs are cancelled and otherwise ignored.
        if (_isClosePreparationRunning)
        {
            // Keep the window open while the database/backup queues finish.
            return;
        }

        _isClosePreparationRunning = true;
        _saveDebounceTimer.Stop();
        _adSlideTimer.Stop();
        _adRefreshTimer.Stop();
        // Cancelling the lifetime token stops work that observes it. The first catch below
        // swallows only cancellations raised while this token is cancelled.
        _lifetimeCancellation.Cancel();
        try
        {
            // If the load succeeded, awaiting it again returns the same workspace. If it faulted
            // with no pending save, the rethrow lands in the general catch and no save or backup
            // runs. If it faulted with a pending save, the await is skipped and the edited
            // fallback books are saved.
            if (_workspaceLoadTask is not null && !(_workspaceLoadTask.IsFaulted && _hasPendingWorkspaceSave))
            {
                // A load still running at close time must finish before the final save, otherwise
                // the sample or blank workspace would be written over the stored books. A failed
                // load rethrows here and skips the save, leaving the stored books as the load
                // message promises, unless a change made in the blank books is still unsaved.
                _workspace = await _workspaceLoadTask;
            }
            if (_adRefreshTask is not null)
            {
                await _adRefreshTask;
            }

            _hasPendingWorkspaceSave = false;
            // Force one final save before releasing resources.
            await SaveWorkspaceAsync();
            // The automatic backup is taken from the same workspace that was just saved.
            await _dataStore.CreateAutomaticBackupAsync(_workspace);
        }
        catch (OperationCanceledException) when (_lifetimeCancellation.IsCancellationRequested)
        {
        }
        catch (Exception exception)
        {
            Trace.WriteLine($"Shutdown save or automatic backup failed: {exception}");
        }
        finally
        {
            // Runs after success, cancellation or failure alike, so the window always closes once
            // preparation ends.
            ReleaseResources();
            _canClose = true;
            Close();
        }
    }

    /// <summary>
    /// Can be reached from both close paths; the _resourcesReleased flag makes any second call
    /// return at once.
    /// </summary>
    private void ReleaseResources()
    {
        if (_resourcesReleased)
        {
            return;
        }

        _resourcesReleased = true;
        Loaded -= OnLoaded;
        Closing -= OnClosing;
        StateChanged -= WindowStateChanged;
        _saveDebounceTimer.Stop();
        _adSlideTimer.Stop();
        _adRefreshTimer.Stop();
        _saveDebounceTimer.Tick -= SaveDebounceTimerTick;
        _adSlideTimer.Tick -= AdSlideTimerTick;
        _adRefreshTimer.Tick -= AdRefreshTimerTick;
        DetachPageMouseWheelForwarding();
        DetachRowSubscriptions();
        DetachColumnWidthPersistence();
        // Passing null as the animation removes the running opacity animation from the ad card.
        AdCardContent.BeginAnimation(OpacityProperty, null);
        AdRasterImage.Source = null;
        // A blank document makes the browser control release the ad image
        // during shutdown.
        try
        {
            AdImageBrowser.Navigate("about:blank");
        }
        catch (Exception exception) when (exception is InvalidOperationException or System.Runtime.InteropServices.COMException)
        {
            Trace.WriteLine("Ad browser cleanup failed: " + exception.Message);
        }

        // Disposed last, after every handler and timer that could still use these objects has been
        // removed.
        _adContentService.Dispose();
        _lifetimeCancellation.Dispose();
    }

    private void AttachPageMouseWheelForwarding()
    {
        // The same twelve grids are listed in DetachPageMouseWheelForwarding; a grid added to one
        // list must be added to the other.
        foreach (DataGrid grid in new[]
                 {
                     RecentTransactionsGrid, TransactionsGrid, TransactionAttachmentsGrid, CategoriesGrid,
                     FixedAssetsGrid, FixedAssetAttachmentsGrid, ReconciliationGrid, ReconciliationHistoryGrid,
                     AccountsPayableGrid, PayableAttachmentsGrid, InvoicesGrid, InvoiceAttachmentsGrid
                 })
        {
            // Removing before adding means a repeated call never leaves the handler attached
            // twice. Removing a handler that is not attached does nothing.
            grid.PreviewMouseWheel -= ForwardGridMouseWheelToPageScroll;
            grid.PreviewMouseWheel += ForwardGridMouseWheelToPageScroll;
        }
    }

    private void DetachPageMouseWheelForwarding()
    {
        foreach (DataGrid grid in new[]
                 {
                     RecentTransactionsGrid, TransactionsGrid, TransactionAttachmentsGrid, CategoriesGrid,
                     FixedAssetsGrid, FixedAssetAttachmentsGrid, ReconciliationGrid, ReconciliationHistoryGrid,
                     AccountsPayableGrid, PayableAttachmentsGrid, InvoicesGrid, InvoiceAttachmentsGrid
                 })
        {
            grid.PreviewMouseWheel -= ForwardGridMouseWheelToPageScroll;
        }
    }

    /// <summary>
    /// Scrolls the outer page instead of the grid under the pointer. For example, a wheel step up
    /// with Delta 120 lowers the page offset by 120. Marking the event handled keeps the grid from
    /// scrolling too.
    /// </summary>
    private void ForwardGridMouseWheelToPageScroll(object sender, MouseWheelEventArgs e)
    {
        // Inside a popup the grid is left to handle the wheel itself.
        if (IsInsidePopup(e.OriginalSource as DependencyObject))
        {
            return;
        }

        PageScrollViewer.ScrollToVerticalOffset(PageScrollViewer.VerticalOffset - e.Delta);
        e.Handled = true;
    }

    /// <summary>
    /// Walks up the visual parents from the source and returns true as soon as one of them is a
    /// Popup. It returns false when the source is null or the root is reached.
    /// </summary>
    private static bool IsInsidePopup(DependencyObject? source)
    {
        while (source is not null)
        {
            if (source is System.Windows.Controls.Primitives.Popup)
            {
                return true;
            }
            source = VisualTreeHelper.GetParent(source);
        }
        return false;
    }

    /// <summary>
    /// Fills every control from ActiveCompany with _isBinding set, and clears that flag when it
    /// finishes.
    /// </summary>
    private void BindData()
    {
        _isBinding = true;
        _workspace.Normalize();

        // Clearing ItemsSource first makes the selector rebuild its items even when the same
        // Companies list is assigned again.
        CompanySelector.ItemsSource = null;
        CompanySelector.ItemsSource = _workspace.Companies;
        CompanySelector.SelectedItem = ActiveCompany;
        CompanyText.Text = ActiveCompany.Profile.BusinessName;
        BusinessNameBox.Text = ActiveCompany.Profile.BusinessName;
        BusinessAddressBox.Text = ActiveCompany.Profile.Address;
        BusinessTaxIdBox.Text = ActiveCompany.Profile.TaxId;
        BusinessPhoneBox.Text = ActiveCompany.Profile.Phone;
        BusinessEmailBox.Text = ActiveCompany.Profile.Email;
        BusinessWebsiteBox.Text = ActiveCompany.Profile.Website;
        UpdateCompanyLogoStatus();
        // The language and culture change before the choices, month names and currency texts below
        // are built, so those come out in the company's language.
        _localization.ChangeLanguage(ActiveCompany.Profile.Language);
        ApplyCulture();
        SelectLanguage(ActiveCompany.Profile.Language);
        // SaveCompanySettings writes the selector's currency back, so it must show this company's.
        CurrencySelector.SelectedItem = CurrencySelector.Items.OfType<ComboBoxItem>()
            .FirstOrDefault(item => string.Equals(item.Content as string, ActiveCompany.Profile.Currency, StringComparison.OrdinalIgnoreCase));
        RefreshTaxSystemSelector(ActiveCompany.Profile.TaxSystem);
        // Store rates as decimals but show a two-decimal percentage to the user.
        TaxRateBox.Text = $"{ActiveCompany.Profile.DefaultTaxRate:P2}";

        BankReconciliation? latestReconciliation = LatestReconciliation();
        // The reconciliation form starts from the latest reconciliation. Its account is reused, or
        // the localized default when none exists, and its ending balance becomes the new beginning
        // balance. The other amounts start blank.
        ReconcileAccountBox.Text = latestReconciliation?.Account ?? _localization.T("Checking");
        // The ??= keeps a date the user already chose and fills in today only when no date is set.
        StatementDatePicker.SelectedDate ??= DateTime.Today;
        BeginningBalanceBox.Text = latestReconciliation?.EndingBalance.ToString("C", CultureInfo.CurrentCulture) ?? "";
        EndingBalanceBox.Text = "";
        BankFeesBox.Text = "";
        InterestEarnedBox.Text = "";

        RefreshCustomerChoices();
        RefreshCategoryChoices();
        RefreshLocalizedChoices();
        BindInvoiceGroupFilter();
        BindAccountsPayableGroupFilter();
        SyncInvoiceTransactions();
        SubscribeToCurrentRows();
        UpdateTaxLabels();
        BindYearSelectors();
        BindReportTransactionFilter();
        BindFilteredTables();
        ApplySavedColumnWidths();
        UpdateMetrics();
        UpdateReportCards();
        _isBinding = false;
    }

    /// <summary>
    /// Restoring the earlier guard value in the finally block means a call made while another bind
    /// is running leaves that outer bind's guard set. The guard is also put back after a failure.
    /// </summary>
    private void RefreshActiveCompanyUi()
    {
        ApplyActiveCompanyLanguageContext();
        bool wasBinding = _isBinding;
        try
        {
            _isBinding = true;
            BindData();

            // BindData clears the guard when it finishes.
            _isBinding = true;
            // ApplyLanguage runs with the guard set again.
            ApplyLanguage();
        }
        finally
        {
            _isBinding = wasBinding;
        }
    }

    /// <summary>
    /// Normalize runs before ActiveCompany is read, as it does in BindData.
    /// </summary>
    private void ApplyActiveCompanyLanguageContext()
    {
        _workspace.Normalize();
        _localization.ChangeLanguage(ActiveCompany.Profile.Language);
        ApplyCulture();
    }

    private void BindYearSelectors()
    {
        // The current year is always appended, so the list is never empty, which
        // PreserveYearSelection relies on when it falls back to years[0].
        int currentYear = DateTime.Today.Year;
        // Years come from transaction dates and from invoice and bill due dates, with duplicates
        // removed and the latest first. For example, data in years Y-1 and Y-2 with current year Y
        // gives [Y, Y-1, Y-2].
        List<int> dataYears = ActiveCompany.Transactions
            .Select(transaction => transaction.Date.Year)
            .Concat(ActiveCompany.Invoices.Select(invoice => invoice.DueDate.Year))
            .Concat(ActiveCompany.AccountsPayableEntries.Select(bill => bill.DueDate.Year))
            .Append(currentYear)
            .Distinct()
            .OrderDescending()
            .ToList();

        PreserveYearSelection(TransactionsYearSelector, dataYears);
        PreserveYearSelection(InvoicesYearSelector, dataYears);
        PreserveYearSelection(ReportsYearSelector, dataYears);
        PreserveYearSelection(GroupedReportsYearSelector, dataYears);
        PreserveYearSelection(InvoiceReportsYearSelector, dataYears);
        PreserveYearSelection(AccountsPayableReportsYearSelector, dataYears);

        PopulateMonthSelector(TransactionsMonthSelector, includeAllMonths: true);
        PopulateMonthSelector(InvoicesMonthSelector, includeAllMonths: true);
        PopulateMonthSelector(ReportsMonthSelector, includeAllMonths: true);
        PopulateMonthSelector(GroupedReportsMonthSelector, includeAllMonths: true);
        PopulateMonthSelector(InvoiceReportsMonthSelector, includeAllMonths: true);
        PopulateMonthSelector(AccountsPayableReportsMonthSelector, includeAllMonths: true);
    }

    private static void PreserveYearSelection(ComboBox selector, IReadOnlyList<int> years)
    {
        // SelectedItem is read before ItemsSource is replaced, so the old choice can be restored;
        // with no earlier choice the current year is tried.
        int selected = selector.SelectedItem is int year ? year : DateTime.Today.Year;
        selector.ItemsSource = years;
        // A year no longer in the data falls back to years[0], the latest year, because the list
        // is sorted descending.
        selector.SelectedItem = years.Contains(selected) ? selected : years[0];
    }

    private void PopulateMonthSelector(ComboBox selector, bool includeAllMonths)
    {
        // A missing or non-int value defaults to 0 (all months) when that choice is offered,
        // otherwise to the current month.
        int selectedMonth = selector.SelectedValue is int month
            ? month
            : includeAllMonths ? 0 : DateTime.Today.Month;
        // Month names come from CurrentCulture, which ApplyCulture sets, so a rebuild after a
        // language change renames the months but keeps the chosen number.
        List<MonthChoice> months = Enumerable.Range(1, 12)
            .Select(month => new MonthChoice(month, CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(month)))
            .ToList();
        if (includeAllMonths)
        {
            // Month zero stands for all months of the year.
            months.Insert(0, new MonthChoice(0, _localization.T("AllMonths")));
        }
        selector.ItemsSource = months;
        selector.DisplayMemberPath = nameof(MonthChoice.Name);
        selector.SelectedValuePath = nameof(MonthChoice.Number);
        selector.SelectedValue = months.Any(item => item.Number == selectedMonth)
            ? selectedMonth
            : includeAllMonths ? 0 : DateTime.Today.Month;
    }

    private void BindReportTransactionFilter()
    {
        if (ReportTransactionFilterSelector is null)
        {
            return;
        }

        // The previous value is read before ItemsSource changes, so it can be restored below.
        string selected = ReportTransactionFilterSelector.SelectedValue?.ToString() ?? "";
        // Only the Description and Category report types list values; any other type yields just
        // the All choice and a disabled selector.
        IEnumerable<string> values = SelectedReportType() switch
        {
            "Description" => ActiveCompany.Transactions.Select(transaction => transaction.Description)
                .Where(value => !string.IsNullOrWhiteSpace(value)),
            "Category" => ActiveCompany.Transactions.Select(transaction => transaction.Category)
                .Where(value => !string.IsNullOrWhiteSpace(value)),
            _ => []
        };
        // The empty value stands for all transactions. Values are merged ignoring case, so "Rent"
        // and "rent" become one choice showing the first spelling found, and they are sorted the
        // same way.
        List<Choice<string>> choices = new[] { new Choice<string>("", _localization.T("AllTransactions")) }
            .Concat(values.Distinct(StringComparer.CurrentCultureIgnoreCase)
                .Order(StringComparer.CurrentCultureIgnoreCase)
                .Select(value => new Choice<string>(value, value)))
            .ToList();

        ReportTransactionFilterSelector.DisplayMemberPath = nameof(Choice<string>.Label);
        ReportTransactionFilterSelector.SelectedValuePath = nameof(Choice<string>.Value);
        ReportTransactionFilterSelector.ItemsSource = choices;
        // A previous value missing from the new list resets the selection to the All choice.
        ReportTransactionFilterSelector.SelectedValue = choices.Any(choice => string.Equals(choice.Value, selected, StringComparison.OrdinalIgnoreCase))
            ? selected
            : string.Empty;
        ReportTransactionFilterSelector.IsEnabled = SelectedReportType() is "Description" or "Category";
    }

    private void BindInvoiceGroupFilter()
    {
        if (InvoiceGroupFilterSelector is null)
        {
            return;
        }

        // Any grouping other than Category or Status falls through to grouping by customer.
        string groupBy = SelectedInvoiceGroupBy();
        string selected = InvoiceGroupFilterSelector.SelectedValue?.ToString() ?? "";
        // Blank categories and customers are grouped under a localized placeholder and names are
        // trimmed so spacing differences do not create extra groups; Status lists the editable
        // statuses by their localized label, the key that InvoiceGroupKey gives the report.
        IEnumerable<Choice<string>> values = groupBy switch
        {
            "Category" => ActiveCompany.Invoices
                .Select(invoice => string.IsNullOrWhiteSpace(invoice.Category)
                    ? _localization.T("Uncategorized") : invoice.Category.Trim())
                .Distinct(StringComparer.CurrentCultureIgnoreCase)
                .Order(StringComparer.CurrentCultureIgnoreCase)
                .Select(value => new Choice<string>(value, value)),
            "Status" => EditableInvoiceStatuses.Select(status => _localization.T(status.ToString())).Select(label => new Choice<string>(label, label)),
            _ => ActiveCompany.Invoices
                .Select(invoice => string.IsNullOrWhiteSpace(invoice.Customer)
                    ? _localization.T("NewCustomer") : invoice.Customer.Trim())
                .Distinct(StringComparer.CurrentCultureIgnoreCase)
                .Order(StringComparer.CurrentCultureIgnoreCase)
                .Select(value => new Choice<string>(value, value))
        };
        // The empty value is the All choice and always comes first.
        List<Choice<string>> choices = new[] { new Choice<string>("", _localization.T("All")) }.Concat(values).ToList();

        InvoiceGroupFilterSelector.DisplayMemberPath = nameof(Choice<string>.Label);
        InvoiceGroupFilterSelector.SelectedValuePath = nameof(Choice<string>.Value);
        InvoiceGroupFilterSelector.ItemsSource = choices;
        InvoiceGroupFilterSelector.SelectedValue = choices.Any(choice => string.Equals(choice.Value, selected, StringComparison.OrdinalIgnoreCase))
            ? selected
            : string.Empty;
    }

    private void BindAccountsPayableGroupFilter()
    {
        if (AccountsPayableGroupFilterSelector is null)
        {
            return;
        }

        string groupBy = SelectedAccountsPayableGroupBy();
        string selected = AccountsPayableGroupFilterSelector.SelectedValue?.ToString() ?? "";
        // Group keys come from AccountsPayableGroupKey. Blank keys are dropped, and the rest are
        // merged and sorted ignoring case.
        List<Choice<string>> choices = new[] { new Choice<string>("", _localization.T("AllPayables")) }
            .Concat(ActiveCompany.AccountsPayableEntries
                .Select(bill => AccountsPayableGroupKey(bill, groupBy))
                .Where(value => !string.IsNullOrWhiteSpace(value))
                .Distinct(StringComparer.CurrentCultureIgnoreCase)
                .Order(StringComparer.CurrentCultureIgnoreCase)
                .Select(value => new Choice<string>(value, value)))
            .ToList();

        AccountsPayableGroupFilterSelector.DisplayMemberPath = nameof(Choice<string>.Label);
        AccountsPayableGroupFilterSelector.SelectedValuePath = nameof(Choice<string>.Value);
        AccountsPayableGroupFilterSelector.ItemsSource = choices;
        AccountsPayableGroupFilterSelector.SelectedValue = choices.Any(choice => string.Equals(choice.Value, selected, StringComparison.OrdinalIgnoreCase))
            ? selected
            : string.Empty;
        // With no group key besides the All choice there is nothing to filter, so the selector is
        // disabled.
        AccountsPayableGroupFilterSelector.IsEnabled = choices.Count > 1;
    }
}
