/*
 * Holds part of the main window's state: fixed legal-page addresses, boolean flags, three
 * dispatcher timers, pending load and refresh tasks, and the currently selected records, with the
 * active company read through the workspace.
 */
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Microsoft.Win32;
using BookkeepingApp.Models;

namespace BookkeepingApp;

public partial class MainWindow : Window
{
	private const string LegalCenterUrl = "https://vendor.example/apps/legal/";
	private const string TermsPolicyUrl = "https://vendor.example/apps/legal/terms.php";
	private const string PrivacyPolicyUrl = "https://vendor.example/apps/legal/privacy-policy.php";
	private const string AdDisclosurePolicyUrl = "https://vendor.example/apps/legal/ad-disclosure.php";
	private bool _isBinding;
	private bool _isSyncing;
	private bool _isApplyingColumnWidths;
	private bool _columnWidthHandlersAttached;
	private bool _isUpdatingSecurityControls;
	private bool _isClosePreparationRunning;
	private bool _canClose;
	private bool _resourcesReleased;
	private bool _hasPendingWorkspaceSave;
	/// <summary>
	/// Being readonly, each timer can be assigned only in a field initializer or a constructor of
	/// this class.
	/// </summary>
	private readonly System.Windows.Threading.DispatcherTimer _saveDebounceTimer;
	private readonly System.Windows.Threading.DispatcherTimer _adSlideTimer;
	private readonly System.Windows.Threading.DispatcherTimer _adRefreshTimer;
	private int _currentAdIndex;
	/// <summary>
	/// Nullable and null until assigned, so readers must check it before awaiting.
	/// </summary>
	private Task<BookkeepingWorkspace>? _workspaceLoadTask;
	private Task? _adRefreshTask;
	/// <summary>
	/// Each selection field starts null, so code reading it must handle no selection.
	/// </summary>
	private BookkeepingTransaction? _selectedTransaction;
	private BookkeepingCategory? _selectedCategory;
	private AccountsPayableEntry? _selectedPayable;
	private FixedAsset? _selectedFixedAsset;

	/// <summary>
	/// The getter runs on every access, so it always reflects the workspace's current active
	/// company rather than a stored copy.
	/// </summary>
	private CompanyBook ActiveCompany => _workspace.ActiveCompany;
}
