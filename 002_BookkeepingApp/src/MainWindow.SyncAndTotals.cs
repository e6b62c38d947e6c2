/*
 * Keeps the active company's ledger in step with paid bills and computes revenue, expense, payable
 * and taxable totals on a cash or accrual basis. It also maintains the customer and category
 * choice lists, saves DataGrid column widths and writes CSV exports. RefreshTotalsAndSaveAsync is
 * the central path: behind _refreshGate it syncs invoice and payable transactions, rebuilds
 * choices and summaries, optionally rebinds tables, then saves at once or queues a save. The flags
 * _isSyncing, _isBinding and _isApplyingColumnWidths stop work from starting again while this code
 * is itself changing data or column widths. Column-width handlers are attached once and must be
 * detached before they can be attached again.
 */
using BookkeepingApp.Models;
using ExcelDataReader;
using Microsoft.Win32;
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace BookkeepingApp;

public partial class MainWindow : Window
{
    /// <summary>
    /// Puts paid bills into the ledger in two passes. First it removes transactions linked to a
    /// payable id that no longer belongs to a paid bill. Then it updates the first transaction
    /// linked to each paid bill, or creates one if none exists. Unpaid bills get no transaction, so
    /// clearing Paid on a bill drops its payment from the ledger on the next sync.
    /// </summary>
    private void SyncAccountsPayableTransactions()
    {
        // A call made while a sync is already running returns at once, so changes to transactions
        // below cannot start a second pass over the same collections.
        if (_isSyncing)
        {
            return;
        }

        _isSyncing = true;

        try
        {
            // EnsurePayableKey runs on every paid bill before the id set is built. Any bill whose
            // PayableId is still blank afterwards is skipped by both later steps.
            foreach (var bill in ActiveCompany.AccountsPayableEntries.Where(bill => bill.Paid))
            {
                EnsurePayableKey(bill);
            }

            // The set is case-insensitive, matching the comparison used when looking up an
            // existing linked transaction below.
            var paidPayableIds = ActiveCompany.AccountsPayableEntries
                .Where(bill => bill.Paid && !string.IsNullOrWhiteSpace(bill.PayableId))
                .Select(bill => bill.PayableId!)
                .ToHashSet(StringComparer.OrdinalIgnoreCase);

            // Transactions with a blank SourcePayableId are never touched here; only those
            // pointing at an id outside the paid set are removed. Example: if bill "B1" is marked
            // unpaid, its linked transaction is deleted.
            RemoveTransactionsMatching(transaction =>
                !string.IsNullOrWhiteSpace(transaction.SourcePayableId)
                && !paidPayableIds.Contains(transaction.SourcePayableId));

            foreach (var bill in ActiveCompany.AccountsPayableEntries.Where(bill => bill.Paid && !string.IsNullOrWhiteSpace(bill.PayableId)))
            {
                // A paid bill with no PaidDate gets today's date stored on the bill itself, so the
                // payment date stays fixed on later syncs.
                bill.PaidDate ??= DateTime.Today;
                var transaction = ActiveCompany.Transactions.FirstOrDefault(existing =>
                    string.Equals(existing.SourcePayableId, bill.PayableId, StringComparison.OrdinalIgnoreCase));
                // Payments are always stored as negative amounts whatever the sign on the bill: an
                // Amount of 120 or -120 both become -120, so they count as debits.
                var amount = -Math.Abs(bill.Amount);
                var description = AccountsPayableTransactionDescription(bill);

                if (transaction is null)
                {
                    AddTransactionToActiveCompany(new BookkeepingTransaction(
                        bill.PaidDate ?? bill.DueDate,
                        description,
                        PayableTransactionCategory(bill),
                        amount)
                    {
                        SourcePayableId = bill.PayableId
                    });
                }
                else
                {
                    // An existing linked transaction is overwritten from the bill on every sync,
                    // so any ledger edits to its date, description, category or amount are
                    // replaced.
                    transaction.Date = bill.PaidDate ?? bill.DueDate;
                    transaction.Description = description;
                    transaction.Category = PayableTransactionCategory(bill);
                    transaction.Amount = amount;
                }
            }
        }
        finally
        {
            _isSyncing = false;
        }
    }

