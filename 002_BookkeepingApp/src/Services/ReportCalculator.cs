using BookkeepingApp.Models;

namespace BookkeepingApp.Services;

public static class ReportCalculator
{
    public static decimal CalculateAccountsReceivable(IEnumerable<Invoice> invoices) => throw new NotImplementedException();
}
