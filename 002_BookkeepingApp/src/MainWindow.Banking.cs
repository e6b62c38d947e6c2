/*
 * Runs the bank reconciliation screen: it marks the transactions returned by
 * ReconciliationTransactions as cleared or not cleared, saves a BankReconciliation snapshot of the
 * entered balances and cleared total, and posts bank fees and interest as transactions. Each
 * handler ends with RefreshTotalsAndSaveAsync, so totals and storage follow the change.
 */
using System.Windows;
using BookkeepingApp.Models;

namespace BookkeepingApp;

public partial class MainWindow
{

    private async void SaveReconciliationClicked(object sender, RoutedEventArgs e)
    {
        // ClearedTotal is the signed sum of Reconciled transactions, so +500 and -120 give 380,
        // and ClearedTransactionKeys lists those same transactions through TransactionKey.
        var cleared = ReconciliationTransactions().Where(transaction => transaction.Reconciled).Sum(transaction => transaction.Amount);
        // Fees and interest go through Math.Abs, so typing -5 or 5 both store 5; a blank account
        // name falls back to the localized Checking label.
        var reconciliation = new BankReconciliation
        {
            Account = string.IsNullOrWhiteSpace(ReconcileAccountBox.Text) ? _localization.T("Checking") : ReconcileAccountBox.Text.Trim(),
            StatementDate = StatementDatePicker.SelectedDate ?? DateTime.Today,
            BeginningBalance = ParseMoney(BeginningBalanceBox.Text),
            EndingBalance = ParseMoney(EndingBalanceBox.Text),
            BankFees = Math.Abs(ParseMoney(BankFeesBox.Text)),
            InterestEarned = Math.Abs(ParseMoney(InterestEarnedBox.Text)),
            ClearedTotal = cleared,
            ClearedTransactionKeys = ReconciliationTransactions().Where(t => t.Reconciled).Select(TransactionKey).ToList()
        };
        // A nonzero Difference needs an explicit Yes; any other answer returns before anything is
        // added or saved.
        if (reconciliation.Difference != 0 &&
            MessageBox.Show(string.Format(System.Globalization.CultureInfo.CurrentCulture, _localization.T("ConfirmSaveReconciliationDifference"), reconciliation.Difference), _localization.T("BankReconciliation"), MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes)
        {
            return;
        }
        ActiveCompany.BankReconciliations.Add(reconciliation);
        await RefreshTotalsAndSaveAsync(true, true);
        MessageBox.Show(_localization.T("ReconciliationSaved"), _localization.T("BankReconciliation"));
    }

    private async void MarkVisibleReconciliationClearedClicked(object sender, RoutedEventArgs e)
    {
        // Sets the flag on every transaction ReconciliationTransactions returns, not only the
        // selected ones.
        foreach (var transaction in ReconciliationTransactions())
            transaction.Reconciled = true;
        await RefreshTotalsAndSaveAsync(true, true);
    }

    private async void ClearVisibleReconciliationClicked(object sender, RoutedEventArgs e)
    {
        foreach (var transaction in ReconciliationTransactions())
            transaction.Reconciled = false;
        await RefreshTotalsAndSaveAsync(true, true);
    }

    private async void PostBankAdjustmentsClicked(object sender, RoutedEventArgs e)
    {
        // Adjustments are dated on the statement date, or today when none is picked.
        var date = StatementDatePicker.SelectedDate ?? DateTime.Today;
        var fees = Math.Abs(ParseMoney(BankFeesBox.Text));
        var interest = Math.Abs(ParseMoney(InterestEarnedBox.Text));
        if (fees == 0 && interest == 0)
        {
            MessageBox.Show(_localization.T("NoBankAdjustments"), _localization.T("BankReconciliation"));
            return;
        }

        if (fees > 0)
        {
            EnsureCategory(_localization.T("BankFees"), CategoryType.Expense);
            // Fees are posted as a negative amount under an Expense category, with EnsureCategory
            // run first so the category exists; clearing the box means a second click does not
            // post the same fee again.
            ActiveCompany.Transactions.Add(new BookkeepingTransaction(date, _localization.T("BankFees"), _localization.T("BankFees"), -fees, true));
            BankFeesBox.Text = "";
        }
        if (interest > 0)
        {
            EnsureCategory(_localization.T("InterestEarned"), CategoryType.Income);
            // Interest is posted as a positive amount under Income, and its box is cleared for the
            // same reason.
            ActiveCompany.Transactions.Add(new BookkeepingTransaction(date, _localization.T("InterestEarned"), _localization.T("InterestEarned"), interest, true));
            InterestEarnedBox.Text = "";
        }
        await RefreshTotalsAndSaveAsync(true, true);
    }

}