    /// <summary>
    /// A blank or whitespace category falls back to "Accounts Payable"; otherwise the bill's
    /// category is used as stored, untrimmed.
    /// </summary>
    private static string PayableTransactionCategory(AccountsPayableEntry bill) =>
        string.IsNullOrWhiteSpace(bill.Category) ? "Accounts Payable" : bill.Category;

    /// <summary>
    /// Builds the localized payment text followed by the trimmed vendor name, or by the localized
    /// new-vendor text when the vendor is blank.
    /// </summary>
    private string AccountsPayableTransactionDescription(AccountsPayableEntry bill)
    {
        var vendor = string.IsNullOrWhiteSpace(bill.Vendor) ? _localization.T("NewVendor") : bill.Vendor.Trim();
        return $"{_localization.T("AccountsPayablePayment")} {vendor}";
    }

    /// <summary>
    /// Moves every invoice onto the company's tax system. An invoice keeps its own rate unless that
    /// rate is zero or negative; then the profile default replaces it. Example: rate 0 with a
    /// default of 16 becomes 16, while a rate of 8 stays 8. RefreshTotals then recomputes each
    /// invoice with the new values.
    /// </summary>
    private void ApplyCompanyTaxRateToInvoices()
    {
        foreach (var invoice in ActiveCompany.Invoices)
        {
            invoice.TaxSystem = ActiveCompany.Profile.TaxSystem;
            invoice.TaxRate = invoice.TaxRate <= 0 ? ActiveCompany.Profile.DefaultTaxRate : invoice.TaxRate;
            invoice.RefreshTotals();
        }
    }

    /// <summary>
    /// Adds positive transactions that have no SourceInvoiceNumber to invoice Subtotals.
    /// Invoice-linked transactions are excluded so a paid invoice is not counted twice. Under
    /// "Accrual" every invoice counts; otherwise only Paid ones do. SelectedAccountingBasis is read
    /// once per invoice inside the filter.
    /// </summary>
    private decimal CalculateRevenue(IEnumerable<BookkeepingTransaction> transactions, IEnumerable<Invoice> invoices)
    {
        var standaloneRevenue = transactions
            .Where(transaction => transaction.Amount > 0 && string.IsNullOrWhiteSpace(transaction.SourceInvoiceNumber))
            .Sum(transaction => transaction.Amount);
        var invoiceRevenue = invoices
            .Where(invoice => SelectedAccountingBasis() == "Accrual" || invoice.Status == InvoiceStatus.Paid)
            .Sum(invoice => invoice.Subtotal);

        return standaloneRevenue + invoiceRevenue;
    }

    /// <summary>
    /// Adds the magnitude of negative transactions not linked to a payable to bill amounts. Bills
    /// count under "Accrual", or only when paid otherwise. Payable-linked transactions are left out
    /// because their bill is already in the sum. Example: standalone -50 and -30 give 80; add a
    /// paid 120 bill for 200. Bill amounts are summed as stored, without Math.Abs.
    /// </summary>
    private decimal CalculateExpenses(IEnumerable<BookkeepingTransaction> transactions, IEnumerable<AccountsPayableEntry> bills)
    {
        var standaloneExpenses = Math.Abs(transactions
            .Where(transaction => transaction.Amount < 0 && string.IsNullOrWhiteSpace(transaction.SourcePayableId))
            .Sum(transaction => transaction.Amount));
        var recognizedBills = bills
            .Where(bill => SelectedAccountingBasis() == "Accrual" || bill.Paid)
            .Sum(bill => bill.Amount);

        return standaloneExpenses + recognizedBills;
    }

