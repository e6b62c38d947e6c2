using System.IO;
using BookkeepingApp.Models;

namespace BookkeepingApp.Services;

public sealed class BookkeepingDataStore
{
    public BookkeepingDataStore() => throw new NotImplementedException();

    public BookkeepingDataStore(string dataDirectory) => throw new NotImplementedException();

    public Task<BookkeepingWorkspace> LoadAsync() => throw new NotImplementedException();

    public Task SaveAsync(BookkeepingWorkspace workspace) => throw new NotImplementedException();

    public Task CreateAutomaticBackupAsync(BookkeepingWorkspace workspace) => throw new NotImplementedException();

    public FileInfo? LatestAutomaticBackup() => throw new NotImplementedException();

    public Task SaveBackupAsync(string path, BookkeepingBackup backup) => throw new NotImplementedException();

    public Task<BookkeepingBackup?> LoadBackupAsync(string path) => throw new NotImplementedException();

    public Task<bool> IsMonthlyBackupReminderDueAsync() => throw new NotImplementedException();

    public Task MarkMonthlyBackupReminderShownAsync() => throw new NotImplementedException();
}
