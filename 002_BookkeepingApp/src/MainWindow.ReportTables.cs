/*
 * Builds printable report documents for the main window and handles the export, import and
 * data-grid edit events. Each print method creates a document with CreateReportDocument, adds
 * section headings and tables, can append attachment pages, and then passes the document to
 * PrintDocument. The table builders all follow one pattern: columns come from the supplied widths,
 * the header row goes first, a blank placeholder row stands in when there is no data, and month
 * separator rows are added on request. The grid handlers queue RefreshTotalsAndSaveAsync at
 * background dispatcher priority, and the cell handler first pushes the editor's pending value to
 * its source. Import and export run through file dialogs and report success or a caught failure in
 * a localized message box.
 */
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Net.Http;
using System.Printing;
using System.Security.Cryptography;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using BookkeepingApp.Localization;
using BookkeepingApp.Models;
using BookkeepingApp.Services;
using Microsoft.Win32;

namespace BookkeepingApp;

public partial class MainWindow : Window
{
    /// <summary>
    /// Adds a section heading paragraph to the document; its 18-unit top margin and 6-unit bottom
    /// margin set the heading apart from the table before it and tie it to the table after it.
    /// </summary>
    private static void AddReportSectionTitle(FlowDocument document, string title)
    {
        document.Blocks.Add(new Paragraph(new Run(title))
        {
            FontSize = 15,
            FontWeight = FontWeights.SemiBold,
            Foreground = new SolidColorBrush(Color.FromRgb(70, 83, 56)),
            Margin = new Thickness(0, 18, 0, 6)
        });
    }

    /// <summary>
    /// Builds a generic table from pre-formatted string rows, with one column for each entry in
    /// columnWidths. Every row, header included, is rendered by CreateInvoiceTableRow, and the flag
    /// is true only for the header. The header count and the number of widths are not checked
    /// against each other.
    /// </summary>
    private static Table CreateReportTable(
        string[] headers,
        IEnumerable<string[]> rows,
        params IReadOnlyList<GridLength> columnWidths)
    {
        var table = new Table { CellSpacing = 0, Margin = new Thickness(0, 0, 0, 10) };
        foreach (var width in columnWidths)
        {
            table.Columns.Add(new TableColumn { Width = width });
        }

        var group = new TableRowGroup();
        group.Rows.Add(CreateInvoiceTableRow(headers, true));

        // Materializing the rows once lets the emptiness check and the loop share a single
        // enumeration, which matters when rows is a lazy LINQ query such as the grouping in
        // PrintGroupedInvoiceReport.
        var list = rows.ToList();
        if (list.Count == 0)
        {
            // With no rows, a blank one-cell row is added so the printed table still shows a body
            // under its header.
            group.Rows.Add(CreateInvoiceTableRow(new[] { string.Empty }, false));
        }
        else
        {
            foreach (var row in list)
            {
                group.Rows.Add(CreateInvoiceTableRow(row, false));
            }
        }

        table.RowGroups.Add(group);
        return table;
    }

    /// <summary>
    /// Builds a transaction ledger sorted by date, with one row per transaction giving its date,
    /// description, category, debit and credit.
    /// </summary>
    private static Table CreateDailyLedgerTable(
        string[] headers,
        IEnumerable<BookkeepingTransaction> transactions,
        bool includeMonthSeparators,
        params IReadOnlyList<GridLength> widths)
    {
        var table = new Table { CellSpacing = 0, Margin = new Thickness(0, 0, 0, 10) };
        foreach (var width in widths)
        {
            table.Columns.Add(new TableColumn { Width = width });
        }

        var group = new TableRowGroup();
        group.Rows.Add(CreateInvoiceTableRow(headers, true));

        var list = transactions.OrderBy(transaction => transaction.Date).ToList();
        if (list.Count == 0)
        {
            group.Rows.Add(CreateInvoiceTableRow(new[] { string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty }, false));
        }
        else
        {
            // currentMonth starts at 0, which no DateTime.Month (1 to 12) equals, so the first
            // transaction always gets a separator. After that, only the month number is compared,
            // not the year, so a new separator appears whenever the month changes between
            // consecutive sorted rows.
            var currentMonth = 0;
            foreach (var transaction in list)
            {
                if (includeMonthSeparators && transaction.Date.Month != currentMonth)
                {
                    currentMonth = transaction.Date.Month;
                    // The separator spans headers.Length columns and uses the month name from the
                    // current culture, for example "March" under English cultures.
                    group.Rows.Add(CreateMonthSeparatorRow(CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(currentMonth), headers.Length));
                }

                group.Rows.Add(CreateInvoiceTableRow(
                    new[]
                    {
                        transaction.Date.ToString("d", CultureInfo.CurrentCulture),
                        transaction.Description,
                        transaction.Category,
                        transaction.Debit.GetValueOrDefault().ToString("C"),
                        transaction.Credit.GetValueOrDefault().ToString("C")
                    },
                    false));
            }
        }

        table.RowGroups.Add(group);
        return table;
    }

