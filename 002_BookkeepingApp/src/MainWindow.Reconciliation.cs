using System.Globalization;
using BookkeepingApp.Models;

namespace BookkeepingApp;

public partial class MainWindow
{
    /// <summary>
    /// Everything in the books up to the statement date, oldest first, less what a saved
    /// reconciliation already cleared: that is in the beginning balance carried forward. An empty
    /// picker counts as today, as it does when the reconciliation is saved.
    /// </summary>
    private List<BookkeepingTransaction> ReconciliationTransactions()
    {
        var statementDate = (StatementDatePicker.SelectedDate ?? DateTime.Today).Date;
        var clearedBefore = ActiveCompany.BankReconciliations.SelectMany(reconciliation => reconciliation.ClearedTransactionKeys).ToHashSet();
        return ActiveCompany.Transactions
            .Where(transaction => transaction.Date.Date <= statementDate && !clearedBefore.Contains(TransactionKey(transaction)))
            .OrderBy(transaction => transaction.Date)
            .ToList();
    }

    /// <summary>
    /// Written with the invariant culture, so a saved key reads the same whatever language the
    /// company is switched to later.
    /// </summary>
    private static string TransactionKey(BookkeepingTransaction transaction) =>
        string.Create(CultureInfo.InvariantCulture, $"{transaction.Date:yyyy-MM-dd}|{transaction.Description}|{transaction.Amount:0.00}");

    /// <summary>
    /// OrderBy is stable, so of two statements on the same date the one saved last wins.
    /// </summary>
    private BankReconciliation? LatestReconciliation() =>
        ActiveCompany.BankReconciliations.OrderBy(reconciliation => reconciliation.StatementDate).LastOrDefault();

    private void UpdateReconciliationSummary()
    {
        // Built the way SaveReconciliationClicked builds it, so the figures shown are the ones a
        // save would store.
        var reconciliation = new BankReconciliation
        {
            BeginningBalance = ParseMoney(BeginningBalanceBox.Text),
            EndingBalance = ParseMoney(EndingBalanceBox.Text),
            BankFees = Math.Abs(ParseMoney(BankFeesBox.Text)),
            InterestEarned = Math.Abs(ParseMoney(InterestEarnedBox.Text)),
            ClearedTotal = ReconciliationTransactions().Where(transaction => transaction.Reconciled).Sum(transaction => transaction.Amount)
        };
        ReconciliationSummaryText.Text = $"{_localization.T("Cleared")}: {reconciliation.ClearedTotal:C}  |  {_localization.T("AdjustedBookBalance")}: {reconciliation.AdjustedBookBalance:C}  |  {_localization.T("Difference")}: {reconciliation.Difference:C}";
    }

    private static decimal ParseMoney(string text) => TryParseMoney(text, out var amount) ? amount : 0m;

    /// <summary>
    /// Reads the percentage the rate box shows, with or without its sign, as a fraction: "8.25 %"
    /// gives 0.0825. No thousands separator is allowed, so under a comma-decimal culture "8.25"
    /// fails there and is read by the invariant attempt instead of as 825.
    /// </summary>
    private static decimal ParsePercent(string text, decimal fallback)
    {
        var number = text.Replace("%", "").Trim();
        return decimal.TryParse(number, NumberStyles.Float, CultureInfo.CurrentCulture, out var percent)
            || decimal.TryParse(number, NumberStyles.Float, CultureInfo.InvariantCulture, out percent)
            ? percent / 100m
            : fallback;
    }

    private void UpdateBookkeepingSummaries()
    {
        AccountsSummaryCard.Text = $"{_localization.T("ChartOfCategories")}\n{_localization.T("Income")}: {ActiveCompany.Categories.Count(category => category.Type == CategoryType.Income)}\n{_localization.T("Expenses")}: {ActiveCompany.Categories.Count(category => category.Type == CategoryType.Expense)}";
        // Overdue uses the same rule as AccountsPayableStatus: unpaid and due before today.
        var openBills = ActiveCompany.AccountsPayableEntries.Where(bill => !bill.Paid).ToList();
        BillsSummaryCard.Text = $"{_localization.T("AccountsPayableEntries")}\n{_localization.T("OpenPayables")}: {openBills.Sum(bill => bill.Amount):C}\n{_localization.T("Overdue")}: {openBills.Where(bill => bill.DueDate.Date < DateTime.Today).Sum(bill => bill.Amount):C}";
        AssetsSummaryCard.Text = $"{_localization.T("FixedAssets")}\n{_localization.T("BookValue")}: {ActiveCompany.FixedAssets.Sum(asset => asset.BookValue):C}";
        var latest = LatestReconciliation();
        ReconciliationSummaryCard.Text = latest is null
            ? $"{_localization.T("BankReconciliation")}\n{_localization.T("NoRecords")}"
            : $"{_localization.T("BankReconciliation")}\n{_localization.T("StatementDate")}: {latest.StatementDate:d}\n{_localization.T("Difference")}: {latest.Difference:C}";
    }
}
