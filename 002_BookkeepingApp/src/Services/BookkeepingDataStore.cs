using System.Globalization;
using System.IO;
using System.Text.Json;
using BookkeepingApp.Models;

namespace BookkeepingApp.Services;

public sealed class BookkeepingDataStore
{
    private const int AutomaticBackupsKept = 10;
    private const int LoadAttempts = 5;

    /// <summary>
    /// Read-only properties are skipped because ActiveCompany's getter would write the active
    /// company a second time and may add a company while saving.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web)
    {
        WriteIndented = true,
        IgnoreReadOnlyProperties = true
    };

    private readonly string _workspacePath;
    private readonly string _backupsDirectory;
    private readonly string _reminderPath;

    public BookkeepingDataStore() : this(AppPaths.DataDirectory)
    {
    }

    public BookkeepingDataStore(string dataDirectory)
    {
        _workspacePath = Path.Combine(dataDirectory, "workspace.json");
        _backupsDirectory = Path.Combine(dataDirectory, "Backups");
        _reminderPath = Path.Combine(dataDirectory, "backup-reminder.txt");
    }

    public async Task<BookkeepingWorkspace> LoadAsync()
    {
        if (!File.Exists(_workspacePath))
        {
            return BookkeepingWorkspace.CreateSample();
        }

        // Another process (a sync client, an antivirus scan, a closing instance) may hold the file
        // for a moment, so a sharing failure is retried before it reaches the caller.
        for (var attempt = 1; ; attempt++)
        {
            try
            {
                await using var stream = File.OpenRead(_workspacePath);
                return await JsonSerializer.DeserializeAsync<BookkeepingWorkspace>(stream, JsonOptions)
                    ?? throw new JsonException("The workspace file is empty.");
            }
            catch (IOException) when (attempt < LoadAttempts)
            {
                await Task.Delay(250);
            }
        }
    }

    /// <summary>
    /// Writes beside the workspace and then swaps the new file in, so a failed or interrupted
    /// write leaves the last good books in place.
    /// </summary>
    public async Task SaveAsync(BookkeepingWorkspace workspace)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(_workspacePath)!);
        var temporaryPath = _workspacePath + ".tmp";
        await WriteJsonAsync(temporaryPath, workspace);
        File.Move(temporaryPath, _workspacePath, overwrite: true);
    }

    public async Task CreateAutomaticBackupAsync(BookkeepingWorkspace workspace)
    {
        Directory.CreateDirectory(_backupsDirectory);
        var backup = new BookkeepingBackup
        {
            CreatedAt = DateTime.Now,
            Scope = BackupScope.AllCompanies,
            ActiveCompanyId = workspace.ActiveCompanyId,
            Companies = workspace.Companies
        };
        await SaveBackupAsync(Path.Combine(_backupsDirectory, $"Automatic-{backup.CreatedAt:yyyyMMdd-HHmmss-fffffff}.cbbackup"), backup);

        foreach (var old in AutomaticBackups().Skip(AutomaticBackupsKept))
        {
            old.Delete();
        }
    }

    public FileInfo? LatestAutomaticBackup() => AutomaticBackups().FirstOrDefault();

    public Task SaveBackupAsync(string path, BookkeepingBackup backup) => WriteJsonAsync(path, backup);

    public async Task<BookkeepingBackup?> LoadBackupAsync(string path)
    {
        await using var stream = File.OpenRead(path);
        return await JsonSerializer.DeserializeAsync<BookkeepingBackup>(stream, JsonOptions);
    }

    public async Task<bool> IsMonthlyBackupReminderDueAsync() =>
        !File.Exists(_reminderPath) || (await File.ReadAllTextAsync(_reminderPath)).Trim() != CurrentMonth();

    public async Task MarkMonthlyBackupReminderShownAsync()
    {
        Directory.CreateDirectory(Path.GetDirectoryName(_reminderPath)!);
        await File.WriteAllTextAsync(_reminderPath, CurrentMonth());
    }

    private static string CurrentMonth() => DateTime.Today.ToString("yyyy-MM", CultureInfo.InvariantCulture);

    // The names carry the creation time, so they sort newest first without trusting file times.
    private IEnumerable<FileInfo> AutomaticBackups() => Directory.Exists(_backupsDirectory)
        ? new DirectoryInfo(_backupsDirectory).GetFiles("Automatic-*.cbbackup").OrderByDescending(file => file.Name, StringComparer.Ordinal)
        : [];

    private static async Task WriteJsonAsync<T>(string path, T value)
    {
        await using var stream = File.Create(path);
        await JsonSerializer.SerializeAsync(stream, value, JsonOptions);
    }
}