    /// <summary>
    /// Unlike the other table builders this is an instance method, because the status column is
    /// translated through _localization. Invoices are ordered by due date, and the month separators
    /// follow due dates rather than issue dates.
    /// </summary>
    private Table CreateInvoiceLedgerTable(
        string[] headers,
        IEnumerable<Invoice> invoices,
        bool includeMonthSeparators,
        IReadOnlyList<GridLength> widths)
    {
        var table = new Table { CellSpacing = 0, Margin = new Thickness(0, 0, 0, 10) };
        foreach (var width in widths)
        {
            table.Columns.Add(new TableColumn { Width = width });
        }

        var group = new TableRowGroup();
        group.Rows.Add(CreateInvoiceTableRow(headers, true));

        var list = invoices.OrderBy(invoice => invoice.DueDate).ToList();
        if (list.Count == 0)
        {
            group.Rows.Add(CreateInvoiceTableRow(
                new[] { string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty },
                false));
        }
        else
        {
            var currentMonth = 0;
            foreach (var invoice in list)
            {
                if (includeMonthSeparators && invoice.DueDate.Month != currentMonth)
                {
                    currentMonth = invoice.DueDate.Month;
                    group.Rows.Add(CreateMonthSeparatorRow(CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(currentMonth), headers.Length));
                }

                group.Rows.Add(CreateInvoiceTableRow(
                    new[]
                    {
                        invoice.Number,
                        invoice.Customer,
                        invoice.DueDate.ToString("d", CultureInfo.CurrentCulture),
                        _localization.T(invoice.Status.ToString()),
                        invoice.Subtotal.ToString("C"),
                        invoice.TaxableSubtotal.ToString("C"),
                        invoice.TaxAmount.ToString("C"),
                        invoice.Total.ToString("C")
                    },
                    false));
            }
        }

        table.RowGroups.Add(group);
        return table;
    }

    /// <summary>
    /// A separator is one cell spanning columnCount columns, drawn with only a bottom border so it
    /// reads as a sub-heading inside the table.
    /// </summary>
    private static TableRow CreateMonthSeparatorRow(string monthName, int columnCount)
    {
        var row = new TableRow();
        row.Cells.Add(new TableCell(new Paragraph(new Run(monthName))
        {
            Margin = new Thickness(0, 10, 0, 2)
        })
        {
            ColumnSpan = columnCount,
            Background = Brushes.Transparent,
            BorderBrush = new SolidColorBrush(Color.FromRgb(222, 212, 195)),
            BorderThickness = new Thickness(0, 0, 0, 1),
            Padding = new Thickness(8, 2, 8, 3),
            FontWeight = FontWeights.SemiBold,
            Foreground = new SolidColorBrush(Color.FromRgb(102, 96, 83))
        });
        return row;
    }

    /// <summary>
    /// Stacks a caption above a control in the panel. It sets the control's Margin and overwrites
    /// any margin the caller set before.
    /// </summary>
    private static void AddLabeledControl(Panel panel, string label, Control control)
    {
        panel.Children.Add(new TextBlock { Text = label, Margin = new Thickness(0, 6, 0, 2) });
        control.Margin = new Thickness(0, 0, 0, 8);
        panel.Children.Add(control);
    }

    /// <summary>
    /// Style for DataGrid cell text: it is centred vertically and cut off with an ellipsis when the
    /// column is too narrow.
    /// </summary>
    private static Style CreateCenteredGridTextStyle(TextAlignment textAlignment = TextAlignment.Left)
    {
        var style = new Style(typeof(TextBlock));
        style.Setters.Add(new Setter(VerticalAlignmentProperty, VerticalAlignment.Center));
        style.Setters.Add(new Setter(TextBlock.TextAlignmentProperty, textAlignment));
        style.Setters.Add(new Setter(TextBlock.TextTrimmingProperty, TextTrimming.CharacterEllipsis));
        return style;
    }

