/*
 * Handles the main window's report controls. Selection changes refresh the views that depend on
 * them. Print buttons turn the chosen year and month, or a date range, into a date-ordered list of
 * records and pass it to the shared print routines. Most selection handlers return early while
 * `_isBinding` is set, so filling controls from code does not start a recalculation. In every
 * period selector a month value of 0 means the whole year.
 */
using BookkeepingApp.Models;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

namespace BookkeepingApp;

public partial class MainWindow : Window
{
    /// <summary>
    /// Changing the tax system also resets the default rate: `MexicoIva` gives 0.16 and any other
    /// system gives 0.0825. The invoices are given the new rate and synced before the grid, labels,
    /// report cards and metrics are refreshed.
    /// </summary>
    private void TaxSystemSelectorChanged(object sender, SelectionChangedEventArgs e)
    {
        // The type pattern also skips the update when nothing is selected or the selected value is
        // not a `TaxSystem`.
        if (!_isBinding && TaxSystemSelector.SelectedValue is TaxSystem taxSystem)
        {
            ActiveCompany.Profile.TaxSystem = taxSystem;
            ActiveCompany.Profile.DefaultTaxRate = taxSystem == TaxSystem.MexicoIva
                ? 0.16m
                : 0.0825m;
            // The rate is shown with the P2 format, so 0.0825 appears as a two-decimal percentage
            // such as 8.25 %. The exact spacing and sign depend on the current culture.
            TaxRateBox.Text = $"{ActiveCompany.Profile.DefaultTaxRate:P2}";
            ApplyCompanyTaxRateToInvoices();
            SyncInvoiceTransactions();
            InvoicesGrid.Items.Refresh();
            UpdateTaxLabels();
            UpdateReportCards();
            UpdateMetrics();
        }
    }

    /// <summary>
    /// A year change only recomputes the report cards. Metrics are not recalculated here.
    /// </summary>
    private void ReportsYearChanged(object sender, SelectionChangedEventArgs e)
    {
        if (!_isBinding)
        {
            UpdateReportCards();
        }
    }

    private void ReportsMonthChanged(object sender, SelectionChangedEventArgs e)
    {
        if (!_isBinding)
        {
            UpdateReportCards();
        }
    }

    /// <summary>
    /// The accounting basis feeds both the report cards and the metrics, so both are rebuilt.
    /// </summary>
    private void AccountingBasisChanged(object sender, SelectionChangedEventArgs e)
    {
        if (!_isBinding)
        {
            UpdateReportCards();
            UpdateMetrics();
        }
    }

    /// <summary>
    /// Takes plain `EventArgs`, so one handler can be wired to events of different kinds from
    /// several reconciliation inputs.
    /// </summary>
    private void ReconciliationInputChanged(object sender, EventArgs e)
    {
        if (!_isBinding)
        {
            BindFilteredTables();
        }
    }

    /// <summary>
    /// A new report type changes which transaction filter choices apply, so the filter list is
    /// rebuilt.
    /// </summary>
    private void ReportTypeChanged(object sender, SelectionChangedEventArgs e)
    {
        if (!_isBinding)
        {
            BindReportTransactionFilter();
        }
    }

    /// <summary>
    /// The group-by choice decides which keys appear in the invoice group filter, so the filter
    /// list is repopulated.
    /// </summary>
    private void InvoiceGroupByChanged(object sender, SelectionChangedEventArgs e)
    {
        if (!_isBinding)
        {
            BindInvoiceGroupFilter();
        }
    }

    private void AccountsPayableGroupByChanged(object sender, SelectionChangedEventArgs e)
    {
        if (!_isBinding)
        {
            BindAccountsPayableGroupFilter();
        }
    }

    private void InvoicePrintModeChanged(object sender, SelectionChangedEventArgs e)
    {
        if (!_isBinding)
        {
            UpdateInvoicePrintModeControls();
        }
    }

    /// <summary>
    /// Has no `_isBinding` guard, because the update only reads check-box state and toggles
    /// visibility.
    /// </summary>
    private void ReportAttachmentsOptionChanged(object sender, RoutedEventArgs e)
    {
        UpdateReportAttachmentRecommendations();
    }

