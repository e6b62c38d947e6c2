/*
 * Provides the shared wizard shell: a window with a fixed header, a content area that shows one
 * page control at a time, and a Back/Cancel/Next footer, plus static builders for styled page
 * pieces. A subclass registers pages in order with AddPage, optionally attaches a shown action or
 * custom Next text per page, then calls ShowPage to display one. Next and Back move the index
 * through ShowPage, which swaps the page, recomputes the buttons and queues the page's shown
 * action. On the last page Next becomes Finish, which calls OnFinished and closes.
 */
using System.Drawing;
using System.IO.Compression;
using System.Net.Http;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Windows.Forms;

namespace EasyBookkeeperSetup;

internal abstract class WizardForm : Form
{
    /// <summary>
    /// Page order is the navigation order; the last entry is treated as the final page.
    /// </summary>
    private readonly List<Control> _pages = new();
    /// <summary>
    /// Keyed by the page control instance, so an action applies only to the exact control passed to
    /// AddPage.
    /// </summary>
    private readonly Dictionary<Control, Action> _shownActions = new();
    private readonly Panel _content = new() { Dock = DockStyle.Fill, Padding = new Padding(28) };
    private readonly Button _back = new() { Text = "Back", Width = 95 };
    private readonly Button _next = new() { Text = "Next", Width = 95 };
    private readonly Button _cancel = new() { Text = "Cancel", Width = 95 };
    private readonly Dictionary<Control, string> _nextButtonText = new();
    /// <summary>
    /// Index into _pages of the page currently in _content.
    /// </summary>
    private int _pageIndex;

    [SupportedOSPlatform("windows")]
    protected WizardForm(string title)
    {
        Text = title;
        StartPosition = FormStartPosition.CenterScreen;
        MinimumSize = new Size(860, 620);
        Size = new Size(900, 660);
        BackColor = Color.FromArgb(244, 238, 228);
        Font = new Font("Segoe UI", 10f);
        Icon = TryLoadIcon();

        // Three rows: an 86-pixel header, content taking all remaining height, and a 78-pixel
        // footer.
        var layout = new TableLayoutPanel { Dock = DockStyle.Fill, RowCount = 3 };
        layout.RowStyles.Add(new RowStyle(SizeType.Absolute, 86));
        layout.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
        layout.RowStyles.Add(new RowStyle(SizeType.Absolute, 78));
        layout.Controls.Add(Header(title), 0, 0);
        layout.Controls.Add(_content, 0, 1);
        layout.Controls.Add(Footer(), 0, 2);
        Controls.Add(layout);

        _back.Click += (_, _) => Back();
        _next.Click += (_, _) => Next();
        // Cancel closes directly and so skips OnFinished.
        _cancel.Click += (_, _) => Close();
    }

    protected void AddPage(Control page) => _pages.Add(page);

    /// <summary>
    /// A second registration for the same page replaces the first.
    /// </summary>
    protected void OnPageShown(Control page, Action action) => _shownActions[page] = action;

    protected void SetNextButtonText(Control page, string text) => _nextButtonText[page] = text;

    protected virtual bool CanLeavePage(int pageIndex) => true;

    protected virtual void OnFinished() { }

    /// <summary>
    /// Rules for index i with n pages: Back is enabled only for 0 &lt; i &lt; n-1, Cancel is hidden
    /// at i = n-1, and Next reads Finish there. With three pages, page 1 gets Back, Cancel and
    /// Next; page 2 gets only Finish.
    /// </summary>
    protected void ShowPage(int index)
    {
        _pageIndex = index;
        _content.Controls.Clear();
        _content.Controls.Add(_pages[index]);
        _back.Enabled = index > 0 && index < _pages.Count - 1;
        _next.Text = index == _pages.Count - 1 ? "Finish" : _nextButtonText.TryGetValue(_pages[index], out var nextText) ? nextText : "Next";
        _cancel.Visible = index < _pages.Count - 1;
        if (_shownActions.TryGetValue(_pages[index], out var action))
        {
            // Queued instead of called, so the action runs after this method and the page switch
            // have completed, and any Back or Next it calls does not re-enter ShowPage mid-update.
            BeginInvoke(action);
        }
    }

