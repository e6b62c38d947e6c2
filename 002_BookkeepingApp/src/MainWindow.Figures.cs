using System.Globalization;
using BookkeepingApp.Models;

namespace BookkeepingApp;

public partial class MainWindow
{
    /// <summary>
    /// One row per month of the year: month name, income, expenses, profit, tax collected and
    /// income plus tax collected. Invoices and bills fall in the month they are due, as in the
    /// rest of the report.
    /// </summary>
    private IEnumerable<string[]> MonthlyReportRows(int year)
    {
        return Enumerable.Range(1, 12).Select(month =>
        {
            var transactions = ActiveCompany.Transactions.Where(transaction => transaction.Date.Year == year && transaction.Date.Month == month).ToList();
            var invoices = ActiveCompany.Invoices.Where(invoice => invoice.DueDate.Year == year && invoice.DueDate.Month == month).ToList();
            var bills = ActiveCompany.AccountsPayableEntries.Where(bill => bill.DueDate.Year == year && bill.DueDate.Month == month).ToList();
            var income = CalculateRevenue(transactions, invoices);
            var expenses = CalculateExpenses(transactions, bills);
            var taxCollected = CalculateTaxCollected(transactions, invoices);
            return new[]
            {
                CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(month),
                income.ToString("C"),
                expenses.ToString("C"),
                (income - expenses).ToString("C"),
                taxCollected.ToString("C"),
                (income + taxCollected).ToString("C")
            };
        });
    }

    /// <summary>
    /// Only invoices carry tax, so the transactions add nothing; they are taken to match the other
    /// calculators. The basis picks the invoices as CalculateRevenue does.
    /// </summary>
    private decimal CalculateTaxCollected(IEnumerable<BookkeepingTransaction> transactions, IEnumerable<Invoice> invoices)
    {
        return invoices
            .Where(invoice => SelectedAccountingBasis() == "Accrual" || invoice.Status == InvoiceStatus.Paid)
            .Sum(invoice => invoice.TaxAmount);
    }

    private string TaxRateDisplayLabel()
    {
        return ActiveCompany.Profile.TaxSystem == TaxSystem.MexicoIva ? _localization.T("IvaRate") : _localization.T("TaxRate");
    }

    private string TaxCollectedDisplayLabel()
    {
        return ActiveCompany.Profile.TaxSystem == TaxSystem.MexicoIva ? _localization.T("IvaCollected") : _localization.T("TaxCollected");
    }
}
