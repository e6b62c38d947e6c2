/*
 * Pins the model types' rules and arithmetic with small worked cases: workspace normalization,
 * invoice tax by line type, signed amounts from debit and credit text, the stored secrets, the
 * company limit, straight-line depreciation, bank reconciliation and backup validity.
 */
using System.Globalization;
using BookkeepingApp.Models;

namespace BookkeepingApp.Tests;

public sealed class ModelTests
{
    [Fact]
    public void Normalize_resets_an_untouched_legacy_company_and_fills_in_old_invoices()
    {
        // This company keeps the blank name and changes only its tax settings, so Normalize resets
        // it to UnitedStatesTax at 0.0825. The company with another name keeps MexicoIva at 0.16.
        var legacy = CompanyBook.CreateBlank("New Company");
        legacy.Profile.TaxSystem = TaxSystem.MexicoIva;
        legacy.Profile.DefaultTaxRate = 0.16m;
        var edited = CompanyBook.CreateBlank("Tienda Sol");
        edited.Profile.TaxSystem = TaxSystem.MexicoIva;
        edited.Profile.DefaultTaxRate = 0.16m;
        // An old draft with no lines and a zero rate gets one line for its 200 subtotal, moves to
        // Pending and takes its company's MexicoIva at 0.16, so its total is 200 + 32 = 232. The
        // paid invoice keeps its status and its 0.08 rate.
        var draft = new Invoice { Number = "A-1", Subtotal = 200m, TaxRate = 0m, Status = InvoiceStatus.Draft };
        var paid = new Invoice { Number = "A-2", Subtotal = 100m, TaxRate = 0.08m, Status = InvoiceStatus.Paid };
        edited.Invoices.AddRange([draft, paid]);
        // "gone" matches no company, so Normalize moves ActiveCompanyId to the first company.
        var workspace = new BookkeepingWorkspace { Companies = [legacy, edited], ActiveCompanyId = "gone" };

        workspace.Normalize();

        Assert.Equal((TaxSystem.UnitedStatesTax, 0.0825m), (legacy.Profile.TaxSystem, legacy.Profile.DefaultTaxRate));
        Assert.Equal((TaxSystem.MexicoIva, 0.16m), (edited.Profile.TaxSystem, edited.Profile.DefaultTaxRate));
        Assert.Equal(200m, Assert.Single(draft.LineItems).Amount);
        Assert.Equal((InvoiceStatus.Pending, TaxSystem.MexicoIva, 0.16m, 232m), (draft.Status, draft.TaxSystem, draft.TaxRate, draft.Total));
        Assert.Equal((InvoiceStatus.Paid, 0.08m), (paid.Status, paid.TaxRate));
        Assert.Equal(legacy.Id, workspace.ActiveCompanyId);
    }

    /// <summary>
    /// Goods 2 x 50 = 100, shipping 20 and service 50, so 170 in all. Under UnitedStatesTax only
    /// 120 is taxed: 120 x 0.0825 = 9.90, total 179.90. Under MexicoIva all 170 is taxed: 14.025 of
    /// tax, which the invoice carries as a total of 184.02.
    /// </summary>
    [Theory]
    [InlineData(TaxSystem.UnitedStatesTax, 120, 179.90)]
    [InlineData(TaxSystem.MexicoIva, 170, 184.02)]
    public void Only_goods_and_shipping_are_taxed_under_united_states_tax(TaxSystem taxSystem, decimal taxable, decimal total)
    {
        var invoice = new Invoice { TaxRate = 0.0825m, TaxSystem = taxSystem };
        invoice.LineItems.Add(new InvoiceLineItem("Widgets", 2, 50m) { LineType = InvoiceLineType.Goods });
        invoice.LineItems.Add(new InvoiceLineItem("Freight", 1, 20m) { LineType = InvoiceLineType.Shipping });
        invoice.LineItems.Add(new InvoiceLineItem("Setup", 1, 50m) { LineType = InvoiceLineType.Service });

        Assert.Equal((taxable, total), (invoice.TaxableSubtotal, invoice.Total));
    }

    /// <summary>
    /// In these cases a debit stores a negative amount and a credit a positive one, whatever sign
    /// is typed, and grouping commas are accepted. Unparsable text leaves the amount as it was (10
    /// stays 10). A blank debit clears the amount to 0, while an empty credit leaves -10 alone.
    /// </summary>
    [Theory]
    [InlineData(0, "Debit", "25", -25)]
    [InlineData(0, "Debit", "-25", -25)]
    [InlineData(0, "Credit", "-40", 40)]
    [InlineData(0, "Credit", "1,234.50", 1234.50)]
    [InlineData(0, "Credit", "12.50", 12.50)]
    [InlineData(10, "Debit", "abc", 10)]
    [InlineData(-10, "Debit", " ", 0)]
    [InlineData(-10, "Credit", "", -10)]
    public void Debit_and_credit_entries_set_the_signed_amount(decimal start, string column, string text, decimal expected)
    {
        // A comma-decimal culture, where a typed dot must still read as the decimal mark.
        var previousCulture = CultureInfo.CurrentCulture;
        // The culture is restored in finally, so a throwing setter cannot leave es-ES on the
        // thread for later tests.
        CultureInfo.CurrentCulture = new CultureInfo("es-ES");
        var transaction = new BookkeepingTransaction(DateTime.Today, "Entry", "Sales", start);

        try
        {
            if (column == "Debit")
            {
                transaction.DebitEntry = text;
            }
            else
            {
                transaction.CreditEntry = text;
            }
        }
        finally
        {
            CultureInfo.CurrentCulture = previousCulture;
        }

        Assert.Equal(expected, transaction.Amount);
    }