    /// <summary>
    /// Header style for DataGrid columns, so a header can be aligned to match its cells, such as
    /// right-aligned amounts.
    /// </summary>
    private static Style CreateGridHeaderStyle(HorizontalAlignment horizontalAlignment)
    {
        var style = new Style(typeof(DataGridColumnHeader));
        style.Setters.Add(new Setter(HorizontalContentAlignmentProperty, horizontalAlignment));
        return style;
    }

    /// <summary>
    /// Export starts from a save dialog whose suggested name is the business name, a hyphen, the
    /// format and ".csv". Only I/O and access-denied errors are caught and shown; any other
    /// exception escapes this async void handler.
    /// </summary>
    private async void ExportDataClicked(object sender, RoutedEventArgs e)
    {
        var format = SelectedExportFormat();
        var dialog = new SaveFileDialog
        {
            Title = _localization.T("Export"),
            Filter = "CSV files (*.csv)|*.csv",
            FileName = ActiveCompany.Profile.BusinessName + "-" + format + ".csv"
        };
        // ShowDialog returns bool?, so both a cancel (false) and null end the handler.
        if (dialog.ShowDialog() != true)
        {
            return;
        }

        try
        {
            await ExportSelectedFormatAsync(dialog.FileName, format);
            _ = MessageBox.Show(_localization.T("ExportComplete"));
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            _ = MessageBox.Show(_localization.T("ExportFailed") + ": " + ex.Message);
        }
    }

    private async void ImportDataClicked(object sender, RoutedEventArgs e)
    {
        var dialog = new OpenFileDialog
        {
            Title = _localization.T("Import"),
            Filter = "QuickBooks/CSV/JSON (*.csv;*.json)|*.csv;*.json|All files (*.*)|*.*"
        };
        if (dialog.ShowDialog() != true)
        {
            return;
        }

        try
        {
            // The extension is compared without regard to case, so ".JSON" goes to the JSON
            // importer; every other file, including those picked under "All files", is parsed as
            // CSV.
            if (Path.GetExtension(dialog.FileName).Equals(".json", StringComparison.OrdinalIgnoreCase))
            {
                await ImportJsonAsync(dialog.FileName);
            }
            else
            {
                await ImportCsvAsync(dialog.FileName);
            }

            // Totals are refreshed, saved and the company UI rebuilt only after the import
            // finished without an exception.
            await RefreshTotalsAndSaveAsync(true, true);
            RefreshActiveCompanyUi();
            _ = MessageBox.Show(_localization.T("ImportComplete"));
        }
        catch (Exception ex) when (ex is IOException or JsonException or FormatException or InvalidOperationException)
        {
            _ = MessageBox.Show(_localization.T("ImportFailed") + ": " + ex.Message);
        }
    }

    /// <summary>
    /// RowEditEnding is raised before the DataGrid commits the row, so the refresh is queued at
    /// Background priority and runs after the commit has been applied, not with the old values.
    /// Cancelled edits skip it.
    /// </summary>
    private async void GridRowEditEnding(object sender, DataGridRowEditEndingEventArgs e)
    {
        if (e.EditAction != DataGridEditAction.Commit)
        {
            return;
        }

        _ = await Dispatcher.InvokeAsync(async () =>
        {
            await RefreshTotalsAndSaveAsync(true, false);
        }, DispatcherPriority.Background);
    }

    private async void GridCellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
    {
        if (e.EditAction != DataGridEditAction.Commit)
        {
            return;
        }

        // The editor's current value is written to its bound source right away, so the queued
        // refresh reads the edited value rather than the one before the edit.
        if (e.EditingElement is TextBox editingTextBox)
        {
            editingTextBox.GetBindingExpression(TextBox.TextProperty)?.UpdateSource();
        }
        else if (e.EditingElement is ComboBox editingComboBox)
        {
            // A ComboBox may be bound through SelectedValue, SelectedItem or Text; the
            // null-conditional calls update whichever bindings exist and skip the rest.
            editingComboBox.GetBindingExpression(Selector.SelectedValueProperty)?.UpdateSource();
            editingComboBox.GetBindingExpression(Selector.SelectedItemProperty)?.UpdateSource();
            editingComboBox.GetBindingExpression(ComboBox.TextProperty)?.UpdateSource();
        }

        _ = await Dispatcher.InvokeAsync(async () =>
        {
            await RefreshTotalsAndSaveAsync(false, false);
        }, DispatcherPriority.Background);
    }

