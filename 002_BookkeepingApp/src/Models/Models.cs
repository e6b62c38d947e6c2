/*
 * Holds the in-memory data for a bookkeeping workspace. A workspace owns one security profile and
 * a list of company books, and each book owns its transactions, invoices, categories, payables,
 * fixed assets and bank reconciliations. Transactions, categories, invoices, line items, payables
 * and fixed assets raise PropertyChanged from their setters, and derived values (debit/credit
 * views, invoice tax and totals, depreciation) announce themselves when an input they depend on
 * changes. Normalize brings a workspace into a consistent shape. The security profile keeps only
 * salted PBKDF2 hashes of the password, recovery answer and USB key secret, and compares them in
 * fixed time.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Serialization;

namespace BookkeepingApp.Models;

/// <summary>
/// Root of the persisted data; ActiveCompany, AddCompany, RemoveActiveCompany and Normalize keep
/// ActiveCompanyId pointing at an entry of Companies.
/// </summary>
public sealed class BookkeepingWorkspace
{
    /// <summary>
    /// AddCompany enforces this cap; Normalize does not trim a longer list.
    /// </summary>
    public const int MaximumCompanies = 5;
    public const int CurrentSchemaVersion = 1;

    public int SchemaVersion { get; set; } = CurrentSchemaVersion;

    public string LastOpenedWithVersion { get; set; } = "";

    /// <summary>
    /// May be blank or refer to no company; ActiveCompany and Normalize resolve that to the first
    /// company.
    /// </summary>
    public string ActiveCompanyId { get; set; } = "";

    public SecurityProfile Security { get; set; } = new();

    public List<CompanyBook> Companies { get; set; } = [];

    /// <summary>
    /// Reading this property can change state: it adds a blank company to an empty list, falls back
    /// to the first company when no id matches, and writes the resolved id back. Example: with ids
    /// "a" and "b" and ActiveCompanyId "x", it returns "a" and sets ActiveCompanyId to "a".
    /// </summary>
    public CompanyBook ActiveCompany
    {
        get
        {
            if (Companies.Count == 0)
            {
                Companies.Add(CompanyBook.CreateBlank("New Company"));
            }

            var company = Companies.FirstOrDefault(company => company.Id == ActiveCompanyId) ?? Companies[0];
            ActiveCompanyId = company.Id;
            return company;
        }
    }

    /// <summary>
    /// Checks the cap before creating anything; the new company becomes active at once.
    /// </summary>
    public void AddCompany(string businessName)
    {
        if (Companies.Count >= MaximumCompanies)
        {
            throw new InvalidOperationException("The workspace supports up to 5 companies.");
        }

        var company = CompanyBook.CreateBlank(businessName);
        Companies.Add(company);
        ActiveCompanyId = company.Id;
    }

    public void RemoveActiveCompany()
    {
        // Refusing to drop the last company means this method never leaves Companies empty.
        if (Companies.Count <= 1)
        {
            throw new InvalidOperationException("At least one company must remain.");
        }

        // Going through ActiveCompany means a stale id removes the first company rather than
        // nothing.
        var company = ActiveCompany;
        Companies.Remove(company);
        // After removal the first remaining company becomes active, not a neighbour of the removed
        // one.
        ActiveCompanyId = Companies[0].Id;
    }

    /// <summary>
    /// Repairs every company in place. A second run changes nothing further, since each step only
    /// fills blanks, promotes drafts or copies values that are already in place after the first
    /// run.
    /// </summary>
    public void Normalize()
    {
        if (Companies.Count == 0)
        {
            // An empty list gets one blank company, so the final step can index Companies[0].
            Companies.Add(CompanyBook.CreateBlank("New Company"));
        }

        foreach (var company in Companies)
        {
            // Blank ids get a fresh GUID in "N" format (32 hex digits, no hyphens); existing ids
            // are kept, so ActiveCompanyId and backup ids still match.
            company.Id = string.IsNullOrWhiteSpace(company.Id) ? Guid.NewGuid().ToString("N") : company.Id;
            company.Profile.BusinessName = string.IsNullOrWhiteSpace(company.Profile.BusinessName)
                ? "New Company"
                : company.Profile.BusinessName;
            // Only a case-insensitive "es" survives, normalised to lower case; "ES" becomes "es",
            // while "fr", blank or null become "en".
            company.Profile.Language = string.Equals(company.Profile.Language, "es", StringComparison.OrdinalIgnoreCase)
                ? "es"
                : "en";

            // A company whose profile is exactly "New Company", USD, Mexico IVA at 0.16, and which
            // has no entries of any kind, is switched to US tax at 0.0825; a company differing in
            // any of these keeps its settings.
            if (IsUntouchedLegacyDefaultCompany(company))
            {
                company.Profile.TaxSystem = TaxSystem.UnitedStatesTax;
                company.Profile.DefaultTaxRate = 0.0825m;
            }

            // Collects every non-blank category used by transactions, invoices, payables and
            // assets so each one has a BookkeepingCategory. Because EnsureCategory ignores case,
            // "Rent" and "rent" yield a single entry.
            var existingCategories = company.Transactions.Select(transaction => transaction.Category)
                .Concat(company.Invoices.Select(invoice => invoice.Category))
                .Concat(company.AccountsPayableEntries.Select(bill => bill.Category))
                .Concat(company.FixedAssets.Select(asset => asset.Category))
                .Where(category => !string.IsNullOrWhiteSpace(category));
            // EnsureCategory adds to Categories while this loop runs, which works only because the
            // query enumerates the other four collections and never Categories itself.
            foreach (var category in existingCategories)
            {
                company.EnsureCategory(category);
            }

            // Drafts become Pending; Paid and Overdue invoices are left as they are.
            foreach (var invoice in company.Invoices.Where(invoice => invoice.Status is InvoiceStatus.Draft or InvoiceStatus.Pending))
            {
                invoice.Status = InvoiceStatus.Pending;
            }

            foreach (var invoice in company.Invoices)
            {
                // Each invoice gets defaults for blank fields and the company's tax system.
                // Copying the tax system changes TaxableSubtotal and TaxAmount for any invoice
                // whose lines are not all Goods or Shipping.
                invoice.Category = string.IsNullOrWhiteSpace(invoice.Category) ? "Sales" : invoice.Category;
                invoice.IssueDate = invoice.IssueDate == default ? DateTime.Today : invoice.IssueDate;
                invoice.PaymentTerms = string.IsNullOrWhiteSpace(invoice.PaymentTerms) ? "Due on receipt" : invoice.PaymentTerms;
                invoice.TaxSystem = company.Profile.TaxSystem;
                // An invoice with a stored subtotal but no lines gets one "Services" line of
                // quantity 1 at that subtotal, so Subtotal, which is now summed from lines, keeps
                // its value. That line's LineType is the default Service, so under US tax it is
                // not taxable.
                if (invoice.LineItems.Count == 0 && invoice.Subtotal > 0)
                {
                    invoice.LineItems.Add(new InvoiceLineItem("Services", 1, invoice.Subtotal));
                }

                // A zero or negative rate falls back to the company default; a positive stored
                // rate is kept even when it differs from the default.
                invoice.TaxRate = invoice.TaxRate <= 0 ? company.Profile.DefaultTaxRate : invoice.TaxRate;
                // When lines exist, the getter already returns their sum, so this copies that sum
                // into the stored fallback; for example, lines of 2 × 50 with a stored 0 write 100
                // into the field.
                invoice.Subtotal = invoice.Subtotal <= 0 ? invoice.LineItems.Sum(lineItem => lineItem.Amount) : invoice.Subtotal;
            }
        }

        // Runs after all ids are filled, so a missing or stale active id resolves to the first
        // company.
        ActiveCompanyId = Companies.Any(company => company.Id == ActiveCompanyId) ? ActiveCompanyId : Companies[0].Id;
        // Replaces a null security section, such as an explicit null in stored data, with an empty
        // profile that has no password.
        Security ??= new SecurityProfile();
    }

    /// <summary>
    /// Every condition must hold. The name compare is case-sensitive, the currency compare is not,
    /// and bank reconciliations count as entries even though they carry no category.
    /// </summary>
    private static bool IsUntouchedLegacyDefaultCompany(CompanyBook company) =>
        string.Equals(company.Profile.BusinessName, "New Company", StringComparison.Ordinal) &&
        string.Equals(company.Profile.Currency, "USD", StringComparison.OrdinalIgnoreCase) &&
        company.Profile.TaxSystem == TaxSystem.MexicoIva &&
        company.Profile.DefaultTaxRate == 0.16m &&
        company.Transactions.Count == 0 &&
        company.Invoices.Count == 0 &&
        company.AccountsPayableEntries.Count == 0 &&
        company.FixedAssets.Count == 0 &&
        company.BankReconciliations.Count == 0;

    /// <summary>
    /// Builds a workspace with one blank US-tax company that is already active.
    /// </summary>
    public static BookkeepingWorkspace CreateSample()
    {
        var company = CompanyBook.CreateBlank("New Company");
        return new BookkeepingWorkspace
        {
            ActiveCompanyId = company.Id,
            Companies = [company]
        };
    }
}

/// <summary>
/// One company's books. Transactions, categories, payables and assets use ObservableCollection,
/// which raises CollectionChanged on add and remove; invoices and reconciliations are plain lists.
/// </summary>
public sealed class CompanyBook
{
    /// <summary>
    /// Each new instance draws a fresh GUID. A stored id replaces it on deserialization, and
    /// Normalize refills blank ones.
    /// </summary>
    public string Id { get; set; } = Guid.NewGuid().ToString("N");

    public CompanyProfile Profile { get; set; } = new();

    public ObservableCollection<BookkeepingTransaction> Transactions { get; set; } = [];

    public List<Invoice> Invoices { get; set; } = [];

    public ObservableCollection<BookkeepingCategory> Categories { get; set; } = [];

    public ObservableCollection<AccountsPayableEntry> AccountsPayableEntries { get; set; } = [];

    public ObservableCollection<FixedAsset> FixedAssets { get; set; } = [];

    public List<BankReconciliation> BankReconciliations { get; set; } = [];

    public Dictionary<string, double> GridColumnWidths { get; set; } = [];

    /// <summary>
    /// Apart from the name, these match CompanyProfile's own defaults, so a blank company starts on
    /// US tax at 8.25% in USD and English.
    /// </summary>
    public static CompanyBook CreateBlank(string businessName) => new()
    {
        Profile = new CompanyProfile
        {
            BusinessName = businessName,
            Currency = "USD",
            TaxSystem = TaxSystem.UnitedStatesTax,
            DefaultTaxRate = 0.0825m,
            Language = "en"
        }
    };

    /// <summary>
    /// Adds a missing name as an Expense category. The case-insensitive match runs against stored
    /// names, which BookkeepingCategory trims.
    /// </summary>
    public void EnsureCategory(string name)
    {
        if (Categories.Any(existing => string.Equals(existing.Name, name, StringComparison.OrdinalIgnoreCase)))
        {
            return;
        }

        // The code is the current count plus 1000; the first category added to an empty list gets
        // "1000", the next "1001".
        Categories.Add(new BookkeepingCategory($"{Categories.Count + 1000}", name, CategoryType.Expense));
    }
}

/// <summary>
/// Each credential is stored as a Base64 salt and hash pair, and the secret itself is not kept by
/// this class.
/// </summary>
public sealed class SecurityProfile
{
    /// <summary>
    /// VerifySecret reuses these sizes and the iteration count, so changing any of them makes every
    /// stored hash fail verification.
    /// </summary>
    private const int SaltSize = 16;
    private const int HashSize = 32;
    private const int Iterations = 120_000;

    /// <summary>
    /// Kept separate from HasPassword; SetPassword turns it on and ClearPassword turns it off.
    /// </summary>
    public bool RequirePassword { get; set; }

    public string PasswordSalt { get; set; } = "";

    public string PasswordHash { get; set; } = "";

    public string RecoveryQuestion { get; set; } = "";

    public string RecoveryAnswerSalt { get; set; } = "";

    public string RecoveryAnswerHash { get; set; } = "";

    public string UsbKeyName { get; set; } = "";

    public string UsbKeySalt { get; set; } = "";

    public string UsbKeyHash { get; set; } = "";

    /// <summary>
    /// Computed rather than stored; a password counts only when both its salt and its hash are
    /// non-blank. The two properties below follow the same rule.
    /// </summary>
    [JsonIgnore]
    public bool HasPassword => !string.IsNullOrWhiteSpace(PasswordHash) && !string.IsNullOrWhiteSpace(PasswordSalt);

    [JsonIgnore]
    public bool HasRecoveryQuestion => !string.IsNullOrWhiteSpace(RecoveryAnswerHash) && !string.IsNullOrWhiteSpace(RecoveryAnswerSalt);

    [JsonIgnore]
    public bool HasUsbKey => !string.IsNullOrWhiteSpace(UsbKeyHash) && !string.IsNullOrWhiteSpace(UsbKeySalt);

    /// <summary>
    /// A new random salt is drawn on each call, so setting the same password twice stores different
    /// values.
    /// </summary>
    public void SetPassword(string password)
    {
        var (salt, hash) = HashSecret(password);
        PasswordSalt = salt;
        PasswordHash = hash;
        RequirePassword = true;
    }

    /// <summary>
    /// Returns false without hashing when the input, salt or hash is blank.
    /// </summary>
    public bool VerifyPassword(string password) => VerifySecret(password, PasswordSalt, PasswordHash);

    /// <summary>
    /// Clears only the password; any recovery answer and USB key remain.
    /// </summary>
    public void ClearPassword()
    {
        RequirePassword = false;
        PasswordSalt = "";
        PasswordHash = "";
    }

    /// <summary>
    /// The question is stored trimmed and in plain text. The answer is trimmed and upper-cased
    /// before hashing, so " blue " and "BLUE" verify alike.
    /// </summary>
    public void SetRecoveryAnswer(string question, string answer)
    {
        RecoveryQuestion = question.Trim();
        var (salt, hash) = HashSecret(NormalizeRecoveryAnswer(answer));
        RecoveryAnswerSalt = salt;
        RecoveryAnswerHash = hash;
    }

    public bool VerifyRecoveryAnswer(string answer) => VerifySecret(
        NormalizeRecoveryAnswer(answer),
        RecoveryAnswerSalt,
        RecoveryAnswerHash);

    /// <summary>
    /// Generates 48 random bytes, which Base64 turns into a 64-character string, and stores only
    /// its hash. The secret is returned to the caller and cannot be recovered from the profile.
    /// Calling this again replaces the salt and hash, so the previous secret stops verifying.
    /// </summary>
    public string SetUsbKey(string name)
    {
        var secret = Convert.ToBase64String(RandomNumberGenerator.GetBytes(48));
        // A blank name falls back to a fixed label.
        UsbKeyName = string.IsNullOrWhiteSpace(name) ? "Easy Bookkeeper USB key" : name.Trim();
        var (salt, hash) = HashSecret(secret);
        UsbKeySalt = salt;
        UsbKeyHash = hash;
        return secret;
    }

    public bool VerifyUsbKey(string secret) => VerifySecret(secret, UsbKeySalt, UsbKeyHash);

    /// <summary>
    /// Uses invariant upper-casing, so the match does not depend on the current culture.
    /// </summary>
    private static string NormalizeRecoveryAnswer(string value) => value.Trim().ToUpperInvariant();

    /// <summary>
    /// PBKDF2-SHA256 over the secret's UTF-8 bytes with a fresh 16-byte salt; both results are
    /// returned as Base64 for storage.
    /// </summary>
    private static (string Salt, string Hash) HashSecret(string secret)
    {
        var salt = RandomNumberGenerator.GetBytes(SaltSize);
        var hash = Rfc2898DeriveBytes.Pbkdf2(Encoding.UTF8.GetBytes(secret), salt, Iterations, HashAlgorithmName.SHA256, HashSize);
        return (Convert.ToBase64String(salt), Convert.ToBase64String(hash));
    }

    private static bool VerifySecret(string secret, string saltValue, string hashValue)
    {
        if (string.IsNullOrWhiteSpace(secret) ||
            string.IsNullOrWhiteSpace(saltValue) ||
            string.IsNullOrWhiteSpace(hashValue))
        {
            return false;
        }

        // Malformed Base64 in stored values throws FormatException, which is not caught here.
        var salt = Convert.FromBase64String(saltValue);
        var expected = Convert.FromBase64String(hashValue);
        var actual = Rfc2898DeriveBytes.Pbkdf2(Encoding.UTF8.GetBytes(secret), salt, Iterations, HashAlgorithmName.SHA256, HashSize);
        // Takes time that does not depend on where the bytes differ, and returns false when the
        // lengths differ.
        return CryptographicOperations.FixedTimeEquals(actual, expected);
    }
}

public sealed class CompanyProfile
{
    public string BusinessName { get; set; } = "New Company";

    public string LogoPath { get; set; } = "";

    public string LogoFileName { get; set; } = "";

    public string LogoContentBase64 { get; set; } = "";

    public string Address { get; set; } = "";

    public string TaxId { get; set; } = "";

    public string Phone { get; set; } = "";

    public string Email { get; set; } = "";

    public string Website { get; set; } = "";

    public string Currency { get; set; } = "USD";

    public string Language { get; set; } = "en";

    /// <summary>
    /// Starts as UnitedStatesTax, the enum's first member.
    /// </summary>
    public TaxSystem TaxSystem { get; set; }

    public decimal DefaultTaxRate { get; set; } = 0.0825m;
}

/// <summary>
/// A single signed Amount backs two grid columns: Debit and DebitEntry show it when it is negative,
/// Credit and CreditEntry when it is positive, and zero shows in neither.
/// </summary>
public sealed class BookkeepingTransaction
    : INotifyPropertyChanged
{
    private DateTime _date = DateTime.Today;
    private string _description = "";
    private string _category = "Sales";
    private decimal _amount;
    private bool _reconciled;
    private string _sourceInvoiceNumber = "";
    private string _sourcePayableId = "";

    public List<BookkeepingAttachment> Attachments { get; set; } = [];

    public BookkeepingTransaction()
    {
    }

    public BookkeepingTransaction(DateTime date, string description, string category, decimal amount, bool reconciled = false)
    {
        Date = date;
        Description = description;
        Category = category;
        Amount = amount;
        Reconciled = reconciled;
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    public DateTime Date
    {
        get => _date;
        set => SetField(ref _date, value);
    }

    public string Description
    {
        get => _description;
        set => SetField(ref _description, value);
    }

    public string Category
    {
        get => _category;
        // The value is trimmed, and null becomes "".
        set => SetField(ref _category, value?.Trim() ?? "");
    }

    public decimal Amount
    {
        get => _amount;
        set => SetField(ref _amount, value);
    }

    [JsonIgnore]
    public decimal? Debit
    {
        // Returns the signed value itself, for example -40, rather than its magnitude.
        get => Amount < 0 ? Amount : null;
        set
        {
            // The sign of the input is dropped and the result stored as negative, so both 40 and
            // -40 give -40. Null or 0 set Amount to 0 even on a credit row. These two
            // notifications also fire when Amount did not change.
            var magnitude = Math.Abs(value ?? 0);
            Amount = magnitude == 0 ? 0 : -magnitude;
            OnPropertyChanged(nameof(Debit));
            OnPropertyChanged(nameof(Credit));
        }
    }

    [JsonIgnore]
    public string DebitEntry
    {
        // Two decimals in the current culture; -40 shows as "-40.00", or "-40,00" under a
        // comma-decimal culture.
        get => Amount < 0 ? Amount.ToString("0.00", CultureInfo.CurrentCulture) : "";
        set
        {
            // Parsing tries the current culture first, without thousands separators, and then
            // invariant, so "12.50" and "1,234.50" are still read with a dot as the decimal mark
            // under a culture that uses comma decimals. Unparseable non-blank text leaves Amount
            // unchanged.
            if (TryParseMoney(value, out var amount))
            {
                // Any parsed number becomes a debit whatever its sign; "12.50" gives -12.50, and
                // "0" gives 0.
                Amount = amount == 0 ? 0 : -Math.Abs(amount);
            }
            else if (string.IsNullOrWhiteSpace(value) && Amount < 0)
            {
                // Blank text clears only an existing debit, so blanking the debit cell of a credit
                // row leaves the credit as it is.
                Amount = 0;
            }
        }
    }

    [JsonIgnore]
    public decimal? Credit
    {
        get => Amount > 0 ? Amount : null;
        set
        {
            // Any value, sign dropped, replaces Amount, so entering a credit on a debit row turns
            // it into a credit; null gives 0.
            var magnitude = Math.Abs(value ?? 0);
            Amount = magnitude;
            OnPropertyChanged(nameof(Debit));
            OnPropertyChanged(nameof(Credit));
        }
    }

    [JsonIgnore]
    public string CreditEntry
    {
        get => Amount > 0 ? Amount.ToString("0.00", CultureInfo.CurrentCulture) : "";
        set
        {
            if (TryParseMoney(value, out var amount))
            {
                // The sign is dropped; "-5" gives a credit of 5.
                Amount = Math.Abs(amount);
            }
            else if (string.IsNullOrWhiteSpace(value) && Amount > 0)
            {
                // Blank text clears only an existing credit, mirroring DebitEntry.
                Amount = 0;
            }
        }
    }

    public bool Reconciled
    {
        get => _reconciled;
        set => SetField(ref _reconciled, value);
    }

    public string SourceInvoiceNumber
    {
        get => _sourceInvoiceNumber;
        set => SetField(ref _sourceInvoiceNumber, value);
    }

    public string SourcePayableId
    {
        get => _sourcePayableId;
        set => SetField(ref _sourcePayableId, value);
    }

    /// <summary>
    /// Unchanged values raise nothing. A change to Amount also notifies all four debit and credit
    /// views, since they are derived from it.
    /// </summary>
    private void SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = "")
    {
        if (EqualityComparer<T>.Default.Equals(field, value))
        {
            return;
        }

        field = value;
        OnPropertyChanged(propertyName);

        if (propertyName is nameof(Amount))
        {
            OnPropertyChanged(nameof(Debit));
            OnPropertyChanged(nameof(Credit));
            OnPropertyChanged(nameof(DebitEntry));
            OnPropertyChanged(nameof(CreditEntry));
        }
    }

    private void OnPropertyChanged([CallerMemberName] string propertyName = "") =>
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

    /// <summary>
    /// NumberStyles.Currency also accepts currency symbols and parentheses for negatives, whose
    /// sign the Entry setters then discard. Null input fails both attempts.
    /// </summary>
    private static bool TryParseMoney(string? value, out decimal amount) =>
        decimal.TryParse(value, NumberStyles.Currency & ~NumberStyles.AllowThousands, CultureInfo.CurrentCulture, out amount) ||
        decimal.TryParse(value, NumberStyles.Currency, CultureInfo.InvariantCulture, out amount);
}

/// <summary>
/// The code and name are trimmed, with null stored as "", so EnsureCategory compares against
/// trimmed names.
/// </summary>
public sealed class BookkeepingCategory
    : INotifyPropertyChanged
{
    private string _code = "";
    private string _name = "";
    private CategoryType _type = CategoryType.Expense;

    public BookkeepingCategory()
    {
    }

    public BookkeepingCategory(string code, string name, CategoryType type)
    {
        Code = code;
        Name = name;
        Type = type;
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    public string Code
    {
        get => _code;
        set => SetField(ref _code, value?.Trim() ?? "");
    }

    public string Name
    {
        get => _name;
        set => SetField(ref _name, value?.Trim() ?? "");
    }

    public CategoryType Type
    {
        get => _type;
        set => SetField(ref _type, value);
    }

    private void SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = "")
    {
        if (EqualityComparer<T>.Default.Equals(field, value))
        {
            return;
        }

        field = value;
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}

public sealed class BookkeepingAttachment
{
    public string FileName { get; set; } = "";

    public string FilePath { get; set; } = "";

    public string ContentBase64 { get; set; } = "";

    public DateTime AddedOn { get; set; } = DateTime.Today;
}

/// <summary>
/// An invoice whose Subtotal comes from its line items when it has any and from a stored value
/// otherwise. Tax is worked out from TaxableSubtotal, which depends on the tax system.
/// </summary>
public sealed class Invoice
    : INotifyPropertyChanged
{
    private string _number = "";
    private string _customer = "";
    private string _customerAddress = "";
    private string _customerEmail = "";
    private string _category = "Sales";
    private DateTime _issueDate = DateTime.Today;
    private DateTime _dueDate = DateTime.Today;
    private InvoiceStatus _status = InvoiceStatus.Pending;
    private decimal _subtotal;
    /// <summary>
    /// Same 8.25% default as CompanyProfile; Normalize replaces it only when it is zero or
    /// negative.
    /// </summary>
    private decimal _taxRate = 0.0825m;
    private TaxSystem _taxSystem;
    private string _paymentTerms = "Due on receipt";
    private string _notes = "";
    public List<InvoiceLineItem> LineItems { get; set; } = [];

    public List<BookkeepingAttachment> Attachments { get; set; } = [];

    public Invoice()
    {
    }

    /// <summary>
    /// The amount passed in becomes both the stored subtotal and one "Services" line, so Total adds
    /// any tax on top of it.
    /// </summary>
    public Invoice(string number, string customer, DateTime dueDate, InvoiceStatus status, decimal total)
    {
        Number = number;
        Customer = customer;
        Category = "Sales";
        IssueDate = DateTime.Today;
        DueDate = dueDate;
        Status = status;
        Subtotal = total;
        LineItems.Add(new InvoiceLineItem("Services", 1, total));
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    public string Number
    {
        get => _number;
        set => SetField(ref _number, value);
    }

    public string Customer
    {
        get => _customer;
        set => SetField(ref _customer, value);
    }

    public string CustomerAddress
    {
        get => _customerAddress;
        set => SetField(ref _customerAddress, value);
    }

    public string CustomerEmail
    {
        get => _customerEmail;
        set => SetField(ref _customerEmail, value);
    }

    public string Category
    {
        get => _category;
        set => SetField(ref _category, value?.Trim() ?? "");
    }

    public DateTime IssueDate
    {
        get => _issueDate;
        set => SetField(ref _issueDate, value);
    }

    public DateTime DueDate
    {
        get => _dueDate;
        set => SetField(ref _dueDate, value);
    }

    public InvoiceStatus Status
    {
        get => _status;
        set => SetField(ref _status, value);
    }

    public decimal Subtotal
    {
        // While lines exist the stored field is ignored; lines of 2 × 30 and 1 × 15 give 75,
        // whatever _subtotal holds.
        get => LineItems.Count > 0 ? LineItems.Sum(lineItem => lineItem.Amount) : _subtotal;
        set
        {
            // With lines present, setting this changes only the stored fallback, and the getter
            // keeps returning the line sum.
            if (SetField(ref _subtotal, value))
            {
                OnPropertyChanged(nameof(TaxAmount));
                OnPropertyChanged(nameof(Total));
            }
        }
    }

    public decimal TaxRate
    {
        get => _taxRate;
        set
        {
            if (SetField(ref _taxRate, value))
            {
                OnPropertyChanged(nameof(TaxAmount));
                OnPropertyChanged(nameof(Total));
            }
        }
    }

    public TaxSystem TaxSystem
    {
        get => _taxSystem;
        set
        {
            // The tax system decides which lines are taxed, so the taxable subtotal is announced
            // as well.
            if (SetField(ref _taxSystem, value))
            {
                OnPropertyChanged(nameof(TaxableSubtotal));
                OnPropertyChanged(nameof(TaxAmount));
                OnPropertyChanged(nameof(Total));
            }
        }
    }

    /// <summary>
    /// Under Mexico IVA the whole subtotal is taxed. Under US tax only Goods and Shipping lines
    /// count, so an invoice with no lines has a taxable subtotal of 0 even when _subtotal is set.
    /// </summary>
    [JsonIgnore]
    public decimal TaxableSubtotal => TaxSystem != TaxSystem.UnitedStatesTax
        ? Subtotal
        : LineItems.Where(lineItem => lineItem.IsTaxableForUnitedStatesTax).Sum(lineItem => lineItem.Amount);

    /// <summary>
    /// decimal.Round defaults to banker's rounding; 100.50 × 0.0825 = 8.29125 gives 8.29, and a
    /// midpoint such as 0.125 gives 0.12.
    /// </summary>
    [JsonIgnore]
    public decimal TaxAmount => decimal.Round(TaxableSubtotal * TaxRate, 2);

    [JsonIgnore]
    public decimal Total
    {
        get => Subtotal + TaxAmount;
        // Setting Total writes the pre-tax Subtotal, so setting 108.25 stores 108.25 as the
        // subtotal; with lines present it changes nothing visible.
        set => Subtotal = value;
    }

    public string PaymentTerms
    {
        get => _paymentTerms;
        set => SetField(ref _paymentTerms, value);
    }

    public string Notes
    {
        get => _notes;
        set => SetField(ref _notes, value);
    }

    /// <summary>
    /// Line items raise events only on themselves, not on the invoice. This re-announces every
    /// derived total after lines are added, removed or edited.
    /// </summary>
    public void RefreshTotals()
    {
        OnPropertyChanged(nameof(Subtotal));
        OnPropertyChanged(nameof(TaxableSubtotal));
        OnPropertyChanged(nameof(TaxAmount));
        OnPropertyChanged(nameof(Total));
    }

    /// <summary>
    /// Returns whether the field changed, so callers raise dependent notifications only on a real
    /// change.
    /// </summary>
    private bool SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = "")
    {
        if (EqualityComparer<T>.Default.Equals(field, value))
        {
            return false;
        }

        field = value;
        OnPropertyChanged(propertyName);
        return true;
    }

    private void OnPropertyChanged([CallerMemberName] string propertyName = "") =>
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
}

/// <summary>
/// Amount is Quantity × UnitPrice without rounding; 3 × 19.99 gives 59.97. LineType starts as
/// Service, the enum's first member.
/// </summary>
public sealed class InvoiceLineItem
    : INotifyPropertyChanged
{
    private string _description = "";
    private decimal _quantity = 1;
    private decimal _unitPrice;
    private InvoiceLineType _lineType;

    public InvoiceLineItem()
    {
    }

    public InvoiceLineItem(string description, decimal quantity, decimal unitPrice)
    {
        Description = description;
        Quantity = quantity;
        UnitPrice = unitPrice;
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    public string Description
    {
        get => _description;
        set => SetField(ref _description, value);
    }

    public InvoiceLineType LineType
    {
        get => _lineType;
        set => SetField(ref _lineType, value);
    }

    public decimal Quantity
    {
        get => _quantity;
        set
        {
            if (SetField(ref _quantity, value))
            {
                OnPropertyChanged(nameof(Amount));
            }
        }
    }

    public decimal UnitPrice
    {
        get => _unitPrice;
        set
        {
            if (SetField(ref _unitPrice, value))
            {
                OnPropertyChanged(nameof(Amount));
            }
        }
    }

    [JsonIgnore]
    public decimal Amount => Quantity * UnitPrice;

    /// <summary>
    /// Only Goods and Shipping lines are taxed under US tax; Service, Labor and Item lines are not.
    /// </summary>
    [JsonIgnore]
    public bool IsTaxableForUnitedStatesTax => LineType is
        InvoiceLineType.Goods or
        InvoiceLineType.Shipping;

    private bool SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = "")
    {
        if (EqualityComparer<T>.Default.Equals(field, value))
        {
            return false;
        }

        field = value;
        OnPropertyChanged(propertyName);
        return true;
    }

    private void OnPropertyChanged([CallerMemberName] string propertyName = "") =>
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
}

/// <summary>
/// A bill owed to a vendor. Paid and PaidDate are separate properties, each set on its own.
/// </summary>
public sealed class AccountsPayableEntry
    : INotifyPropertyChanged
{
    /// <summary>
    /// Unlike the other text fields this starts as null.
    /// </summary>
    private string? _payableId;
    private string _vendor = "";
    private string _category = "";
    private string _notes = "";
    private DateTime _billDate = DateTime.Today;
    private DateTime _dueDate = DateTime.Today;
    private decimal _amount;
    private bool _paid;
    private DateTime? _paidDate;

    public List<BookkeepingAttachment> Attachments { get; set; } = [];

    public event PropertyChangedEventHandler? PropertyChanged;

    public string? PayableId
    {
        get => _payableId;
        set => SetField(ref _payableId, value);
    }

    public string Vendor
    {
        get => _vendor;
        set => SetField(ref _vendor, value);
    }

    public string Category
    {
        get => _category;
        set => SetField(ref _category, value?.Trim() ?? "");
    }

    public string Notes
    {
        get => _notes;
        set => SetField(ref _notes, value);
    }

    public DateTime BillDate
    {
        get => _billDate;
        set => SetField(ref _billDate, value);
    }

    public DateTime DueDate
    {
        get => _dueDate;
        set => SetField(ref _dueDate, value);
    }

    public decimal Amount
    {
        get => _amount;
        set => SetField(ref _amount, value);
    }

    public bool Paid
    {
        get => _paid;
        set => SetField(ref _paid, value);
    }

    public DateTime? PaidDate
    {
        get => _paidDate;
        set => SetField(ref _paidDate, value);
    }

    private void SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = "")
    {
        if (EqualityComparer<T>.Default.Equals(field, value))
        {
            return;
        }

        field = value;
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}

public sealed class FixedAsset
    : INotifyPropertyChanged
{
    private string _name = "";
    private string _category = "";
    private DateTime _purchaseDate = DateTime.Today;
    private decimal _cost;
    private int _usefulLifeYears = 5;

    public List<BookkeepingAttachment> Attachments { get; set; } = [];

    public event PropertyChangedEventHandler? PropertyChanged;

    public string Name
    {
        get => _name;
        set => SetField(ref _name, value);
    }

    public string Category
    {
        get => _category;
        set => SetField(ref _category, value?.Trim() ?? "");
    }

    public DateTime PurchaseDate
    {
        get => _purchaseDate;
        set => SetField(ref _purchaseDate, value);
    }

    public decimal Cost
    {
        get => _cost;
        set => SetField(ref _cost, value);
    }

    public int UsefulLifeYears
    {
        get => _usefulLifeYears;
        set => SetField(ref _usefulLifeYears, value);
    }

    /// <summary>
    /// Straight line: cost spread evenly over the useful life; a life of zero or less depreciates
    /// nothing rather than dividing by zero.
    /// </summary>
    [JsonIgnore]
    public decimal AnnualDepreciation => UsefulLifeYears > 0 ? decimal.Round(Cost / UsefulLifeYears, 2) : 0;

    /// <summary>
    /// Accrues by whole months from the purchase date to today, so a year of use always equals
    /// AnnualDepreciation whatever the leap days; never below zero for a future purchase and never
    /// above the cost once the life has run out. It works from the cost rather than the rounded
    /// annual figure, so the book value reaches exactly zero at the end of the life.
    /// </summary>
    [JsonIgnore]
    public decimal AccumulatedDepreciation
    {
        get
        {
            if (UsefulLifeYears <= 0)
            {
                return 0;
            }

            var today = DateTime.Today;
            // Counts whole months and subtracts one when the day of the month has not yet been
            // reached. A purchase on the 31st of month 1, checked on the 15th of month 3 of the
            // same year, gives 3 - 1 - 1 = 1 month.
            var months = (today.Year - PurchaseDate.Year) * 12 + today.Month - PurchaseDate.Month - (today.Day < PurchaseDate.Day ? 1 : 0);
            // Cost 1200 over 5 years: 30 months give 1200 × 30 / 60 = 600.00, and 72 months give
            // 1440, capped at 1200.
            return Math.Min(Cost, decimal.Round(Cost * Math.Max(0, months) / (UsefulLifeYears * 12m), 2));
        }
    }

    /// <summary>
    /// Falls to zero once the life has run out, because AccumulatedDepreciation is capped at Cost.
    /// </summary>
    [JsonIgnore]
    public decimal BookValue => Cost - AccumulatedDepreciation;

    private void SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = "")
    {
        if (EqualityComparer<T>.Default.Equals(field, value))
        {
            return;
        }

        field = value;
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        // Every figure shown for an asset is derived from these three, so their grid cells must
        // refresh together.
        if (propertyName is nameof(Cost) or nameof(UsefulLifeYears) or nameof(PurchaseDate))
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(AnnualDepreciation)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(AccumulatedDepreciation)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(BookValue)));
        }
    }
}

/// <summary>
/// A bank statement reconciled against the books; a Difference of zero means the two sides agree.
/// </summary>
public sealed class BankReconciliation
{
    public string Account { get; set; } = "";

    public DateTime StatementDate { get; set; } = DateTime.Today;

    public decimal BeginningBalance { get; set; }

    public decimal EndingBalance { get; set; }

    public decimal BankFees { get; set; }

    public decimal InterestEarned { get; set; }

    /// <summary>
    /// Stored rather than computed from ClearedTransactionKeys here, so whoever sets the keys must
    /// set this total as well.
    /// </summary>
    public decimal ClearedTotal { get; set; }

    public List<string> ClearedTransactionKeys { get; set; } = [];

    /// <summary>
    /// Fees lower and interest raises the book side, since both appear on the statement before
    /// they are entered in the books.
    /// </summary>
    [JsonIgnore]
    public decimal AdjustedBookBalance => BeginningBalance + ClearedTotal - BankFees + InterestEarned;

    /// <summary>
    /// Beginning 1000, cleared 250, fees 5 and interest 1 give an adjusted balance of 1246; an
    /// ending balance of 1246 leaves a difference of 0.
    /// </summary>
    [JsonIgnore]
    public decimal Difference => EndingBalance - AdjustedBookBalance;
}

/// <summary>
/// A snapshot of one or all companies; IsValid checks that its active id, when given, matches one
/// of them.
/// </summary>
public sealed class BookkeepingBackup
{
    /// <summary>
    /// Local time at creation, not UTC.
    /// </summary>
    public DateTime CreatedAt { get; set; } = DateTime.Now;

    public BackupScope Scope { get; set; }

    public string ActiveCompanyId { get; set; } = "";

    public List<CompanyBook> Companies { get; set; } = [];

    /// <summary>
    /// A blank active id is allowed, since restoring then falls back to the first company.
    /// </summary>
    [JsonIgnore]
    public bool IsValid => Companies.Count > 0 &&
        (string.IsNullOrWhiteSpace(ActiveCompanyId) || Companies.Any(company => company.Id == ActiveCompanyId));
}

/// <summary>
/// UnitedStatesTax is the first member, so every TaxSystem field or property starts on it.
/// </summary>
public enum TaxSystem
{
    UnitedStatesTax,
    MexicoIva
}

/// <summary>
/// Normalize turns Draft into Pending, so a stored Draft does not survive it.
/// </summary>
public enum InvoiceStatus
{
    Draft,
    Pending,
    Paid,
    Overdue
}

/// <summary>
/// Service is the first member and therefore the default line type.
/// </summary>
public enum InvoiceLineType
{
    Service,
    Labor,
    Item,
    Goods,
    Shipping
}

public enum CategoryType
{
    Income,
    Expense
}

public enum BackupScope
{
    CurrentCompany,
    AllCompanies
}