    /// <summary>
    /// Open payables are the sum of unpaid bill amounts, the same under either accounting basis.
    /// </summary>
    private static decimal CalculateAccountsPayable(IEnumerable<AccountsPayableEntry> bills)
    {
        return bills.Where(bill => !bill.Paid).Sum(bill => bill.Amount);
    }

    /// <summary>
    /// Uses the same selection as CalculateRevenue but takes each invoice's TaxableSubtotal, while
    /// standalone positive transactions count in full.
    /// </summary>
    private decimal CalculateTaxableIncome(IEnumerable<BookkeepingTransaction> transactions, IEnumerable<Invoice> invoices)
    {
        var incomeTransactions = transactions
            .Where(transaction => transaction.Amount > 0 && string.IsNullOrWhiteSpace(transaction.SourceInvoiceNumber))
            .Sum(transaction => transaction.Amount);
        var invoiceIncome = invoices
            .Where(invoice => SelectedAccountingBasis() == "Accrual" || invoice.Status == InvoiceStatus.Paid)
            .Sum(invoice => invoice.TaxableSubtotal);

        return incomeTransactions + invoiceIncome;
    }

    /// <summary>
    /// The debit total keeps its negative sign; zero-amount transactions fall into neither the
    /// debit nor the credit total.
    /// </summary>
    private static decimal CalculateDebitTotal(IEnumerable<BookkeepingTransaction> transactions) =>
        transactions.Where(transaction => transaction.Amount < 0).Sum(transaction => transaction.Amount);

    private static decimal CalculateCreditTotal(IEnumerable<BookkeepingTransaction> transactions) =>
        transactions.Where(transaction => transaction.Amount > 0).Sum(transaction => transaction.Amount);

    /// <summary>
    /// While tables are being bound, a refresh is dropped rather than queued, and returns before
    /// touching the gate. Otherwise it runs the syncs, choice and summary updates, an optional
    /// rebind, and a save. An InvalidOperationException ends the refresh without a message; IO and
    /// access errors show the localized save-failed text.
    /// </summary>
    private async Task RefreshTotalsAndSaveAsync(bool rebindTables, bool saveImmediately = true)
    {
        if (_isBinding)
        {
            return;
        }

        // Every path after this wait reaches the Release in the finally block.
        await _refreshGate.WaitAsync();

        try
        {
            // Both syncs run before the choice lists, metrics and summaries so those are computed
            // from the current transaction list.
            SyncInvoiceTransactions();
            SyncAccountsPayableTransactions();
            RefreshCustomerChoices();
            RefreshCategoryChoices();
            UpdateMetrics();
            UpdateReportCards();
            UpdateReconciliationSummary();
            UpdateBookkeepingSummaries();

            if (rebindTables)
            {
                // SubscribeToCurrentRows comes after BindFilteredTables so its subscriptions
                // target the rows just bound.
                BindYearSelectors();
                BindFilteredTables();
                SubscribeToCurrentRows();
            }

            // When saveImmediately is false, the save is deferred to QueueWorkspaceSave instead of
            // awaited here.
            if (saveImmediately)
            {
                await SaveWorkspaceAsync();
            }
            else
            {
                QueueWorkspaceSave();
            }
        }
        catch (InvalidOperationException)
        {
        }
        catch (IOException exception)
        {
            MessageBox.Show($"{_localization.T("SaveFailed")}: {exception.Message}");
        }
        catch (UnauthorizedAccessException exception)
        {
            MessageBox.Show($"{_localization.T("SaveFailed")}: {exception.Message}");
        }
        finally
        {
            // Released in finally so a caught exception or failed save never leaves later
            // refreshes waiting forever.
            _refreshGate.Release();
        }
    }

    /// <summary>
    /// Duplicate names differing only in case collapse to the first spelling found, then the list
    /// is sorted with the default string comparer.
    /// </summary>
    private List<string> ExistingCustomers() =>
        ActiveCompany.Invoices
            .Select(invoice => invoice.Customer)
            .Where(customer => !string.IsNullOrWhiteSpace(customer))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .OrderBy(customer => customer)
            .ToList();

