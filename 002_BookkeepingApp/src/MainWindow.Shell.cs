/*
 * Handles uploading and removing the company logo, making and restoring backups, the monthly
 * backup reminder, and the year and month filters. A backup first fills in attachment content, so
 * the file carries attachment bytes. A restore swaps the restored companies into the live
 * workspace, rewrites missing attachment files from those bytes, refreshes the UI and then saves.
 * The scope from SelectedBackupScope decides whether one company or all of them are written or
 * replaced.
 */
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using BookkeepingApp.Models;
using Microsoft.Win32;

namespace BookkeepingApp;

public partial class MainWindow
{
    /// <summary>
    /// The logo is copied into CompanyLogoDirectory as the company Id plus the lowercased
    /// extension, overwriting an earlier logo of that name, and its bytes are also kept as Base64
    /// in the profile; Logo.PNG becomes {Id}.png, and a file with no extension is stored as .png.
    /// </summary>
    private async void UploadCompanyLogoClicked(object sender, RoutedEventArgs e)
    {
        var dialog = new OpenFileDialog
        {
            Title = _localization.T("UploadLogo"),
            Filter = "Image files (*.png;*.jpg;*.jpeg;*.bmp)|*.png;*.jpg;*.jpeg;*.bmp|All files (*.*)|*.*"
        };
        if (dialog.ShowDialog() != true) return;
        try
        {
            var extension = Path.GetExtension(dialog.FileName);
            var storedExtension = string.IsNullOrWhiteSpace(extension) ? ".png" : extension.ToLowerInvariant();
            var logoDirectory = CompanyLogoDirectory();
            Directory.CreateDirectory(logoDirectory);
            var logoPath = Path.Combine(logoDirectory, ActiveCompany.Id + storedExtension);
            File.Copy(dialog.FileName, logoPath, overwrite: true);
            var logoBytes = await File.ReadAllBytesAsync(logoPath);
            ActiveCompany.Profile.LogoPath = logoPath;
            // LogoFileName keeps the user's original name while LogoPath points to the copy.
            ActiveCompany.Profile.LogoFileName = Path.GetFileName(dialog.FileName);
            ActiveCompany.Profile.LogoContentBase64 = Convert.ToBase64String(logoBytes);
            await SaveWorkspaceAsync();
            UpdateCompanyLogoStatus();
            MessageBox.Show(_localization.T("LogoUploaded"));
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or NotSupportedException)
        {
            MessageBox.Show($"{_localization.T("LogoUploadFailed")}: {ex.Message}");
        }
    }

    private async void RemoveCompanyLogoClicked(object sender, RoutedEventArgs e)
    {
        // Only the profile fields are cleared before the save.
        ActiveCompany.Profile.LogoPath = "";
        ActiveCompany.Profile.LogoFileName = "";
        ActiveCompany.Profile.LogoContentBase64 = "";
        await SaveWorkspaceAsync();
        UpdateCompanyLogoStatus();
    }

    private async void BackupClicked(object sender, RoutedEventArgs e)
    {
        var scope = SelectedBackupScope();
        await CreateManualBackupAsync(scope);
    }

    private async Task CreateManualBackupAsync(BackupScope scope)
    {
        var companyName = scope == BackupScope.AllCompanies ? _localization.T("AllCompanies") : ActiveCompany.Profile.BusinessName;
        // The suggested name is the cleaned company name plus a timestamp, such as
        // Books-yyyyMMdd-1405.cbbackup for a save at 14:05.
        var dialog = new SaveFileDialog
        {
            Title = _localization.T("Backup"),
            Filter = "Easy Bookkeeper Backup (*.cbbackup)|*.cbbackup",
            FileName = $"{CleanFileName(companyName)}-{DateTime.Now:yyyyMMdd-HHmm}.cbbackup"
        };
        if (dialog.ShowDialog() != true) return;
        try
        {
            // For all companies the live list itself is used, so HydrateAttachmentContent writes
            // Base64 into the workspace's own attachments.
            var companiesToSave = scope == BackupScope.AllCompanies ? _workspace.Companies : new List<CompanyBook> { ActiveCompany };
            HydrateAttachmentContent(companiesToSave);
            // A backup of one company records that company's Id as active, which
            // RestoreBackupAsync uses as its second choice.
            var backup = new BookkeepingBackup
            {
                CreatedAt = DateTime.Now,
                Scope = scope,
                ActiveCompanyId = scope == BackupScope.AllCompanies ? _workspace.ActiveCompanyId : ActiveCompany.Id,
                Companies = companiesToSave
            };
            await _dataStore.SaveBackupAsync(dialog.FileName, backup);
            MessageBox.Show(_localization.T("BackupComplete"));
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or System.Text.Json.JsonException)
        {
            MessageBox.Show($"{_localization.T("BackupFailed")}: {ex.Message}");
        }
    }