    [Fact]
    public void Password_recovery_answer_and_usb_key_each_verify_only_their_own_secret()
    {
        var security = new SecurityProfile();
        Assert.False(security.VerifyPassword("anything"));

        security.SetPassword("correct horse");
        // The question and answer are passed with padding, and the answer later verifies as BLUE
        // regardless of case. SetUsbKey returns the secret that goes on the key, and a blank name
        // gives the default key name checked below.
        security.SetRecoveryAnswer(" Pet name? ", " Blue ");
        var usbSecret = security.SetUsbKey(" ");

        Assert.True(security.RequirePassword);
        Assert.True(security.VerifyPassword("correct horse"));
        // The password check is case-sensitive, unlike the recovery answer.
        Assert.False(security.VerifyPassword("Correct horse"));
        Assert.True(security.VerifyRecoveryAnswer("BLUE"));
        Assert.False(security.VerifyRecoveryAnswer("green"));
        Assert.True(security.VerifyUsbKey(usbSecret));
        Assert.False(security.VerifyUsbKey("correct horse"));
        Assert.Equal("Easy Bookkeeper USB key", security.UsbKeyName);

        // Clearing the password turns off RequirePassword, and the old password no longer
        // verifies.
        security.ClearPassword();
        Assert.False(security.RequirePassword || security.VerifyPassword("correct horse"));
    }

    [Fact]
    public void A_workspace_holds_at_most_five_companies()
    {
        var workspace = BookkeepingWorkspace.CreateSample();
        // The sample already holds one company, so adding companies 2 through MaximumCompanies
        // fills the workspace. The sixth add throws and leaves both the count and the active
        // company as they were.
        for (var number = 2; number <= BookkeepingWorkspace.MaximumCompanies; number++)
        {
            workspace.AddCompany($"Company {number}");
        }

        Assert.Throws<InvalidOperationException>(() => workspace.AddCompany("Company 6"));
        Assert.Equal(5, workspace.Companies.Count);
        Assert.Equal("Company 5", workspace.ActiveCompany.Profile.BusinessName);
    }

    /// <summary>
    /// Annual depreciation is cost / life, rounded to cents. Accumulated depreciation grows with
    /// months held and is capped at cost; it is 0 for a future purchase date or a zero life. At
    /// 1000 over 3 years the annual figure is 333.33, yet 36 months give 1000 and not 999.99, so
    /// accumulated is not built from the rounded annual figure.
    /// </summary>
    [Theory]
    [InlineData(1200, 3, 12, 400, 400)]
    [InlineData(1200, 3, 6, 400, 200)]
    [InlineData(1000, 3, 36, 333.33, 1000)]
    [InlineData(1000, 3, 60, 333.33, 1000)]
    [InlineData(1200, 3, -2, 400, 0)]
    [InlineData(1200, 0, 12, 0, 0)]
    public void Assets_depreciate_straight_line_by_months_held_up_to_their_cost(decimal cost, int life, int monthsHeld, decimal annual, decimal accumulated)
    {
        var asset = new FixedAsset { Cost = cost, UsefulLifeYears = life, PurchaseDate = DateTime.Today.AddMonths(-monthsHeld) };

        Assert.Equal((annual, accumulated, cost - accumulated), (asset.AnnualDepreciation, asset.AccumulatedDepreciation, asset.BookValue));
    }

    [Fact]
    public void Reconciliation_difference_is_the_statement_less_the_adjusted_book_balance()
    {
        // Adjusted book balance = 1000 + 500 cleared - 15 fees + 2.5 interest = 1487.5; difference
        // = 1500 statement - 1487.5 = 12.5.
        var reconciliation = new BankReconciliation { BeginningBalance = 1000m, ClearedTotal = 500m, BankFees = 15m, InterestEarned = 2.5m, EndingBalance = 1500m };

        Assert.Equal((1487.5m, 12.5m), (reconciliation.AdjustedBookBalance, reconciliation.Difference));
    }

    /// <summary>
    /// A backup with no companies is invalid. With one company whose Id is "first", a blank active
    /// id or "first" is valid, and an id matching no company is not.
    /// </summary>
    [Theory]
    [InlineData(false, "", false)]
    [InlineData(true, "", true)]
    [InlineData(true, "first", true)]
    [InlineData(true, "missing", false)]
    public void A_backup_is_valid_with_a_company_and_a_blank_or_known_active_id(bool hasCompany, string activeCompanyId, bool valid)
    {
        var backup = new BookkeepingBackup { ActiveCompanyId = activeCompanyId };
        if (hasCompany)
        {
            backup.Companies.Add(new CompanyBook { Id = "first" });
        }

        Assert.Equal(valid, backup.IsValid);
    }
}