    /// <summary>
    /// Updates CustomerChoices in place instead of replacing it. Missing names are appended at the
    /// end, so the list is not re-sorted. Entries no longer used by any invoice are then removed,
    /// walking backwards so RemoveAt does not shift indices still to be visited. A name added
    /// through AddCustomerChoice but not yet on an invoice is dropped here.
    /// </summary>
    private void RefreshCustomerChoices()
    {
        var customers = ExistingCustomers();
        foreach (var customer in customers.Where(customer => !CustomerChoices.Contains(customer, StringComparer.OrdinalIgnoreCase)))
        {
            CustomerChoices.Add(customer);
        }

        for (var index = CustomerChoices.Count - 1; index >= 0; index--)
        {
            if (!customers.Contains(CustomerChoices[index], StringComparer.OrdinalIgnoreCase))
            {
                CustomerChoices.RemoveAt(index);
            }
        }
    }

    /// <summary>
    /// Blank names and case-insensitive duplicates are ignored; a new name is stored trimmed.
    /// </summary>
    private void AddCustomerChoice(string customer)
    {
        if (string.IsNullOrWhiteSpace(customer) || CustomerChoices.Contains(customer, StringComparer.OrdinalIgnoreCase))
        {
            return;
        }

        CustomerChoices.Add(customer.Trim());
    }

    /// <summary>
    /// Each handler is kept with its descriptor and column in _columnWidthHandlers so
    /// DetachColumnWidthPersistence can remove exactly those handlers. The lambda captures the grid
    /// and column names used to build the storage key.
    /// </summary>
    private void AttachColumnWidthPersistence()
    {
        if (_columnWidthHandlersAttached)
        {
            return;
        }

        _columnWidthHandlersAttached = true;
        foreach (var (gridName, columns) in GridColumnsForPersistence())
        {
            foreach (var (columnName, column) in columns)
            {
                var descriptor = DependencyPropertyDescriptor.FromProperty(DataGridColumn.WidthProperty, typeof(DataGridColumn));
                if (descriptor is not null)
                {
                    EventHandler handler = (_, _) => ColumnWidthChanged(gridName, columnName, column);
                    descriptor.AddValueChanged(column, handler);
                    _columnWidthHandlers.Add((descriptor, column, handler));
                }
            }
        }
    }

    private void DetachColumnWidthPersistence()
    {
        foreach (var (descriptor, column, handler) in _columnWidthHandlers)
        {
            descriptor.RemoveValueChanged(column, handler);
        }

        _columnWidthHandlers.Clear();
        _columnWidthHandlersAttached = false;
    }

    /// <summary>
    /// Ignores width changes during binding, while saved widths are being applied, or when
    /// ActualWidth is not positive, so layout passes cannot overwrite stored widths. The key is
    /// "Grid.Column", for example "Invoices.DueDate". The save is queued rather than run here.
    /// </summary>
    private void ColumnWidthChanged(string gridName, string columnName, DataGridColumn column)
    {
        if (_isBinding || _isApplyingColumnWidths || column.ActualWidth <= 0)
        {
            return;
        }

        ActiveCompany.GridColumnWidths[$"{gridName}.{columnName}"] = column.ActualWidth;
        QueueWorkspaceSave();
    }

    /// <summary>
    /// Copies every column's current width into the company without queuing a save; columns with
    /// zero width keep their previously stored value.
    /// </summary>
    private void SaveCurrentColumnWidths()
    {
        foreach (var (gridName, columns) in GridColumnsForPersistence())
        {
            foreach (var (columnName, column) in columns)
            {
                if (column.ActualWidth > 0)
                {
                    ActiveCompany.GridColumnWidths[$"{gridName}.{columnName}"] = column.ActualWidth;
                }
            }
        }
    }

