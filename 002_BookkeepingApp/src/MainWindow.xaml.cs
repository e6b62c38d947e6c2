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
	/// <summary>
	/// These legal page addresses are compile-time constants. Code that uses them gets the literal
	/// copied in, so changing one needs a rebuild of every assembly that reads it.
	/// </summary>
	private const string LegalCenterUrl = "https://vendor.example/apps/legal/";
	private const string TermsPolicyUrl = "https://vendor.example/apps/legal/terms.php";
	private const string PrivacyPolicyUrl = "https://vendor.example/apps/legal/privacy-policy.php";
	private const string AdDisclosurePolicyUrl = "https://vendor.example/apps/legal/ad-disclosure.php";
	/// <summary>
	/// Every bool field here starts as false. Any guard these flags provide is off until code sets
	/// it, and _canClose stays false until it is set explicitly.
	/// </summary>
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
	/// The timers are readonly, so they can only be assigned in a constructor. They must be created
	/// there and can never be swapped for new instances later.
	/// </summary>
	private readonly System.Windows.Threading.DispatcherTimer _saveDebounceTimer;
	private readonly System.Windows.Threading.DispatcherTimer _adSlideTimer;
	private readonly System.Windows.Threading.DispatcherTimer _adRefreshTimer;
	/// <summary>
	/// This index starts at 0 and nothing in its declaration bounds it. Code that reads it has to
	/// keep it within the current number of items itself.
	/// </summary>
	private int _currentAdIndex;
	/// <summary>
	/// These task fields are null until a task is stored. Check for null before awaiting them or
	/// reading their result.
	/// </summary>
	private Task<BookkeepingWorkspace>? _workspaceLoadTask;
	private Task? _adRefreshTask;
	/// <summary>
	/// The selection fields are nullable and start as null. Every reader has to handle null before
	/// touching members of the selected item.
	/// </summary>
	private BookkeepingTransaction? _selectedTransaction;
	private BookkeepingCategory? _selectedCategory;
	private AccountsPayableEntry? _selectedPayable;
	private FixedAsset? _selectedFixedAsset;

	/// <summary>
	/// These element fields have no initializer, so they hold null until something assigns them.
	/// Reading one before that throws a NullReferenceException.
	/// </summary>
	internal TextBlock BrandText;
	internal TextBlock CompanyText;
	internal TextBlock CompanySelectorLabel;
	internal ComboBox CompanySelector;
	internal Button DashboardButton;
	internal Button TransactionsButton;
	internal Button AccountsPayableButton;
	internal Button InvoicesButton;
	internal Button ReportsButton;
	internal Button SettingsButton;
	internal Button HelpButton;
	internal MenuItem AboutMenuItem;
	internal MenuItem HelpCenterMenuItem;
	internal MenuItem PoliciesMenuItem;
	internal MenuItem TermsMenuItem;
	internal MenuItem PrivacyMenuItem;
	internal MenuItem AdPolicyMenuItem;
	internal Border AdCardBorder;
	internal StackPanel AdCardContent;
	internal TextBlock AdSectionTitle;
	internal Button PreviousAdButton;
	internal TextBlock AdPositionText;
	internal Button NextAdButton;
	internal Image AdRasterImage;
	internal WebBrowser AdImageBrowser;
	internal TextBlock AdImageFallbackText;
	internal TextBlock AdKickerText;
	internal TextBlock AdNameText;
	internal TextBlock AdDescriptionText;
	internal Button AdOpenButton;
	internal TextBlock AdDisclosureText;
	internal ScrollViewer PageScrollViewer;
	internal TextBlock PageTitle;
	internal TextBlock PageSubtitle;
	internal StackPanel DashboardView;
	internal TextBlock IncomeMetricLabel;
	internal TextBlock IncomeMetric;
	internal TextBlock ExpenseMetricLabel;
	internal TextBlock ExpenseMetric;
	internal TextBlock ProfitMetricLabel;
	internal TextBlock ProfitMetric;
	internal TextBlock InvoicesMetricLabel;
	internal TextBlock InvoicesMetric;
	internal TextBlock BookkeepingCenterTitle;
	internal TextBlock BookkeepingCenterDescription;
	internal TextBlock AccountsSummaryCard;
	internal TextBlock BillsSummaryCard;
	internal TextBlock AssetsSummaryCard;
	internal TextBlock ReconciliationSummaryCard;
	internal TextBlock RecentActivityTitle;
	internal DataGrid RecentTransactionsGrid;
	/// <summary>
	/// The column fields are separate from their grid fields. Changing a column through its field
	/// affects only that column object, not the grid as a whole.
	/// </summary>
	internal DataGridTextColumn DateColumn;
	internal DataGridTextColumn DescriptionColumn;
	internal DataGridTextColumn CategoryColumn;
	internal DataGridTextColumn AmountColumn;
	internal Grid TransactionsView;
	internal TextBlock TransactionsTitle;
	internal TextBlock TransactionsYearLabel;
	internal ComboBox TransactionsYearSelector;
	internal TextBlock TransactionsMonthLabel;
	internal ComboBox TransactionsMonthSelector;
	internal Button AddTransactionButton;
	internal Button EditTransactionButton;
	internal Button RemoveTransactionButton;
	internal DataGrid TransactionsGrid;
	internal DataGridTextColumn TransactionDateColumn;
	internal DataGridTextColumn TransactionDescriptionColumn;
	internal DataGridTemplateColumn TransactionCategoryColumn;
	internal DataGridTemplateColumn TransactionDebitColumn;
	internal DataGridTemplateColumn TransactionCreditColumn;
	internal TextBlock TransactionAttachmentsTitle;
	internal Button AttachToTransactionButton;
	internal Button ScanToTransactionButton;
	internal Button OpenTransactionAttachmentButton;
	internal Button PrintTransactionAttachmentButton;
	internal Button RemoveTransactionAttachmentButton;
	internal TextBlock TransactionAttachmentsHelpText;
	internal DataGrid TransactionAttachmentsGrid;
	internal DataGridTextColumn TransactionAttachmentFileColumn;
	internal DataGridTextColumn TransactionAttachmentAddedColumn;
	internal DataGridTextColumn TransactionAttachmentPathColumn;
	internal TextBlock ChartOfCategoriesTitle;
	internal Button AddCategoryButton;
	internal Button RemoveCategoryButton;
	internal TextBlock ChartOfCategoriesHelpText;
	internal DataGrid CategoriesGrid;
	internal DataGridTextColumn CategoryCodeColumn;
	internal DataGridTextColumn CategoryNameColumn;
	internal DataGridTemplateColumn CategoryTypeColumn;
	internal TextBlock FixedAssetsTitle;
	internal Button AddFixedAssetButton;
	internal Button RemoveFixedAssetButton;
	internal TextBlock FixedAssetsHelpText;
	internal DataGrid FixedAssetsGrid;
	internal DataGridTextColumn AssetNameColumn;
	internal DataGridTemplateColumn AssetCategoryColumn;
	internal DataGridTextColumn AssetPurchaseDateColumn;
	internal DataGridTextColumn AssetCostColumn;
	internal DataGridTextColumn AssetLifeColumn;
	internal DataGridTextColumn AssetDepreciationColumn;
	internal DataGridTextColumn AssetBookValueColumn;
	internal TextBlock FixedAssetAttachmentsTitle;
	internal Button AttachToFixedAssetButton;
	internal Button ScanToFixedAssetButton;
	internal Button OpenFixedAssetAttachmentButton;
	internal Button PrintFixedAssetAttachmentButton;
	internal Button RemoveFixedAssetAttachmentButton;
	internal TextBlock FixedAssetAttachmentsHelpText;
	internal DataGrid FixedAssetAttachmentsGrid;
	internal DataGridTextColumn FixedAssetAttachmentFileColumn;
	internal DataGridTextColumn FixedAssetAttachmentAddedColumn;
	internal DataGridTextColumn FixedAssetAttachmentPathColumn;
	internal TextBlock BankReconciliationTitle;
	internal TextBlock BankReconciliationHelpText;
	internal TextBlock ReconcileAccountLabel;
	internal TextBox ReconcileAccountBox;
	internal TextBlock StatementDateLabel;
	internal DatePicker StatementDatePicker;
	internal TextBlock BeginningBalanceLabel;
	internal TextBox BeginningBalanceBox;
	internal TextBlock EndingBalanceLabel;
	internal TextBox EndingBalanceBox;
	internal TextBlock BankFeesLabel;
	internal TextBox BankFeesBox;
	internal TextBlock InterestEarnedLabel;
	internal TextBox InterestEarnedBox;
	internal Button MarkVisibleClearedButton;
	internal Button ClearVisibleClearedButton;
	internal Button PostBankAdjustmentsButton;
	internal Button SaveReconciliationButton;
	internal TextBlock ReconciliationSummaryText;
	internal DataGrid ReconciliationGrid;
	internal DataGridCheckBoxColumn ReconcileClearedColumn;
	internal DataGridTextColumn ReconcileDateColumn;
	internal DataGridTextColumn ReconcileDescriptionColumn;
	internal DataGridTextColumn ReconcileAmountColumn;
	internal TextBlock ReconciliationHistoryTitle;
	internal DataGrid ReconciliationHistoryGrid;
	internal DataGridTextColumn ReconcileHistoryDateColumn;
	internal DataGridTextColumn ReconcileHistoryAccountColumn;
	internal DataGridTextColumn ReconcileHistoryClearedColumn;
	internal DataGridTextColumn ReconcileHistoryFeesColumn;
	internal DataGridTextColumn ReconcileHistoryInterestColumn;
	internal DataGridTextColumn ReconcileHistoryDifferenceColumn;
	internal Grid AccountsPayableView;
	internal TextBlock AccountsPayableTitle;
	internal Button AddAccountsPayableButton;
	internal Button EditAccountsPayableButton;
	internal Button RemoveAccountsPayableButton;
	internal TextBlock AccountsPayableHelpText;
	internal DataGrid AccountsPayableGrid;
	internal DataGridTextColumn PayableVendorColumn;
	internal DataGridTextColumn PayableDescriptionColumn;
	internal DataGridTextColumn PayableCategoryColumn;
	internal DataGridTextColumn PayableDueDateColumn;
	internal DataGridTextColumn PayableAmountColumn;
	internal DataGridCheckBoxColumn PayablePaidColumn;
	internal TextBlock PayableAttachmentsTitle;
	internal Button AttachToPayableButton;
	internal Button ScanToPayableButton;
	internal Button OpenPayableAttachmentButton;
	internal Button PrintPayableAttachmentButton;
	internal Button RemovePayableAttachmentButton;
	internal DataGrid PayableAttachmentsGrid;
	internal DataGridTextColumn PayableAttachmentFileColumn;
	internal DataGridTextColumn PayableAttachmentAddedColumn;
	internal DataGridTextColumn PayableAttachmentPathColumn;
	internal Grid InvoicesView;
	internal TextBlock InvoicesTitle;
	internal TextBlock InvoicesYearLabel;
	internal ComboBox InvoicesYearSelector;
	internal TextBlock InvoicesMonthLabel;
	internal ComboBox InvoicesMonthSelector;
	internal Button NewInvoiceButton;
	internal Button RemoveInvoiceButton;
	internal TextBlock InvoiceSelectionActionsLabel;
	internal Button EditInvoiceButton;
	internal Button PrintInvoiceButton;
	internal Button PrintReceiptButton;
	internal DataGrid InvoicesGrid;
	internal DataGridTextColumn InvoiceNumberColumn;
	internal DataGridTemplateColumn InvoiceCustomerColumn;
	internal DataGridTemplateColumn InvoiceCategoryColumn;
	internal DataGridTextColumn InvoiceDueColumn;
	internal DataGridTemplateColumn InvoiceStatusColumn;
	internal DataGridTextColumn InvoiceSubtotalColumn;
	internal DataGridTextColumn InvoiceTaxColumn;
	internal DataGridTextColumn InvoiceTotalColumn;
	internal TextBlock InvoiceAttachmentsTitle;
	internal Button AttachToInvoiceButton;
	internal Button ScanToInvoiceButton;
	internal Button OpenInvoiceAttachmentButton;
	internal Button PrintInvoiceAttachmentButton;
	internal Button RemoveInvoiceAttachmentButton;
	internal TextBlock InvoiceAttachmentsHelpText;
	internal DataGrid InvoiceAttachmentsGrid;
	internal DataGridTextColumn InvoiceAttachmentFileColumn;
	internal DataGridTextColumn InvoiceAttachmentAddedColumn;
	internal DataGridTextColumn InvoiceAttachmentPathColumn;
	internal Grid ReportsView;
	internal TextBlock ProfitLossReport;
	internal TextBlock BalanceSheetReport;
	internal TextBlock CashFlowReport;
	internal TextBlock TaxSummaryReport;
	internal TextBlock StandardReportsTitle;
	internal TextBlock ReportsFilterLabel;
	internal ComboBox ReportsYearSelector;
	internal ComboBox ReportsMonthSelector;
	internal TextBlock AccountingBasisLabel;
	internal ComboBox AccountingBasisSelector;
	/// <summary>
	/// These ComboBoxItem fields point at specific entries. Code can compare a selector's
	/// SelectedItem to them directly rather than relying on item order or text.
	/// </summary>
	internal ComboBoxItem CashBasisItem;
	internal ComboBoxItem AccrualBasisItem;
	internal Button PrintStandardReportButton;
	internal TextBlock ExportFormatLabel;
	internal ComboBox ExportFormatSelector;
	internal ComboBoxItem ExportGeneralLedgerItem;
	internal ComboBoxItem ExportQuickBooksItem;
	internal ComboBoxItem ExportXeroItem;
	internal ComboBoxItem ExportFreshBooksItem;
	internal Button ExportDataButton;
	internal CheckBox StandardReportAttachmentsCheckBox;
	internal TextBlock StandardReportAttachmentsRecommendation;
	internal TextBlock InvoiceReportsTitle;
	internal TextBlock InvoicePrintModeLabel;
	internal ComboBox InvoicePrintModeSelector;
	internal ComboBoxItem InvoicePrintModeInvoicesItem;
	internal ComboBoxItem InvoicePrintModeReportsItem;
	internal TextBlock InvoiceReportsPdfRecommendation;
	internal TextBlock InvoiceReportPeriodLabel;
	internal ComboBox InvoiceReportsYearSelector;
	internal ComboBox InvoiceReportsMonthSelector;
	internal Button PrintInvoicePeriodReportButton;
	internal TextBlock InvoiceGroupByLabel;
	internal ComboBox InvoiceGroupBySelector;
	internal ComboBoxItem InvoiceGroupByCustomerItem;
	internal ComboBoxItem InvoiceGroupByCategoryItem;
	internal ComboBoxItem InvoiceGroupByStatusItem;
	internal TextBlock InvoiceGroupFilterLabel;
	internal ComboBox InvoiceGroupFilterSelector;
	internal Button PrintGroupedInvoiceReportButton;
	internal CheckBox InvoiceReportAttachmentsCheckBox;
	internal TextBlock InvoiceReportAttachmentsRecommendation;
	internal TextBlock AccountsPayableReportsTitle;
	internal TextBlock AccountsPayableReportsHelpText;
	internal TextBlock AccountsPayableReportPeriodLabel;
	internal ComboBox AccountsPayableReportsYearSelector;
	internal ComboBox AccountsPayableReportsMonthSelector;
	internal Button PrintAccountsPayablePeriodReportButton;
	internal TextBlock AccountsPayableGroupByLabel;
	internal ComboBox AccountsPayableGroupBySelector;
	internal ComboBoxItem AccountsPayableGroupByVendorItem;
	internal ComboBoxItem AccountsPayableGroupByCategoryItem;
	internal ComboBoxItem AccountsPayableGroupByStatusItem;
	internal TextBlock AccountsPayableGroupFilterLabel;
	internal ComboBox AccountsPayableGroupFilterSelector;
	internal Button PrintGroupedAccountsPayableReportButton;
	internal CheckBox AccountsPayableReportAttachmentsCheckBox;
	internal TextBlock AccountsPayableReportAttachmentsRecommendation;
	internal TextBlock GroupedReportsTitle;
	internal TextBlock ReportTypeLabel;
	internal ComboBox ReportTypeSelector;
	internal ComboBoxItem DescriptionReportTypeItem;
	internal ComboBoxItem CategoryReportTypeItem;
	internal TextBlock ReportTransactionFilterLabel;
	internal ComboBox ReportTransactionFilterSelector;
	internal TextBlock GroupedReportPeriodLabel;
	internal ComboBox GroupedReportsYearSelector;
	internal ComboBox GroupedReportsMonthSelector;
	internal Button PrintGroupedPeriodReportButton;
	internal TextBlock ReportDateRangeLabel;
	internal DatePicker ReportStartDatePicker;
	internal DatePicker ReportEndDatePicker;
	internal Button PrintDateRangeReportButton;
	internal CheckBox GroupedReportAttachmentsCheckBox;
	internal TextBlock GroupedReportAttachmentsRecommendation;
	internal Grid SettingsView;
	internal TextBlock CompanySettingsTitle;
	internal TextBlock BusinessNameLabel;
	internal TextBox BusinessNameBox;
	internal TextBlock BusinessAddressLabel;
	internal TextBox BusinessAddressBox;
	internal TextBlock BusinessTaxIdLabel;
	internal TextBox BusinessTaxIdBox;
	internal TextBlock BusinessPhoneLabel;
	internal TextBox BusinessPhoneBox;
	internal TextBlock BusinessEmailLabel;
	internal TextBox BusinessEmailBox;
	internal TextBlock BusinessWebsiteLabel;
	internal TextBox BusinessWebsiteBox;
	internal TextBlock CompanyLogoLabel;
	internal Button UploadCompanyLogoButton;
	internal Button RemoveCompanyLogoButton;
	internal TextBlock CompanyLogoStatusLabel;
	internal TextBlock TaxSettingsTitle;
	internal TextBlock CurrencyLabel;
	internal ComboBox CurrencySelector;
	internal TextBlock TaxRateLabel;
	internal TextBox TaxRateBox;
	internal TextBlock TaxSystemLabel;
	internal ComboBox TaxSystemSelector;
	internal TextBlock LanguageSettingsTitle;
	internal TextBlock LanguageLabel;
	internal ComboBox LanguageSelector;
	internal Button SaveSettingsButton;
	internal TextBlock CompanyManagementTitle;
	internal Button AddCompanyButton;
	internal Button RemoveCompanyButton;
	internal TextBlock SecuritySettingsTitle;
	internal TextBlock SecurityStatusLabel;
	internal CheckBox RequirePasswordCheckBox;
	internal Button SetPasswordButton;
	internal Button ChangePasswordButton;
	internal Button RemovePasswordButton;
	internal TextBlock RecoverySettingsLabel;
	internal Button RecoveryQuestionsButton;
	internal Button CreateUsbKeyButton;
	internal Button UseUsbKeyButton;
	internal TextBlock BackupSettingsTitle;
	internal TextBlock BackupScopeLabel;
	internal ComboBox BackupScopeSelector;
	internal ComboBoxItem CurrentCompanyBackupScope;
	internal ComboBoxItem AllCompaniesBackupScope;
	internal Button BackupButton;
	internal Button RestoreButton;
	internal Grid AboutView;
	internal TextBlock AboutIntroTitle;
	internal TextBlock AboutIntroText;
	internal TextBlock AppVersionText;
	internal TextBlock AboutToolsTitle;
	internal TextBlock AboutToolsText;
	internal TextBlock AboutResponsibilityTitle;
	internal TextBlock AboutResponsibilityText;
	internal TextBlock AboutDisclaimerTitle;
	internal TextBlock AboutDisclaimerText;
	internal TextBlock AboutBestPracticesTitle;
	internal TextBlock AboutBestPracticesText;
	internal Grid HelpView;
	internal TextBlock HelpOverviewTitle;
	internal TextBlock HelpOverviewText;
	internal TextBlock HelpCompaniesTitle;
	internal TextBlock HelpCompaniesText;
	internal TextBlock HelpTransactionsTitle;
	internal TextBlock HelpTransactionsText;
	internal TextBlock HelpInvoicesTitle;
	internal TextBlock HelpInvoicesText;
	internal TextBlock HelpBookkeepingTitle;
	internal TextBlock HelpBookkeepingText;
	internal TextBlock HelpReportsTitle;
	internal TextBlock HelpReportsText;
	internal TextBlock HelpBackupTitle;
	internal TextBlock HelpBackupText;
	internal TextBlock HelpSecurityTitle;
	internal TextBlock HelpSecurityText;
	internal Grid PoliciesView;
	internal TextBlock PoliciesIntroTitle;
	internal TextBlock PoliciesIntroText;
	internal Button OpenTermsButton;
	internal Button OpenPrivacyButton;
	internal Button OpenAdDisclosureButton;
	internal Button OpenLegalCenterButton;
	internal TextBlock PoliciesTermsTitle;
	internal TextBlock PoliciesTermsText;
	internal TextBlock PoliciesPrivacyTitle;
	internal TextBlock PoliciesPrivacyText;
	internal TextBlock PoliciesAdsTitle;
	internal TextBlock PoliciesAdsText;
	internal TextBlock PoliciesUpdatesTitle;
	internal TextBlock PoliciesUpdatesText;

	/// <summary>
	/// This getter reads _workspace.ActiveCompany again on every access, so it always follows the
	/// workspace's current company. If an operation must stay on one company while the active one
	/// can change, copy this value into a local first.
	/// </summary>
	private CompanyBook ActiveCompany => _workspace.ActiveCompany;
}
