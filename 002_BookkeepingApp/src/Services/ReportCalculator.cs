using BookkeepingApp.Models;

namespace BookkeepingApp.Services;

public static class ReportCalculator
{
    // What customers still owe: every invoice not yet paid, tax included.
    public static decimal CalculateAccountsReceivable(IEnumerable<Invoice> invoices) =>
        invoices.Where(invoice => invoice.Status != InvoiceStatus.Paid).Sum(invoice => invoice.Total);
}