    protected void Next()
    {
        // On the last page Next acts as Finish: the CanLeavePage check is skipped and OnFinished
        // runs before the form closes.
        if (_pageIndex == _pages.Count - 1)
        {
            OnFinished();
            Close();
            return;
        }
        if (!CanLeavePage(_pageIndex))
        {
            return;
        }
        ShowPage(_pageIndex + 1);
    }

    protected void Back()
    {
        // Guards index 0; the Back button is already disabled there, but code can call Back
        // directly.
        if (_pageIndex > 0)
        {
            ShowPage(_pageIndex - 1);
        }
    }

    protected void SetWizardButtonsEnabled(bool enabled)
    {
        // Same Back rule as ShowPage, so re-enabling never turns Back on for the first or last
        // page.
        _back.Enabled = enabled && _pageIndex > 0 && _pageIndex < _pages.Count - 1;
        _next.Enabled = enabled;
        _cancel.Enabled = enabled;
    }

    /// <summary>
    /// Wraps the content in an AutoScroll panel; the content flow is docked top and auto-sized, so
    /// pages taller than the window scroll.
    /// </summary>
    protected static Panel Page(string title, string subtitle, params Control[] controls)
    {
        var panel = new Panel { Dock = DockStyle.Fill, AutoScroll = true };
        var content = PageContent(title, subtitle, controls);
        panel.Controls.Add(content);
        return panel;
    }