    /// <summary>
    /// _isApplyingColumnWidths stays set while widths are assigned, so the value-changed handlers
    /// fired by each assignment do not write back. Stored widths of 20 or less are ignored: a saved
    /// 15 leaves the column at its existing width.
    /// </summary>
    private void ApplySavedColumnWidths()
    {
        _isApplyingColumnWidths = true;
        try
        {
            foreach (var (gridName, columns) in GridColumnsForPersistence())
            {
                foreach (var (columnName, column) in columns)
                {
                    if (ActiveCompany.GridColumnWidths.TryGetValue($"{gridName}.{columnName}", out var width) && width > 20)
                    {
                        column.Width = new DataGridLength(width);
                    }
                }
            }
        }
        finally
        {
            _isApplyingColumnWidths = false;
        }
    }

    /// <summary>
    /// One list of grids and columns drives attaching, saving and applying widths. Keys come from
    /// these names, so renaming one orphans its saved width. Items are yielded lazily, so the
    /// column fields are read only when enumerated.
    /// </summary>
    private IEnumerable<(string GridName, IEnumerable<(string ColumnName, DataGridColumn Column)> Columns)> GridColumnsForPersistence()
    {
        yield return ("Transactions", new (string, DataGridColumn)[]
        {
            ("Date", TransactionDateColumn),
            ("Description", TransactionDescriptionColumn),
            ("Category", TransactionCategoryColumn),
            ("Debit", TransactionDebitColumn),
            ("Credit", TransactionCreditColumn)
        });
        yield return ("Invoices", new (string, DataGridColumn)[]
        {
            ("Number", InvoiceNumberColumn),
            ("Customer", InvoiceCustomerColumn),
            ("Category", InvoiceCategoryColumn),
            ("DueDate", InvoiceDueColumn),
            ("Status", InvoiceStatusColumn),
            ("Subtotal", InvoiceSubtotalColumn),
            ("Tax", InvoiceTaxColumn),
            ("Total", InvoiceTotalColumn)
        });
    }

    /// <summary>
    /// The invoice tax column is headed with the localized "IVA" text for MexicoIva and with the
    /// generic tax text for every other system.
    /// </summary>
    private void UpdateTaxLabels()
    {
        TaxRateLabel.Text = TaxRateDisplayLabel();
        InvoiceTaxColumn.Header = ActiveCompany.Profile.TaxSystem == TaxSystem.MexicoIva ? _localization.T("IVA") : _localization.T("Tax");
    }

    /// <summary>
    /// Clears and refills the choice lists so their labels follow the current language; only
    /// EditableInvoiceStatuses are offered. Category types are added as raw enum values with no
    /// label.
    /// </summary>
    private void RefreshLocalizedChoices()
    {
        InvoiceStatusChoices.Clear();
        foreach (var status in EditableInvoiceStatuses)
        {
            InvoiceStatusChoices.Add(new Choice<InvoiceStatus>(status, _localization.T(status.ToString())));
        }

        InvoiceLineTypeChoices.Clear();
        foreach (var lineType in InvoiceLineTypes)
        {
            InvoiceLineTypeChoices.Add(new Choice<InvoiceLineType>(lineType, _localization.T(lineType.ToString())));
        }

        CategoryTypeChoices.Clear();
        foreach (var type in Enum.GetValues<CategoryType>())
        {
            CategoryTypeChoices.Add(type);
        }
    }

    /// <summary>
    /// Orders names by Code, then Name, and drops blank names, but that order applies only when the
    /// list starts empty. After that, the same add-then-remove-backwards sync as for customers
    /// appends new names at the end.
    /// </summary>
    private void RefreshCategoryChoices()
    {
        var categories = ActiveCompany.Categories
            .OrderBy(category => category.Code, StringComparer.OrdinalIgnoreCase)
            .ThenBy(category => category.Name, StringComparer.OrdinalIgnoreCase)
            .Select(category => category.Name)
            .Where(category => !string.IsNullOrWhiteSpace(category))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();

        foreach (var category in categories.Where(category => !CategoryChoices.Contains(category, StringComparer.OrdinalIgnoreCase)))
        {
            CategoryChoices.Add(category);
        }

        for (var index = CategoryChoices.Count - 1; index >= 0; index--)
        {
            if (!categories.Contains(CategoryChoices[index], StringComparer.OrdinalIgnoreCase))
            {
                CategoryChoices.RemoveAt(index);
            }
        }
    }

