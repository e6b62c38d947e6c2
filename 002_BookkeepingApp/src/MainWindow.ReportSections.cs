/*
 * Builds printable WPF FlowDocument reports for the main window: accounts payable summaries and
 * ledgers, invoice summaries, standard date-range reports, and transaction rows grouped by year or
 * by period. CreateReportDocument starts each document with the business name and title. Section
 * helpers then append titled tables built by CreateReportTable or a hand-built ledger Table. The
 * grouped payable report can add attachment pages before it hands the document to PrintDocument.
 * The Selected* readers turn combo box Tag values into plain strings with fallback defaults, and
 * the grouping switches match those strings. Grouping compares keys case-insensitively under the
 * current culture, so keys that differ only in case share one row.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using BookkeepingApp.Localization;
using BookkeepingApp.Models;
using Microsoft.Win32;

namespace BookkeepingApp;

public partial class MainWindow : Window
{
    /// <summary>
    /// Builds the document in a fixed order: header, overall payable summary, one summary row per
    /// group, a ledger with month separators, optional attachment pages, and then printing. The
    /// groupBy string is used both as the localization key for the first column header and as the
    /// selector passed to AccountsPayableGroupKey.
    /// </summary>
    private void PrintGroupedAccountsPayableReport(string title, List<AccountsPayableEntry> bills, string groupBy, bool includeAttachments)
    {
        var document = CreateReportDocument(title);
        AddAccountsPayableReportSummary(document, bills);

        AddReportSectionTitle(document, _localization.T("Summary"));
        document.Blocks.Add(CreateReportTable(
            [_localization.T(groupBy), _localization.T("PayableCount"), _localization.T("OpenPayables"), _localization.T("Paid"), _localization.T("Total")],
            bills
                .GroupBy(bill => AccountsPayableGroupKey(bill, groupBy), StringComparer.CurrentCultureIgnoreCase)
                .OrderBy(group => group.Key, StringComparer.CurrentCultureIgnoreCase)
                .Select(group => (string[])
                [
                    group.Key,
                    group.Count().ToString(CultureInfo.CurrentCulture),
                    group.Where(bill => !bill.Paid).Sum(bill => bill.Amount).ToString("C"),
                    group.Where(bill => bill.Paid).Sum(bill => bill.Amount).ToString("C"),
                    group.Sum(bill => bill.Amount).ToString("C")
                ]),
            columnWidths:
            [
                new GridLength(2.2, GridUnitType.Star),
                new GridLength(0.9, GridUnitType.Star),
                new GridLength(1.0, GridUnitType.Star),
                new GridLength(1.0, GridUnitType.Star),
                new GridLength(1.0, GridUnitType.Star)
            ]));

        AddReportSectionTitle(document, _localization.T("AccountsPayableLedger"));
        document.Blocks.Add(CreateAccountsPayableLedgerTable(bills, includeMonthSeparators: true));

        if (includeAttachments)
        {
            AppendAttachmentPages(document, PayableAttachmentItems(bills), includePayableStatus: true);
        }

        PrintDocument(document, title);
    }

    /// <summary>
    /// The input is copied to a list once because it is enumerated five times below. Open plus Paid
    /// always equals Total. Overdue is a subset of Open and is not added to it: a bill due today is
    /// still Open, and only an unpaid bill due before today counts as Overdue.
    /// </summary>
    private void AddAccountsPayableReportSummary(FlowDocument document, IEnumerable<AccountsPayableEntry> bills)
    {
        var rows = bills.ToList();
        AddReportSectionTitle(document, _localization.T("Summary"));
        document.Blocks.Add(CreateReportTable([_localization.T("Description"), _localization.T("Amount")], [
            [_localization.T("PayableCount"), rows.Count.ToString(CultureInfo.CurrentCulture)],
            [_localization.T("OpenPayables"), rows.Where(bill => !bill.Paid).Sum(bill => bill.Amount).ToString("C")],
            [_localization.T("Paid"), rows.Where(bill => bill.Paid).Sum(bill => bill.Amount).ToString("C")],
            [_localization.T("Overdue"), rows.Where(bill => !bill.Paid && bill.DueDate.Date < DateTime.Today).Sum(bill => bill.Amount).ToString("C")],
            [_localization.T("Total"), rows.Sum(bill => bill.Amount).ToString("C")]
        ],
        columnWidths: [new GridLength(2, GridUnitType.Star), new GridLength(1, GridUnitType.Star)]));
    }

    /// <summary>
    /// Each of the six column widths lines up with one of the six headers, so changing a column
    /// means changing the headers, the widths and the row array together.
    /// </summary>
    private Table CreateAccountsPayableLedgerTable(IEnumerable<AccountsPayableEntry> bills, bool includeMonthSeparators)
    {
        var headers = new[]
        {
            _localization.T("Vendor"),
            _localization.T("Description"),
            _localization.T("Category"),
            _localization.T("DueDate"),
            _localization.T("Status"),
            _localization.T("Amount")
        };
        var table = new Table
        {
            CellSpacing = 0,
            Margin = new Thickness(0, 0, 0, 10)
        };

        foreach (var width in new[]
        {
            new GridLength(1.2, GridUnitType.Star),
            new GridLength(1.8, GridUnitType.Star),
            new GridLength(1.1, GridUnitType.Star),
            new GridLength(0.9, GridUnitType.Star),
            new GridLength(0.8, GridUnitType.Star),
            new GridLength(1, GridUnitType.Star)
        })
        {
            table.Columns.Add(new TableColumn { Width = width });
        }

        var rowGroup = new TableRowGroup();
        rowGroup.Rows.Add(CreateInvoiceTableRow(headers, isHeader: true));

        // OrderBy is a stable sort, so bills with the same due date keep the order they had in the
        // input.
        var rows = bills.OrderBy(bill => bill.DueDate).ToList();
        if (rows.Count == 0)
        {
            // With no bills, one row of six empty cells is added, so the table still has a body
            // row under the header.
            rowGroup.Rows.Add(CreateInvoiceTableRow([string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty], isHeader: false));
        }
        else
        {
            // Zero is never a valid month, so the first bill always gets a separator. After that,
            // a separator is added only when the month or the year changes, so the same month of
            // two years gets two separators.
            var currentMonth = 0;
            var currentYear = 0;
            foreach (var bill in rows)
            {
                if (includeMonthSeparators && (bill.DueDate.Month != currentMonth || bill.DueDate.Year != currentYear))
                {
                    currentMonth = bill.DueDate.Month;
                    currentYear = bill.DueDate.Year;
                    // The separator shows only the month name, so March 2023 and March 2024 both
                    // read "March" even though each gets its own row. It spans all six columns.
                    rowGroup.Rows.Add(CreateMonthSeparatorRow(CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(currentMonth), headers.Length));
                }

                rowGroup.Rows.Add(CreateInvoiceTableRow([
                    bill.Vendor,
                    PayableDescription(bill),
                    string.IsNullOrWhiteSpace(bill.Category) ? _localization.T("Uncategorized") : bill.Category,
                    bill.DueDate.ToString("d", CultureInfo.CurrentCulture),
                    AccountsPayableStatus(bill),
                    bill.Amount.ToString("C")
                ], isHeader: false));
            }
        }

        table.RowGroups.Add(rowGroup);
        return table;
    }

    /// <summary>
    /// Each line is a plain sum of the matching invoice property over every invoice passed in. The
    /// tax line takes its label from TaxCollectedDisplayLabel rather than a fixed key.
    /// </summary>
    private void AddInvoiceReportSummary(FlowDocument document, IEnumerable<Invoice> invoices)
    {
        var rows = invoices.ToList();
        AddReportSectionTitle(document, _localization.T("Summary"));
        document.Blocks.Add(CreateReportTable([_localization.T("Description"), _localization.T("Amount")], [
            [_localization.T("InvoiceCount"), rows.Count.ToString(CultureInfo.CurrentCulture)],
            [_localization.T("Subtotal"), rows.Sum(invoice => invoice.Subtotal).ToString("C")],
            [_localization.T("TaxableSubtotal"), rows.Sum(invoice => invoice.TaxableSubtotal).ToString("C")],
            [TaxCollectedDisplayLabel(), rows.Sum(invoice => invoice.TaxAmount).ToString("C")],
            [_localization.T("Total"), rows.Sum(invoice => invoice.Total).ToString("C")]
        ],
        columnWidths: [new GridLength(2, GridUnitType.Star), new GridLength(1, GridUnitType.Star)]));
    }

    /// <summary>
    /// For "Status", the enum member's name is used as the localization key. Any other groupBy
    /// value, including "Customer", groups by the trimmed customer name, and blank names fall under
    /// the NewCustomer label.
    /// </summary>
    private string InvoiceGroupKey(Invoice invoice, string groupBy)
    {
        return groupBy switch
        {
            "Category" => string.IsNullOrWhiteSpace(invoice.Category) ? _localization.T("Uncategorized") : invoice.Category.Trim(),
            "Status" => _localization.T(invoice.Status.ToString()),
            _ => string.IsNullOrWhiteSpace(invoice.Customer) ? _localization.T("NewCustomer") : invoice.Customer.Trim()
        };
    }

    /// <summary>
    /// Provides eight column widths, with the second column wider than the rest. The table it is
    /// used with needs exactly eight columns.
    /// </summary>
    private static IReadOnlyList<GridLength> InvoiceLedgerWidths()
    {
        return
        [
            new GridLength(0.9, GridUnitType.Star),
            new GridLength(1.4, GridUnitType.Star),
            new GridLength(0.9, GridUnitType.Star),
            new GridLength(0.9, GridUnitType.Star),
            new GridLength(0.9, GridUnitType.Star),
            new GridLength(0.9, GridUnitType.Star),
            new GridLength(0.9, GridUnitType.Star),
            new GridLength(0.9, GridUnitType.Star)
        ];
    }

    private void PrintStandardRangeReport(DateTime start, DateTime end)
    {
        // Both ends of the range are inclusive and compare dates only. With an end of 31 Jan
        // 09:00, a transaction at 31 Jan 23:00 is still included. Invoices and bills are filtered
        // by due date.
        var transactions = ActiveCompany.Transactions.Where(transaction => transaction.Date.Date >= start.Date && transaction.Date.Date <= end.Date).ToList();
        var invoices = ActiveCompany.Invoices.Where(invoice => invoice.DueDate.Date >= start.Date && invoice.DueDate.Date <= end.Date).ToList();
        var bills = ActiveCompany.AccountsPayableEntries.Where(bill => bill.DueDate.Date >= start.Date && bill.DueDate.Date <= end.Date).ToList();
        var title = $"{ActiveCompany.Profile.BusinessName} - {_localization.T("Reports")} {start:d} - {end:d}";

        // Start and end are truncated to dates before being passed on. The monthly totals are
        // always left out of this report.
        PrintStandardReportDocument(title, transactions, invoices, bills, start.Date, end.Date, includeMonthlyTotals: false, includeMonthSeparators: true, includeAttachments: StandardReportAttachmentsCheckBox.IsChecked == true);
    }

    /// <summary>
    /// Produces 14 headers: Description, twelve abbreviated month names and YearTotal.
    /// AbbreviatedMonthNames can hold a thirteenth entry, and the month - 1 index over 1..12 reads
    /// only the first twelve.
    /// </summary>
    private string[] YearGroupedReportHeaders()
    {
        var headers = new List<string> { _localization.T("Description") };
        headers.AddRange(Enumerable.Range(1, 12).Select(month => CultureInfo.CurrentCulture.DateTimeFormat.AbbreviatedMonthNames[month - 1]));
        headers.Add(_localization.T("YearTotal"));
        return headers.ToArray();
    }

    private static IReadOnlyList<GridLength> YearGroupedReportWidths()
    {
        var widths = new List<GridLength> { new(2.2, GridUnitType.Star) };
        // One description width plus 13 equal widths gives 14 columns, matching the 14 headers
        // from YearGroupedReportHeaders.
        widths.AddRange(Enumerable.Repeat(new GridLength(0.72, GridUnitType.Star), 13));
        return widths;
    }

    private IEnumerable<string[]> YearGroupedReportRows(IEnumerable<BookkeepingTransaction> transactions, Func<BookkeepingTransaction, string> groupSelector)
    {
        return transactions
            .GroupBy(groupSelector, StringComparer.CurrentCultureIgnoreCase)
            .OrderBy(group => group.Key, StringComparer.CurrentCultureIgnoreCase)
            .Select(group =>
            {
                // Each cell sums the group's transactions whose Date.Month equals that column's
                // month. A month with no transactions still shows a zero currency amount rather
                // than a blank cell.
                var monthAmounts = Enumerable.Range(1, 12)
                    .Select(month => group.Where(transaction => transaction.Date.Month == month).Sum(transaction => transaction.Amount).ToString("C"))
                    .ToArray();
                // The row is the group key, then twelve month cells, then the sum of the whole
                // group. When all transactions fall in one year, that last value equals the sum of
                // the twelve cells.
                return new[] { group.Key }.Concat(monthAmounts).Append(group.Sum(transaction => transaction.Amount).ToString("C")).ToArray();
            });
    }

    private IEnumerable<string[]> PeriodGroupedReportRows(IEnumerable<BookkeepingTransaction> transactions, Func<BookkeepingTransaction, string> groupSelector)
    {
        return transactions
            .GroupBy(groupSelector, StringComparer.CurrentCultureIgnoreCase)
            .OrderBy(group => group.Key, StringComparer.CurrentCultureIgnoreCase)
            .Select(group => new[]
            {
                group.Key,
                CalculateDebitTotal(group).ToString("C"),
                CalculateCreditTotal(group).ToString("C"),
                group.Sum(transaction => transaction.Amount).ToString("C")
            });
    }

    private string SelectedReportType()
    {
        // Falls back to "Standard" when nothing is selected or the selected item has no Tag.
        return (ReportTypeSelector.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "Standard";
    }

    private string SelectedReportFilter()
    {
        // Reads SelectedValue rather than an item's Tag, and gives an empty string when nothing is
        // selected.
        return ReportTransactionFilterSelector.SelectedValue?.ToString() ?? "";
    }

    private string SelectedAccountingBasis()
    {
        // The null-conditional on the selector itself lets this run while AccountingBasisSelector
        // is still null, returning "Cash".
        return (AccountingBasisSelector?.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "Cash";
    }

    private string SelectedInvoicePrintMode()
    {
        return (InvoicePrintModeSelector.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "Reports";
    }

    private string SelectedInvoiceGroupBy()
    {
        return (InvoiceGroupBySelector.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "Customer";
    }

    private string SelectedAccountsPayableGroupBy()
    {
        // AccountsPayableGroupBySelector is also checked for null, and "Vendor" is the fallback,
        // which matches the default branch of AccountsPayableGroupKey.
        return (AccountsPayableGroupBySelector?.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "Vendor";
    }

    private string AccountsPayableStatus(AccountsPayableEntry bill)
    {
        // Paid takes precedence, so a paid bill past its due date still shows as Paid.
        if (bill.Paid)
        {
            return _localization.T("Paid");
        }

        // Only the date parts are compared. If today is the 10th, an unpaid bill due on the 9th is
        // Overdue, and one due on the 10th is Open.
        return bill.DueDate.Date < DateTime.Today ? _localization.T("Overdue") : _localization.T("Open");
    }

    private string AccountsPayableGroupKey(AccountsPayableEntry bill, string groupBy)
    {
        return groupBy switch
        {
            "Category" => string.IsNullOrWhiteSpace(bill.Category) ? _localization.T("Uncategorized") : bill.Category.Trim(),
            "Status" => AccountsPayableStatus(bill),
            _ => string.IsNullOrWhiteSpace(bill.Vendor) ? _localization.T("NewVendor") : bill.Vendor.Trim()
        };
    }

    private string ReportPeriodTitle(DateTime start, DateTime end, ReportPeriod period)
    {
        // For Year and Month only start is used: the year, or the month name with the year. Any
        // other period shows both dates in the short date format.
        return period switch
        {
            ReportPeriod.Year => start.Year.ToString(CultureInfo.CurrentCulture),
            ReportPeriod.Month => $"{CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(start.Month)} {start.Year}",
            _ => $"{start:d} - {end:d}"
        };
    }

    private FlowDocument CreateReportDocument(string title)
    {
        // Sets the page padding, font and colors shared by every report. Callers append their
        // sections after the two heading paragraphs added below.
        var document = new FlowDocument
        {
            PagePadding = new Thickness(48),
            FontFamily = new FontFamily("Segoe UI"),
            FontSize = 11,
            ColumnWidth = 760,
            Background = new SolidColorBrush(Color.FromRgb(255, 253, 248)),
            Foreground = new SolidColorBrush(Color.FromRgb(43, 41, 36))
        };
        document.Blocks.Add(new Paragraph(new Run(ActiveCompany.Profile.BusinessName))
        {
            FontSize = 24,
            FontWeight = FontWeights.SemiBold,
            Foreground = new SolidColorBrush(Color.FromRgb(70, 83, 56)),
            Margin = new Thickness(0, 0, 0, 2)
        });
        document.Blocks.Add(new Paragraph(new Run(title)) { FontSize = 15, FontWeight = FontWeights.SemiBold, Margin = new Thickness(0, 0, 0, 16) });
        return document;
    }
}
