/*
 * Drives the setup wizard: the constructor reads the install state once and builds six pages in a
 * fixed order (Welcome, Policies, Options, Ready, Progress, Finish), with wording that follows the
 * recommended action. The base wizard asks CanLeavePage before moving on. That check holds the
 * Policies page until the terms box is ticked and asks for confirmation on the Ready page when the
 * installed version is newer. Showing the Progress page runs InstallEngine.Install on a worker
 * thread with the detected path and shortcut choice, then returns to the UI thread to advance or
 * go back. The option check boxes are fields so that later steps can read them.
 */
using System.Diagnostics;
using System.Drawing;
using System.IO.Compression;
using System.Security.Cryptography;

namespace EasyBookkeeperSetup;

internal sealed class InstallWizard : WizardForm {
    /// <summary>
    /// Snapshot taken once at construction; every page's text and the install path come from it,
    /// and it is not reread while the wizard stays open.
    /// </summary>
    private readonly InstallState _state;
    /// <summary>
    /// Read by CanLeavePage for page 1; PolicyPage later switches it from auto-size to filling its
    /// table row.
    /// </summary>
    private readonly CheckBox _acceptTerms = new() { AutoSize = true, Text = "I accept the Brightleaf Apps app Terms of Use, Privacy Policy, and Ad Disclosure." };
    private readonly CheckBox _desktopShortcut = new() { AutoSize = true, Text = "Create a desktop shortcut", Checked = true };
    private readonly CheckBox _launchAfterInstall = new() { AutoSize = true, Text = "Launch Easy Bookkeeper after setup finishes", Checked = true };
    private TextBox? _installPathBox;

    public InstallWizard() : base("Easy Bookkeeper Setup") {
        _state = Program.DetectInstall();
        // Page indices follow this AddPage order (0 Welcome through 5 Finish); CanLeavePage tests
        // indices 1 and 3, so reordering pages means updating those numbers.
        AddPage(WelcomePage());
        AddPage(PolicyPage());
        AddPage(OptionsPage());
        var readyPage = ReadyPage();
        AddPage(readyPage);
        // The Ready page's forward button is labelled with the action, e.g. "Update" when the
        // installed version is older than this package.
        SetNextButtonText(readyPage, ReadyButtonText());
        AddPage(ProgressPage());
        AddPage(FinishPage());
        ShowPage(0);
    }

    private Control WelcomePage() {
        // Guards are tried top to bottom: Repair with missing files comes first, then Repair with
        // equal versions, and the remaining Repair arm means the comparison was null because a
        // version string did not parse.
        var detail = _state.RecommendedAction switch {
            InstallAction.Install => "Setup will install Easy Bookkeeper for this Windows user.",
            InstallAction.Update => $"Setup found Easy Bookkeeper {_state.InstalledVersionDisplay}. This installer contains {Program.Version}, so it will offer to update the app without removing bookkeeping data.",
            InstallAction.Repair when !_state.AppFilesPresent => "Setup found an Easy Bookkeeper Windows registration, but the app files are missing. It will offer to repair the installation without removing bookkeeping data.",
            InstallAction.Repair when _state.VersionComparison == 0 => $"Setup found Easy Bookkeeper {_state.InstalledVersionDisplay}. This installer contains the same version, so it will offer to repair the app files without removing bookkeeping data.",
            InstallAction.Repair => $"Setup found Easy Bookkeeper {_state.InstalledVersionDisplay}. The installed version could not be safely compared, so it will offer to repair the app files without removing bookkeeping data.",
            InstallAction.ReplaceNewerVersion => $"Setup found Easy Bookkeeper {_state.InstalledVersionDisplay}, which is newer than this installer ({Program.Version}). Continuing can replace newer files with this package.",
            _ => "Setup will install Easy Bookkeeper for this Windows user."
        };

        return Page("Welcome", detail,
            LabelBlock("Easy Bookkeeper keeps app files separate from company data. Install, repair, and update operations replace program files only. Your data remains in Documents > Easy Bookkeeper."),
            InfoBox("User data location", Program.DataPath)
        );
    }

    private Control PolicyPage() {
        var terms = LinkButton("Terms of Use", Program.TermsUrl);
        var privacy = LinkButton("Privacy Policy", Program.PrivacyUrl);
        var ads = LinkButton("Ad Disclosure", Program.AdsUrl);
        var legal = LinkButton("Legal Center", Program.LegalCenterUrl);
        // Six rows: fixed heights for the title, intro, link row, caption and check box, while the
        // 100 percent row gives the agreement box all remaining height.
        var panel = new TableLayoutPanel { Dock = DockStyle.Fill, RowCount = 6, ColumnCount = 1, BackColor = Color.FromArgb(244, 238, 228) };
        panel.RowStyles.Add(new RowStyle(SizeType.Absolute, 44));
        panel.RowStyles.Add(new RowStyle(SizeType.Absolute, 54));
        panel.RowStyles.Add(new RowStyle(SizeType.Absolute, 48));
        panel.RowStyles.Add(new RowStyle(SizeType.Absolute, 26));
        panel.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
        panel.RowStyles.Add(new RowStyle(SizeType.Absolute, 38));
        panel.Controls.Add(new Label { Dock = DockStyle.Fill, Text = "Policies", Font = new Font("Segoe UI", 20, FontStyle.Bold), ForeColor = Color.FromArgb(47, 51, 39), TextAlign = ContentAlignment.MiddleLeft }, 0, 0);
        panel.Controls.Add(new Label { Dock = DockStyle.Fill, MaximumSize = new Size(720, 0), Text = "Review and accept the full offline app policy copy before continuing. Online policy links are included for reference.", ForeColor = Color.FromArgb(117, 111, 99), TextAlign = ContentAlignment.MiddleLeft }, 0, 1);
        panel.Controls.Add(Row(terms, privacy, ads, legal), 0, 2);
        panel.Controls.Add(new Label { Dock = DockStyle.Fill, Text = "Full offline policy agreement", Font = new Font("Segoe UI", 9, FontStyle.Bold), ForeColor = Color.FromArgb(47, 51, 39), TextAlign = ContentAlignment.BottomLeft }, 0, 3);
        panel.Controls.Add(PolicyAgreementBox(), 0, 4);
        // The field is created with AutoSize on; turning it off and docking makes the long label
        // take the fixed 38-pixel bottom row instead of sizing to its text.
        _acceptTerms.AutoSize = false;
        _acceptTerms.Dock = DockStyle.Fill;
        _acceptTerms.TextAlign = ContentAlignment.MiddleLeft;
        _acceptTerms.Margin = new Padding(0, 6, 0, 0);
        panel.Controls.Add(_acceptTerms, 0, 5);
        return panel;
    }