    protected static FlowLayoutPanel PageContent(string title, string subtitle, params Control[] controls)
    {
        var flow = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true, FlowDirection = FlowDirection.TopDown, WrapContents = false };
        flow.Controls.Add(new Label
        {
            AutoSize = true,
            Text = title,
            Font = new Font("Segoe UI", 20f, FontStyle.Bold),
            ForeColor = Color.FromArgb(47, 51, 39)
        });
        flow.Controls.Add(new Label
        {
            AutoSize = true,
            MaximumSize = new Size(700, 0),
            Text = subtitle,
            ForeColor = Color.FromArgb(117, 111, 99),
            Margin = new Padding(0, 0, 0, 18)
        });
        foreach (var control in controls)
        {
            // Overwrites any margin the caller set, giving every page element the same 12-pixel
            // gap below it.
            control.Margin = new Padding(0, 0, 0, 12);
            flow.Controls.Add(control);
        }
        return flow;
    }

    protected static Label LabelBlock(string text) => new()
    {
        AutoSize = true,
        MaximumSize = new Size(700, 0),
        Text = text,
        ForeColor = Color.FromArgb(43, 41, 36)
    };

    protected static Panel InfoBox(string title, string value)
    {
        var panel = new Panel
        {
            Width = 700,
            Height = 78,
            BackColor = Color.FromArgb(255, 253, 248),
            Padding = new Padding(14)
        };
        panel.Controls.Add(new Label
        {
            Text = title,
            AutoSize = true,
            Font = new Font("Segoe UI", 9f, FontStyle.Bold),
            ForeColor = Color.FromArgb(117, 111, 99),
            Location = new Point(14, 12)
        });
        // Fixed size rather than auto-sized, so a long value such as a path keeps the box at its
        // 78-pixel height.
        panel.Controls.Add(new Label
        {
            Text = value,
            AutoSize = false,
            Width = 660,
            Height = 26,
            Font = new Font("Segoe UI", 10f, FontStyle.Bold),
            ForeColor = Color.FromArgb(47, 51, 39),
            Location = new Point(14, 38)
        });
        return panel;
    }

    protected static FlowLayoutPanel Row(params Control[] controls)
    {
        // Wraps to a new line when the row runs out of width.
        var row = new FlowLayoutPanel { AutoSize = true, FlowDirection = FlowDirection.LeftToRight, WrapContents = true };
        foreach (var control in controls)
        {
            row.Controls.Add(control);
        }
        return row;
    }

    protected static Button LinkButton(string text, string url)
    {
        var button = new Button
        {
            Text = text,
            AutoSize = true,
            Height = 38,
            BackColor = Color.FromArgb(70, 83, 56),
            ForeColor = Color.White,
            FlatStyle = FlatStyle.Flat
        };
        button.FlatAppearance.BorderSize = 0;
        // The URL is captured per button; a click hands it to Program.OpenUrl.
        button.Click += (_, _) => Program.OpenUrl(url);
        return button;
    }

    /// <summary>
    /// Text comes from an embedded resource, read on each call.
    /// </summary>
    protected static TextBox PolicyAgreementBox() => new()
    {
        Text = LoadResourceText("policies-agreement.txt"),
        Dock = DockStyle.Fill,
        Multiline = true,
        ReadOnly = true,
        ScrollBars = ScrollBars.Vertical,
        WordWrap = true,
        Width = 720,
        BackColor = Color.FromArgb(255, 253, 248),
        ForeColor = Color.FromArgb(43, 41, 36)
    };

    protected static Panel ProgressBlock(string message)
    {
        var panel = new Panel
        {
            Width = 700,
            Height = 118,
            BackColor = Color.FromArgb(255, 253, 248),
            Padding = new Padding(16)
        };
        panel.Controls.Add(new Label
        {
            Text = message,
            AutoSize = false,
            Width = 660,
            Height = 34,
            ForeColor = Color.FromArgb(43, 41, 36),
            Location = new Point(16, 16)
        });
        // Marquee style because the work reports no progress; the bar only shows activity.
        panel.Controls.Add(new ProgressBar
        {
            Width = 660,
            Height = 22,
            Location = new Point(16, 62),
            Style = ProgressBarStyle.Marquee,
            MarqueeAnimationSpeed = 35
        });
        return panel;
    }

    /// <summary>
    /// Returns the whole embedded text, or a fixed notice when no resource has that exact manifest
    /// name.
    /// </summary>
    private static string LoadResourceText(string resourceName)
    {
        var assembly = Assembly.GetExecutingAssembly();
        using var stream = assembly.GetManifestResourceStream(resourceName);
        if (stream == null)
        {
            return "Policy agreement text is unavailable. Please review the published policies at https://support.example/apps/legal/ before continuing.";
        }
        using var reader = new StreamReader(stream);
        return reader.ReadToEnd();
    }

    private static Control Header(string title)
    {
        var panel = new Panel { Dock = DockStyle.Fill, BackColor = Color.FromArgb(47, 51, 39), Padding = new Padding(28, 16, 28, 12) };
        panel.Controls.Add(new Label
        {
            Text = "Easy Bookkeeper",
            AutoSize = true,
            Font = new Font("Segoe UI", 20f, FontStyle.Bold),
            ForeColor = Color.FromArgb(255, 253, 248),
            Location = new Point(28, 14)
        });
        panel.Controls.Add(new Label
        {
            Text = title,
            AutoSize = true,
            Font = new Font("Segoe UI", 10f, FontStyle.Bold),
            ForeColor = Color.FromArgb(241, 231, 214),
            Location = new Point(30, 52)
        });
        return panel;
    }

    private Control Footer()
    {
        var panel = new Panel { Dock = DockStyle.Fill, BackColor = Color.FromArgb(232, 221, 204), Padding = new Padding(14, 16, 20, 14) };
        // RightToLeft flow places the first-added control rightmost, so the buttons read Back,
        // Cancel, Next from left to right.
        var buttonRow = new FlowLayoutPanel { FlowDirection = FlowDirection.RightToLeft, Dock = DockStyle.Right, Width = 380, Height = 44 };
        foreach (var button in new[] { _back, _next, _cancel })
        {
            button.Height = 34;
            button.Margin = new Padding(8, 0, 0, 0);
        }
        buttonRow.Controls.Add(_next);
        buttonRow.Controls.Add(_cancel);
        buttonRow.Controls.Add(_back);
        panel.Controls.Add(buttonRow);
        return panel;
    }

    [SupportedOSPlatform("windows")]
    private static Icon? TryLoadIcon()
    {
        // Tries the embedded icon first, then a file beside the executable, and returns null when
        // neither exists; the constructor assigns the result as is.
        var assembly = Assembly.GetExecutingAssembly();
        using var embeddedStream = assembly.GetManifestResourceStream("easy-bookkeeper.ico");
        if (embeddedStream != null)
        {
            return new Icon(embeddedStream);
        }

        var fallbackPath = Path.Combine(AppContext.BaseDirectory, "easy-bookkeeper.ico");
        return File.Exists(fallbackPath) ? new Icon(fallbackPath) : null;
    }
}
