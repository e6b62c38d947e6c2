/*
 * Drives a three-page uninstall: an info page showing the detected app and data paths with an
 * opt-in data removal checkbox, a progress page whose shown action performs the removal, and a
 * completion page. The progress action confirms data removal if requested, then runs
 * InstallEngine.Uninstall on a worker thread with the wizard buttons disabled. It advances to the
 * completion page on success, or shows the error and returns to the first page on failure.
 */
using System.Drawing;
using System.IO.Compression;
using System.Net.Http;
using System.Windows.Forms;

namespace EasyBookkeeperSetup;

internal sealed class UninstallWizard : WizardForm
{
    private readonly InstallState _state;
    private readonly CheckBox _removeData;

    public UninstallWizard() : base("Easy Bookkeeper Uninstall")
    {
        // Detected once at construction; the install path shown on the first page is the same one
        // passed to the uninstall.
        _state = Program.DetectInstall();
        _removeData = new CheckBox
        {
            AutoSize = true,
            Text = "Also remove Documents > Easy Bookkeeper data and backups",
            ForeColor = Color.FromArgb(155, 67, 59)
        };

        AddPage(Page("Uninstall", "Remove Easy Bookkeeper from this computer.",
            LabelBlock("The recommended uninstall removes app files, shortcuts, and Windows uninstall registration while preserving company data and backups."),
            InfoBox("App files", _state.InstallPath),
            InfoBox("User data", Program.DataPath),
            _removeData,
            LabelBlock("Only select data removal if you intentionally want a full uninstall and already have any backups you need.")));

        AddPage(ProgressPage());

        AddPage(Page("Complete", "Easy Bookkeeper was removed.",
            LabelBlock("Uninstall completed. If you preserved data, reinstalling Easy Bookkeeper can continue using the same Documents > Easy Bookkeeper data.")));
        ShowPage(0);
    }

    private Control ProgressPage()
    {
        var progress = ProgressBlock("Removing app files, shortcuts, and Windows uninstall registration.");
        var page = Page("Removing", "Please wait while Easy Bookkeeper is removed.", progress);
        // Runs each time this page is shown, so returning to the first page and pressing Next
        // again repeats the confirmation and the removal attempt.
        OnPageShown(page, () =>
        {
            if (_removeData.Checked)
            {
                var confirm = MessageBox.Show(this, "This will permanently remove local Easy Bookkeeper data and backups from Documents. Continue?", "Confirm full data removal", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                if (confirm != DialogResult.Yes)
                {
                    // Declining returns to the first page without removing anything, with the
                    // checkbox still checked.
                    Back();
                    return;
                }
            }
            SetWizardButtonsEnabled(false);
            Task.Run(() =>
            {
                try
                {
                    InstallEngine.Uninstall(_state.InstallPath, _removeData.Checked);
                    // BeginInvoke moves the button and page changes back onto the UI thread that
                    // owns the controls.
                    BeginInvoke(() =>
                    {
                        SetWizardButtonsEnabled(true);
                        Next();
                    });
                }
                catch (Exception ex)
                {
                    BeginInvoke(() =>
                    {
                        SetWizardButtonsEnabled(true);
                        MessageBox.Show(this, ex.Message, "Uninstall failed", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        Back();
                    });
                }
            });
        });
        return page;
    }
}
