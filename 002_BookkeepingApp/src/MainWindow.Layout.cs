/*
 * Builds the window's whole visual tree in code from controls that already exist, then makes it
 * the window's content. BuildLayout first sets the DataContext and calls BuildChoiceLists, which
 * tags and preselects the option lists, and BuildGridColumns, which binds every DataGrid column
 * through the three Bind…Column helpers. It then composes the sidebar and the nine views with
 * LayoutStack, LayoutRow, LayoutHeading and FillView, and docks everything into a root DockPanel.
 * These helpers change the controls passed to them (margins, wrapping, widths) and give each a
 * parent, so every control may be placed only once. The _isBinding flag and _localization are
 * state shared with the rest of the window.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using BookkeepingApp.Localization;

namespace BookkeepingApp;

public partial class MainWindow
{
    /// <summary>
    /// Places the controls InitializeComponent created, once each: the sidebar on the left and the
    /// page area with its title and the nine views, of which ShowPage keeps one visible. Every
    /// view lists its controls in the order MainWindow.Controls declares them.
    /// </summary>
    private void BuildLayout()
    {
        // The grids' choice columns find their lists on the window through its DataContext.
        DataContext = this;
        // Both calls only set properties on existing controls, so they can run before any control
        // has been placed in a panel.
        BuildChoiceLists();
        BuildGridColumns();

        // Each company item must expose Profile.BusinessName; the selector shows that nested value
        // for the items it lists.
        CompanySelector.DisplayMemberPath = "Profile.BusinessName";
        BrandText.FontSize = 20;
        BrandText.FontWeight = FontWeights.SemiBold;
        // The previous and next buttons show a glyph in the icon font instead of a word, so they
        // need no localized text.
        PreviousAdButton.Content = new TextBlock { Text = IconGlyphs["previous"], FontFamily = IconFont };
        NextAdButton.Content = new TextBlock { Text = IconGlyphs["next"], FontFamily = IconFont };
        // The raster image may render smaller than 140, but never taller, so it never exceeds the
        // browser's fixed height.
        AdRasterImage.MaxHeight = 140;
        // The browser control has no size of its own.
        AdImageBrowser.Height = 140;
        AdCardBorder.Padding = new Thickness(10);
        AdCardBorder.Margin = new Thickness(0, 16, 0, 0);
        AdCardBorder.CornerRadius = new CornerRadius(6);
        // Hidden until a feed brings offers.
        AdCardBorder.Visibility = Visibility.Collapsed;
        // The card reads top to bottom: title, the previous/position/next row, then the image area
        // and the offer's text and open button.
        AdCardContent.Children.Add(LayoutHeading(AdSectionTitle));
        AdCardContent.Children.Add(LayoutRow(PreviousAdButton, AdPositionText, NextAdButton));
        AdCardContent.Children.Add(LayoutStack(
            AdRasterImage, AdImageBrowser, AdImageFallbackText, AdKickerText, LayoutHeading(AdNameText), AdDescriptionText,
            LayoutRow(AdOpenButton), AdDisclosureText));

        // The sidebar is a plain stack, so its order here is the on-screen order from top to
        // bottom.
        var sidebar = LayoutStack(BrandText, CompanyText, CompanySelectorLabel, CompanySelector);
        // Only these seven page buttons go in the sidebar; each gets the same left-aligned content
        // and padding rather than going through LayoutRow.
        foreach (var button in new[] { DashboardButton, TransactionsButton, AccountsPayableButton, InvoicesButton, ReportsButton, SettingsButton, HelpButton })
        {
            button.HorizontalContentAlignment = HorizontalAlignment.Left;
            button.Padding = new Thickness(8, 5, 8, 5);
            button.Margin = new Thickness(0, 2, 0, 2);
            sidebar.Children.Add(button);
        }
        // The ad card sits below the navigation buttons, so showing or hiding it never shifts
        // them.
        sidebar.Children.Add(AdCardBorder);
        // A fixed width keeps the sidebar from growing or shrinking with the company name or the
        // ad content, and the page area takes what remains.
        sidebar.Width = 240;
        sidebar.Margin = new Thickness(12);

        // The four metrics sit in one row as label-over-value stacks; as Panels, each stack gets
        // LayoutRow's minimum width of 140, so the row wraps evenly when the page is narrow.
        FillView(DashboardView,
            LayoutRow(
                LayoutStack(IncomeMetricLabel, IncomeMetric),
                LayoutStack(ExpenseMetricLabel, ExpenseMetric),
                LayoutStack(ProfitMetricLabel, ProfitMetric),
                LayoutStack(InvoicesMetricLabel, InvoicesMetric)),
            LayoutHeading(BookkeepingCenterTitle), BookkeepingCenterDescription,
            AccountsSummaryCard, BillsSummaryCard, AssetsSummaryCard, ReconciliationSummaryCard,
            LayoutHeading(RecentActivityTitle), RecentTransactionsGrid);

        // The page is one long stack inside the shared scroll viewer, so every section scrolls
        // together. The reconciliation fields are again label-over-box stacks; each stack gets the
        // 140 minimum width and its box stretches to fill it.
        FillView(TransactionsView,
            LayoutHeading(TransactionsTitle),
            LayoutRow(TransactionsYearLabel, TransactionsYearSelector, TransactionsMonthLabel, TransactionsMonthSelector),
            LayoutRow(AddTransactionButton, EditTransactionButton, RemoveTransactionButton),
            TransactionsGrid,
            LayoutHeading(TransactionAttachmentsTitle),
            LayoutRow(AttachToTransactionButton, ScanToTransactionButton, OpenTransactionAttachmentButton, PrintTransactionAttachmentButton, RemoveTransactionAttachmentButton),
            TransactionAttachmentsHelpText, TransactionAttachmentsGrid,
            LayoutHeading(ChartOfCategoriesTitle),
            LayoutRow(AddCategoryButton, RemoveCategoryButton),
            ChartOfCategoriesHelpText, CategoriesGrid,
            LayoutHeading(FixedAssetsTitle),
            LayoutRow(AddFixedAssetButton, RemoveFixedAssetButton),
            FixedAssetsHelpText, FixedAssetsGrid,
            LayoutHeading(FixedAssetAttachmentsTitle),
            LayoutRow(AttachToFixedAssetButton, ScanToFixedAssetButton, OpenFixedAssetAttachmentButton, PrintFixedAssetAttachmentButton, RemoveFixedAssetAttachmentButton),
            FixedAssetAttachmentsHelpText, FixedAssetAttachmentsGrid,
            LayoutHeading(BankReconciliationTitle), BankReconciliationHelpText,
            LayoutRow(
                LayoutStack(ReconcileAccountLabel, ReconcileAccountBox),
                LayoutStack(StatementDateLabel, StatementDatePicker),
                LayoutStack(BeginningBalanceLabel, BeginningBalanceBox),
                LayoutStack(EndingBalanceLabel, EndingBalanceBox),
                LayoutStack(BankFeesLabel, BankFeesBox),
                LayoutStack(InterestEarnedLabel, InterestEarnedBox)),
            LayoutRow(MarkVisibleClearedButton, ClearVisibleClearedButton, PostBankAdjustmentsButton, SaveReconciliationButton),
            ReconciliationSummaryText, ReconciliationGrid,
            LayoutHeading(ReconciliationHistoryTitle), ReconciliationHistoryGrid);

        // The bills grid comes before its attachments, as on the other record pages.
        FillView(AccountsPayableView,
            LayoutHeading(AccountsPayableTitle),
            LayoutRow(AddAccountsPayableButton, EditAccountsPayableButton, RemoveAccountsPayableButton),
            AccountsPayableHelpText, AccountsPayableGrid,
            LayoutHeading(PayableAttachmentsTitle),
            LayoutRow(AttachToPayableButton, ScanToPayableButton, OpenPayableAttachmentButton, PrintPayableAttachmentButton, RemovePayableAttachmentButton),
            PayableAttachmentsGrid);

        // The selection actions sit in a row of their own, after a label, away from the new and
        // remove buttons.
        FillView(InvoicesView,
            LayoutHeading(InvoicesTitle),
            LayoutRow(InvoicesYearLabel, InvoicesYearSelector, InvoicesMonthLabel, InvoicesMonthSelector),
            LayoutRow(NewInvoiceButton, RemoveInvoiceButton),
            LayoutRow(InvoiceSelectionActionsLabel, EditInvoiceButton, PrintInvoiceButton, PrintReceiptButton),
            InvoicesGrid,
            LayoutHeading(InvoiceAttachmentsTitle),
            LayoutRow(AttachToInvoiceButton, ScanToInvoiceButton, OpenInvoiceAttachmentButton, PrintInvoiceAttachmentButton, RemoveInvoiceAttachmentButton),
            InvoiceAttachmentsHelpText, InvoiceAttachmentsGrid);

        // Each report section pairs its filter row with the print button that uses it, and ends
        // with its attachments check box and recommendation text.
        FillView(ReportsView,
            LayoutRow(ProfitLossReport, BalanceSheetReport, CashFlowReport, TaxSummaryReport),
            LayoutHeading(StandardReportsTitle),
            LayoutRow(ReportsFilterLabel, ReportsYearSelector, ReportsMonthSelector, AccountingBasisLabel, AccountingBasisSelector, PrintStandardReportButton),
            LayoutRow(ExportFormatLabel, ExportFormatSelector, ExportDataButton, ImportDataButton),
            StandardReportAttachmentsCheckBox, StandardReportAttachmentsRecommendation,
            LayoutHeading(InvoiceReportsTitle),
            LayoutRow(InvoicePrintModeLabel, InvoicePrintModeSelector),
            InvoiceReportsPdfRecommendation,
            LayoutRow(InvoiceReportPeriodLabel, InvoiceReportsYearSelector, InvoiceReportsMonthSelector, PrintInvoicePeriodReportButton),
            LayoutRow(InvoiceGroupByLabel, InvoiceGroupBySelector, InvoiceGroupFilterLabel, InvoiceGroupFilterSelector, PrintGroupedInvoiceReportButton),
            InvoiceReportAttachmentsCheckBox, InvoiceReportAttachmentsRecommendation,
            LayoutHeading(AccountsPayableReportsTitle), AccountsPayableReportsHelpText,
            LayoutRow(AccountsPayableReportPeriodLabel, AccountsPayableReportsYearSelector, AccountsPayableReportsMonthSelector, PrintAccountsPayablePeriodReportButton),
            LayoutRow(AccountsPayableGroupByLabel, AccountsPayableGroupBySelector, AccountsPayableGroupFilterLabel, AccountsPayableGroupFilterSelector, PrintGroupedAccountsPayableReportButton),
            AccountsPayableReportAttachmentsCheckBox, AccountsPayableReportAttachmentsRecommendation,
            LayoutHeading(GroupedReportsTitle),
            LayoutRow(ReportTypeLabel, ReportTypeSelector, ReportTransactionFilterLabel, ReportTransactionFilterSelector),
            LayoutRow(GroupedReportPeriodLabel, GroupedReportsYearSelector, GroupedReportsMonthSelector, PrintGroupedPeriodReportButton),
            LayoutRow(ReportDateRangeLabel, ReportStartDatePicker, ReportEndDatePicker, PrintDateRangeReportButton),
            GroupedReportAttachmentsCheckBox, GroupedReportAttachmentsRecommendation);

        // FillView returns the inner stack instead of the view, so the width limit below applies
        // to the form and not to the page.
        var settingsForm = FillView(SettingsView,
            LayoutHeading(CompanySettingsTitle),
            BusinessNameLabel, BusinessNameBox, BusinessAddressLabel, BusinessAddressBox, BusinessTaxIdLabel, BusinessTaxIdBox,
            BusinessPhoneLabel, BusinessPhoneBox, BusinessEmailLabel, BusinessEmailBox, BusinessWebsiteLabel, BusinessWebsiteBox,
            CompanyLogoLabel, LayoutRow(UploadCompanyLogoButton, RemoveCompanyLogoButton), CompanyLogoStatusLabel,
            LayoutHeading(TaxSettingsTitle),
            CurrencyLabel, CurrencySelector, TaxRateLabel, TaxRateBox, TaxSystemLabel, TaxSystemSelector,
            LayoutHeading(LanguageSettingsTitle), LanguageLabel, LanguageSelector,
            LayoutRow(SaveSettingsButton),
            LayoutHeading(CompanyManagementTitle), LayoutRow(AddCompanyButton, RemoveCompanyButton),
            LayoutHeading(SecuritySettingsTitle), SecurityStatusLabel, RequirePasswordCheckBox,
            LayoutRow(SetPasswordButton, ChangePasswordButton, RemovePasswordButton),
            RecoverySettingsLabel, LayoutRow(RecoveryQuestionsButton, CreateUsbKeyButton, UseUsbKeyButton),
            LayoutHeading(BackupSettingsTitle), BackupScopeLabel, BackupScopeSelector, LayoutRow(BackupButton, RestoreButton));
        // The form's boxes stretch to the panel, so it is kept to a readable width.
        settingsForm.MaxWidth = 560;
        // With a MaxWidth smaller than the page, a stretched stack would be centred; left
        // alignment keeps the form against the page edge.
        settingsForm.HorizontalAlignment = HorizontalAlignment.Left;

        // The text pages are only heading-and-paragraph pairs; LayoutStack makes each paragraph
        // wrap.
        FillView(AboutView,
            LayoutHeading(AboutIntroTitle), AboutIntroText, AppVersionText,
            LayoutHeading(AboutToolsTitle), AboutToolsText,
            LayoutHeading(AboutResponsibilityTitle), AboutResponsibilityText,
            LayoutHeading(AboutDisclaimerTitle), AboutDisclaimerText,
            LayoutHeading(AboutBestPracticesTitle), AboutBestPracticesText);

        // The help topics follow the same heading-then-text pattern, one pair per topic.
        FillView(HelpView,
            LayoutHeading(HelpOverviewTitle), HelpOverviewText,
            LayoutHeading(HelpCompaniesTitle), HelpCompaniesText,
            LayoutHeading(HelpTransactionsTitle), HelpTransactionsText,
            LayoutHeading(HelpInvoicesTitle), HelpInvoicesText,
            LayoutHeading(HelpBookkeepingTitle), HelpBookkeepingText,
            LayoutHeading(HelpReportsTitle), HelpReportsText,
            LayoutHeading(HelpBackupTitle), HelpBackupText,
            LayoutHeading(HelpSecurityTitle), HelpSecurityText);

        // The four policy buttons sit in one row above the sections they relate to.
        FillView(PoliciesView,
            LayoutHeading(PoliciesIntroTitle), PoliciesIntroText,
            LayoutRow(OpenTermsButton, OpenPrivacyButton, OpenAdDisclosureButton, OpenLegalCenterButton),
            LayoutHeading(PoliciesTermsTitle), PoliciesTermsText,
            LayoutHeading(PoliciesPrivacyTitle), PoliciesPrivacyText,
            LayoutHeading(PoliciesAdsTitle), PoliciesAdsText,
            LayoutHeading(PoliciesUpdatesTitle), PoliciesUpdatesText);

        // All nine views live in one stack; collapsed views take no space, so the visible one
        // always sits at the top.
        var pages = new StackPanel();
        // PageViews decides which views are stacked here, so a view it leaves out is never shown.
        foreach (var view in PageViews())
        {
            // The dashboard is the starting page; every other view starts collapsed.
            view.Visibility = view == DashboardView ? Visibility.Visible : Visibility.Collapsed;
            pages.Children.Add(view);
        }
        // Without a horizontal scroll the pages take the window's width, so text wraps and the
        // grids scroll sideways themselves.
        PageScrollViewer.Content = pages;
        // The vertical bar appears only when the visible page is taller than the viewport.
        PageScrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
        PageScrollViewer.HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;
        // The page title is larger than the section headings, which are 16.
        PageTitle.FontSize = 24;
        PageTitle.FontWeight = FontWeights.SemiBold;
        // The subtitle sits directly under the title in the fixed header.
        var header = LayoutStack(PageTitle, PageSubtitle);
        header.Margin = new Thickness(0, 0, 0, 8);
        // The header docks to the top, and the scroll viewer, as the DockPanel's last child, fills
        // the remaining height. That bounded height is what lets it scroll while the header stays
        // put.
        var pageArea = new DockPanel { Margin = new Thickness(12) };
        DockPanel.SetDock(header, Dock.Top);
        pageArea.Children.Add(header);
        pageArea.Children.Add(PageScrollViewer);

        // The sidebar docks left and the page area, added last, fills the rest of the window.
        var root = new DockPanel();
        DockPanel.SetDock(sidebar, Dock.Left);
        root.Children.Add(sidebar);
        root.Children.Add(pageArea);
        // Setting Content replaces whatever the window held before with this tree.
        Content = root;
    }

    /// <summary>
    /// The Selected… helpers read these tags. Each selector starts on the item its helper falls
    /// back to, except the report type, which starts empty so the standard report stays
    /// reachable. The change handlers are already attached, so the binding guard keeps them quiet.
    /// </summary>
    private void BuildChoiceLists()
    {
        // The tags are the strings the Selected… helpers compare, so renaming one changes what
        // those helpers read. "Category" and "Status" recur in different selectors without
        // clashing, because each helper reads only its own selector.
        CashBasisItem.Tag = "Cash";
        AccrualBasisItem.Tag = "Accrual";
        ExportGeneralLedgerItem.Tag = "GeneralLedger";
        ExportQuickBooksItem.Tag = "QuickBooks";
        ExportXeroItem.Tag = "Xero";
        ExportFreshBooksItem.Tag = "FreshBooks";
        InvoicePrintModeInvoicesItem.Tag = "Invoices";
        InvoicePrintModeReportsItem.Tag = "Reports";
        InvoiceGroupByCustomerItem.Tag = "Customer";
        InvoiceGroupByCategoryItem.Tag = "Category";
        InvoiceGroupByStatusItem.Tag = "Status";
        AccountsPayableGroupByVendorItem.Tag = "Vendor";
        AccountsPayableGroupByCategoryItem.Tag = "Category";
        AccountsPayableGroupByStatusItem.Tag = "Status";
        // The report type items get tags, but neither is selected below.
        DescriptionReportTypeItem.Tag = "Description";
        CategoryReportTypeItem.Tag = "Category";
        CurrentCompanyBackupScope.Tag = "CurrentCompany";
        AllCompaniesBackupScope.Tag = "AllCompanies";
        // Each language is named in itself in both string files, so it can be found whatever
        // language is showing, and the names need no refresh when it changes.
        LanguageSelector.Items.Add(new ComboBoxItem { Content = _localization.T("LanguageEnglish"), Tag = "en" });
        // The tag carries the language code, and the display name comes from the string files.
        LanguageSelector.Items.Add(new ComboBoxItem { Content = _localization.T("LanguageSpanish"), Tag = "es" });
        // SaveCompanySettings stores the item's content as the currency code.
        CurrencySelector.Items.Add(new ComboBoxItem { Content = "USD" });
        // These items carry no tag; their content alone is the code.
        CurrencySelector.Items.Add(new ComboBoxItem { Content = "MXN" });

        // The flag stays raised only while the defaults below are assigned.
        _isBinding = true;
        AccountingBasisSelector.SelectedItem = CashBasisItem;
        ExportFormatSelector.SelectedItem = ExportGeneralLedgerItem;
        InvoicePrintModeSelector.SelectedItem = InvoicePrintModeReportsItem;
        InvoiceGroupBySelector.SelectedItem = InvoiceGroupByCustomerItem;
        AccountsPayableGroupBySelector.SelectedItem = AccountsPayableGroupByVendorItem;
        BackupScopeSelector.SelectedItem = CurrentCompanyBackupScope;
        // Index 0 is the first item added above, English and USD respectively.
        LanguageSelector.SelectedIndex = 0;
        CurrencySelector.SelectedIndex = 0;
        _isBinding = false;
    }

    /// <summary>
    /// Amounts typed into a grid are shown as "0.00", which reads back through the binding; the
    /// currency format only suits the computed, read-only columns.
    /// </summary>
    private void BuildGridColumns()
    {
        // These settings apply to all twelve grids alike.
        foreach (var grid in new[]
                 {
                     RecentTransactionsGrid, TransactionsGrid, TransactionAttachmentsGrid, CategoriesGrid,
                     FixedAssetsGrid, FixedAssetAttachmentsGrid, ReconciliationGrid, ReconciliationHistoryGrid,
                     AccountsPayableGrid, PayableAttachmentsGrid, InvoicesGrid, InvoiceAttachmentsGrid
                 })
        {
            // Only the columns bound below appear; properties of the row items never become
            // columns on their own.
            grid.AutoGenerateColumns = false;
            // Records are added and removed through the buttons, which keep the ledger in step.
            grid.CanUserAddRows = false;
            // Even editable grids can change only existing rows.
            grid.CanUserDeleteRows = false;
            // The bottom margin separates each grid from the heading that follows it.
            grid.Margin = new Thickness(0, 4, 0, 12);
        }
        // These grids only list records: the recent activity, the saved reconciliations and the
        // four attachment lists.
        foreach (var grid in new[]
                 {
                     RecentTransactionsGrid, ReconciliationHistoryGrid, TransactionAttachmentsGrid,
                     FixedAssetAttachmentsGrid, PayableAttachmentsGrid, InvoiceAttachmentsGrid
                 })
        {
            // A read-only grid never enters edit mode, so its columns need no isReadOnly of their
            // own.
            grid.IsReadOnly = true;
        }

        // The dashboard's recent transactions use short dates and currency amounts. For example,
        // 1234.5 formatted with "C" in en-US reads "$1,234.50", and with "0.00" it reads
        // "1234.50".
        BindTextColumn(DateColumn, "Date", "d");
        BindTextColumn(DescriptionColumn, "Description", wide: true);
        BindTextColumn(CategoryColumn, "Category");
        BindTextColumn(AmountColumn, "Amount", "C");

        BindTextColumn(TransactionDateColumn, "Date", "d");
        BindTextColumn(TransactionDescriptionColumn, "Description", wide: true);
        // nameof keeps the binding path in step with the property's name. The ComboBox's selected
        // item is the category value written back to the row.
        BindChoiceColumn(TransactionCategoryColumn, "Category", nameof(CategoryChoices), Selector.SelectedItemProperty);
        // The debit and credit columns edit text properties, not the amounts themselves.
        BindEntryColumn(TransactionDebitColumn, "DebitEntry");
        BindEntryColumn(TransactionCreditColumn, "CreditEntry");

        BindTextColumn(CategoryCodeColumn, "Code");
        BindTextColumn(CategoryNameColumn, "Name", wide: true);
        // The category type column edits through the CategoryTypeChoices list in the same way.
        BindChoiceColumn(CategoryTypeColumn, "Type", nameof(CategoryTypeChoices), Selector.SelectedItemProperty);

        BindTextColumn(AssetNameColumn, "Name", wide: true);
        BindChoiceColumn(AssetCategoryColumn, "Category", nameof(CategoryChoices), Selector.SelectedItemProperty);
        BindTextColumn(AssetPurchaseDateColumn, "PurchaseDate", "d");
        // Cost is editable, so it uses "0.00" and stays right-aligned.
        BindTextColumn(AssetCostColumn, "Cost", "0.00");
        // No format is given, so the useful life is left-aligned even though it is a number.
        BindTextColumn(AssetLifeColumn, "UsefulLifeYears");
        // Depreciation and book value are computed, so they bind one way and cannot be edited.
        BindTextColumn(AssetDepreciationColumn, "AnnualDepreciation", "C", isReadOnly: true);
        BindTextColumn(AssetBookValueColumn, "BookValue", "C", isReadOnly: true);

        // A reconciliation only ticks rows off; the rows themselves are edited on their own pages.
        ReconcileClearedColumn.Binding = new Binding("Reconciled");
        // The header is centred over the check boxes.
        ReconcileClearedColumn.HeaderStyle = CreateGridHeaderStyle(HorizontalAlignment.Center);
        // Only the cleared column stays editable in the reconciliation grid.
        BindTextColumn(ReconcileDateColumn, "Date", "d", isReadOnly: true);
        BindTextColumn(ReconcileDescriptionColumn, "Description", isReadOnly: true, wide: true);
        BindTextColumn(ReconcileAmountColumn, "Amount", "C", isReadOnly: true);
        // The history grid is read-only as a whole, so these columns need no isReadOnly even
        // though the values are saved results.
        BindTextColumn(ReconcileHistoryDateColumn, "StatementDate", "d");
        BindTextColumn(ReconcileHistoryAccountColumn, "Account", wide: true);
        BindTextColumn(ReconcileHistoryClearedColumn, "ClearedTotal", "C");
        BindTextColumn(ReconcileHistoryFeesColumn, "BankFees", "C");
        BindTextColumn(ReconcileHistoryInterestColumn, "InterestEarned", "C");
        BindTextColumn(ReconcileHistoryDifferenceColumn, "Difference", "C");

        // The column given the description name shows the bill's Notes property.
        BindTextColumn(PayableVendorColumn, "Vendor");
        BindTextColumn(PayableDescriptionColumn, "Notes", wide: true);
        BindTextColumn(PayableCategoryColumn, "Category");
        BindTextColumn(PayableDueDateColumn, "DueDate", "d");
        // The bill amount is editable, hence "0.00" rather than currency.
        BindTextColumn(PayableAmountColumn, "Amount", "0.00");
        // The Paid column binds to the bill's Paid property and centres its header like the
        // reconciliation check box.
        PayablePaidColumn.Binding = new Binding("Paid");
        PayablePaidColumn.HeaderStyle = CreateGridHeaderStyle(HorizontalAlignment.Center);
        // Ticking Paid mirrors the bill into the ledger, so the ledger views are rebound once the
        // row is committed, as for the grids that InitializeComponent wires.
        AccountsPayableGrid.RowEditEnding += GridRowEditEnding;

        // Invoice number and due date are plain editable text.
        BindTextColumn(InvoiceNumberColumn, "Number");
        // The customer box is editable and binds Text, so a name not in CustomerChoices can be
        // typed and is stored as typed.
        BindChoiceColumn(InvoiceCustomerColumn, "Customer", nameof(CustomerChoices), ComboBox.TextProperty, isEditable: true);
        BindChoiceColumn(InvoiceCategoryColumn, "Category", nameof(CategoryChoices), Selector.SelectedItemProperty);
        BindTextColumn(InvoiceDueColumn, "DueDate", "d");
        // The status shows its label while not being edited, in the window's language.
        BindChoiceColumn(InvoiceStatusColumn, "Status", nameof(InvoiceStatusChoices), Selector.SelectedValueProperty, new LocalizedKeyConverter(_localization));
        // Subtotal, tax and total are computed from the invoice, so they bind one way.
        BindTextColumn(InvoiceSubtotalColumn, "Subtotal", "C", isReadOnly: true);
        BindTextColumn(InvoiceTaxColumn, "TaxAmount", "C", isReadOnly: true);
        BindTextColumn(InvoiceTotalColumn, "Total", "C", isReadOnly: true);

        // The four attachment grids share one column layout, so each tuple lists the file, added
        // and path columns of one grid.
        foreach (var (file, added, path) in new[]
                 {
                     (TransactionAttachmentFileColumn, TransactionAttachmentAddedColumn, TransactionAttachmentPathColumn),
                     (FixedAssetAttachmentFileColumn, FixedAssetAttachmentAddedColumn, FixedAssetAttachmentPathColumn),
                     (PayableAttachmentFileColumn, PayableAttachmentAddedColumn, PayableAttachmentPathColumn),
                     (InvoiceAttachmentFileColumn, InvoiceAttachmentAddedColumn, InvoiceAttachmentPathColumn)
                 })
        {
            // The path column takes the leftover width, since paths are the longest values.
            BindTextColumn(file, "FileName");
            BindTextColumn(added, "AddedOn", "d");
            BindTextColumn(path, "FilePath", wide: true);
        }
    }

    /// <summary>
    /// Money is right-aligned, header and cells alike. A read-only column binds one way, since
    /// several of them show computed properties without a setter.
    /// </summary>
    private static void BindTextColumn(DataGridTextColumn column, string path, string? format = null, bool isReadOnly = false, bool wide = false)
    {
        // Only money formats align right. For example, "C" gives right alignment, while "d" or no
        // format gives left.
        var alignment = format is "C" or "0.00" ? TextAlignment.Right : TextAlignment.Left;
        // The default mode lets the editing TextBox write back on editable columns; OneWay keeps
        // get-only properties from being written.
        column.Binding = new Binding(path) { StringFormat = format, Mode = isReadOnly ? BindingMode.OneWay : BindingMode.Default };
        column.IsReadOnly = isReadOnly;
        // ElementStyle styles the TextBlock shown when the cell is not being edited.
        column.ElementStyle = CreateCenteredGridTextStyle(alignment);
        // The header follows the cell alignment, so money headers sit over right-aligned figures.
        column.HeaderStyle = CreateGridHeaderStyle(alignment == TextAlignment.Right ? HorizontalAlignment.Right : HorizontalAlignment.Left);
        if (wide)
        {
            // Star width shares the leftover width among wide columns; two wide columns in one
            // grid each get half.
            column.Width = new DataGridLength(1, DataGridLengthUnitType.Star);
        }
    }

    /// <summary>
    /// Shows the value as text and edits it through a ComboBox over one of the window's choice
    /// lists. The ComboBox exists only while the cell is edited, so refilling a list can never
    /// clear a row's value through a displayed selection.
    /// </summary>
    private static void BindChoiceColumn(DataGridTemplateColumn column, string path, string choices, DependencyProperty selection, IValueConverter? display = null, bool isEditable = false)
    {
        // The display template shows the raw value, or the converter's text when one is given.
        var text = new FrameworkElementFactory(typeof(TextBlock));
        text.SetBinding(TextBlock.TextProperty, new Binding(path) { Converter = display });
        text.SetValue(StyleProperty, CreateCenteredGridTextStyle());
        column.CellTemplate = new DataTemplate { VisualTree = text };

        var comboBox = new FrameworkElementFactory(typeof(ComboBox));
        // Inside a cell the DataContext is the row item, so the list is found on the nearest
        // Window ancestor, whose DataContext BuildLayout set to the window itself.
        comboBox.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("DataContext." + choices)
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(Window), 1)
        });
        // For SelectedValue, the list items have a Label and a Value: the ComboBox shows the label
        // and writes the value back to the row. In the other modes the items are the values
        // themselves.
        if (selection == Selector.SelectedValueProperty)
        {
            comboBox.SetValue(ItemsControl.DisplayMemberPathProperty, nameof(Choice<object>.Label));
            comboBox.SetValue(Selector.SelectedValuePathProperty, nameof(Choice<object>.Value));
        }
        // Only the customer column makes the ComboBox editable.
        comboBox.SetValue(ComboBox.IsEditableProperty, isEditable);
        // The chosen selection property, SelectedItem, SelectedValue or Text, is what ties the
        // edit back to the row's property.
        comboBox.SetBinding(selection, new Binding(path) { Mode = BindingMode.TwoWay });
        column.CellEditingTemplate = new DataTemplate { VisualTree = comboBox };
        // Choice headers always align left, since the values are names.
        column.HeaderStyle = CreateGridHeaderStyle(HorizontalAlignment.Left);
    }

    /// <summary>
    /// Debit and credit are typed as text: the row parses it, so an unreadable entry leaves the
    /// amount as it was.
    /// </summary>
    private static void BindEntryColumn(DataGridTemplateColumn column, string path)
    {
        // The row's entry text is shown as is, with no format, since the row supplies the text.
        var text = new FrameworkElementFactory(typeof(TextBlock));
        text.SetBinding(TextBlock.TextProperty, new Binding(path));
        text.SetValue(StyleProperty, CreateCenteredGridTextStyle(TextAlignment.Right));
        column.CellTemplate = new DataTemplate { VisualTree = text };

        // The editing TextBox passes the raw text to the row property.
        var box = new FrameworkElementFactory(typeof(TextBox));
        box.SetBinding(TextBox.TextProperty, new Binding(path) { Mode = BindingMode.TwoWay });
        box.SetValue(TextBox.TextAlignmentProperty, TextAlignment.Right);
        column.CellEditingTemplate = new DataTemplate { VisualTree = box };
        // The header is right-aligned to match the amounts.
        column.HeaderStyle = CreateGridHeaderStyle(HorizontalAlignment.Right);
    }

    /// <summary>
    /// Wraps the children in one stack, adds that stack to the view and returns it so the caller
    /// can size it. Calling it twice on one view would add a second stack below the first.
    /// </summary>
    private static StackPanel FillView(Panel view, params UIElement[] children)
    {
        var stack = LayoutStack(children);
        view.Children.Add(stack);
        return stack;
    }

    /// <summary>
    /// Text in a stack wraps to the page width.
    /// </summary>
    private static StackPanel LayoutStack(params UIElement[] children)
    {
        // A UIElement can have only one parent, so passing a control that is already placed makes
        // Children.Add throw.
        var stack = new StackPanel();
        foreach (var child in children)
        {
            // Only direct TextBlock children wrap; a TextBlock inside a row keeps its single line.
            if (child is TextBlock text)
            {
                text.TextWrapping = TextWrapping.Wrap;
            }
            // Children keep the order they are passed in.
            stack.Children.Add(child);
        }
        return stack;
    }

    /// <summary>
    /// Labels, selectors and buttons that belong together sit side by side and wrap when the page
    /// is narrow; empty boxes and the label-over-box pairs get a width to be typed in.
    /// </summary>
    private static WrapPanel LayoutRow(params FrameworkElement[] children)
    {
        // The row adds 4 above and 8 below, separating it from the surrounding stack items.
        var row = new WrapPanel { Margin = new Thickness(0, 4, 0, 8) };
        foreach (var child in children)
        {
            // This overwrites any margin the child already had; the 8 on the right spaces the
            // items apart, and the 4 below spaces wrapped lines.
            child.Margin = new Thickness(0, 0, 8, 4);
            child.VerticalAlignment = VerticalAlignment.Center;
            // Panel covers the label-over-box stacks, so each pair gets the same minimum width as
            // a lone box.
            if (child is ComboBox or TextBox or DatePicker or Panel)
            {
                // Without a minimum width, an empty TextBox or ComboBox would shrink to a sliver.
                child.MinWidth = 140;
            }
            if (child is Button button)
            {
                // Row buttons get less vertical padding than the sidebar's 8,5.
                button.Padding = new Thickness(8, 3, 8, 3);
            }
            row.Children.Add(child);
        }
        return row;
    }

    /// <summary>
    /// Returns the same TextBlock, so it can be styled inline in a children list. As a TextBlock it
    /// also wraps when placed in a stack.
    /// </summary>
    private static TextBlock LayoutHeading(TextBlock heading)
    {
        heading.FontSize = 16;
        heading.FontWeight = FontWeights.SemiBold;
        heading.Margin = new Thickness(0, 12, 0, 4);
        return heading;
    }

    /// <summary>
    /// Shows a value through the localization key of the same name, as the enum names of the
    /// invoice statuses are.
    /// </summary>
    private sealed class LocalizedKeyConverter(LocalizationService localization) : IValueConverter
    {
        /// <summary>
        /// The value's ToString text is used as the key, so a status whose name is X is shown as
        /// the string stored under key X. A null value is looked up with an empty key.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            localization.T(value?.ToString() ?? "");

        /// <summary>
        /// Binding.DoNothing tells the binding to skip the transfer, so the display text is never
        /// written back to the row.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
            Binding.DoNothing;
    }
}
