/*
 * Builds the bookkeeping reports as WPF FlowDocuments and prints them, and holds small helpers for
 * the language, backup-scope, year and month selectors. There are two report paths.
 * PrintStandardReportDocument takes lists that are already filtered, plus explicit flags, and
 * delegates the body to AddStandardReportSections. PrintReport filters the active company's
 * records by year and optional month itself, then builds the same sections inline. Both paths
 * follow the same order: summary totals, optional monthly totals, ledgers, then the fixed-asset
 * and bank-reconciliation control sections, then optional attachment pages, and finally
 * PrintDocument. The language handler writes the choice into the active company profile, refreshes
 * the UI and saves the workspace.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using BookkeepingApp.Models;
using BookkeepingApp.Services;

namespace BookkeepingApp;

public partial class MainWindow
{
    /// <summary>
    /// Prints a report from caller-supplied lists. The caller decides the period, the filtering and
    /// which optional parts appear; start and end only bound the control sections at the end.
    /// </summary>
    private void PrintStandardReportDocument(
        string title,
        List<BookkeepingTransaction> transactions,
        List<Invoice> invoices,
        List<AccountsPayableEntry> bills,
        DateTime start,
        DateTime end,
        bool includeMonthlyTotals,
        bool includeMonthSeparators,
        bool includeAttachments)
    {
        FlowDocument document = CreateReportDocument(title);
        // The year comes from the first transaction in list order, which is not necessarily the
        // earliest. If there are no transactions, it comes from the first invoice's due date, and
        // otherwise from today. It only drives the monthly totals table.
        BookkeepingTransaction? firstTransaction = transactions.FirstOrDefault();
        int year = firstTransaction?.Date.Year
            ?? invoices.FirstOrDefault()?.DueDate.Year
            ?? DateTime.Today.Year;
        AddStandardReportSections(document, transactions, invoices, bills, includeMonthlyTotals, includeMonthSeparators, year, start, end);

        // Attachment pages follow the report body in a fixed order: transactions, invoices, bills,
        // then fixed assets. Fixed assets are taken from the whole company, not from the passed
        // lists or the date range.
        if (includeAttachments)
        {
            AppendAttachmentPages(
                document,
                TransactionAttachmentItems(transactions)
                    .Concat(InvoiceAttachmentItems(invoices))
                    .Concat(PayableAttachmentItems(bills))
                    .Concat(FixedAssetAttachmentItems(ActiveCompany.FixedAssets)),
                true);
        }

        PrintDocument(document, title);
    }

    /// <summary>
    /// Appends every report section to the document in a fixed order. Each one is a section title
    /// followed by its table.
    /// </summary>
    private void AddStandardReportSections(
        FlowDocument document,
        List<BookkeepingTransaction> transactions,
        List<Invoice> invoices,
        List<AccountsPayableEntry> bills,
        bool includeMonthlyTotals,
        bool includeMonthSeparators,
        int year,
        DateTime start,
        DateTime end)
    {
        // These totals are computed once and shared by the summary rows below. Profit is derived
        // as revenue minus expenses, so, for example, 5,000 of revenue and 3,200 of expenses print
        // a profit of 1,800.
        decimal revenue = CalculateRevenue(transactions, invoices);
        decimal expenses = CalculateExpenses(transactions, bills);
        decimal debitTotal = CalculateDebitTotal(transactions);
        decimal creditTotal = CalculateCreditTotal(transactions);
        decimal taxableIncome = CalculateTaxableIncome(transactions, invoices);
        decimal taxCollected = CalculateTaxCollected(transactions, invoices);

        AddReportSectionTitle(document, _localization.T("Summary"));
        document.Blocks.Add(CreateReportTable(
            new[] { _localization.T("Description"), _localization.T("Amount") },
            new[]
            {
                new[] { _localization.T("Income"), revenue.ToString("C") },
                new[] { _localization.T("Basis"), _localization.T($"{SelectedAccountingBasis()}Basis") },
                new[] { _localization.T("Expenses"), expenses.ToString("C") },
                new[] { _localization.T("DebitTotal"), debitTotal.ToString("C") },
                new[] { _localization.T("CreditTotal"), creditTotal.ToString("C") },
                new[] { _localization.T("Profit"), (revenue - expenses).ToString("C") },
                new[] { _localization.T("AccountsReceivable"), ReportCalculator.CalculateAccountsReceivable(invoices).ToString("C") },
                new[] { _localization.T("AccountsPayable"), CalculateAccountsPayable(bills).ToString("C") },
                new[] { _localization.T("FixedAssetBookValue"), ActiveCompany.FixedAssets.Sum(asset => asset.BookValue).ToString("C") },
                new[] { _localization.T("TaxableIncome"), taxableIncome.ToString("C") },
                new[] { TaxRateDisplayLabel(), ActiveCompany.Profile.DefaultTaxRate.ToString("P2") },
                new[] { TaxCollectedDisplayLabel(), taxCollected.ToString("C") }
            },
            new GridLength(2, GridUnitType.Star),
            new GridLength(1, GridUnitType.Star)));

        // Monthly totals are built from the year alone, not from start and end. A narrower period
        // still shows the rows MonthlyReportRows yields for that whole year.
        if (includeMonthlyTotals)
        {
            AddReportSectionTitle(document, _localization.T("MonthlyTotals"));
            document.Blocks.Add(CreateReportTable(
                new[]
                {
                    _localization.T("Month"),
                    _localization.T("Income"),
                    _localization.T("Expenses"),
                    _localization.T("Profit"),
                    TaxCollectedDisplayLabel(),
                    _localization.T("Total")
                },
                MonthlyReportRows(year),
                new GridLength(1.4, GridUnitType.Star),
                new GridLength(1, GridUnitType.Star),
                new GridLength(1, GridUnitType.Star),
                new GridLength(1, GridUnitType.Star),
                new GridLength(1, GridUnitType.Star),
                new GridLength(1, GridUnitType.Star)));
        }

        AddReportSectionTitle(document, _localization.T("DailyLedger"));
        document.Blocks.Add(CreateDailyLedgerTable(
            new[]
            {
                _localization.T("Date"),
                _localization.T("Description"),
                _localization.T("Category"),
                _localization.T("Debit"),
                _localization.T("Credit")
            },
            transactions,
            includeMonthSeparators,
            new GridLength(0.9, GridUnitType.Star),
            new GridLength(2.4, GridUnitType.Star),
            new GridLength(1.4, GridUnitType.Star),
            new GridLength(1, GridUnitType.Star),
            new GridLength(1, GridUnitType.Star)));

        // Unlike PrintReport, the invoice ledger here is delegated to CreateInvoiceLedgerTable
        // with shared widths, so it also honours the month-separator flag.
        AddReportSectionTitle(document, _localization.T("InvoiceLedger"));
        document.Blocks.Add(CreateInvoiceLedgerTable(
            new[]
            {
                _localization.T("Invoice"),
                _localization.T("Customer"),
                _localization.T("DueDate"),
                _localization.T("Status"),
                _localization.T("Subtotal"),
                _localization.T("TaxableSubtotal"),
                TaxCollectedDisplayLabel(),
                _localization.T("Total")
            },
            invoices,
            includeMonthSeparators,
            InvoiceLedgerWidths()));

        AddReportSectionTitle(document, _localization.T("AccountsPayableLedger"));
        document.Blocks.Add(CreateAccountsPayableLedgerTable(bills, includeMonthSeparators));

        // The control sections always come last. They receive the date range rather than the
        // filtered lists.
        AddStandardBookkeepingControlSections(document, start, end);
    }

    /// <summary>
    /// Adds the fixed-asset register as of end, then the bank reconciliations dated within start to
    /// end.
    /// </summary>
    private void AddStandardBookkeepingControlSections(FlowDocument document, DateTime start, DateTime end)
    {
        AddFixedAssetRegisterSection(document, end);
        AddBankReconciliationSection(document, start, end);
    }

    private void AddFixedAssetRegisterSection(FlowDocument document, DateTime end)
    {
        // Keeps assets bought on or before the end date, comparing date parts only, so a purchase
        // later on the end day is still included. They are sorted by purchase date, with name
        // breaking ties.
        List<FixedAsset> assets = ActiveCompany.FixedAssets
            .Where(asset => asset.PurchaseDate.Date <= end.Date)
            .OrderBy(asset => asset.PurchaseDate)
            .ThenBy(asset => asset.Name)
            .ToList();

        AddReportSectionTitle(document, _localization.T("FixedAssetRegister"));
        document.Blocks.Add(CreateReportTable(
            new[]
            {
                _localization.T("AssetName"),
                _localization.T("Category"),
                _localization.T("PurchaseDate"),
                _localization.T("Cost"),
                _localization.T("AnnualDepreciation"),
                _localization.T("AccumulatedDepreciation"),
                _localization.T("BookValue"),
                _localization.T("Attachments")
            },
            assets.Count == 0
                ? new[] { new[] { _localization.T("NoRecords"), string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty } }
                : assets.Select(asset => new[]
                {
                    string.IsNullOrWhiteSpace(asset.Name) ? _localization.T("NewAsset") : asset.Name,
                    string.IsNullOrWhiteSpace(asset.Category) ? _localization.T("Uncategorized") : asset.Category,
                    asset.PurchaseDate.ToString("d", CultureInfo.CurrentCulture),
                    asset.Cost.ToString("C"),
                    asset.AnnualDepreciation.ToString("C"),
                    asset.AccumulatedDepreciation.ToString("C"),
                    asset.BookValue.ToString("C"),
                    asset.Attachments.Count.ToString(CultureInfo.CurrentCulture)
                }),
            new GridLength(1.3, GridUnitType.Star),
            new GridLength(1, GridUnitType.Star),
            new GridLength(0.9, GridUnitType.Star),
            new GridLength(0.8, GridUnitType.Star),
            new GridLength(0.9, GridUnitType.Star),
            new GridLength(1, GridUnitType.Star),
            new GridLength(0.8, GridUnitType.Star),
            new GridLength(0.7, GridUnitType.Star)));
    }

    /// <summary>
    /// Lists reconciliations whose statement date falls within start and end inclusive, sorted by
    /// statement date and then by account.
    /// </summary>
    private void AddBankReconciliationSection(FlowDocument document, DateTime start, DateTime end)
    {
        List<BankReconciliation> reconciliations = ActiveCompany.BankReconciliations
            .Where(reconciliation => reconciliation.StatementDate.Date >= start.Date
                && reconciliation.StatementDate.Date <= end.Date)
            .OrderBy(reconciliation => reconciliation.StatementDate)
            .ThenBy(reconciliation => reconciliation.Account)
            .ToList();

        AddReportSectionTitle(document, _localization.T("BankReconciliationStatus"));
        document.Blocks.Add(CreateReportTable(
            new[]
            {
                _localization.T("StatementDate"),
                _localization.T("BankAccount"),
                _localization.T("BeginningBalance"),
                _localization.T("EndingBalance"),
                _localization.T("Cleared"),
                _localization.T("BankFees"),
                _localization.T("InterestEarned"),
                _localization.T("AdjustedBookBalance"),
                _localization.T("Difference")
            },
            reconciliations.Count == 0
                ? new[] { new[] { _localization.T("NoRecords"), string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty } }
                : reconciliations.Select(reconciliation => new[]
                {
                    reconciliation.StatementDate.ToString("d", CultureInfo.CurrentCulture),
                    string.IsNullOrWhiteSpace(reconciliation.Account) ? _localization.T("Checking") : reconciliation.Account,
                    reconciliation.BeginningBalance.ToString("C"),
                    reconciliation.EndingBalance.ToString("C"),
                    reconciliation.ClearedTotal.ToString("C"),
                    reconciliation.BankFees.ToString("C"),
                    reconciliation.InterestEarned.ToString("C"),
                    reconciliation.AdjustedBookBalance.ToString("C"),
                    reconciliation.Difference.ToString("C")
                }),
            new GridLength(0.85, GridUnitType.Star),
            new GridLength(1, GridUnitType.Star),
            new GridLength(0.9, GridUnitType.Star),
            new GridLength(0.9, GridUnitType.Star),
            new GridLength(0.8, GridUnitType.Star),
            new GridLength(0.75, GridUnitType.Star),
            new GridLength(0.75, GridUnitType.Star),
            new GridLength(0.95, GridUnitType.Star),
            new GridLength(0.8, GridUnitType.Star)));
    }

    /// <summary>
    /// Prints a full-year report when month is null, or a single-month report otherwise. The month
    /// flag controls the period, the monthly totals table and the month separators.
    /// </summary>
    private void PrintReport(int year, int? month)
    {
        DateTime start = month.HasValue ? new DateTime(year, month.Value, 1) : new DateTime(year, 1, 1);
        // The month end is the first of the next month minus one day. For year 2024 and month 2,
        // start is 1 Feb 2024 and end is 29 Feb 2024, so leap years come out right. Without a
        // month the range is 1 Jan to 31 Dec.
        DateTime end = month.HasValue ? start.AddMonths(1).AddDays(-1) : new DateTime(year, 12, 31);

        // Transactions are matched by their date, but invoices and bills are matched by their due
        // date. An invoice issued in one month but due in the next lands in the next month's
        // report.
        List<BookkeepingTransaction> transactions = ActiveCompany.Transactions
            .Where(transaction => transaction.Date.Year == year && (!month.HasValue || transaction.Date.Month == month.Value))
            .ToList();
        List<Invoice> invoices = ActiveCompany.Invoices
            .Where(invoice => invoice.DueDate.Year == year && (!month.HasValue || invoice.DueDate.Month == month.Value))
            .ToList();
        List<AccountsPayableEntry> bills = ActiveCompany.AccountsPayableEntries
            .Where(bill => bill.DueDate.Year == year && (!month.HasValue || bill.DueDate.Month == month.Value))
            .ToList();

        // The title adds the culture's month name for a monthly report, and is reused as the print
        // title.
        string title = month.HasValue
            ? $"{ActiveCompany.Profile.BusinessName} - {_localization.T("Reports")} {CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(month.Value)} {year}"
            : $"{ActiveCompany.Profile.BusinessName} - {_localization.T("Reports")} {year}";
        // The document and its header are built here with fixed page padding, column width, fonts
        // and colours, rather than through CreateReportDocument.
        FlowDocument document = new()
        {
            PagePadding = new Thickness(48),
            FontFamily = new System.Windows.Media.FontFamily("Segoe UI"),
            FontSize = 11,
            ColumnWidth = 760,
            Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 253, 248)),
            Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(43, 41, 36))
        };
        document.Blocks.Add(new Paragraph(new Run(ActiveCompany.Profile.BusinessName))
        {
            FontSize = 24,
            FontWeight = FontWeights.SemiBold,
            Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(70, 83, 56)),
            Margin = new Thickness(0, 0, 0, 2)
        });
        document.Blocks.Add(new Paragraph(new Run(title))
        {
            FontSize = 15,
            FontWeight = FontWeights.SemiBold,
            Margin = new Thickness(0, 0, 0, 16)
        });
        // Same totals as AddStandardReportSections, computed over this method's filtered lists.
        decimal revenue = CalculateRevenue(transactions, invoices);
        decimal expenses = CalculateExpenses(transactions, bills);
        decimal debitTotal = CalculateDebitTotal(transactions);
        decimal creditTotal = CalculateCreditTotal(transactions);
        decimal taxableIncome = CalculateTaxableIncome(transactions, invoices);
        decimal taxCollected = CalculateTaxCollected(transactions, invoices);

        AddReportSectionTitle(document, _localization.T("Summary"));
        document.Blocks.Add(CreateReportTable(
            new[] { _localization.T("Description"), _localization.T("Amount") },
            new[]
            {
                new[] { _localization.T("Income"), revenue.ToString("C") },
                new[] { _localization.T("Basis"), _localization.T($"{SelectedAccountingBasis()}Basis") },
                new[] { _localization.T("Expenses"), expenses.ToString("C") },
                new[] { _localization.T("DebitTotal"), debitTotal.ToString("C") },
                new[] { _localization.T("CreditTotal"), creditTotal.ToString("C") },
                new[] { _localization.T("Profit"), (revenue - expenses).ToString("C") },
                new[] { _localization.T("AccountsReceivable"), ReportCalculator.CalculateAccountsReceivable(invoices).ToString("C") },
                new[] { _localization.T("AccountsPayable"), CalculateAccountsPayable(bills).ToString("C") },
                new[] { _localization.T("FixedAssetBookValue"), ActiveCompany.FixedAssets.Sum(asset => asset.BookValue).ToString("C") },
                new[] { _localization.T("TaxableIncome"), taxableIncome.ToString("C") },
                new[] { TaxRateDisplayLabel(), ActiveCompany.Profile.DefaultTaxRate.ToString("P2") },
                new[] { TaxCollectedDisplayLabel(), taxCollected.ToString("C") }
            },
            new GridLength(2, GridUnitType.Star),
            new GridLength(1, GridUnitType.Star)));

        // Monthly totals only make sense across a whole year, so they are shown only when no month
        // is chosen.
        if (!month.HasValue)
        {
            AddReportSectionTitle(document, _localization.T("MonthlyTotals"));
            document.Blocks.Add(CreateReportTable(
                new[]
                {
                    _localization.T("Month"),
                    _localization.T("Income"),
                    _localization.T("Expenses"),
                    _localization.T("Profit"),
                    TaxCollectedDisplayLabel(),
                    _localization.T("Total")
                },
                MonthlyReportRows(year),
                new GridLength(1.4, GridUnitType.Star),
                new GridLength(1, GridUnitType.Star),
                new GridLength(1, GridUnitType.Star),
                new GridLength(1, GridUnitType.Star),
                new GridLength(1, GridUnitType.Star),
                new GridLength(1, GridUnitType.Star)));
        }

        AddReportSectionTitle(document, _localization.T("DailyLedger"));
        document.Blocks.Add(CreateDailyLedgerTable(
            new[]
            {
                _localization.T("Date"),
                _localization.T("Description"),
                _localization.T("Category"),
                _localization.T("Debit"),
                _localization.T("Credit")
            },
            transactions,
            !month.HasValue,
            new GridLength(0.9, GridUnitType.Star),
            new GridLength(2.4, GridUnitType.Star),
            new GridLength(1.4, GridUnitType.Star),
            new GridLength(1, GridUnitType.Star),
            new GridLength(1, GridUnitType.Star)));

        AddReportSectionTitle(document, _localization.T("InvoiceLedger"));
        document.Blocks.Add(CreateReportTable(
            new[]
            {
                _localization.T("Invoice"),
                _localization.T("Customer"),
                _localization.T("DueDate"),
                _localization.T("Status"),
                _localization.T("Subtotal"),
                _localization.T("TaxableSubtotal"),
                TaxCollectedDisplayLabel(),
                _localization.T("Total")
            },
            invoices.OrderBy(invoice => invoice.DueDate).Select(invoice => new[]
            {
                invoice.Number,
                invoice.Customer,
                invoice.DueDate.ToString("d", CultureInfo.CurrentCulture),
                _localization.T(invoice.Status.ToString()),
                invoice.Subtotal.ToString("C"),
                invoice.TaxableSubtotal.ToString("C"),
                invoice.TaxAmount.ToString("C"),
                invoice.Total.ToString("C")
            }),
            new GridLength(0.9, GridUnitType.Star),
            new GridLength(1.4, GridUnitType.Star),
            new GridLength(0.9, GridUnitType.Star),
            new GridLength(0.9, GridUnitType.Star),
            new GridLength(0.9, GridUnitType.Star),
            new GridLength(0.9, GridUnitType.Star),
            new GridLength(0.9, GridUnitType.Star),
            new GridLength(0.9, GridUnitType.Star)));

        AddReportSectionTitle(document, _localization.T("AccountsPayableLedger"));
        document.Blocks.Add(CreateAccountsPayableLedgerTable(bills, !month.HasValue));
        AddStandardBookkeepingControlSections(document, start, end);

        // A checkbox that is null, or indeterminate, counts as unchecked, so attachments are added
        // only on an explicit check.
        if (StandardReportAttachmentsCheckBox.IsChecked == true)
        {
            AppendAttachmentPages(
                document,
                TransactionAttachmentItems(transactions)
                    .Concat(InvoiceAttachmentItems(invoices))
                    .Concat(PayableAttachmentItems(bills))
                    .Concat(FixedAssetAttachmentItems(ActiveCompany.FixedAssets)),
                true);
        }

        PrintDocument(document, title);
    }

    /// <summary>
    /// The handler is async void, as event handlers must be. It changes the profile language and
    /// then awaits the workspace save.
    /// </summary>
    private async void LanguageSelectorChanged(object sender, SelectionChangedEventArgs e)
    {
        // Ignores changes before the window has loaded and while _isBinding is set. Otherwise,
        // selections made while populating the UI would overwrite the profile and trigger saves.
        if (!IsLoaded || _isBinding)
        {
            return;
        }

        // The language code is read from the selected item's Tag. A missing or non-string Tag
        // gives null and is ignored.
        string? language = (LanguageSelector.SelectedItem as ComboBoxItem)?.Tag as string;
        // Only "en" and "es" are accepted; any other tag leaves the profile untouched.
        if (language is "en" or "es")
        {
            ActiveCompany.Profile.Language = language;
            // The UI is refreshed before the save is awaited, so the new language shows even while
            // saving is still pending.
            RefreshActiveCompanyUi();
            await SaveWorkspaceAsync();
        }
    }

    /// <summary>
    /// Selects the first item whose Tag matches the code, ignoring case. If nothing matches, the
    /// current selection stays as it is.
    /// </summary>
    private void SelectLanguage(string language)
    {
        foreach (ComboBoxItem item in LanguageSelector.Items)
        {
            if (string.Equals(item.Tag?.ToString(), language, StringComparison.OrdinalIgnoreCase))
            {
                LanguageSelector.SelectedItem = item;
                return;
            }
        }
    }

    /// <summary>
    /// Maps the backup selector to a scope. Only a Tag of exactly "AllCompanies", compared
    /// case-sensitively, selects all companies. No selection or any other tag falls back to the
    /// current company.
    /// </summary>
    private BackupScope SelectedBackupScope()
    {
        ComboBoxItem? selected = BackupScopeSelector.SelectedItem as ComboBoxItem;
        return string.Equals(selected?.Tag?.ToString(), "AllCompanies", StringComparison.Ordinal)
            ? BackupScope.AllCompanies
            : BackupScope.CurrentCompany;
    }

    /// <summary>
    /// Makes a string usable as a file name by replacing each character invalid on this platform
    /// with a hyphen. For example, on Windows "Q1/Q2" becomes "Q1-Q2".
    /// </summary>
    private static string CleanFileName(string value)
    {
        char[] invalidCharacters = Path.GetInvalidFileNameChars();
        string cleaned = new(value.Select(character => invalidCharacters.Contains(character) ? '-' : character).ToArray());
        // The blank check runs before trimming, so an all-space input gets the fallback name.
        // Otherwise leading and trailing spaces are trimmed off the result.
        return string.IsNullOrWhiteSpace(cleaned) ? "EasyBookkeeper" : cleaned.Trim();
    }

    /// <summary>
    /// Reads the year from SelectedItem, which must be a boxed int. Any other item, or no
    /// selection, falls back to the current year.
    /// </summary>
    private int SelectedYear(ComboBox selector)
    {
        return selector.SelectedItem is int year ? year : DateTime.Today.Year;
    }

    /// <summary>
    /// Reads SelectedValue rather than SelectedItem, so the selector's value path must yield an int
    /// month. If it does not, today's month is used.
    /// </summary>
    private int SelectedMonth(ComboBox selector)
    {
        return selector.SelectedValue is int month ? month : DateTime.Today.Month;
    }

    /// <summary>
    /// Shorthand for the month chosen in the reports month selector.
    /// </summary>
    private int SelectedMonth()
    {
        return SelectedMonth(ReportsMonthSelector);
    }

    /// <summary>
    /// A selected month of 0 means every month matches. Otherwise only the same month number
    /// matches, so selecting 3 keeps only March items.
    /// </summary>
    private static bool MonthMatches(int itemMonth, int selectedMonth)
    {
        return selectedMonth == 0 || itemMonth == selectedMonth;
    }
}