    private Control OptionsPage() {
        _installPathBox = new TextBox { Text = _state.InstallPath, Width = 560, ReadOnly = true };
        // Install location is shown only as an InfoBox; the two check boxes are the shared fields,
        // so their state survives page changes and is read later by ProgressPage and OnFinished.
        return Page($"{_state.ActionName} Options", "Choose setup options.",
            InfoBox("Install location", _state.InstallPath),
            InfoBox("Data location preserved", Program.DataPath),
            _desktopShortcut,
            _launchAfterInstall
        );
    }

    private Control ReadyPage() {
        return Page("Ready", $"Ready to {_state.ActionVerbLower} Easy Bookkeeper.",
            LabelBlock($"Action: {_state.ActionName}\nInstalled version: {_state.InstalledVersionDisplay}\nInstaller version: {Program.Version}\nPublisher: {Program.Publisher}\n\nSetup will close Easy Bookkeeper if it is currently running, copy the app files from this package, create shortcuts, and register the app with Windows uninstall settings.")
        );
    }

    private Control ProgressPage() {
        var progress = ProgressBlock($"Setup is {_state.ActionProgressText} Easy Bookkeeper and creating Windows shortcuts.");
        var page = Page(_state.ActionName, $"Please wait while setup {_state.ActionVerbLower}s Easy Bookkeeper.", progress);
        // The install starts when this page is shown, not when it is built; buttons are disabled
        // first so the user cannot navigate while files are being copied.
        OnPageShown(page, () => {
            SetWizardButtonsEnabled(false);
            // Task.Run keeps the install off the UI thread so the window stays responsive; every
            // control update afterwards goes through BeginInvoke to run back on the UI thread.
            Task.Run(() => {
                try {
                    InstallEngine.Install(_state.InstallPath, _desktopShortcut.Checked);
                    BeginInvoke(() => {
                        SetWizardButtonsEnabled(true);
                        // Success moves on to the Finish page.
                        Next();
                    });
                } catch (Exception ex) {
                    // On any exception the message is shown and Back returns to the Ready page so
                    // the user can try again; buttons are re-enabled first so navigation works.
                    BeginInvoke(() => {
                        SetWizardButtonsEnabled(true);
                        MessageBox.Show(this, ex.Message, "Install failed", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        Back();
                    });
                }
            });
        });
        return page;
    }

    private Control FinishPage() {
        return Page("Complete", "Easy Bookkeeper is ready.",
            LabelBlock($"{_state.ActionName} completed successfully. Future repair and update operations can use this same package format without removing user data."),
            InfoBox("Uninstall behavior", "Windows uninstall removes app files and shortcuts. The uninstaller also offers an optional, clearly warned full data removal choice.")
        );
    }

    /// <summary>
    /// Index 1 is Policies and 3 is Ready, per the constructor's AddPage order; returning false
    /// holds the wizard on the current page.
    /// </summary>
    protected override bool CanLeavePage(int pageIndex) {
        if (pageIndex == 1 && !_acceptTerms.Checked) {
            MessageBox.Show(this, "Please accept the app policies to continue.", "Policies required", MessageBoxButtons.OK, MessageBoxIcon.Information);
            return false;
        }

        // Only ReplaceNewerVersion needs this confirmation; the result is false unless the user
        // answers Yes.
        if (pageIndex == 3 && _state.RecommendedAction == InstallAction.ReplaceNewerVersion) {
            return MessageBox.Show(
                this,
                $"This installer version ({Program.Version}) is older than the installed version ({_state.InstalledVersionDisplay}). Continue only if you intentionally want to replace the installed app files with this package. User data will still be preserved.",
                "Older installer detected",
                MessageBoxButtons.YesNo,
                MessageBoxIcon.Warning
            ) == DialogResult.Yes;
        }

        return true;
    }

    protected override void OnFinished() {
        // Launches only when the box is ticked and the executable exists at the install path; a
        // missing file is skipped without any error shown.
        if (_launchAfterInstall.Checked) {
            var exe = Path.Combine(_state.InstallPath, "EasyBookkeeper.exe");
            if (File.Exists(exe)) {
                // The working directory is the install folder, so the app starts from its own
                // directory.
                Process.Start(new ProcessStartInfo(exe) { WorkingDirectory = _state.InstallPath, UseShellExecute = true });
            }
        }
    }

    /// <summary>
    /// Labels the Ready page's forward button; the _ arm gives "Next" for any value outside the
    /// four actions.
    /// </summary>
    private string ReadyButtonText() => _state.RecommendedAction switch {
        InstallAction.Install => "Install",
        InstallAction.Repair => "Repair",
        InstallAction.Update => "Update",
        InstallAction.ReplaceNewerVersion => "Replace",
        _ => "Next"
    };
}