    /// <summary>
    /// Moving the current cell refreshes totals right away without deferral, which also covers
    /// edits that never raise a commit.
    /// </summary>
    private async void GridCurrentCellChanged(object? sender, EventArgs e)
    {
        await RefreshTotalsAndSaveAsync(false, false);
    }

    private void PrintSelectedReport(DateTime start, DateTime end, ReportPeriod period, int year, int? month)
    {
        // Description and Category reports go to the grouped report for any period. Every other
        // report type prints through PrintStandardRangeReport when the period is Range, and
        // otherwise through PrintReport with the year and optional month.
        switch (SelectedReportType())
        {
            case "Description":
                PrintGroupedTransactionReport(start, end, period, _localization.T("TransactionsByDescription"),
                    transaction => string.IsNullOrWhiteSpace(transaction.Description) ? _localization.T("NoDescription") : transaction.Description.Trim());
                return;
            case "Category":
                PrintGroupedTransactionReport(start, end, period, _localization.T("TransactionsByCategory"),
                    transaction => string.IsNullOrWhiteSpace(transaction.Category) ? _localization.T("Uncategorized") : transaction.Category.Trim());
                return;
        }

        if (period == ReportPeriod.Range)
        {
            PrintStandardRangeReport(start, end);
            return;
        }

        PrintReport(year, month);
    }

    private void PrintGroupedTransactionReport(
        DateTime start,
        DateTime end,
        ReportPeriod period,
        string reportName,
        Func<BookkeepingTransaction, string> groupSelector)
    {
        var selectedFilter = SelectedReportFilter();
        // The date range compares dates only and includes both ends, so a transaction late on the
        // end date is kept. A blank filter keeps everything; otherwise the group key must match
        // the filter, ignoring case under the current culture.
        var transactions = ActiveCompany.Transactions
            .Where(transaction => transaction.Date.Date >= start.Date && transaction.Date.Date <= end.Date)
            .Where(transaction => string.IsNullOrWhiteSpace(selectedFilter) || string.Equals(groupSelector(transaction), selectedFilter, StringComparison.CurrentCultureIgnoreCase))
            .OrderBy(transaction => transaction.Date)
            .ToList();

        var title = $"{ActiveCompany.Profile.BusinessName} - {reportName} {ReportPeriodTitle(start, end, period)}";
        var document = CreateReportDocument(title);
        AddReportSectionTitle(document, reportName);

        // Year reports use the year-grouped rows and widths, while other periods get a single
        // four-column totals table for each group.
        if (period == ReportPeriod.Year)
        {
            document.Blocks.Add(CreateReportTable(YearGroupedReportHeaders(), YearGroupedReportRows(transactions, groupSelector), YearGroupedReportWidths()));
        }
        else
        {
            document.Blocks.Add(CreateReportTable(
                new[] { _localization.T("Description"), _localization.T("DebitTotal"), _localization.T("CreditTotal"), _localization.T("Total") },
                PeriodGroupedReportRows(transactions, groupSelector),
                new[]
                {
                    new GridLength(2.4, GridUnitType.Star),
                    new GridLength(1, GridUnitType.Star),
                    new GridLength(1, GridUnitType.Star),
                    new GridLength(1, GridUnitType.Star)
                }));
        }

        AddReportSectionTitle(document, _localization.T("TransactionDetails"));
        document.Blocks.Add(CreateDailyLedgerTable(
            new[] { _localization.T("Date"), _localization.T("Description"), _localization.T("Category"), _localization.T("Debit"), _localization.T("Credit") },
            transactions,
            period == ReportPeriod.Year,
            new[]
            {
                new GridLength(0.9, GridUnitType.Star),
                new GridLength(2.4, GridUnitType.Star),
                new GridLength(1.4, GridUnitType.Star),
                new GridLength(1, GridUnitType.Star),
                new GridLength(1, GridUnitType.Star)
            }));

        // IsChecked is bool?, so an indeterminate checkbox counts as unchecked.
        if (GroupedReportAttachmentsCheckBox.IsChecked == true)
        {
            AppendAttachmentPages(document, TransactionAttachmentItems(transactions), true);
        }

        PrintDocument(document, title);
    }

