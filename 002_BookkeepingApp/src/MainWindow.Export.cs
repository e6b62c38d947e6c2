using System.Globalization;
using System.Text;
using BookkeepingApp.Models;

namespace BookkeepingApp;

public partial class MainWindow
{
    /// <summary>
    /// Quotes a field only when it holds a comma, a quote or a line break, doubling inner quotes
    /// as RFC 4180 asks; "Say "hi"" becomes "Say ""hi""".
    /// </summary>
    private static string Csv(string value)
    {
        return value.IndexOfAny([',', '"', '\r', '\n']) >= 0
            ? $"\"{value.Replace("\"", "\"\"")}\""
            : value;
    }

    /// <summary>
    /// Dates and numbers are written as ToTransactionsCsv writes them, so every export reads the
    /// same way whatever the culture: yyyy-MM-dd, and a dot as the decimal point.
    /// </summary>
    private static string CsvDate(DateTime date) => Csv(date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));

    private static string CsvNumber(decimal value) => Csv(value.ToString(CultureInfo.InvariantCulture));

    private string ToInvoicesCsv()
    {
        var builder = new StringBuilder();
        builder.AppendLine("Number,Customer,Category,IssueDate,DueDate,Status,Subtotal,TaxRate,TaxAmount,Total");
        foreach (var invoice in ActiveCompany.Invoices.OrderBy(invoice => invoice.DueDate))
        {
            builder.AppendLine(string.Join(",",
                Csv(invoice.Number),
                Csv(invoice.Customer),
                Csv(invoice.Category),
                CsvDate(invoice.IssueDate),
                CsvDate(invoice.DueDate),
                Csv(invoice.Status.ToString()),
                CsvNumber(invoice.Subtotal),
                CsvNumber(invoice.TaxRate),
                CsvNumber(invoice.TaxAmount),
                CsvNumber(invoice.Total)));
        }

        return builder.ToString();
    }

    /// <summary>
    /// QuickBooks Online's three-column bank layout: one signed amount, money out negative.
    /// </summary>
    private string ToQuickBooksTransactionsCsv()
    {
        var builder = new StringBuilder();
        builder.AppendLine("Date,Description,Amount");
        foreach (var item in ActiveCompany.Transactions.OrderBy(transaction => transaction.Date))
        {
            builder.AppendLine(string.Join(",",
                CsvDate(item.Date),
                Csv(item.Description),
                CsvNumber(item.Amount)));
        }

        return builder.ToString();
    }

    /// <summary>
    /// QuickBooks Online's invoice import takes one row per line item and repeats the invoice's
    /// fields on each, so rows sharing an InvoiceNo become one invoice. QuickBooks works out the
    /// tax from its own settings.
    /// </summary>
    private string ToQuickBooksInvoicesCsv()
    {
        var builder = new StringBuilder();
        builder.AppendLine("InvoiceNo,Customer,InvoiceDate,DueDate,Terms,Memo,Item(Product/Service),ItemDescription,ItemQuantity,ItemRate,ItemAmount");
        foreach (var invoice in ActiveCompany.Invoices.OrderBy(invoice => invoice.DueDate))
        {
            foreach (var line in InvoiceExportLines(invoice))
            {
                builder.AppendLine(string.Join(",",
                    Csv(invoice.Number),
                    Csv(invoice.Customer),
                    CsvDate(invoice.IssueDate),
                    CsvDate(invoice.DueDate),
                    Csv(invoice.PaymentTerms),
                    Csv(invoice.Notes),
                    Csv(line.LineType.ToString()),
                    Csv(line.Description),
                    CsvNumber(line.Quantity),
                    CsvNumber(line.UnitPrice),
                    CsvNumber(line.Amount)));
            }
        }

        return builder.ToString();
    }

    /// <summary>
    /// Xero's precoded bank statement layout: a signed amount, then the optional payee,
    /// description and reference Xero matches on.
    /// </summary>
    private string ToXeroBankStatementCsv()
    {
        var builder = new StringBuilder();
        builder.AppendLine("Date,Amount,Payee,Description,Reference");
        foreach (var item in ActiveCompany.Transactions.OrderBy(transaction => transaction.Date))
        {
            builder.AppendLine(string.Join(",",
                CsvDate(item.Date),
                CsvNumber(item.Amount),
                Csv(TransactionPayee(item)),
                Csv(item.Description),
                Csv(item.SourceInvoiceNumber)));
        }

        return builder.ToString();
    }

    /// <summary>
    /// FreshBooks' expense import takes money spent only, so income is left out and each expense
    /// is written as the positive amount spent.
    /// </summary>
    private string ToFreshBooksExpensesCsv()
    {
        var builder = new StringBuilder();
        builder.AppendLine("Date,Merchant,Category,Description,Amount");
        foreach (var item in ActiveCompany.Transactions.Where(transaction => transaction.Amount < 0).OrderBy(transaction => transaction.Date))
        {
            builder.AppendLine(string.Join(",",
                CsvDate(item.Date),
                Csv(TransactionPayee(item)),
                Csv(item.Category),
                Csv(item.Description),
                CsvNumber(Math.Abs(item.Amount))));
        }

        return builder.ToString();
    }

    /// <summary>
    /// One row per line item, the invoice's fields repeated on each, as FreshBooks reads them.
    /// </summary>
    private string ToFreshBooksInvoicesCsv()
    {
        var builder = new StringBuilder();
        builder.AppendLine("Client Name,Invoice #,Date Issued,Due Date,Invoice Status,Item Name,Item Description,Rate,Quantity,Line Total");
        foreach (var invoice in ActiveCompany.Invoices.OrderBy(invoice => invoice.DueDate))
        {
            foreach (var line in InvoiceExportLines(invoice))
            {
                builder.AppendLine(string.Join(",",
                    Csv(invoice.Customer),
                    Csv(invoice.Number),
                    CsvDate(invoice.IssueDate),
                    CsvDate(invoice.DueDate),
                    Csv(invoice.Status.ToString()),
                    Csv(line.LineType.ToString()),
                    Csv(line.Description),
                    CsvNumber(line.UnitPrice),
                    CsvNumber(line.Quantity),
                    CsvNumber(line.Amount)));
            }
        }

        return builder.ToString();
    }

    /// <summary>
    /// An invoice without line items still exports as one line for its stored subtotal, so it is
    /// never dropped from a per-line layout.
    /// </summary>
    private static IReadOnlyList<InvoiceLineItem> InvoiceExportLines(Invoice invoice) =>
        invoice.LineItems.Count > 0 ? invoice.LineItems : [new InvoiceLineItem("", 1, invoice.Subtotal)];

    /// <summary>
    /// Only transactions mirrored from an invoice or a bill know who the other party is: the
    /// invoice's customer or the bill's vendor. Any other transaction has no payee.
    /// </summary>
    private string TransactionPayee(BookkeepingTransaction transaction)
    {
        if (!string.IsNullOrWhiteSpace(transaction.SourceInvoiceNumber))
        {
            return ActiveCompany.Invoices.FirstOrDefault(invoice =>
                string.Equals(invoice.Number, transaction.SourceInvoiceNumber, StringComparison.OrdinalIgnoreCase))?.Customer ?? "";
        }

        if (!string.IsNullOrWhiteSpace(transaction.SourcePayableId))
        {
            return ActiveCompany.AccountsPayableEntries.FirstOrDefault(bill =>
                string.Equals(bill.PayableId, transaction.SourcePayableId, StringComparison.OrdinalIgnoreCase))?.Vendor ?? "";
        }

        return "";
    }
}