    private void UpdateReportAttachmentRecommendations()
    {
        // Only this element is null-checked, so the other three notes and check boxes are expected
        // to exist whenever it does. The check covers calls made before the visual tree is built.
        if (StandardReportAttachmentsRecommendation is null)
        {
            return;
        }

        // `IsChecked` is a nullable bool, so both an unchecked and an indeterminate box hide the
        // note.
        StandardReportAttachmentsRecommendation.Visibility = StandardReportAttachmentsCheckBox.IsChecked == true
            ? Visibility.Visible
            : Visibility.Collapsed;
        InvoiceReportAttachmentsRecommendation.Visibility = InvoiceReportAttachmentsCheckBox.IsChecked == true
            ? Visibility.Visible
            : Visibility.Collapsed;
        AccountsPayableReportAttachmentsRecommendation.Visibility = AccountsPayableReportAttachmentsCheckBox.IsChecked == true
            ? Visibility.Visible
            : Visibility.Collapsed;
        GroupedReportAttachmentsRecommendation.Visibility = GroupedReportAttachmentsCheckBox.IsChecked == true
            ? Visibility.Visible
            : Visibility.Collapsed;
    }

    private void UpdateInvoicePrintModeControls()
    {
        if (InvoiceReportsPdfRecommendation is null)
        {
            return;
        }

        // The PDF note is shown only when the print mode is exactly "Invoices".
        InvoiceReportsPdfRecommendation.Visibility = SelectedInvoicePrintMode() == "Invoices"
            ? Visibility.Visible
            : Visibility.Collapsed;
    }

    private void PrintStandardReportClicked(object sender, RoutedEventArgs e)
    {
        var month = SelectedMonth(ReportsMonthSelector);
        var year = SelectedYear(ReportsYearSelector);
        // A month of 0 becomes null, which asks for the full-year report.
        PrintReport(year, month == 0 ? null : month);
    }

    private void PrintGroupedPeriodReportClicked(object sender, RoutedEventArgs e)
    {
        var year = SelectedYear(GroupedReportsYearSelector);
        var month = SelectedMonth(GroupedReportsMonthSelector);
        if (month == 0)
        {
            // The whole year runs from January 1 to December 31, both days included.
            PrintSelectedReport(new DateTime(year, 1, 1), new DateTime(year, 12, 31), ReportPeriod.Year, year, null);
        }
        else
        {
            var start = new DateTime(year, month, 1);
            // The month's last day is the first of the next month minus one day. For February 2024
            // that is March 1 minus one day, which is February 29.
            PrintSelectedReport(start, start.AddMonths(1).AddDays(-1), ReportPeriod.Month, year, month);
        }
    }

    private void PrintInvoicePeriodReportClicked(object sender, RoutedEventArgs e)
    {
        var year = SelectedYear(InvoiceReportsYearSelector);
        var month = SelectedMonth(InvoiceReportsMonthSelector);
        // Invoices are chosen by due date, not issue date. With month 0 every month of the year is
        // kept.
        var invoices = ActiveCompany.Invoices.Where(invoice => invoice.DueDate.Year == year && (month == 0 || invoice.DueDate.Month == month)).OrderBy(invoice => invoice.DueDate).ToList();
        var title = month == 0
            ? $"{ActiveCompany.Profile.BusinessName} - {_localization.T("InvoiceReports")} {year}"
            : $"{ActiveCompany.Profile.BusinessName} - {_localization.T("InvoiceReports")} {CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(month)} {year}";
        // In "Invoices" mode the invoice documents themselves are printed, and the report title is
        // not passed on.
        if (SelectedInvoicePrintMode() == "Invoices")
        {
            PrintActualInvoices(invoices, InvoiceReportAttachmentsCheckBox.IsChecked == true);
        }
        else
        {
            // Month separators are added only to full-year reports, where the rows span several
            // months.
            PrintInvoiceReport(title, invoices, includeMonthSeparators: month == 0, includeAttachments: InvoiceReportAttachmentsCheckBox.IsChecked == true);
        }
    }