    private async void RestoreClicked(object sender, RoutedEventArgs e)
    {
        var scope = SelectedBackupScope();
        string? selectedBackupPath = null;

        var automaticBackup = _dataStore.LatestAutomaticBackup();
        // Yes uses the latest automatic backup, No falls through to picking a file, and Cancel
        // stops.
        if (automaticBackup != null)
        {
            var answer = MessageBox.Show(
                string.Format(CultureInfo.CurrentCulture, _localization.T("RestoreAutomaticBackupPrompt"), automaticBackup.LastWriteTime.ToString("g", CultureInfo.CurrentCulture)),
                _localization.T("Restore"),
                MessageBoxButton.YesNoCancel,
                MessageBoxImage.Question);
            if (answer == MessageBoxResult.Cancel) return;
            if (answer == MessageBoxResult.Yes) selectedBackupPath = automaticBackup.FullName;
        }

        if (selectedBackupPath == null)
        {
            var dialog = new OpenFileDialog
            {
                Title = _localization.T("Restore"),
                Filter = "Easy Bookkeeper Backup (*.cbbackup)|*.cbbackup|All files (*.*)|*.*"
            };
            if (dialog.ShowDialog() != true) return;
            selectedBackupPath = dialog.FileName;
        }

        var confirmationKey = scope == BackupScope.AllCompanies
            ? "ConfirmRestoreAllCompanies"
            : "ConfirmRestoreCurrentCompany";
        // The confirmation comes after the file is chosen and before it is loaded; only Yes
        // continues.
        if (MessageBox.Show(_localization.T(confirmationKey), _localization.T("Restore"), MessageBoxButton.YesNo) != MessageBoxResult.Yes)
        {
            return;
        }

        try
        {
            var backup = await _dataStore.LoadBackupAsync(selectedBackupPath);
            // A null result and an invalid backup both throw InvalidOperationException, which the
            // catch below shows as RestoreFailed.
            if (backup?.IsValid != true) throw new InvalidOperationException(_localization.T("InvalidBackupFile"));
            await RestoreBackupAsync(backup, scope);
            MessageBox.Show(_localization.T("RestoreComplete"));
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or System.Text.Json.JsonException or InvalidOperationException)
        {
            MessageBox.Show($"{_localization.T("RestoreFailed")}: {ex.Message}");
        }
    }

    private async Task RestoreBackupAsync(BookkeepingBackup backup, BackupScope scope)
    {
        // The books go into the current workspace, which the closing save writes and which keeps
        // the password and recovery settings.
        if (scope == BackupScope.AllCompanies)
        {
            // All companies and the active Id are replaced wholesale by the backup's.
            _workspace.Companies = backup.Companies;
            _workspace.ActiveCompanyId = backup.ActiveCompanyId;
        }
        else
        {
            var activeCompanyId = ActiveCompany.Id;
            var index = _workspace.Companies.FindIndex(company => company.Id == activeCompanyId);
            // Picks the company with the current Id, then the backup's active company, then its
            // first; the pick takes the current Id so ActiveCompanyId still points at it, and slot
            // 0 is replaced when the current company is not found.
            var restored = backup.Companies.FirstOrDefault(company => company.Id == activeCompanyId)
                ?? backup.Companies.FirstOrDefault(company => company.Id == backup.ActiveCompanyId)
                ?? backup.Companies[0];
            restored.Id = activeCompanyId;
            _workspace.Companies[index < 0 ? 0 : index] = restored;
            _workspace.ActiveCompanyId = activeCompanyId;
        }

        // Attachments are rewritten after Normalize, so their FilePath values are set before the
        // UI refresh and the save.
        _workspace.Normalize();
        RestoreMissingManagedAttachments();
        RefreshActiveCompanyUi();
        await SaveWorkspaceAsync();
    }

    private async Task ShowMonthlyBackupReminderIfDueAsync()
    {
        if (!await _dataStore.IsMonthlyBackupReminderDueAsync()) return;

        // The reminder is marked shown before asking, so a No or a failed backup still counts as
        // shown.
        await _dataStore.MarkMonthlyBackupReminderShownAsync();
        if (MessageBox.Show(
            _localization.T("MonthlyBackupReminder"),
            _localization.T("BackupReminderTitle"),
            MessageBoxButton.YesNo,
            MessageBoxImage.Information) == MessageBoxResult.Yes)
        {
            // The selector is set to all companies so the screen shows the scope the backup
            // actually uses.
            BackupScopeSelector.SelectedItem = AllCompaniesBackupScope;
            await CreateManualBackupAsync(BackupScope.AllCompanies);
        }
    }

    /// <summary>
    /// While _isBinding is set, selection changes are ignored, so the tables are rebound only for
    /// changes made outside a binding pass; the other three handlers work the same way.
    /// </summary>
    private void TransactionsYearChanged(object sender, SelectionChangedEventArgs e)
    {
        if (!_isBinding)
        {
            BindFilteredTables();
        }
    }

    private void InvoicesYearChanged(object sender, SelectionChangedEventArgs e)
    {
        if (!_isBinding)
        {
            BindFilteredTables();
        }
    }

    private void TransactionsMonthChanged(object sender, SelectionChangedEventArgs e)
    {
        if (!_isBinding)
        {
            BindFilteredTables();
        }
    }

    private void InvoicesMonthChanged(object sender, SelectionChangedEventArgs e)
    {
        if (!_isBinding)
        {
            BindFilteredTables();
        }
    }
}