    private void AddCategoryChoice(string category)
    {
        if (string.IsNullOrWhiteSpace(category) || CategoryChoices.Contains(category, StringComparer.OrdinalIgnoreCase))
        {
            return;
        }

        CategoryChoices.Add(category.Trim());
    }

    /// <summary>
    /// Uses the Tag of the selected ComboBoxItem, and falls back to "GeneralLedger" when nothing is
    /// selected, the item is not a ComboBoxItem, or its Tag is null.
    /// </summary>
    private string SelectedExportFormat() =>
        ExportFormatSelector.SelectedItem is ComboBoxItem item ? item.Tag?.ToString() ?? "GeneralLedger" : "GeneralLedger";

    /// <summary>
    /// Xero writes a single file at fileName itself; every other format writes two files beside it.
    /// Any unrecognized format gets the general-ledger export.
    /// </summary>
    private async Task ExportSelectedFormatAsync(string fileName, string exportFormat)
    {
        switch (exportFormat)
        {
            case "QuickBooks":
                await ExportSplitCsvAsync(fileName, ToQuickBooksTransactionsCsv(), ToQuickBooksInvoicesCsv(), "quickbooks");
                break;
            case "Xero":
                await File.WriteAllTextAsync(fileName, ToXeroBankStatementCsv());
                break;
            case "FreshBooks":
                await ExportSplitCsvAsync(fileName, ToFreshBooksExpensesCsv(), ToFreshBooksInvoicesCsv(), "freshbooks");
                break;
            default:
                await ExportSplitCsvAsync(fileName, ToTransactionsCsv(), ToInvoicesCsv(), "general-ledger");
                break;
        }
    }

    /// <summary>
    /// The chosen file's extension is dropped and two files are written in its folder. Example:
    /// books.csv with suffix "quickbooks" gives books-quickbooks-transactions.csv and
    /// books-quickbooks-invoices.csv.
    /// </summary>
    private static async Task ExportSplitCsvAsync(string fileName, string transactionsCsv, string invoicesCsv, string suffix)
    {
        var directory = Path.GetDirectoryName(fileName)!;
        var basePath = Path.Combine(directory, Path.GetFileNameWithoutExtension(fileName));
        await File.WriteAllTextAsync($"{basePath}-{suffix}-transactions.csv", transactionsCsv);
        await File.WriteAllTextAsync($"{basePath}-{suffix}-invoices.csv", invoicesCsv);
    }

    /// <summary>
    /// Rows are sorted by date and dates written as yyyy-MM-dd. Numbers use the invariant culture
    /// so the decimal separator is always a period. A missing Debit or Credit is written as 0.
    /// </summary>
    private string ToTransactionsCsv()
    {
        var builder = new StringBuilder();
        builder.AppendLine("Date,Description,Category,Debit,Credit,Amount");
        foreach (var item in ActiveCompany.Transactions.OrderBy(transaction => transaction.Date))
        {
            builder.AppendLine(string.Join(",",
                Csv(item.Date.ToString("yyyy-MM-dd")),
                Csv(item.Description),
                Csv(item.Category),
                Csv(item.Debit.GetValueOrDefault().ToString(CultureInfo.InvariantCulture)),
                Csv(item.Credit.GetValueOrDefault().ToString(CultureInfo.InvariantCulture)),
                Csv(item.Amount.ToString(CultureInfo.InvariantCulture))));
        }

        return builder.ToString();
    }
}