    private void PrintGroupedInvoiceReportClicked(object sender, RoutedEventArgs e)
    {
        var year = SelectedYear(InvoiceReportsYearSelector);
        var month = SelectedMonth(InvoiceReportsMonthSelector);
        var invoices = ActiveCompany.Invoices.Where(invoice => invoice.DueDate.Year == year && (month == 0 || invoice.DueDate.Month == month)).OrderBy(invoice => invoice.DueDate).ToList();
        // The group key comes from the selected item's `Tag`, and "Customer" is used when there is
        // none. The same string is also the localization key in the title.
        var groupLabel = (InvoiceGroupBySelector.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "Customer";
        var selectedFilter = InvoiceGroupFilterSelector.SelectedValue?.ToString() ?? "";
        // An empty or whitespace filter keeps every group.
        if (!string.IsNullOrWhiteSpace(selectedFilter))
        {
            // Keys are compared case-insensitively under the current culture, so "acme" matches
            // "ACME".
            invoices = invoices.Where(invoice => string.Equals(InvoiceGroupKey(invoice, groupLabel), selectedFilter, StringComparison.CurrentCultureIgnoreCase)).ToList();
        }

        // In invoice mode the filtered invoices are printed without grouping, and the return skips
        // building the title.
        if (SelectedInvoicePrintMode() == "Invoices")
        {
            PrintActualInvoices(invoices, InvoiceReportAttachmentsCheckBox.IsChecked == true);
            return;
        }

        var title = month == 0
            ? $"{ActiveCompany.Profile.BusinessName} - {_localization.T("InvoiceReports")} {year} - {_localization.T(groupLabel)}"
            : $"{ActiveCompany.Profile.BusinessName} - {_localization.T("InvoiceReports")} {CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(month)} {year} - {_localization.T(groupLabel)}";
        PrintGroupedInvoiceReport(title, invoices, groupLabel, InvoiceReportAttachmentsCheckBox.IsChecked == true);
    }

    private void PrintAccountsPayablePeriodReportClicked(object sender, RoutedEventArgs e)
    {
        var year = SelectedYear(AccountsPayableReportsYearSelector);
        var month = SelectedMonth(AccountsPayableReportsMonthSelector);
        var bills = ActiveCompany.AccountsPayableEntries.Where(bill => bill.DueDate.Year == year && (month == 0 || bill.DueDate.Month == month)).OrderBy(bill => bill.DueDate).ToList();
        var title = month == 0
            ? $"{ActiveCompany.Profile.BusinessName} - {_localization.T("AccountsPayableReports")} {year}"
            : $"{ActiveCompany.Profile.BusinessName} - {_localization.T("AccountsPayableReports")} {CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(month)} {year}";
        PrintAccountsPayableReport(title, bills, includeMonthSeparators: month == 0, includeAttachments: AccountsPayableReportAttachmentsCheckBox.IsChecked == true);
    }

    private void PrintGroupedAccountsPayableReportClicked(object sender, RoutedEventArgs e)
    {
        var year = SelectedYear(AccountsPayableReportsYearSelector);
        var month = SelectedMonth(AccountsPayableReportsMonthSelector);
        // Uses the same rules as the invoice path, applied in one query: due-date period first,
        // then the optional group filter, then sorting by due date.
        var groupBy = SelectedAccountsPayableGroupBy();
        var selectedFilter = AccountsPayableGroupFilterSelector.SelectedValue?.ToString() ?? "";
        var bills = ActiveCompany.AccountsPayableEntries.Where(bill => bill.DueDate.Year == year && (month == 0 || bill.DueDate.Month == month)).Where(bill => string.IsNullOrWhiteSpace(selectedFilter) || string.Equals(AccountsPayableGroupKey(bill, groupBy), selectedFilter, StringComparison.CurrentCultureIgnoreCase)).OrderBy(bill => bill.DueDate).ToList();
        var title = month == 0
            ? $"{ActiveCompany.Profile.BusinessName} - {_localization.T("AccountsPayableReports")} {year} - {_localization.T(groupBy)}"
            : $"{ActiveCompany.Profile.BusinessName} - {_localization.T("AccountsPayableReports")} {CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(month)} {year} - {_localization.T(groupBy)}";
        PrintGroupedAccountsPayableReport(title, bills, groupBy, AccountsPayableReportAttachmentsCheckBox.IsChecked == true);
    }

    private void PrintDateRangeReportClicked(object sender, RoutedEventArgs e)
    {
        var start = ReportStartDatePicker.SelectedDate;
        var end = ReportEndDatePicker.SelectedDate;
        // Both dates are required. If either is missing, the user gets a message and nothing is
        // printed.
        if (!start.HasValue || !end.HasValue)
        {
            MessageBox.Show(_localization.T("SelectDateRangeToPrint"), _localization.T("DateRange"), MessageBoxButton.OK, MessageBoxImage.Information);
            return;
        }

        // A reversed range is swapped rather than rejected. Start March 31 and end March 1 becomes
        // March 1 to March 31.
        if (end.Value < start.Value)
        {
            (start, end) = (end, start);
        }

        // `.Date` strips any time of day. The report year is taken from the start date after the
        // swap.
        PrintSelectedReport(start.Value.Date, end.Value.Date, ReportPeriod.Range, start.Value.Year, null);
    }
}
