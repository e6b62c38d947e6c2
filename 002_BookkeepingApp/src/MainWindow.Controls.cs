/*
 * Declares every control of the main window as a field created at construction, and
 * InitializeComponent connects them in code instead of markup. It subscribes each button,
 * selector, check box and grid to its handler, fills the fixed choice lists, adds grid columns in
 * display order, builds the help context menu and the ad card, and calls BuildLayout last. Many
 * handlers are shared, so one method such as RecordSelectionChanged, ReconciliationInputChanged or
 * ReportAttachmentsOptionChanged serves several senders and has to tell them apart. No fixed list
 * gets a selection here, so each starts at SelectedIndex -1 until something selects an item.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace BookkeepingApp;

public partial class MainWindow : Window
{
    /// <summary>
    /// Every control is created with its field, so none of these is ever null. Handlers can touch
    /// any control before the window is shown, but a control only appears once it is placed in the
    /// visual tree.
    /// </summary>
    internal TextBlock BrandText = new();
    internal TextBlock CompanyText = new();
    internal TextBlock CompanySelectorLabel = new();
    /// <summary>
    /// Its SelectionChanged handler is attached before any items are added. Filling or preselecting
    /// this list after setup will run CompanySelectorChanged.
    /// </summary>
    internal ComboBox CompanySelector = new();
    /// <summary>
    /// Each of the six navigation buttons gets exactly one Click handler, ShowDashboard,
    /// ShowTransactions, ShowAccountsPayable, ShowInvoices, ShowReports and ShowSettings, in that
    /// order, and no other event.
    /// </summary>
    internal Button DashboardButton = new();
    internal Button TransactionsButton = new();
    internal Button AccountsPayableButton = new();
    internal Button InvoicesButton = new();
    internal Button ReportsButton = new();
    internal Button SettingsButton = new();
    /// <summary>
    /// A click on this button is wired to ShowHelpMenu, and the menu it can show is the ContextMenu
    /// built in InitializeComponent. Right-clicking also opens that same ContextMenu.
    /// </summary>
    internal Button HelpButton = new();
    /// <summary>
    /// These six items appear in the help menu in the order they are added below, About first and
    /// AdPolicy last. Terms, Privacy and AdPolicy share their handlers with the matching buttons on
    /// the policies page.
    /// </summary>
    internal MenuItem AboutMenuItem = new();
    internal MenuItem HelpCenterMenuItem = new();
    internal MenuItem PoliciesMenuItem = new();
    internal MenuItem TermsMenuItem = new();
    internal MenuItem PrivacyMenuItem = new();
    internal MenuItem AdPolicyMenuItem = new();
    /// <summary>
    /// AdCardContent becomes this border's only child. Other ad controls reach the card only if
    /// they are added to AdCardContent.
    /// </summary>
    internal Border AdCardBorder = new();
    /// <summary>
    /// InitializeComponent assigns this panel as AdCardBorder.Child. A WPF element can have only
    /// one logical parent, so adding it to a second container as well would throw.
    /// </summary>
    internal StackPanel AdCardContent = new();
    internal TextBlock AdSectionTitle = new();
    /// <summary>
    /// The previous, next and open ad buttons each have their own Click handler. Nothing here links
    /// them to AdPositionText, so that text changes only when other code writes to it.
    /// </summary>
    internal Button PreviousAdButton = new();
    internal TextBlock AdPositionText = new();
    internal Button NextAdButton = new();
    /// <summary>
    /// The raster image, the embedded browser and the fallback text are three separate places an ad
    /// image can appear.
    /// </summary>
    internal Image AdRasterImage = new();
    internal WebBrowser AdImageBrowser = new();
    internal TextBlock AdImageFallbackText = new();
    internal TextBlock AdKickerText = new();
    internal TextBlock AdNameText = new();
    internal TextBlock AdDescriptionText = new();
    /// <summary>
    /// Wired to OpenCurrentAdClicked, which is separate from the disclosure link's
    /// CreditLinkRequestNavigate handler.
    /// </summary>
    internal Button AdOpenButton = new();
    /// <summary>
    /// A Hyperlink is appended to this text's inlines with only a RequestNavigate handler. A
    /// Hyperlink raises RequestNavigate only when it has a NavigateUri, so the link stays inert
    /// until one is set.
    /// </summary>
    internal TextBlock AdDisclosureText = new();
    internal ScrollViewer PageScrollViewer = new();
    /// <summary>
    /// Page title and subtitle get no handler or binding here, so they show only what other code
    /// writes into Text.
    /// </summary>
    internal TextBlock PageTitle = new();
    internal TextBlock PageSubtitle = new();

    /// <summary>
    /// Unlike the other page roots, which are Grids, the dashboard root is a StackPanel. Its
    /// children stack in the order they are added rather than by row and column.
    /// </summary>
    internal StackPanel DashboardView = new();
    /// <summary>
    /// Each metric is a label TextBlock plus a value TextBlock. The value blocks get no binding
    /// here, so they show only what other code writes into them.
    /// </summary>
    internal TextBlock IncomeMetricLabel = new();
    internal TextBlock IncomeMetric = new();
    internal TextBlock ExpenseMetricLabel = new();
    internal TextBlock ExpenseMetric = new();
    internal TextBlock ProfitMetricLabel = new();
    internal TextBlock ProfitMetric = new();
    internal TextBlock InvoicesMetricLabel = new();
    internal TextBlock InvoicesMetric = new();
    internal TextBlock BookkeepingCenterTitle = new();
    internal TextBlock BookkeepingCenterDescription = new();
    /// <summary>
    /// The four summary cards are plain TextBlocks and receive no input handler here, so clicking
    /// one raises nothing this wiring handles.
    /// </summary>
    internal TextBlock AccountsSummaryCard = new();
    internal TextBlock BillsSummaryCard = new();
    internal TextBlock AssetsSummaryCard = new();
    internal TextBlock ReconciliationSummaryCard = new();
    internal TextBlock RecentActivityTitle = new();
    /// <summary>
    /// DataGrid.AutoGenerateColumns defaults to true. Unless it is turned off, setting ItemsSource
    /// also appends one generated column per public property after the four explicit columns.
    /// </summary>
    internal DataGrid RecentTransactionsGrid = new();
    /// <summary>
    /// The four recent-activity columns display as Date, Description, Category, Amount, following
    /// the add order. Double-clicking the grid goes to RecentTransactionsGridDoubleClick.
    /// </summary>
    internal DataGridTextColumn DateColumn = new();
    internal DataGridTextColumn DescriptionColumn = new();
    internal DataGridTextColumn CategoryColumn = new();
    internal DataGridTextColumn AmountColumn = new();

    internal Grid TransactionsView = new();
    internal TextBlock TransactionsTitle = new();
    internal TextBlock TransactionsYearLabel = new();
    /// <summary>
    /// No items are added to the year and month selectors here. Selecting an item later, including
    /// from code, raises TransactionsYearChanged or TransactionsMonthChanged respectively.
    /// </summary>
    internal ComboBox TransactionsYearSelector = new();
    internal TextBlock TransactionsMonthLabel = new();
    internal ComboBox TransactionsMonthSelector = new();
    /// <summary>
    /// Add, edit and remove each have their own Click handler. None of them is enabled or disabled
    /// here by the grid's selection.
    /// </summary>
    internal Button AddTransactionButton = new();
    internal Button EditTransactionButton = new();
    internal Button RemoveTransactionButton = new();
    /// <summary>
    /// TransactionsGrid, FixedAssetsGrid, AccountsPayableGrid and InvoicesGrid all use
    /// RecordSelectionChanged. That handler must work out from the sender which grid changed.
    /// </summary>
    internal DataGrid TransactionsGrid = new();
    /// <summary>
    /// The transaction columns display as Date, Description, Category, Debit, Credit. Category,
    /// Debit and Credit are template columns, so they render nothing until their cell templates are
    /// set.
    /// </summary>
    internal DataGridTextColumn TransactionDateColumn = new();
    internal DataGridTextColumn TransactionDescriptionColumn = new();
    internal DataGridTemplateColumn TransactionCategoryColumn = new();
    internal DataGridTemplateColumn TransactionDebitColumn = new();
    internal DataGridTemplateColumn TransactionCreditColumn = new();
    internal TextBlock TransactionAttachmentsTitle = new();
    /// <summary>
    /// The same five attachment actions (attach, scan, open, print, remove) exist for transactions,
    /// fixed assets, payables and invoices. Each record kind has its own five handlers, so each
    /// action has four separate implementations.
    /// </summary>
    internal Button AttachToTransactionButton = new();
    internal Button ScanToTransactionButton = new();
    internal Button OpenTransactionAttachmentButton = new();
    internal Button PrintTransactionAttachmentButton = new();
    internal Button RemoveTransactionAttachmentButton = new();
    internal TextBlock TransactionAttachmentsHelpText = new();
    /// <summary>
    /// None of the attachment grids gets an event handler here. Their columns display as File,
    /// Added, Path in add order.
    /// </summary>
    internal DataGrid TransactionAttachmentsGrid = new();
    internal DataGridTextColumn TransactionAttachmentFileColumn = new();
    internal DataGridTextColumn TransactionAttachmentAddedColumn = new();
    internal DataGridTextColumn TransactionAttachmentPathColumn = new();
    internal TextBlock ChartOfCategoriesTitle = new();
    /// <summary>
    /// Categories are the only grid that combines the shared edit handlers with a selection handler
    /// of its own, CategorySelectionChanged, instead of RecordSelectionChanged.
    /// </summary>
    internal Button AddCategoryButton = new();
    internal Button RemoveCategoryButton = new();
    internal TextBlock ChartOfCategoriesHelpText = new();
    /// <summary>
    /// CategoriesGrid, FixedAssetsGrid, ReconciliationGrid and InvoicesGrid share
    /// GridCellEditEnding, GridRowEditEnding and GridCurrentCellChanged. A change to those handlers
    /// affects all four grids.
    /// </summary>
    internal DataGrid CategoriesGrid = new();
    /// <summary>
    /// Code, Name, then Type, which is a template column.
    /// </summary>
    internal DataGridTextColumn CategoryCodeColumn = new();
    internal DataGridTextColumn CategoryNameColumn = new();
    internal DataGridTemplateColumn CategoryTypeColumn = new();
    internal TextBlock FixedAssetsTitle = new();
    internal Button AddFixedAssetButton = new();
    internal Button RemoveFixedAssetButton = new();
    internal TextBlock FixedAssetsHelpText = new();
    /// <summary>
    /// The seven asset columns display as Name, Category, Purchase date, Cost, Life, Depreciation,
    /// Book value.
    /// </summary>
    internal DataGrid FixedAssetsGrid = new();
    /// <summary>
    /// FixedAssetsGrid, like InvoicesGrid, belongs to both shared groups. Selection goes to
    /// RecordSelectionChanged and edits go to GridCellEditEnding, GridRowEditEnding and
    /// GridCurrentCellChanged, so one interaction here can run handlers from both groups.
    /// </summary>
    internal DataGridTextColumn AssetNameColumn = new();
    internal DataGridTemplateColumn AssetCategoryColumn = new();
    internal DataGridTextColumn AssetPurchaseDateColumn = new();
    internal DataGridTextColumn AssetCostColumn = new();
    internal DataGridTextColumn AssetLifeColumn = new();
    internal DataGridTextColumn AssetDepreciationColumn = new();
    internal DataGridTextColumn AssetBookValueColumn = new();
    internal TextBlock FixedAssetAttachmentsTitle = new();
    internal Button AttachToFixedAssetButton = new();
    internal Button ScanToFixedAssetButton = new();
    internal Button OpenFixedAssetAttachmentButton = new();
    internal Button PrintFixedAssetAttachmentButton = new();
    internal Button RemoveFixedAssetAttachmentButton = new();
    internal TextBlock FixedAssetAttachmentsHelpText = new();
    internal DataGrid FixedAssetAttachmentsGrid = new();
    internal DataGridTextColumn FixedAssetAttachmentFileColumn = new();
    internal DataGridTextColumn FixedAssetAttachmentAddedColumn = new();
    internal DataGridTextColumn FixedAssetAttachmentPathColumn = new();
    internal TextBlock BankReconciliationTitle = new();
    internal TextBlock BankReconciliationHelpText = new();
    internal TextBlock ReconcileAccountLabel = new();
    /// <summary>
    /// The account box is the only reconciliation input with no handler. Typing in it does not
    /// raise ReconciliationInputChanged, unlike the statement date and the four amount boxes.
    /// </summary>
    internal TextBox ReconcileAccountBox = new();
    internal TextBlock StatementDateLabel = new();
    /// <summary>
    /// The statement date and all four amount boxes feed ReconciliationInputChanged. TextChanged
    /// fires on every keystroke, so that handler sees partial input.
    /// </summary>
    internal DatePicker StatementDatePicker = new();
    internal TextBlock BeginningBalanceLabel = new();
    /// <summary>
    /// Typing 12.50 here raises ReconciliationInputChanged five times, with the texts 1, 12, 12.,
    /// 12.5 and 12.50. A handler that parses the text sees every one of those.
    /// </summary>
    internal TextBox BeginningBalanceBox = new();
    internal TextBlock EndingBalanceLabel = new();
    internal TextBox EndingBalanceBox = new();
    internal TextBlock BankFeesLabel = new();
    internal TextBox BankFeesBox = new();
    internal TextBlock InterestEarnedLabel = new();
    internal TextBox InterestEarnedBox = new();
    /// <summary>
    /// Mark visible, clear visible, post adjustments and save each have their own Click handler.
    /// None of them shares ReconciliationInputChanged.
    /// </summary>
    internal Button MarkVisibleClearedButton = new();
    internal Button ClearVisibleClearedButton = new();
    internal Button PostBankAdjustmentsButton = new();
    internal Button SaveReconciliationButton = new();
    internal TextBlock ReconciliationSummaryText = new();
    /// <summary>
    /// The reconciliation grid shares the three edit handlers but gets no selection handler, so
    /// selecting a row here never reaches RecordSelectionChanged.
    /// </summary>
    internal DataGrid ReconciliationGrid = new();
    /// <summary>
    /// The cleared check box is the first reconciliation column.
    /// </summary>
    internal DataGridCheckBoxColumn ReconcileClearedColumn = new();
    internal DataGridTextColumn ReconcileDateColumn = new();
    internal DataGridTextColumn ReconcileDescriptionColumn = new();
    internal DataGridTextColumn ReconcileAmountColumn = new();
    internal TextBlock ReconciliationHistoryTitle = new();
    /// <summary>
    /// History grid columns display as Date, Account, Cleared, Fees, Interest, Difference. This
    /// grid gets no edit or selection handlers.
    /// </summary>
    internal DataGrid ReconciliationHistoryGrid = new();
    internal DataGridTextColumn ReconcileHistoryDateColumn = new();
    internal DataGridTextColumn ReconcileHistoryAccountColumn = new();
    internal DataGridTextColumn ReconcileHistoryClearedColumn = new();
    internal DataGridTextColumn ReconcileHistoryFeesColumn = new();
    internal DataGridTextColumn ReconcileHistoryInterestColumn = new();
    internal DataGridTextColumn ReconcileHistoryDifferenceColumn = new();

    internal Grid AccountsPayableView = new();
    internal TextBlock AccountsPayableTitle = new();
    internal Button AddAccountsPayableButton = new();
    internal Button EditAccountsPayableButton = new();
    internal Button RemoveAccountsPayableButton = new();
    internal TextBlock AccountsPayableHelpText = new();
    /// <summary>
    /// Payables go to RecordSelectionChanged but get none of the shared edit handlers, so in-grid
    /// edits here, including toggling Paid, do not pass through GridCellEditEnding or
    /// GridRowEditEnding.
    /// </summary>
    internal DataGrid AccountsPayableGrid = new();
    internal DataGridTextColumn PayableVendorColumn = new();
    internal DataGridTextColumn PayableDescriptionColumn = new();
    internal DataGridTextColumn PayableCategoryColumn = new();
    internal DataGridTextColumn PayableDueDateColumn = new();
    internal DataGridTextColumn PayableAmountColumn = new();
    /// <summary>
    /// Paid is the last payable column, after Amount.
    /// </summary>
    internal DataGridCheckBoxColumn PayablePaidColumn = new();
    internal TextBlock PayableAttachmentsTitle = new();
    internal Button AttachToPayableButton = new();
    internal Button ScanToPayableButton = new();
    internal Button OpenPayableAttachmentButton = new();
    internal Button PrintPayableAttachmentButton = new();
    internal Button RemovePayableAttachmentButton = new();
    /// <summary>
    /// Wired like the other attachment grids: no handler, and the columns display as File, Added,
    /// Path.
    /// </summary>
    internal DataGrid PayableAttachmentsGrid = new();
    internal DataGridTextColumn PayableAttachmentFileColumn = new();
    internal DataGridTextColumn PayableAttachmentAddedColumn = new();
    /// <summary>
    /// The payable attachments grid has no help text, unlike the other attachment sections.
    /// </summary>
    internal DataGridTextColumn PayableAttachmentPathColumn = new();

    internal Grid InvoicesView = new();
    internal TextBlock InvoicesTitle = new();
    internal TextBlock InvoicesYearLabel = new();
    /// <summary>
    /// These invoice period selectors get their own handlers, InvoicesYearChanged and
    /// InvoicesMonthChanged. They are filled elsewhere, and any later selection raises them.
    /// </summary>
    internal ComboBox InvoicesYearSelector = new();
    internal TextBlock InvoicesMonthLabel = new();
    internal ComboBox InvoicesMonthSelector = new();
    /// <summary>
    /// The New button is wired to AddInvoiceClicked, so search for that handler name rather than
    /// one built from the button's name.
    /// </summary>
    internal Button NewInvoiceButton = new();
    internal Button RemoveInvoiceButton = new();
    internal TextBlock InvoiceSelectionActionsLabel = new();
    /// <summary>
    /// Edit, print invoice and print receipt each have their own Click handler, next to Remove's
    /// RemoveInvoiceClicked.
    /// </summary>
    internal Button EditInvoiceButton = new();
    internal Button PrintInvoiceButton = new();
    internal Button PrintReceiptButton = new();
    /// <summary>
    /// InvoicesGrid is wired to RecordSelectionChanged and to all three shared edit handlers, in
    /// the same way as FixedAssetsGrid.
    /// </summary>
    internal DataGrid InvoicesGrid = new();
    /// <summary>
    /// Invoice columns display as Number, Customer, Category, Due, Status, Subtotal, Tax, Total.
    /// Customer, Category and Status are template columns.
    /// </summary>
    internal DataGridTextColumn InvoiceNumberColumn = new();
    internal DataGridTemplateColumn InvoiceCustomerColumn = new();
    internal DataGridTemplateColumn InvoiceCategoryColumn = new();
    internal DataGridTextColumn InvoiceDueColumn = new();
    internal DataGridTemplateColumn InvoiceStatusColumn = new();
    internal DataGridTextColumn InvoiceSubtotalColumn = new();
    internal DataGridTextColumn InvoiceTaxColumn = new();
    internal DataGridTextColumn InvoiceTotalColumn = new();
    internal TextBlock InvoiceAttachmentsTitle = new();
    internal Button AttachToInvoiceButton = new();
    internal Button ScanToInvoiceButton = new();
    internal Button OpenInvoiceAttachmentButton = new();
    internal Button PrintInvoiceAttachmentButton = new();
    internal Button RemoveInvoiceAttachmentButton = new();
    internal TextBlock InvoiceAttachmentsHelpText = new();
    internal DataGrid InvoiceAttachmentsGrid = new();
    internal DataGridTextColumn InvoiceAttachmentFileColumn = new();
    internal DataGridTextColumn InvoiceAttachmentAddedColumn = new();
    internal DataGridTextColumn InvoiceAttachmentPathColumn = new();

    internal Grid ReportsView = new();
    /// <summary>
    /// The four report TextBlocks get no handler or binding here; their text comes only from code
    /// that assigns it.
    /// </summary>
    internal TextBlock ProfitLossReport = new();
    internal TextBlock BalanceSheetReport = new();
    internal TextBlock CashFlowReport = new();
    internal TextBlock TaxSummaryReport = new();
    internal TextBlock StandardReportsTitle = new();
    internal TextBlock ReportsFilterLabel = new();
    /// <summary>
    /// Only this year and month pair on the reports page has selection handlers, ReportsYearChanged
    /// and ReportsMonthChanged.
    /// </summary>
    internal ComboBox ReportsYearSelector = new();
    internal ComboBox ReportsMonthSelector = new();
    internal TextBlock AccountingBasisLabel = new();
    /// <summary>
    /// Cash is index 0 and Accrual is index 1, following the add order.
    /// </summary>
    internal ComboBox AccountingBasisSelector = new();
    /// <summary>
    /// These items are added before AccountingBasisChanged is attached and none is selected, so the
    /// handler runs only once something selects Cash (SelectedIndex 0) or Accrual (1).
    /// </summary>
    internal ComboBoxItem CashBasisItem = new();
    internal ComboBoxItem AccrualBasisItem = new();
    internal Button PrintStandardReportButton = new();
    internal TextBlock ExportFormatLabel = new();
    /// <summary>
    /// The export formats are indexed 0 to 3 in the order added: general ledger, QuickBooks, Xero,
    /// FreshBooks.
    /// </summary>
    internal ComboBox ExportFormatSelector = new();
    /// <summary>
    /// ExportFormatSelector gets no SelectionChanged handler, so nothing here reacts to a change of
    /// format. With nothing selected, SelectedIndex stays -1.
    /// </summary>
    internal ComboBoxItem ExportGeneralLedgerItem = new();
    internal ComboBoxItem ExportQuickBooksItem = new();
    internal ComboBoxItem ExportXeroItem = new();
    internal ComboBoxItem ExportFreshBooksItem = new();
    internal Button ExportDataButton = new();
    /// <summary>
    /// Export and import each have their own Click handler and share nothing with the print
    /// buttons.
    /// </summary>
    internal Button ImportDataButton = new();
    /// <summary>
    /// The four report attachment check boxes send both Checked and Unchecked to
    /// ReportAttachmentsOptionChanged. The handler has to read IsChecked itself and tell the boxes
    /// apart by sender.
    /// </summary>
    internal CheckBox StandardReportAttachmentsCheckBox = new();
    internal TextBlock StandardReportAttachmentsRecommendation = new();
    internal TextBlock InvoiceReportsTitle = new();
    internal TextBlock InvoicePrintModeLabel = new();
    /// <summary>
    /// Print modes are Invoices at index 0 and Reports at index 1.
    /// </summary>
    internal ComboBox InvoicePrintModeSelector = new();
    /// <summary>
    /// InvoicePrintModeChanged is attached after both items are added, so filling the list does not
    /// call it.
    /// </summary>
    internal ComboBoxItem InvoicePrintModeInvoicesItem = new();
    internal ComboBoxItem InvoicePrintModeReportsItem = new();
    internal TextBlock InvoiceReportsPdfRecommendation = new();
    internal TextBlock InvoiceReportPeriodLabel = new();
    /// <summary>
    /// The invoice, payable and grouped report period selectors get no handler, unlike
    /// ReportsYearSelector and ReportsMonthSelector. Their values matter only when a print handler
    /// reads them.
    /// </summary>
    internal ComboBox InvoiceReportsYearSelector = new();
    internal ComboBox InvoiceReportsMonthSelector = new();
    internal Button PrintInvoicePeriodReportButton = new();
    internal TextBlock InvoiceGroupByLabel = new();
    /// <summary>
    /// The grouping options are Customer, Category and Status at indexes 0 to 2.
    /// </summary>
    internal ComboBox InvoiceGroupBySelector = new();
    /// <summary>
    /// Items go in before InvoiceGroupByChanged is attached. The filter selector below gets no
    /// items and no handler here.
    /// </summary>
    internal ComboBoxItem InvoiceGroupByCustomerItem = new();
    internal ComboBoxItem InvoiceGroupByCategoryItem = new();
    internal ComboBoxItem InvoiceGroupByStatusItem = new();
    internal TextBlock InvoiceGroupFilterLabel = new();
    internal ComboBox InvoiceGroupFilterSelector = new();
    internal Button PrintGroupedInvoiceReportButton = new();
    internal CheckBox InvoiceReportAttachmentsCheckBox = new();
    internal TextBlock InvoiceReportAttachmentsRecommendation = new();
    internal TextBlock AccountsPayableReportsTitle = new();
    internal TextBlock AccountsPayableReportsHelpText = new();
    internal TextBlock AccountsPayableReportPeriodLabel = new();
    internal ComboBox AccountsPayableReportsYearSelector = new();
    internal ComboBox AccountsPayableReportsMonthSelector = new();
    internal Button PrintAccountsPayablePeriodReportButton = new();
    internal TextBlock AccountsPayableGroupByLabel = new();
    /// <summary>
    /// The grouping options are Vendor, Category and Status at indexes 0 to 2.
    /// </summary>
    internal ComboBox AccountsPayableGroupBySelector = new();
    /// <summary>
    /// Vendor, category and status are added before AccountsPayableGroupByChanged is attached, so
    /// filling the list does not call it.
    /// </summary>
    internal ComboBoxItem AccountsPayableGroupByVendorItem = new();
    internal ComboBoxItem AccountsPayableGroupByCategoryItem = new();
    internal ComboBoxItem AccountsPayableGroupByStatusItem = new();
    internal TextBlock AccountsPayableGroupFilterLabel = new();
    /// <summary>
    /// No items and no handler here; this list is filled elsewhere and is not tied to the group-by
    /// choice.
    /// </summary>
    internal ComboBox AccountsPayableGroupFilterSelector = new();
    internal Button PrintGroupedAccountsPayableReportButton = new();
    internal CheckBox AccountsPayableReportAttachmentsCheckBox = new();
    internal TextBlock AccountsPayableReportAttachmentsRecommendation = new();
    internal TextBlock GroupedReportsTitle = new();
    internal TextBlock ReportTypeLabel = new();
    /// <summary>
    /// The report types are Description at index 0 and Category at index 1.
    /// </summary>
    internal ComboBox ReportTypeSelector = new();
    /// <summary>
    /// ReportTypeChanged is attached only after both items are added.
    /// ReportTransactionFilterSelector below gets no handler.
    /// </summary>
    internal ComboBoxItem DescriptionReportTypeItem = new();
    internal ComboBoxItem CategoryReportTypeItem = new();
    internal TextBlock ReportTransactionFilterLabel = new();
    internal ComboBox ReportTransactionFilterSelector = new();
    internal TextBlock GroupedReportPeriodLabel = new();
    internal ComboBox GroupedReportsYearSelector = new();
    internal ComboBox GroupedReportsMonthSelector = new();
    internal Button PrintGroupedPeriodReportButton = new();
    internal TextBlock ReportDateRangeLabel = new();
    /// <summary>
    /// The two range pickers get no SelectedDateChanged handler. SelectedDate is a nullable
    /// DateTime and stays null until a date is picked or set.
    /// </summary>
    internal DatePicker ReportStartDatePicker = new();
    internal DatePicker ReportEndDatePicker = new();
    internal Button PrintDateRangeReportButton = new();
    internal CheckBox GroupedReportAttachmentsCheckBox = new();
    internal TextBlock GroupedReportAttachmentsRecommendation = new();

    internal Grid SettingsView = new();
    internal TextBlock CompanySettingsTitle = new();
    internal TextBlock BusinessNameLabel = new();
    /// <summary>
    /// None of the six business text boxes gets a handler, so typing in them raises nothing this
    /// wiring handles.
    /// </summary>
    internal TextBox BusinessNameBox = new();
    internal TextBlock BusinessAddressLabel = new();
    internal TextBox BusinessAddressBox = new();
    internal TextBlock BusinessTaxIdLabel = new();
    internal TextBox BusinessTaxIdBox = new();
    internal TextBlock BusinessPhoneLabel = new();
    internal TextBox BusinessPhoneBox = new();
    internal TextBlock BusinessEmailLabel = new();
    internal TextBox BusinessEmailBox = new();
    internal TextBlock BusinessWebsiteLabel = new();
    internal TextBox BusinessWebsiteBox = new();
    internal TextBlock CompanyLogoLabel = new();
    /// <summary>
    /// Upload and remove logo each have their own Click handler. CompanyLogoStatusLabel is not
    /// updated by anything here.
    /// </summary>
    internal Button UploadCompanyLogoButton = new();
    internal Button RemoveCompanyLogoButton = new();
    internal TextBlock CompanyLogoStatusLabel = new();
    internal TextBlock TaxSettingsTitle = new();
    internal TextBlock CurrencyLabel = new();
    /// <summary>
    /// CurrencySelector and TaxRateBox get no handlers, while TaxSystemSelector and
    /// LanguageSelector each get a SelectionChanged handler.
    /// </summary>
    internal ComboBox CurrencySelector = new();
    internal TextBlock TaxRateLabel = new();
    internal TextBox TaxRateBox = new();
    internal TextBlock TaxSystemLabel = new();
    internal ComboBox TaxSystemSelector = new();
    internal TextBlock LanguageSettingsTitle = new();
    internal TextBlock LanguageLabel = new();
    internal ComboBox LanguageSelector = new();
    internal Button SaveSettingsButton = new();
    internal TextBlock CompanyManagementTitle = new();
    /// <summary>
    /// Adding or removing a company is wired here only to these Click handlers. CompanySelector's
    /// own handler is the one that reacts to a selection.
    /// </summary>
    internal Button AddCompanyButton = new();
    internal Button RemoveCompanyButton = new();
    internal TextBlock SecuritySettingsTitle = new();
    internal TextBlock SecurityStatusLabel = new();
    /// <summary>
    /// Both Checked and Unchecked go to RequirePasswordChanged. Setting IsChecked in code also
    /// raises one of them.
    /// </summary>
    internal CheckBox RequirePasswordCheckBox = new();
    /// <summary>
    /// Set, change and remove password are separate Click handlers that are independent of
    /// RequirePasswordCheckBox's handler.
    /// </summary>
    internal Button SetPasswordButton = new();
    internal Button ChangePasswordButton = new();
    internal Button RemovePasswordButton = new();
    internal TextBlock RecoverySettingsLabel = new();
    /// <summary>
    /// The recovery questions button and the two USB key buttons each have their own Click handler.
    /// </summary>
    internal Button RecoveryQuestionsButton = new();
    internal Button CreateUsbKeyButton = new();
    internal Button UseUsbKeyButton = new();
    internal TextBlock BackupSettingsTitle = new();
    internal TextBlock BackupScopeLabel = new();
    /// <summary>
    /// Current company is index 0 and all companies is index 1. Unlike the other lists, this
    /// selector gets no SelectionChanged handler.
    /// </summary>
    internal ComboBox BackupScopeSelector = new();
    internal ComboBoxItem CurrentCompanyBackupScope = new();
    internal ComboBoxItem AllCompaniesBackupScope = new();
    /// <summary>
    /// Backup and restore each have their own Click handler. The scope selector above has no
    /// handler, so any change of scope takes effect only when it is read.
    /// </summary>
    internal Button BackupButton = new();
    internal Button RestoreButton = new();

    /// <summary>
    /// The about, help and policies pages hold only TextBlocks and buttons. None of their
    /// TextBlocks gets a handler or binding here.
    /// </summary>
    internal Grid AboutView = new();
    internal TextBlock AboutIntroTitle = new();
    internal TextBlock AboutIntroText = new();
    internal TextBlock AppVersionText = new();
    internal TextBlock AboutToolsTitle = new();
    internal TextBlock AboutToolsText = new();
    internal TextBlock AboutResponsibilityTitle = new();
    internal TextBlock AboutResponsibilityText = new();
    internal TextBlock AboutDisclaimerTitle = new();
    internal TextBlock AboutDisclaimerText = new();
    internal TextBlock AboutBestPracticesTitle = new();
    internal TextBlock AboutBestPracticesText = new();

    internal Grid HelpView = new();
    internal TextBlock HelpOverviewTitle = new();
    internal TextBlock HelpOverviewText = new();
    internal TextBlock HelpCompaniesTitle = new();
    internal TextBlock HelpCompaniesText = new();
    internal TextBlock HelpTransactionsTitle = new();
    internal TextBlock HelpTransactionsText = new();
    internal TextBlock HelpInvoicesTitle = new();
    internal TextBlock HelpInvoicesText = new();
    internal TextBlock HelpBookkeepingTitle = new();
    internal TextBlock HelpBookkeepingText = new();
    internal TextBlock HelpReportsTitle = new();
    internal TextBlock HelpReportsText = new();
    internal TextBlock HelpBackupTitle = new();
    internal TextBlock HelpBackupText = new();
    internal TextBlock HelpSecurityTitle = new();
    internal TextBlock HelpSecurityText = new();

    internal Grid PoliciesView = new();
    internal TextBlock PoliciesIntroTitle = new();
    internal TextBlock PoliciesIntroText = new();
    /// <summary>
    /// These buttons reuse the handlers of the matching help menu items. Only the legal center
    /// button has a handler of its own.
    /// </summary>
    internal Button OpenTermsButton = new();
    internal Button OpenPrivacyButton = new();
    internal Button OpenAdDisclosureButton = new();
    internal Button OpenLegalCenterButton = new();
    /// <summary>
    /// The policy section texts get no handler. Only the four buttons above this page's text are
    /// wired.
    /// </summary>
    internal TextBlock PoliciesTermsTitle = new();
    internal TextBlock PoliciesTermsText = new();
    internal TextBlock PoliciesPrivacyTitle = new();
    internal TextBlock PoliciesPrivacyText = new();
    internal TextBlock PoliciesAdsTitle = new();
    internal TextBlock PoliciesAdsText = new();
    internal TextBlock PoliciesUpdatesTitle = new();
    internal TextBlock PoliciesUpdatesText = new();

    /// <summary>
    /// Builds the window in code, so everything here is order-sensitive. Columns show in the order
    /// they are added, and choice lists get their item indexes from the order they are added.
    /// Calling this twice would attach every handler again, so each event would fire twice.
    /// </summary>
    public void InitializeComponent()
    {
        CompanySelector.SelectionChanged += CompanySelectorChanged;
        DashboardButton.Click += ShowDashboard;
        TransactionsButton.Click += ShowTransactions;
        AccountsPayableButton.Click += ShowAccountsPayable;
        InvoicesButton.Click += ShowInvoices;
        ReportsButton.Click += ShowReports;
        SettingsButton.Click += ShowSettings;
        HelpButton.Click += ShowHelpMenu;

        HelpButton.ContextMenu = new ContextMenu();
        HelpButton.ContextMenu.Items.Add(AboutMenuItem);
        HelpButton.ContextMenu.Items.Add(HelpCenterMenuItem);
        HelpButton.ContextMenu.Items.Add(PoliciesMenuItem);
        HelpButton.ContextMenu.Items.Add(TermsMenuItem);
        HelpButton.ContextMenu.Items.Add(PrivacyMenuItem);
        HelpButton.ContextMenu.Items.Add(AdPolicyMenuItem);
        AboutMenuItem.Click += ShowAbout;
        HelpCenterMenuItem.Click += ShowHelpCenter;
        PoliciesMenuItem.Click += ShowPolicies;
        TermsMenuItem.Click += OpenTermsPolicy;
        PrivacyMenuItem.Click += OpenPrivacyPolicy;
        AdPolicyMenuItem.Click += OpenAdDisclosurePolicy;

        AdCardBorder.Child = AdCardContent;
        PreviousAdButton.Click += PreviousAdClicked;
        NextAdButton.Click += NextAdClicked;
        AdOpenButton.Click += OpenCurrentAdClicked;
        var creditLink = new Hyperlink();
        creditLink.RequestNavigate += CreditLinkRequestNavigate;
        AdDisclosureText.Inlines.Add(creditLink);

        RecentTransactionsGrid.MouseDoubleClick += RecentTransactionsGridDoubleClick;
        RecentTransactionsGrid.Columns.Add(DateColumn);
        RecentTransactionsGrid.Columns.Add(DescriptionColumn);
        RecentTransactionsGrid.Columns.Add(CategoryColumn);
        RecentTransactionsGrid.Columns.Add(AmountColumn);

        TransactionsYearSelector.SelectionChanged += TransactionsYearChanged;
        TransactionsMonthSelector.SelectionChanged += TransactionsMonthChanged;
        AddTransactionButton.Click += AddTransactionClicked;
        EditTransactionButton.Click += EditTransactionClicked;
        RemoveTransactionButton.Click += RemoveTransactionClicked;
        TransactionsGrid.SelectionChanged += RecordSelectionChanged;
        TransactionsGrid.Columns.Add(TransactionDateColumn);
        TransactionsGrid.Columns.Add(TransactionDescriptionColumn);
        TransactionsGrid.Columns.Add(TransactionCategoryColumn);
        TransactionsGrid.Columns.Add(TransactionDebitColumn);
        TransactionsGrid.Columns.Add(TransactionCreditColumn);
        AttachToTransactionButton.Click += AttachToTransactionClicked;
        ScanToTransactionButton.Click += ScanToTransactionClicked;
        OpenTransactionAttachmentButton.Click += OpenTransactionAttachmentClicked;
        PrintTransactionAttachmentButton.Click += PrintTransactionAttachmentClicked;
        RemoveTransactionAttachmentButton.Click += RemoveTransactionAttachmentClicked;
        TransactionAttachmentsGrid.Columns.Add(TransactionAttachmentFileColumn);
        TransactionAttachmentsGrid.Columns.Add(TransactionAttachmentAddedColumn);
        TransactionAttachmentsGrid.Columns.Add(TransactionAttachmentPathColumn);

        AddCategoryButton.Click += AddCategoryClicked;
        RemoveCategoryButton.Click += RemoveCategoryClicked;
        CategoriesGrid.CellEditEnding += GridCellEditEnding;
        CategoriesGrid.RowEditEnding += GridRowEditEnding;
        CategoriesGrid.CurrentCellChanged += GridCurrentCellChanged;
        CategoriesGrid.SelectionChanged += CategorySelectionChanged;
        CategoriesGrid.Columns.Add(CategoryCodeColumn);
        CategoriesGrid.Columns.Add(CategoryNameColumn);
        CategoriesGrid.Columns.Add(CategoryTypeColumn);

        AddFixedAssetButton.Click += AddFixedAssetClicked;
        RemoveFixedAssetButton.Click += RemoveFixedAssetClicked;
        FixedAssetsGrid.CellEditEnding += GridCellEditEnding;
        FixedAssetsGrid.RowEditEnding += GridRowEditEnding;
        FixedAssetsGrid.CurrentCellChanged += GridCurrentCellChanged;
        FixedAssetsGrid.SelectionChanged += RecordSelectionChanged;
        FixedAssetsGrid.Columns.Add(AssetNameColumn);
        FixedAssetsGrid.Columns.Add(AssetCategoryColumn);
        FixedAssetsGrid.Columns.Add(AssetPurchaseDateColumn);
        FixedAssetsGrid.Columns.Add(AssetCostColumn);
        FixedAssetsGrid.Columns.Add(AssetLifeColumn);
        FixedAssetsGrid.Columns.Add(AssetDepreciationColumn);
        FixedAssetsGrid.Columns.Add(AssetBookValueColumn);
        AttachToFixedAssetButton.Click += AttachToFixedAssetClicked;
        ScanToFixedAssetButton.Click += ScanToFixedAssetClicked;
        OpenFixedAssetAttachmentButton.Click += OpenFixedAssetAttachmentClicked;
        PrintFixedAssetAttachmentButton.Click += PrintFixedAssetAttachmentClicked;
        RemoveFixedAssetAttachmentButton.Click += RemoveFixedAssetAttachmentClicked;
        FixedAssetAttachmentsGrid.Columns.Add(FixedAssetAttachmentFileColumn);
        FixedAssetAttachmentsGrid.Columns.Add(FixedAssetAttachmentAddedColumn);
        FixedAssetAttachmentsGrid.Columns.Add(FixedAssetAttachmentPathColumn);

        StatementDatePicker.SelectedDateChanged += ReconciliationInputChanged;
        BeginningBalanceBox.TextChanged += ReconciliationInputChanged;
        EndingBalanceBox.TextChanged += ReconciliationInputChanged;
        BankFeesBox.TextChanged += ReconciliationInputChanged;
        InterestEarnedBox.TextChanged += ReconciliationInputChanged;
        MarkVisibleClearedButton.Click += MarkVisibleReconciliationClearedClicked;
        ClearVisibleClearedButton.Click += ClearVisibleReconciliationClicked;
        PostBankAdjustmentsButton.Click += PostBankAdjustmentsClicked;
        SaveReconciliationButton.Click += SaveReconciliationClicked;
        ReconciliationGrid.CellEditEnding += GridCellEditEnding;
        ReconciliationGrid.RowEditEnding += GridRowEditEnding;
        ReconciliationGrid.CurrentCellChanged += GridCurrentCellChanged;
        ReconciliationGrid.Columns.Add(ReconcileClearedColumn);
        ReconciliationGrid.Columns.Add(ReconcileDateColumn);
        ReconciliationGrid.Columns.Add(ReconcileDescriptionColumn);
        ReconciliationGrid.Columns.Add(ReconcileAmountColumn);
        ReconciliationHistoryGrid.Columns.Add(ReconcileHistoryDateColumn);
        ReconciliationHistoryGrid.Columns.Add(ReconcileHistoryAccountColumn);
        ReconciliationHistoryGrid.Columns.Add(ReconcileHistoryClearedColumn);
        ReconciliationHistoryGrid.Columns.Add(ReconcileHistoryFeesColumn);
        ReconciliationHistoryGrid.Columns.Add(ReconcileHistoryInterestColumn);
        ReconciliationHistoryGrid.Columns.Add(ReconcileHistoryDifferenceColumn);

        AddAccountsPayableButton.Click += AddAccountsPayableClicked;
        EditAccountsPayableButton.Click += EditAccountsPayableClicked;
        RemoveAccountsPayableButton.Click += RemoveAccountsPayableClicked;
        AccountsPayableGrid.SelectionChanged += RecordSelectionChanged;
        AccountsPayableGrid.Columns.Add(PayableVendorColumn);
        AccountsPayableGrid.Columns.Add(PayableDescriptionColumn);
        AccountsPayableGrid.Columns.Add(PayableCategoryColumn);
        AccountsPayableGrid.Columns.Add(PayableDueDateColumn);
        AccountsPayableGrid.Columns.Add(PayableAmountColumn);
        AccountsPayableGrid.Columns.Add(PayablePaidColumn);
        AttachToPayableButton.Click += AttachToPayableClicked;
        ScanToPayableButton.Click += ScanToPayableClicked;
        OpenPayableAttachmentButton.Click += OpenPayableAttachmentClicked;
        PrintPayableAttachmentButton.Click += PrintPayableAttachmentClicked;
        RemovePayableAttachmentButton.Click += RemovePayableAttachmentClicked;
        PayableAttachmentsGrid.Columns.Add(PayableAttachmentFileColumn);
        PayableAttachmentsGrid.Columns.Add(PayableAttachmentAddedColumn);
        PayableAttachmentsGrid.Columns.Add(PayableAttachmentPathColumn);

        InvoicesYearSelector.SelectionChanged += InvoicesYearChanged;
        InvoicesMonthSelector.SelectionChanged += InvoicesMonthChanged;
        NewInvoiceButton.Click += AddInvoiceClicked;
        RemoveInvoiceButton.Click += RemoveInvoiceClicked;
        EditInvoiceButton.Click += EditInvoiceClicked;
        PrintInvoiceButton.Click += PrintInvoiceClicked;
        PrintReceiptButton.Click += PrintReceiptClicked;
        InvoicesGrid.CellEditEnding += GridCellEditEnding;
        InvoicesGrid.RowEditEnding += GridRowEditEnding;
        InvoicesGrid.CurrentCellChanged += GridCurrentCellChanged;
        InvoicesGrid.SelectionChanged += RecordSelectionChanged;
        InvoicesGrid.Columns.Add(InvoiceNumberColumn);
        InvoicesGrid.Columns.Add(InvoiceCustomerColumn);
        InvoicesGrid.Columns.Add(InvoiceCategoryColumn);
        InvoicesGrid.Columns.Add(InvoiceDueColumn);
        InvoicesGrid.Columns.Add(InvoiceStatusColumn);
        InvoicesGrid.Columns.Add(InvoiceSubtotalColumn);
        InvoicesGrid.Columns.Add(InvoiceTaxColumn);
        InvoicesGrid.Columns.Add(InvoiceTotalColumn);
        AttachToInvoiceButton.Click += AttachToInvoiceClicked;
        ScanToInvoiceButton.Click += ScanToInvoiceClicked;
        OpenInvoiceAttachmentButton.Click += OpenInvoiceAttachmentClicked;
        PrintInvoiceAttachmentButton.Click += PrintInvoiceAttachmentClicked;
        RemoveInvoiceAttachmentButton.Click += RemoveInvoiceAttachmentClicked;
        InvoiceAttachmentsGrid.Columns.Add(InvoiceAttachmentFileColumn);
        InvoiceAttachmentsGrid.Columns.Add(InvoiceAttachmentAddedColumn);
        InvoiceAttachmentsGrid.Columns.Add(InvoiceAttachmentPathColumn);

        ReportsYearSelector.SelectionChanged += ReportsYearChanged;
        ReportsMonthSelector.SelectionChanged += ReportsMonthChanged;
        AccountingBasisSelector.Items.Add(CashBasisItem);
        AccountingBasisSelector.Items.Add(AccrualBasisItem);
        AccountingBasisSelector.SelectionChanged += AccountingBasisChanged;
        PrintStandardReportButton.Click += PrintStandardReportClicked;
        ExportFormatSelector.Items.Add(ExportGeneralLedgerItem);
        ExportFormatSelector.Items.Add(ExportQuickBooksItem);
        ExportFormatSelector.Items.Add(ExportXeroItem);
        ExportFormatSelector.Items.Add(ExportFreshBooksItem);
        ExportDataButton.Click += ExportDataClicked;
        ImportDataButton.Click += ImportDataClicked;
        StandardReportAttachmentsCheckBox.Checked += ReportAttachmentsOptionChanged;
        StandardReportAttachmentsCheckBox.Unchecked += ReportAttachmentsOptionChanged;

        InvoicePrintModeSelector.Items.Add(InvoicePrintModeInvoicesItem);
        InvoicePrintModeSelector.Items.Add(InvoicePrintModeReportsItem);
        InvoicePrintModeSelector.SelectionChanged += InvoicePrintModeChanged;
        PrintInvoicePeriodReportButton.Click += PrintInvoicePeriodReportClicked;
        InvoiceGroupBySelector.Items.Add(InvoiceGroupByCustomerItem);
        InvoiceGroupBySelector.Items.Add(InvoiceGroupByCategoryItem);
        InvoiceGroupBySelector.Items.Add(InvoiceGroupByStatusItem);
        InvoiceGroupBySelector.SelectionChanged += InvoiceGroupByChanged;
        PrintGroupedInvoiceReportButton.Click += PrintGroupedInvoiceReportClicked;
        InvoiceReportAttachmentsCheckBox.Checked += ReportAttachmentsOptionChanged;
        InvoiceReportAttachmentsCheckBox.Unchecked += ReportAttachmentsOptionChanged;

        PrintAccountsPayablePeriodReportButton.Click += PrintAccountsPayablePeriodReportClicked;
        AccountsPayableGroupBySelector.Items.Add(AccountsPayableGroupByVendorItem);
        AccountsPayableGroupBySelector.Items.Add(AccountsPayableGroupByCategoryItem);
        AccountsPayableGroupBySelector.Items.Add(AccountsPayableGroupByStatusItem);
        AccountsPayableGroupBySelector.SelectionChanged += AccountsPayableGroupByChanged;
        PrintGroupedAccountsPayableReportButton.Click += PrintGroupedAccountsPayableReportClicked;
        AccountsPayableReportAttachmentsCheckBox.Checked += ReportAttachmentsOptionChanged;
        AccountsPayableReportAttachmentsCheckBox.Unchecked += ReportAttachmentsOptionChanged;

        ReportTypeSelector.Items.Add(DescriptionReportTypeItem);
        ReportTypeSelector.Items.Add(CategoryReportTypeItem);
        ReportTypeSelector.SelectionChanged += ReportTypeChanged;
        PrintGroupedPeriodReportButton.Click += PrintGroupedPeriodReportClicked;
        PrintDateRangeReportButton.Click += PrintDateRangeReportClicked;
        GroupedReportAttachmentsCheckBox.Checked += ReportAttachmentsOptionChanged;
        GroupedReportAttachmentsCheckBox.Unchecked += ReportAttachmentsOptionChanged;

        UploadCompanyLogoButton.Click += UploadCompanyLogoClicked;
        RemoveCompanyLogoButton.Click += RemoveCompanyLogoClicked;
        TaxSystemSelector.SelectionChanged += TaxSystemSelectorChanged;
        LanguageSelector.SelectionChanged += LanguageSelectorChanged;
        SaveSettingsButton.Click += SaveSettingsClicked;
        AddCompanyButton.Click += AddCompanyClicked;
        RemoveCompanyButton.Click += RemoveCompanyClicked;
        RequirePasswordCheckBox.Checked += RequirePasswordChanged;
        RequirePasswordCheckBox.Unchecked += RequirePasswordChanged;
        SetPasswordButton.Click += SetPasswordClicked;
        ChangePasswordButton.Click += ChangePasswordClicked;
        RemovePasswordButton.Click += RemovePasswordClicked;
        RecoveryQuestionsButton.Click += RecoveryQuestionsClicked;
        CreateUsbKeyButton.Click += CreateUsbKeyClicked;
        UseUsbKeyButton.Click += UseUsbKeyClicked;
        BackupScopeSelector.Items.Add(CurrentCompanyBackupScope);
        BackupScopeSelector.Items.Add(AllCompaniesBackupScope);
        BackupButton.Click += BackupClicked;
        RestoreButton.Click += RestoreClicked;

        OpenTermsButton.Click += OpenTermsPolicy;
        OpenPrivacyButton.Click += OpenPrivacyPolicy;
        OpenAdDisclosureButton.Click += OpenAdDisclosurePolicy;
        OpenLegalCenterButton.Click += OpenLegalCenter;

        BuildLayout();
    }
}
