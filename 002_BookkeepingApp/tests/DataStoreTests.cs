/*
 * Exercises BookkeepingDataStore in a fresh temporary folder for each test: a save round trip, a
 * missing or corrupt workspace file, retries on a locked file, backup files, the newest automatic
 * backup and the monthly reminder marker. Several tests find the store's file with
 * Directory.GetFiles(...).Single(), so each depends on the store leaving just one file in the
 * folder.
 */
using System.Text.Json;
using BookkeepingApp.Models;
using BookkeepingApp.Services;

namespace BookkeepingApp.Tests;

public sealed class DataStoreTests : IDisposable
{
    private readonly string _folder = Directory.CreateTempSubdirectory("bookkeeping-store-").FullName;

    public void Dispose() => Directory.Delete(_folder, recursive: true);

    [Fact]
    public async Task Saved_books_load_back_and_replace_the_previous_save()
    {
        var store = new BookkeepingDataStore(_folder);
        var workspace = BookkeepingWorkspace.CreateSample();
        // The first save creates workspace.json; the second save below goes through the .tmp file
        // and moves it over this one.
        await store.SaveAsync(workspace);
        workspace.AddCompany("Tienda Sol");
        workspace.ActiveCompany.Transactions.Add(new BookkeepingTransaction(new DateTime(2026, 3, 4), "Rent", "Rent", -900m, true));
        workspace.ActiveCompany.Invoices.Add(new Invoice("INV-1001", "Acme", new DateTime(2026, 4, 1), InvoiceStatus.Paid, 250m));
        // Security settings are saved with the workspace, so the password must still verify after
        // loading.
        workspace.Security.SetPassword("correct horse");

        await store.SaveAsync(workspace);
        var loaded = await store.LoadAsync();

        // AddCompany appends the new company and makes it active, which is why Companies[1] holds
        // the transaction and invoice added through ActiveCompany.
        Assert.Equal(["New Company", "Tienda Sol"], loaded.Companies.Select(company => company.Profile.BusinessName));
        Assert.Equal(workspace.ActiveCompanyId, loaded.ActiveCompanyId);
        var transaction = Assert.Single(loaded.Companies[1].Transactions);
        Assert.Equal((new DateTime(2026, 3, 4), -900m, true), (transaction.Date, transaction.Amount, transaction.Reconciled));
        var invoice = Assert.Single(loaded.Companies[1].Invoices);
        Assert.Equal((InvoiceStatus.Paid, 250m), (invoice.Status, invoice.Subtotal));
        Assert.True(loaded.Security.VerifyPassword("correct horse"));
        // Only workspace.json is left, which shows the .tmp file was moved over it and not left
        // beside it.
        Assert.Single(Directory.GetFiles(_folder));
    }

    [Fact]
    public async Task A_missing_file_loads_one_blank_company()
    {
        var workspace = await new BookkeepingDataStore(_folder).LoadAsync();

        Assert.Equal("New Company", Assert.Single(workspace.Companies).Profile.BusinessName);
    }

    [Fact]
    public async Task A_corrupt_file_is_reported_rather_than_replaced()
    {
        var store = new BookkeepingDataStore(_folder);
        await store.SaveAsync(BookkeepingWorkspace.CreateSample());
        // Truncated JSON: LoadAsync retries only on IOException, so the JsonException reaches the
        // caller on the first attempt.
        File.WriteAllText(Directory.GetFiles(_folder).Single(), "{ \"companies\": [");

        await Assert.ThrowsAnyAsync<JsonException>(store.LoadAsync);
    }

    [Fact]
    public async Task A_locked_file_is_retried_and_fails_only_while_it_stays_locked()
    {
        var store = new BookkeepingDataStore(_folder);
        await store.SaveAsync(BookkeepingWorkspace.CreateSample());
        var path = Directory.GetFiles(_folder).Single();

        // With FileShare.None all five OpenRead attempts fail, and the last IOException is
        // rethrown after four 250 ms delays, about one second.
        using (new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
        {
            await Assert.ThrowsAsync<IOException>(store.LoadAsync);
        }

        // This lock is released after 100 ms, inside the retry window, so a later attempt opens
        // the file and the load succeeds.
        var briefLock = new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None);
        var load = store.LoadAsync();
        await Task.Delay(100);
        briefLock.Dispose();
        Assert.Single((await load).Companies);
    }

    [Fact]
    public async Task A_backup_file_round_trips()
    {
        var store = new BookkeepingDataStore(_folder);
        var company = CompanyBook.CreateBlank("Tienda Sol");
        var path = Path.Combine(_folder, "books.cbbackup");

        // IsValid needs at least one company and an active id that is blank or matches one of
        // them; the model tests cover those cases.
        await store.SaveBackupAsync(path, new BookkeepingBackup { Scope = BackupScope.CurrentCompany, ActiveCompanyId = company.Id, Companies = [company] });
        var backup = await store.LoadBackupAsync(path);

        Assert.True(backup!.IsValid);
        Assert.Equal((BackupScope.CurrentCompany, "Tienda Sol"), (backup.Scope, backup.Companies[0].Profile.BusinessName));
    }

    [Fact]
    public async Task The_latest_automatic_backup_is_the_newest_one()
    {
        var store = new BookkeepingDataStore(_folder);
        // There is no Backups folder yet, so the list of automatic backups is empty and the result
        // is null.
        Assert.Null(store.LatestAutomaticBackup());
        var workspace = BookkeepingWorkspace.CreateSample();
        await store.CreateAutomaticBackupAsync(workspace);
        workspace.AddCompany("Tienda Sol");

        // The file names carry the time down to seven fractional digits, so under ordinal
        // descending order the second backup sorts first and is the one returned.
        await store.CreateAutomaticBackupAsync(workspace);
        var latest = await store.LoadBackupAsync(store.LatestAutomaticBackup()!.FullName);

        Assert.Equal((BackupScope.AllCompanies, 2, workspace.ActiveCompanyId), (latest!.Scope, latest.Companies.Count, latest.ActiveCompanyId));
    }

    [Fact]
    public async Task The_backup_reminder_is_due_once_per_calendar_month()
    {
        var store = new BookkeepingDataStore(_folder);
        Assert.True(await store.IsMonthlyBackupReminderDueAsync());

        await store.MarkMonthlyBackupReminderShownAsync();
        Assert.False(await store.IsMonthlyBackupReminderDueAsync());

        // Writing last month's yyyy-MM into the marker makes it differ from the current month, so
        // the reminder is due again.
        File.WriteAllText(Directory.GetFiles(_folder).Single(), DateTime.Today.AddMonths(-1).ToString("yyyy-MM"));
        Assert.True(await store.IsMonthlyBackupReminderDueAsync());
    }
}