    /// <summary>
    /// Prints invoices as a summary, then a ledger, then optional attachment pages; the caller's
    /// list is printed as given, with no filtering here.
    /// </summary>
    private void PrintInvoiceReport(string title, List<Invoice> invoices, bool includeMonthSeparators, bool includeAttachments)
    {
        var document = CreateReportDocument(title);
        AddInvoiceReportSummary(document, invoices);
        AddReportSectionTitle(document, _localization.T("InvoiceLedger"));
        document.Blocks.Add(CreateInvoiceLedgerTable(
            new[] { _localization.T("Invoice"), _localization.T("Customer"), _localization.T("DueDate"), _localization.T("Status"), _localization.T("Subtotal"), _localization.T("TaxableSubtotal"), TaxCollectedDisplayLabel(), _localization.T("Total") },
            invoices,
            includeMonthSeparators,
            InvoiceLedgerWidths()));

        if (includeAttachments)
        {
            AppendAttachmentPages(document, InvoiceAttachmentItems(invoices), true);
        }

        PrintDocument(document, title);
    }

    /// <summary>
    /// Invoices are grouped by InvoiceGroupKey for groupBy, which is also used as the localization
    /// key for the first column's header. Grouping ignores case and uses the first invoice's
    /// spelling of the key, so "acme" at $100 and "ACME" at $50 give one row "acme" with a count of
    /// 2 and a total of $150. The ledger that follows always has month separators.
    /// </summary>
    private void PrintGroupedInvoiceReport(string title, List<Invoice> invoices, string groupBy, bool includeAttachments)
    {
        var document = CreateReportDocument(title);
        AddInvoiceReportSummary(document, invoices);
        AddReportSectionTitle(document, _localization.T("Summary"));
        document.Blocks.Add(CreateReportTable(
            new[] { _localization.T(groupBy), _localization.T("InvoiceCount"), _localization.T("Subtotal"), TaxCollectedDisplayLabel(), _localization.T("Total") },
            invoices.GroupBy(invoice => InvoiceGroupKey(invoice, groupBy), StringComparer.CurrentCultureIgnoreCase)
                .OrderBy(group => group.Key, StringComparer.CurrentCultureIgnoreCase)
                .Select(group => new[]
                {
                    group.Key,
                    group.Count().ToString(CultureInfo.CurrentCulture),
                    group.Sum(invoice => invoice.Subtotal).ToString("C"),
                    group.Sum(invoice => invoice.TaxAmount).ToString("C"),
                    group.Sum(invoice => invoice.Total).ToString("C")
                }),
            new[]
            {
                new GridLength(2.2, GridUnitType.Star),
                new GridLength(0.9, GridUnitType.Star),
                new GridLength(1, GridUnitType.Star),
                new GridLength(1, GridUnitType.Star),
                new GridLength(1, GridUnitType.Star)
            }));

        AddReportSectionTitle(document, _localization.T("InvoiceLedger"));
        document.Blocks.Add(CreateInvoiceLedgerTable(
            new[] { _localization.T("Invoice"), _localization.T("Customer"), _localization.T("DueDate"), _localization.T("Status"), _localization.T("Subtotal"), _localization.T("TaxableSubtotal"), TaxCollectedDisplayLabel(), _localization.T("Total") },
            invoices,
            true,
            InvoiceLedgerWidths()));

        if (includeAttachments)
        {
            AppendAttachmentPages(document, InvoiceAttachmentItems(invoices), true);
        }

        PrintDocument(document, title);
    }

    /// <summary>
    /// Prints the payables summary, a ledger with optional month separators and, when asked, the
    /// attachment pages of the bills, in that order.
    /// </summary>
    private void PrintAccountsPayableReport(string title, List<AccountsPayableEntry> bills, bool includeMonthSeparators, bool includeAttachments)
    {
        var document = CreateReportDocument(title);
        AddAccountsPayableReportSummary(document, bills);
        AddReportSectionTitle(document, _localization.T("AccountsPayableLedger"));
        document.Blocks.Add(CreateAccountsPayableLedgerTable(bills, includeMonthSeparators));

        if (includeAttachments)
        {
            AppendAttachmentPages(document, PayableAttachmentItems(bills), true);
        }

        PrintDocument(document, title);
    }
}
