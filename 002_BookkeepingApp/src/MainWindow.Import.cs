using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Json;
using BookkeepingApp.Models;
using ExcelDataReader;

namespace BookkeepingApp;

public partial class MainWindow
{
    /// <summary>
    /// Reads a header row, then one transaction per row from the Date, Description and Category
    /// columns, with the amount from Debit and Credit when both are there and from Amount
    /// otherwise. That reads back the general-ledger and QuickBooks transaction files this app
    /// exports. Every row is read before any is added, so a row that cannot be read leaves the
    /// books as they were.
    /// </summary>
    private async Task ImportCsvAsync(string path)
    {
        var bytes = await File.ReadAllBytesAsync(path);
        // ExcelDataReader's default settings name code page 1252 as their fallback encoding, and
        // .NET only knows that code page once the code-pages provider is registered.
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        using var stream = new MemoryStream(bytes);
        using var reader = ExcelReaderFactory.CreateCsvReader(stream);
        if (!reader.Read())
        {
            return;
        }

        var columns = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        for (var index = 0; index < reader.FieldCount; index++)
        {
            columns.TryAdd(Convert.ToString(reader.GetValue(index))?.Trim() ?? "", index);
        }

        string Cell(string column) =>
            columns.TryGetValue(column, out var index) ? Convert.ToString(reader.GetValue(index), CultureInfo.InvariantCulture)?.Trim() ?? "" : "";

        // One of Debit and Credit is left blank on most rows, so a blank one counts as zero. The
        // general ledger writes debits negative and QuickBooks positive, so only the size counts.
        decimal Magnitude(string column)
        {
            var text = Cell(column);
            return string.IsNullOrWhiteSpace(text) ? 0 : Math.Abs(ReadImportAmount(text));
        }

        var hasDebitAndCredit = columns.ContainsKey("Debit") && columns.ContainsKey("Credit");
        var transactions = new List<BookkeepingTransaction>();
        while (reader.Read())
        {
            // A blank line, such as the one a file often ends with, comes back as a row of empty
            // cells.
            if (Enumerable.Range(0, reader.FieldCount).All(index => string.IsNullOrWhiteSpace(Convert.ToString(reader.GetValue(index)))))
            {
                continue;
            }

            var amount = hasDebitAndCredit ? Magnitude("Credit") - Magnitude("Debit") : ReadImportAmount(Cell("Amount"));
            transactions.Add(new BookkeepingTransaction(ReadImportDate(Cell("Date")), Cell("Description"), Cell("Category"), amount));
        }

        AddImportedTransactions(transactions);
    }

    /// <summary>
    /// A JSON array of transactions, named as the window's JSON options write them. A file that
    /// holds only null adds nothing.
    /// </summary>
    private async Task ImportJsonAsync(string path)
    {
        await using var stream = File.OpenRead(path);
        var transactions = await JsonSerializer.DeserializeAsync<List<BookkeepingTransaction>>(stream, _jsonOptions);
        AddImportedTransactions(transactions ?? []);
    }

    private void AddImportedTransactions(IEnumerable<BookkeepingTransaction> transactions)
    {
        foreach (var transaction in transactions)
        {
            AddTransactionToActiveCompany(transaction);
            if (!string.IsNullOrWhiteSpace(transaction.Category))
            {
                // A category first met on money coming in is income, on money going out an
                // expense.
                EnsureCategory(transaction.Category, transaction.Amount > 0 ? CategoryType.Income : CategoryType.Expense);
            }
        }
    }

    /// <summary>
    /// The user's date format is tried first, so a bank's 03/04/2024 reads as the user writes
    /// dates; the yyyy-MM-dd this app exports reads under any culture.
    /// </summary>
    private DateTime ReadImportDate(string text)
    {
        if (DateTime.TryParse(text, CultureInfo.CurrentCulture, DateTimeStyles.AllowWhiteSpaces, out var date) ||
            DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out date))
        {
            return date.Date;
        }

        throw new FormatException(string.Format(_localization.T("ImportUnreadableDate"), text));
    }

    /// <summary>
    /// The invariant culture goes first, without thousands separators, because exported numbers
    /// use a dot as the decimal point: under a comma-decimal culture "12.50" would otherwise read
    /// as 1250. Anything else is read as a typed amount is, through TryParseMoney.
    /// </summary>
    private decimal ReadImportAmount(string text)
    {
        if (decimal.TryParse(text, NumberStyles.Number & ~NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out var amount) ||
            TryParseMoney(text, out amount))
        {
            return amount;
        }

        throw new FormatException(string.Format(_localization.T("ImportUnreadableAmount"), text));
    }
}
