using System.IO;
using System.Text.Json;
using System.Windows;
using Microsoft.Win32;

namespace BookkeepingApp;

public partial class MainWindow
{
    private async void RequirePasswordChanged(object sender, RoutedEventArgs e)
    {
        // UpdateSecurityControls sets the box from code; only a user's click goes on from here.
        if (_isUpdatingSecurityControls)
        {
            return;
        }

        if (RequirePasswordCheckBox.IsChecked == true)
        {
            // With no password yet, the requirement can only be turned on by setting one, which
            // also turns it on.
            if (_workspace.Security.HasPassword || SetPasswordFromDialog())
            {
                _workspace.Security.RequirePassword = true;
            }
        }
        else if (ConfirmCurrentPassword())
        {
            _workspace.Security.RequirePassword = false;
        }

        // A refused dialog left RequirePassword as it was, and this puts the box back to match.
        UpdateSecurityControls();
        await SaveWorkspaceAsync();
    }

    private async void SetPasswordClicked(object sender, RoutedEventArgs e)
    {
        if (!SetPasswordFromDialog())
        {
            return;
        }

        UpdateSecurityControls();
        await SaveWorkspaceAsync();
    }

    private async void ChangePasswordClicked(object sender, RoutedEventArgs e)
    {
        if (!ConfirmCurrentPassword())
        {
            return;
        }

        var password = AskNewPassword();
        if (password == null)
        {
            return;
        }

        _workspace.Security.SetPassword(password);
        UpdateSecurityControls();
        await SaveWorkspaceAsync();
    }

    private async void RemovePasswordClicked(object sender, RoutedEventArgs e)
    {
        if (!ConfirmCurrentPassword())
        {
            return;
        }

        _workspace.Security.ClearPassword();
        UpdateSecurityControls();
        await SaveWorkspaceAsync();
    }

    private async void RecoveryQuestionsClicked(object sender, RoutedEventArgs e)
    {
        var recovery = AskRecoveryQuestionSetup();
        if (recovery == null)
        {
            return;
        }

        _workspace.Security.SetRecoveryAnswer(recovery.Value.Question, recovery.Value.Answer);
        UpdateSecurityControls();
        await SaveWorkspaceAsync();
    }

    /// <summary>
    /// The new secret exists only in memory until it is on the key, so the file is written before
    /// the workspace is saved. If the write fails, the previous key's hash is put back and the key
    /// already on the drive keeps working.
    /// </summary>
    private async void CreateUsbKeyClicked(object sender, RoutedEventArgs e)
    {
        var dialog = new SaveFileDialog
        {
            Title = _localization.T("CreateUsbKey"),
            Filter = "Easy Bookkeeper USB recovery key (*.ebkey)|*.ebkey",
            FileName = "EasyBookkeeper.ebkey"
        };
        if (dialog.ShowDialog() != true)
        {
            return;
        }

        var security = _workspace.Security;
        var previous = (security.UsbKeyName, security.UsbKeySalt, security.UsbKeyHash);
        try
        {
            var secret = security.SetUsbKey(Path.GetFileNameWithoutExtension(dialog.FileName));
            var key = new UsbRecoveryKey("EasyBookkeeperUsbRecoveryKey", security.UsbKeyName, secret, DateTimeOffset.Now);
            await File.WriteAllTextAsync(dialog.FileName, JsonSerializer.Serialize(key, _jsonOptions));
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            (security.UsbKeyName, security.UsbKeySalt, security.UsbKeyHash) = previous;
            MessageBox.Show($"{_localization.T("UsbKeyCreateFailed")}: {ex.Message}");
            return;
        }

        UpdateSecurityControls();
        await SaveWorkspaceAsync();
        MessageBox.Show(_localization.T("UsbKeyCreated"));
    }

    private async void UseUsbKeyClicked(object sender, RoutedEventArgs e)
    {
        MessageBox.Show(VerifyUsbRecoveryKey() ? _localization.T("UsbKeyValid") : _localization.T("UsbKeyInvalid"));
        UpdateSecurityControls();
        await SaveWorkspaceAsync();
    }
}
