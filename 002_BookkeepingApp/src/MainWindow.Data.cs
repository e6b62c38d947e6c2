/*
 * Binds the main window's grids, metric tiles and report text to the active company's records,
 * filtering transactions and invoices by the year and month chosen in their selectors.
 * BindFilteredTables rebuilds every grid, then refreshes the attachment grids and summaries. The
 * selection handlers store the last real selection in fields, which the attachment grids then
 * follow. Double-clicking a recent activity row opens the matching view, sets its period, rebinds
 * and selects the row. UpdateMetrics and UpdateReportCards turn shared calculation helpers into
 * currency text.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json;
using BookkeepingApp.Models;
using BookkeepingApp.Services;

namespace BookkeepingApp;

public partial class MainWindow
{
    /// <summary>
    /// Attachments and summaries are refreshed last, so they read selections and totals against the
    /// lists just assigned to the grids.
    /// </summary>
    private void BindFilteredTables()
    {
        var transactionYear = SelectedYear(TransactionsYearSelector);
        var invoiceYear = SelectedYear(InvoicesYearSelector);
        var transactionMonth = SelectedMonth(TransactionsMonthSelector);
        var invoiceMonth = SelectedMonth(InvoicesMonthSelector);

        // Recent activity ignores the year and month selectors: it merges transactions, invoices
        // and bills, newest first, and keeps at most eight rows.
        RecentTransactionsGrid.ItemsSource = RecentActivityItems()
            .OrderByDescending(item => item.Date)
            .Take(8)
            .ToList();
        // Transactions need an exact year match; the month test goes through MonthMatches, so the
        // rule for the month selector lives there.
        TransactionsGrid.ItemsSource = ActiveCompany.Transactions
            .Where(transaction => transaction.Date.Year == transactionYear
                && MonthMatches(transaction.Date.Month, transactionMonth))
            .OrderByDescending(transaction => transaction.Date)
            .ToList();
        InvoicesGrid.ItemsSource = ActiveCompany.Invoices
            .Where(invoice => invoice.DueDate.Year == invoiceYear
                && MonthMatches(invoice.DueDate.Month, invoiceMonth))
            .OrderByDescending(invoice => invoice.DueDate)
            .ToList();
        // These grids are unfiltered and get the company's collections directly rather than a
        // fresh list.
        CategoriesGrid.ItemsSource = ActiveCompany.Categories;
        AccountsPayableGrid.ItemsSource = ActiveCompany.AccountsPayableEntries;
        FixedAssetsGrid.ItemsSource = ActiveCompany.FixedAssets;
        ReconciliationGrid.ItemsSource = ReconciliationTransactions();
        ReconciliationHistoryGrid.ItemsSource = ActiveCompany.BankReconciliations
            .OrderByDescending(reconciliation => reconciliation.StatementDate)
            .ThenBy(reconciliation => reconciliation.Account)
            .ToList();
        BindSelectedAttachments();
        UpdateReconciliationSummary();
        UpdateBookkeepingSummaries();
    }

    private void BindSelectedAttachments()
    {
        // Each attachment grid shows newest attachments first and gets an empty list when nothing
        // is selected. The invoice grid is read directly, while the others go through helper
        // methods.
        TransactionAttachmentsGrid.ItemsSource = SelectedTransaction()?.Attachments
            .OrderByDescending(attachment => attachment.AddedOn)
            .ToList() ?? [];
        InvoiceAttachmentsGrid.ItemsSource = (InvoicesGrid.SelectedItem as Invoice)?.Attachments
            .OrderByDescending(attachment => attachment.AddedOn)
            .ToList() ?? [];
        PayableAttachmentsGrid.ItemsSource = SelectedPayable()?.Attachments
            .OrderByDescending(attachment => attachment.AddedOn)
            .ToList() ?? [];
        FixedAssetAttachmentsGrid.ItemsSource = SelectedFixedAsset()?.Attachments
            .OrderByDescending(attachment => attachment.AddedOn)
            .ToList() ?? [];
    }

    /// <summary>
    /// One handler serves the transaction, payable and fixed asset grids, and the sender check
    /// decides which remembered selection to update.
    /// </summary>
    private void RecordSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
    {
        // Events raised while _isBinding is true are ignored, so a rebind neither replaces the
        // remembered selection nor rebinds attachments mid-refresh.
        if (_isBinding)
        {
            return;
        }

        // WPF can clear SelectedItem while it recalculates a refreshed collection. Keep
        // the last real selection.
        if (sender == TransactionsGrid && TransactionsGrid.SelectedItem is BookkeepingTransaction transaction)
        {
            _selectedTransaction = transaction;
        }

        if (sender == AccountsPayableGrid && AccountsPayableGrid.SelectedItem is AccountsPayableEntry payable)
        {
            _selectedPayable = payable;
        }

        if (sender == FixedAssetsGrid && FixedAssetsGrid.SelectedItem is FixedAsset fixedAsset)
        {
            _selectedFixedAsset = fixedAsset;
        }

        // This runs even when the selection came back empty, so the attachment grids always
        // reflect what the selection helpers now return.
        BindSelectedAttachments();
    }

    private void CategorySelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
    {
        if (_isBinding)
        {
            return;
        }

        // A null selection leaves the previous category in _selectedCategory.
        if (CategoriesGrid.SelectedItem is BookkeepingCategory category)
        {
            _selectedCategory = category;
        }
    }

    private void RecentTransactionsGridDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
        if (RecentTransactionsGrid.SelectedItem is not RecentActivityItem item)
        {
            return;
        }

        // The order matters: the view is shown, the period selectors are set, the grids are
        // rebound and only then is the item selected. Selecting earlier could target a row that
        // the old filter had left out. Bills skip the period step because their grid is
        // unfiltered. Other target types do nothing.
        switch (item.Target)
        {
            case BookkeepingTransaction transaction:
                ShowTransactions(sender, e);
                SelectTransactionPeriod(transaction);
                BindFilteredTables();
                SelectGridItem(TransactionsGrid, transaction);
                break;
            case Invoice invoice:
                ShowInvoices(sender, e);
                SelectInvoicePeriod(invoice);
                BindFilteredTables();
                SelectGridItem(InvoicesGrid, invoice);
                break;
            case AccountsPayableEntry bill:
                ShowAccountsPayable(sender, e);
                BindFilteredTables();
                SelectGridItem(AccountsPayableGrid, bill);
                break;
        }
    }

    private IEnumerable<RecentActivityItem> RecentActivityItems()
    {
        // Transactions with a non-blank SourceInvoiceNumber or SourcePayableId are skipped,
        // leaving those records to the invoice and bill rows added below.
        return ActiveCompany.Transactions
            .Where(transaction => string.IsNullOrWhiteSpace(transaction.SourceInvoiceNumber)
                && string.IsNullOrWhiteSpace(transaction.SourcePayableId))
            .Select(transaction => new RecentActivityItem(
                transaction.Date,
                transaction.Description,
                transaction.Category,
                transaction.Amount,
                transaction))
            .Concat(ActiveCompany.Invoices.Select(invoice => new RecentActivityItem(
                invoice.DueDate,
                $"{_localization.T("Invoice")} {invoice.Number} - {invoice.Customer}",
                invoice.Category,
                invoice.Total,
                invoice)))
            .Concat(ActiveCompany.AccountsPayableEntries.Select(bill => new RecentActivityItem(
                bill.PaidDate ?? bill.DueDate,
                $"{_localization.T("AccountsPayableEntries")} - {bill.Vendor} - {PayableDescription(bill)}",
                bill.Category,
                -Math.Abs(bill.Amount),
                bill)));
    }

    private void SelectTransactionPeriod(BookkeepingTransaction transaction)
    {
        // The year is set through SelectedItem and the month through SelectedValue, so the month
        // selector's values must be month numbers, for example 3 for March.
        TransactionsYearSelector.SelectedItem = transaction.Date.Year;
        TransactionsMonthSelector.SelectedValue = transaction.Date.Month;
    }

    private void SelectInvoicePeriod(Invoice invoice)
    {
        InvoicesYearSelector.SelectedItem = invoice.DueDate.Year;
        InvoicesMonthSelector.SelectedValue = invoice.DueDate.Month;
    }

    /// <summary>
    /// The item must already be in the grid's ItemsSource for selecting and scrolling to it to
    /// work; focus moves the keyboard to the grid.
    /// </summary>
    private static void SelectGridItem(System.Windows.Controls.DataGrid grid, object item)
    {
        grid.SelectedItem = item;
        grid.ScrollIntoView(item);
        grid.Focus();
    }

    private void UpdateMetrics()
    {
        // These tiles cover all years, unlike the report cards. An invoice counts as open for any
        // status other than Paid.
        var income = CalculateRevenue(ActiveCompany.Transactions, ActiveCompany.Invoices);
        var expenses = CalculateExpenses(ActiveCompany.Transactions, ActiveCompany.AccountsPayableEntries);
        var profit = income - expenses;
        var openInvoices = ActiveCompany.Invoices.Count(i => i.Status != InvoiceStatus.Paid);
        IncomeMetric.Text = income.ToString("C");
        ExpenseMetric.Text = expenses.ToString("C");
        ProfitMetric.Text = profit.ToString("C");
        InvoicesMetric.Text = openInvoices.ToString();
    }

    private void UpdateReportCards()
    {
        // Transactions are filtered to the report year by Date, while invoices and payables are
        // filtered by DueDate.
        var year = SelectedYear(ReportsYearSelector);
        var transactions = ActiveCompany.Transactions.Where(transaction => transaction.Date.Year == year).ToList();
        var invoices = ActiveCompany.Invoices.Where(invoice => invoice.DueDate.Year == year).ToList();
        var payables = ActiveCompany.AccountsPayableEntries.Where(bill => bill.DueDate.Year == year).ToList();
        var income = CalculateRevenue(transactions, invoices);
        var expenses = CalculateExpenses(transactions, payables);
        var profit = income - expenses;
        var debitTotal = CalculateDebitTotal(transactions);
        var creditTotal = CalculateCreditTotal(transactions);
        var accountsReceivable = ReportCalculator.CalculateAccountsReceivable(invoices);
        var taxableIncome = CalculateTaxableIncome(transactions, invoices);
        var taxCollected = CalculateTaxCollected(transactions, invoices);
        var taxRateLabel = TaxRateDisplayLabel();
        var taxCollectedLabel = TaxCollectedDisplayLabel();
        ProfitLossReport.Text = $"{_localization.T("ProfitLoss")}\n{_localization.T("Income")}: {income:C}\n{_localization.T("Expenses")}: {expenses:C}\n{_localization.T("DebitTotal")}: {debitTotal:C}\n{_localization.T("CreditTotal")}: {creditTotal:C}\n{_localization.T("Profit")}: {profit:C}";
        // Fixed asset book value is summed over all assets, whatever the selected year.
        BalanceSheetReport.Text = $"{_localization.T("BalanceSheet")}\n{_localization.T("AccountsReceivable")}: {accountsReceivable:C}\n{_localization.T("AccountsPayable")}: {CalculateAccountsPayable(payables):C}\n{_localization.T("FixedAssetBookValue")}: {ActiveCompany.FixedAssets.Sum(asset => asset.BookValue):C}";
        // Net cash is shown as the same value as profit.
        CashFlowReport.Text = $"{_localization.T("CashFlow")}\n{_localization.T("NetCash")}: {profit:C}";
        // The default tax rate is formatted with P2, so 0.2 shows as twenty percent with two
        // decimals, in the current culture's style.
        TaxSummaryReport.Text = $"{_localization.T("TaxSummary")}\n{_localization.T("TaxableIncome")}: {taxableIncome:C}\n{taxRateLabel}: {ActiveCompany.Profile.DefaultTaxRate:P2}\n{taxCollectedLabel}: {taxCollected:C}";
    }
}
