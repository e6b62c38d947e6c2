/*
 * Pushes the currently selected language onto the main window: it applies the culture first, then
 * assigns localized strings to labels, buttons, menu items, combo box items and grid column
 * headers, section by section in roughly the order the screens appear. Each text comes from
 * `_localization.T` with a string key, and many button contents are built by `IconLabel` from an
 * icon token plus a key. Helpers that rebuild culture- or language-dependent state are called
 * along the way and at the end: report options, security controls, month and date selectors, tax
 * labels, summaries and filter lists. The page header is restored from the stored title and
 * subtitle keys, so the visible page stays in place across a language switch.
 */
#pragma warning disable CS8600,CS8601,CS8602,CS8603,CS8604,CS8618,CS8619,CS8622,CS8625,CS8629
#nullable disable
using System;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using BookkeepingApp.Services;
using BookkeepingApp.Models;
using System.Windows.Threading;

namespace BookkeepingApp;

public partial class MainWindow
{
    /// <summary>
    /// Rebuilds the window's text for the active language. It works by overwriting each control's
    /// property in place, so it can be called again after every language change. Any control not
    /// assigned here keeps the text it had before.
    /// </summary>
    private void ApplyLanguage()
    {
        // Runs before any text is assigned, so later steps that read the current culture see
        // whatever it sets. These include the version string formatted with
        // `CultureInfo.CurrentCulture` and the month and date picker refreshes further down.
        ApplyCulture();
        // The window title and the brand text are literal strings rather than lookup keys, so they
        // read the same in every language.
        Title = "Easy Bookkeeper";
        BrandText.Text = "Easy Bookkeeper";
        // `_localization.T` maps a key to the text shown. Keys are shared between controls, so
        // editing a translation such as "Category" or "Print" changes every control that uses that
        // key.
        CompanySelectorLabel.Text = _localization.T("Company");
        AdSectionTitle.Text = _localization.T("PartnerOffers");
        PreviousAdButton.ToolTip = _localization.T("PreviousAd");
        NextAdButton.ToolTip = _localization.T("NextAd");
        AdDisclosureText.Text = _localization.T("AdDisclosure");
        // `IconLabel` takes an icon token first and a localization key second. Tokens here are
        // either a short symbol ("+", "-", "*") or a word naming an icon ("edit", "print",
        // "scanner", "folder", "external").
        AddCompanyButton.Content = IconLabel("+", "AddCompany");
        RemoveCompanyButton.Content = IconLabel("-", "RemoveCompany");
        // The navigation buttons get their labels from the same keys that `_currentTitleKey` can
        // hold. The Transactions button and the Transactions page title (51) both use
        // "Transactions", for example.
        DashboardButton.Content = IconLabel("dashboard", "Dashboard");
        TransactionsButton.Content = IconLabel("transactions", "Transactions");
        AccountsPayableButton.Content = IconLabel("payables", "AccountsPayableEntries");
        InvoicesButton.Content = IconLabel("invoice", "Invoices");
        ReportsButton.Content = IconLabel("report", "Reports");
        SettingsButton.Content = IconLabel("settings", "Settings");
        HelpButton.Content = IconLabel("help", "PoliciesAndHelp");
        // The help menu items get plain translated headers with no icon, unlike the navigation
        // buttons above.
        AboutMenuItem.Header = _localization.T("About");
        HelpCenterMenuItem.Header = _localization.T("HelpCenter");
        PoliciesMenuItem.Header = _localization.T("Policies");
        TermsMenuItem.Header = _localization.T("TermsOfUse");
        PrivacyMenuItem.Header = _localization.T("PrivacyPolicy");
        AdPolicyMenuItem.Header = _localization.T("AdDisclosurePolicy");
        LanguageLabel.Text = _localization.T("Language");
        // Headings for the dashboard metric cards. Only the captions are set here; the values
        // beside them are filled elsewhere.
        IncomeMetricLabel.Text = _localization.T("Income");
        ExpenseMetricLabel.Text = _localization.T("Expenses");
        ProfitMetricLabel.Text = _localization.T("Profit");
        InvoicesMetricLabel.Text = _localization.T("UnpaidInvoices");
        BookkeepingCenterTitle.Text = _localization.T("BookkeepingCenter");
        BookkeepingCenterDescription.Text = _localization.T("BookkeepingCenterDescription");
        RecentActivityTitle.Text = _localization.T("RecentActivity");
        TransactionsTitle.Text = _localization.T("Transactions");
        // The transactions and invoices pages (58, 59) each have their own year and month filter
        // labels, all sharing the "Year" and "Month" keys.
        TransactionsYearLabel.Text = _localization.T("Year");
        TransactionsMonthLabel.Text = _localization.T("Month");
        AddTransactionButton.Content = IconLabel("+", "AddTransaction");
        EditTransactionButton.Content = IconLabel("edit", "EditTransaction");
        RemoveTransactionButton.Content = IconLabel("-", "RemoveTransaction");
        InvoicesTitle.Text = _localization.T("Invoices");
        InvoicesYearLabel.Text = _localization.T("Year");
        InvoicesMonthLabel.Text = _localization.T("Month");
        NewInvoiceButton.Content = IconLabel("+", "NewInvoice");
        // This label sits with the edit, print, receipt and remove invoice buttons that follow.
        InvoiceSelectionActionsLabel.Text = _localization.T("SelectInvoice");
        EditInvoiceButton.Content = IconLabel("edit", "EditInvoice");
        PrintInvoiceButton.Content = IconLabel("print", "PrintInvoice");
        PrintReceiptButton.Content = IconLabel("receipt", "PrintReceipt");
        RemoveInvoiceButton.Content = IconLabel("-", "RemoveInvoice");
        // The reports year filter reuses the "Year" key rather than a reports-specific key.
        ReportsFilterLabel.Text = _localization.T("Year");
        AccountingBasisLabel.Text = _localization.T("Basis");
        // Cash and accrual basis are combo box items, so their `Content` is replaced directly. The
        // selected item stays selected because only its text changes.
        CashBasisItem.Content = _localization.T("CashBasis");
        AccrualBasisItem.Content = _localization.T("AccrualBasis");
        // Two report print buttons share the "Print" key. Only the date-range button (72) has its
        // own wording.
        PrintStandardReportButton.Content = IconLabel("print", "Print");
        PrintGroupedPeriodReportButton.Content = IconLabel("print", "Print");
        PrintDateRangeReportButton.Content = IconLabel("print", "PrintDateRange");
        GroupedReportPeriodLabel.Text = _localization.T("YearMonth");
        ExportFormatLabel.Text = _localization.T("ExportFormat");
        // Export format items are assigned per format. Adding a new export target means adding
        // both a control and a matching key here.
        ExportGeneralLedgerItem.Content = _localization.T("GeneralLedgerCsv");
        ExportQuickBooksItem.Content = _localization.T("QuickBooksCsv");
        ExportXeroItem.Content = _localization.T("XeroCsv");
        ExportFreshBooksItem.Content = _localization.T("FreshBooksCsv");
        StandardReportsTitle.Text = _localization.T("StandardReports");
        InvoiceReportsTitle.Text = _localization.T("InvoiceReports");
        // The print mode selector chooses between printing invoices and printing invoice reports.
        // Its two items reuse the "Invoices" and "InvoiceReports" keys that also title other
        // sections.
        InvoicePrintModeLabel.Text = _localization.T("Print");
        InvoicePrintModeInvoicesItem.Content = _localization.T("Invoices");
        InvoicePrintModeReportsItem.Content = _localization.T("InvoiceReports");
        InvoiceReportsPdfRecommendation.Text = _localization.T("PrintToPdfRecommendation");
        InvoiceReportPeriodLabel.Text = _localization.T("YearMonth");
        PrintInvoicePeriodReportButton.Content = IconLabel("print", "Print");
        // The invoice group-by choices (customer, category, status) are set here. The filter list
        // that depends on them is rebound at the end of the method by `BindInvoiceGroupFilter`.
        InvoiceGroupByLabel.Text = _localization.T("GroupBy");
        InvoiceGroupByCustomerItem.Content = _localization.T("Customer");
        InvoiceGroupByCategoryItem.Content = _localization.T("Category");
        InvoiceGroupByStatusItem.Content = _localization.T("Status");
        InvoiceGroupFilterLabel.Text = _localization.T("Filter");
        PrintGroupedInvoiceReportButton.Content = IconLabel("print", "Print");
        AccountsPayableReportsTitle.Text = _localization.T("AccountsPayableReports");
        AccountsPayableReportsHelpText.Text = _localization.T("AccountsPayableReportsHelp");
        AccountsPayableReportPeriodLabel.Text = _localization.T("YearMonth");
        PrintAccountsPayablePeriodReportButton.Content = IconLabel("print", "Print");
        AccountsPayableGroupByLabel.Text = _localization.T("GroupBy");
        // The accounts payable group-by mirrors the invoice one but groups by vendor instead of
        // customer. Its filter list is rebound near the end by `BindAccountsPayableGroupFilter`.
        AccountsPayableGroupByVendorItem.Content = _localization.T("Vendor");
        AccountsPayableGroupByCategoryItem.Content = _localization.T("Category");
        AccountsPayableGroupByStatusItem.Content = _localization.T("Status");
        AccountsPayableGroupFilterLabel.Text = _localization.T("Filter");
        PrintGroupedAccountsPayableReportButton.Content = IconLabel("print", "Print");
        // The four report sections each have their own attachments checkbox and recommendation
        // text. All four checkboxes share one key, and all four recommendation texts share
        // another.
        StandardReportAttachmentsCheckBox.Content = _localization.T("PrintWithAttachments");
        InvoiceReportAttachmentsCheckBox.Content = _localization.T("PrintWithAttachments");
        AccountsPayableReportAttachmentsCheckBox.Content = _localization.T("PrintWithAttachments");
        GroupedReportAttachmentsCheckBox.Content = _localization.T("PrintWithAttachments");
        StandardReportAttachmentsRecommendation.Text = _localization.T("PrintAttachmentsPdfRecommendation");
        InvoiceReportAttachmentsRecommendation.Text = _localization.T("PrintAttachmentsPdfRecommendation");
        AccountsPayableReportAttachmentsRecommendation.Text = _localization.T("PrintAttachmentsPdfRecommendation");
        GroupedReportAttachmentsRecommendation.Text = _localization.T("PrintAttachmentsPdfRecommendation");
        // These two calls come right after the checkbox and recommendation texts are assigned.
        // Anything they derive from those controls therefore works with the new language rather
        // than the previous one.
        UpdateReportAttachmentRecommendations();
        UpdateInvoicePrintModeControls();
        GroupedReportsTitle.Text = _localization.T("GroupedTransactionReports");
        ReportTypeLabel.Text = _localization.T("ReportType");
        ReportTransactionFilterLabel.Text = _localization.T("TransactionFilter");
        ReportDateRangeLabel.Text = _localization.T("DateRange");
        // The report type items are transactions by description and transactions by category. The
        // transaction filter that goes with them is rebound later by
        // `BindReportTransactionFilter`.
        DescriptionReportTypeItem.Content = _localization.T("TransactionsByDescription");
        CategoryReportTypeItem.Content = _localization.T("TransactionsByCategory");
        ExportDataButton.Content = IconLabel("export", "Export");
        ImportDataButton.Content = IconLabel("import", "Import");
        ChartOfCategoriesTitle.Text = _localization.T("ChartOfCategories");
        AddCategoryButton.Content = IconLabel("+", "AddCategory");
        RemoveCategoryButton.Content = IconLabel("-", "RemoveCategory");
        BankReconciliationTitle.Text = _localization.T("BankReconciliation");
        ReconcileAccountLabel.Text = _localization.T("BankAccount");
        StatementDateLabel.Text = _localization.T("StatementDate");
        BeginningBalanceLabel.Text = _localization.T("BeginningBalance");
        EndingBalanceLabel.Text = _localization.T("EndingBalance");
        BankFeesLabel.Text = _localization.T("BankFees");
        InterestEarnedLabel.Text = _localization.T("InterestEarned");
        // Reconciliation actions. "MarkVisibleCleared" and "ClearVisibleCleared" pair a check icon
        // with a minus icon, matching the add and remove convention used across the window.
        MarkVisibleClearedButton.Content = IconLabel("check", "MarkVisibleCleared");
        ClearVisibleClearedButton.Content = IconLabel("-", "ClearVisibleCleared");
        PostBankAdjustmentsButton.Content = IconLabel("+", "PostBankAdjustments");
        SaveReconciliationButton.Content = IconLabel("save", "SaveReconciliation");
        ReconciliationHistoryTitle.Text = _localization.T("ReconciliationHistory");
        TransactionAttachmentsTitle.Text = _localization.T("Attachments");
        TransactionAttachmentsHelpText.Text = _localization.T("TransactionAttachmentsHelp");
        InvoiceAttachmentsTitle.Text = _localization.T("Attachments");
        InvoiceAttachmentsHelpText.Text = _localization.T("InvoiceAttachmentsHelp");
        PayableAttachmentsTitle.Text = _localization.T("Attachments");
        // Transactions, invoices and payables get identical attachment buttons (attach, scan,
        // open, print, remove) with the same keys. Fixed assets get the same set further down
        // (167–171).
        AttachToTransactionButton.Content = IconLabel("+", "AttachFromFile");
        AttachToInvoiceButton.Content = IconLabel("+", "AttachFromFile");
        AttachToPayableButton.Content = IconLabel("+", "AttachFromFile");
        ScanToTransactionButton.Content = IconLabel("scanner", "ScanToPdf");
        ScanToInvoiceButton.Content = IconLabel("scanner", "ScanToPdf");
        ScanToPayableButton.Content = IconLabel("scanner", "ScanToPdf");
        OpenTransactionAttachmentButton.Content = IconLabel("folder", "OpenAttachment");
        OpenInvoiceAttachmentButton.Content = IconLabel("folder", "OpenAttachment");
        OpenPayableAttachmentButton.Content = IconLabel("folder", "OpenAttachment");
        PrintTransactionAttachmentButton.Content = IconLabel("print", "PrintAttachment");
        PrintInvoiceAttachmentButton.Content = IconLabel("print", "PrintAttachment");
        PrintPayableAttachmentButton.Content = IconLabel("print", "PrintAttachment");
        RemoveTransactionAttachmentButton.Content = IconLabel("-", "RemoveAttachment");
        RemoveInvoiceAttachmentButton.Content = IconLabel("-", "RemoveAttachment");
        RemovePayableAttachmentButton.Content = IconLabel("-", "RemoveAttachment");
        AccountsPayableTitle.Text = _localization.T("AccountsPayableEntries");
        AccountsPayableHelpText.Text = _localization.T("AccountsPayableHelp");
        AddAccountsPayableButton.Content = IconLabel("+", "AddPayable");
        EditAccountsPayableButton.Content = IconLabel("edit", "EditPayable");
        RemoveAccountsPayableButton.Content = IconLabel("-", "RemovePayable");
        FixedAssetsTitle.Text = _localization.T("FixedAssets");
        FixedAssetsHelpText.Text = _localization.T("FixedAssetsHelp");
        AddFixedAssetButton.Content = IconLabel("+", "AddAsset");
        RemoveFixedAssetButton.Content = IconLabel("-", "RemoveAsset");
        FixedAssetAttachmentsTitle.Text = _localization.T("Attachments");
        FixedAssetAttachmentsHelpText.Text = _localization.T("FixedAssetAttachmentsHelp");
        AttachToFixedAssetButton.Content = IconLabel("+", "AttachFromFile");
        ScanToFixedAssetButton.Content = IconLabel("scanner", "ScanToPdf");
        OpenFixedAssetAttachmentButton.Content = IconLabel("folder", "OpenAttachment");
        PrintFixedAssetAttachmentButton.Content = IconLabel("print", "PrintAttachment");
        RemoveFixedAssetAttachmentButton.Content = IconLabel("-", "RemoveAttachment");
        // These help texts are assigned after the fixed assets section, not beside their own
        // section titles (121, 124). Their position in the method does not depend on that layout.
        ChartOfCategoriesHelpText.Text = _localization.T("ChartOfCategoriesHelp");
        BankReconciliationHelpText.Text = _localization.T("BankReconciliationHelp");
        CompanySettingsTitle.Text = _localization.T("CompanySettings");
        BusinessNameLabel.Text = _localization.T("BusinessName");
        BusinessAddressLabel.Text = _localization.T("Address");
        BusinessTaxIdLabel.Text = _localization.T("TaxId");
        BusinessPhoneLabel.Text = _localization.T("Phone");
        BusinessEmailLabel.Text = _localization.T("Email");
        BusinessWebsiteLabel.Text = _localization.T("Website");
        CompanyLogoLabel.Text = _localization.T("CompanyLogo");
        UploadCompanyLogoButton.Content = IconLabel("+", "UploadLogo");
        RemoveCompanyLogoButton.Content = IconLabel("-", "RemoveLogo");
        // Runs right after the logo buttons are labelled, so the logo status text is produced in
        // the new language together with the rest of the company settings section.
        UpdateCompanyLogoStatus();
        TaxSettingsTitle.Text = _localization.T("TaxSettings");
        CurrencyLabel.Text = _localization.T("Currency");
        TaxSystemLabel.Text = _localization.T("TaxSystem");
        // Called after the tax section labels. The tax system choices are rebuilt here rather than
        // translated one item at a time like the other combo boxes.
        RefreshTaxSystemSelector();
        SaveSettingsButton.Content = IconLabel("save", "Save");
        CompanyManagementTitle.Text = _localization.T("CompanyManagement");
        LanguageSettingsTitle.Text = _localization.T("LanguageSettings");
        SecuritySettingsTitle.Text = _localization.T("SecuritySettings");
        RequirePasswordCheckBox.Content = _localization.T("RequirePassword");
        SetPasswordButton.Content = IconLabel("+", "SetPassword");
        ChangePasswordButton.Content = IconLabel("*", "ChangePassword");
        RemovePasswordButton.Content = IconLabel("-", "RemovePassword");
        RecoverySettingsLabel.Text = _localization.T("RecoveryOptions");
        // The recovery buttons use plain translated text with no icon, unlike the password buttons
        // just above.
        RecoveryQuestionsButton.Content = _localization.T("RecoveryQuestions");
        CreateUsbKeyButton.Content = _localization.T("CreateUsbKey");
        UseUsbKeyButton.Content = _localization.T("VerifyUsbKey");
        // Called after every security label is set, so any state it shows next to them is
        // consistent with the new language.
        UpdateSecurityControls();
        BackupSettingsTitle.Text = _localization.T("BackupRestore");
        BackupScopeLabel.Text = _localization.T("BackupScope");
        // Backup scope options are current company and all companies. As with the other choice
        // items, only their text changes here.
        CurrentCompanyBackupScope.Content = _localization.T("CurrentCompany");
        AllCompaniesBackupScope.Content = _localization.T("AllCompanies");
        BackupButton.Content = IconLabel("backup", "Backup");
        RestoreButton.Content = IconLabel("restore", "Restore");
        AboutIntroTitle.Text = _localization.T("AboutIntroTitle");
        AboutIntroText.Text = _localization.T("AboutIntroText");
        // The localized "AppVersion" text is used as a composite format string with
        // `AppIdentity.Version` as argument {0}. A template such as "Version {0}" yields "Version
        // " followed by the version. If a template uses an index above {0} or has unbalanced
        // braces, `string.Format` throws a `FormatException`.
        AppVersionText.Text = string.Format(CultureInfo.CurrentCulture, _localization.T("AppVersion"), AppIdentity.Version);
        AboutToolsTitle.Text = _localization.T("AboutToolsTitle");
        AboutToolsText.Text = _localization.T("AboutToolsText");
        AboutResponsibilityTitle.Text = _localization.T("AboutResponsibilityTitle");
        AboutResponsibilityText.Text = _localization.T("AboutResponsibilityText");
        AboutDisclaimerTitle.Text = _localization.T("AboutDisclaimerTitle");
        AboutDisclaimerText.Text = _localization.T("AboutDisclaimerText");
        AboutBestPracticesTitle.Text = _localization.T("AboutBestPracticesTitle");
        AboutBestPracticesText.Text = _localization.T("AboutBestPracticesText");
        // The help and policy pages are long text blocks, each a title/text key pair following the
        // "<Section>Title" and "<Section>Text" naming pattern.
        HelpOverviewTitle.Text = _localization.T("HelpOverviewTitle");
        HelpOverviewText.Text = _localization.T("HelpOverviewText");
        HelpCompaniesTitle.Text = _localization.T("HelpCompaniesTitle");
        HelpCompaniesText.Text = _localization.T("HelpCompaniesText");
        HelpTransactionsTitle.Text = _localization.T("HelpTransactionsTitle");
        HelpTransactionsText.Text = _localization.T("HelpTransactionsText");
        HelpInvoicesTitle.Text = _localization.T("HelpInvoicesTitle");
        HelpInvoicesText.Text = _localization.T("HelpInvoicesText");
        HelpBookkeepingTitle.Text = _localization.T("HelpBookkeepingTitle");
        HelpBookkeepingText.Text = _localization.T("HelpBookkeepingText");
        HelpReportsTitle.Text = _localization.T("HelpReportsTitle");
        HelpReportsText.Text = _localization.T("HelpReportsText");
        HelpBackupTitle.Text = _localization.T("HelpBackupTitle");
        HelpBackupText.Text = _localization.T("HelpBackupText");
        HelpSecurityTitle.Text = _localization.T("HelpSecurityTitle");
        HelpSecurityText.Text = _localization.T("HelpSecurityText");
        PoliciesIntroTitle.Text = _localization.T("PoliciesIntroTitle");
        PoliciesIntroText.Text = _localization.T("PoliciesIntroText");
        PoliciesTermsTitle.Text = _localization.T("PoliciesTermsTitle");
        PoliciesTermsText.Text = _localization.T("PoliciesTermsText");
        PoliciesPrivacyTitle.Text = _localization.T("PoliciesPrivacyTitle");
        PoliciesPrivacyText.Text = _localization.T("PoliciesPrivacyText");
        PoliciesAdsTitle.Text = _localization.T("PoliciesAdsTitle");
        PoliciesAdsText.Text = _localization.T("PoliciesAdsText");
        PoliciesUpdatesTitle.Text = _localization.T("PoliciesUpdatesTitle");
        PoliciesUpdatesText.Text = _localization.T("PoliciesUpdatesText");
        // The policy buttons all use the "external" icon token, and three of them reuse the keys
        // already used for the policy menu items (40–42).
        OpenTermsButton.Content = IconLabel("external", "TermsOfUse");
        OpenPrivacyButton.Content = IconLabel("external", "PrivacyPolicy");
        OpenAdDisclosureButton.Content = IconLabel("external", "AdDisclosurePolicy");
        OpenLegalCenterButton.Content = IconLabel("external", "LegalCenter");
        // These run after `ApplyCulture` and after the static labels, so month names and date
        // formats are rebuilt for the active culture.
        RefreshMonthSelectorsForCulture();
        RefreshDatePickersForCulture();
        // A chained assignment evaluates the right side once and gives the same string to both the
        // dashboard column and the transactions grid column.
        DateColumn.Header = TransactionDateColumn.Header = _localization.T("Date");
        DescriptionColumn.Header = TransactionDescriptionColumn.Header = _localization.T("Description");
        CategoryColumn.Header = TransactionCategoryColumn.Header = _localization.T("Category");
        // The dashboard grid has a single "Amount" column, while the transactions grid splits
        // amounts into separate "Debit" and "Credit" columns.
        AmountColumn.Header = _localization.T("Amount");
        TransactionDebitColumn.Header = _localization.T("Debit");
        TransactionCreditColumn.Header = _localization.T("Credit");
        InvoiceNumberColumn.Header = _localization.T("Invoice");
        InvoiceCustomerColumn.Header = _localization.T("Customer");
        InvoiceCategoryColumn.Header = _localization.T("Category");
        InvoiceDueColumn.Header = _localization.T("DueDate");
        InvoiceStatusColumn.Header = _localization.T("Status");
        InvoiceSubtotalColumn.Header = _localization.T("Subtotal");
        InvoiceTotalColumn.Header = _localization.T("Total");
        CategoryCodeColumn.Header = _localization.T("Code");
        CategoryNameColumn.Header = _localization.T("CategoryName");
        CategoryTypeColumn.Header = _localization.T("Type");
        ReconcileClearedColumn.Header = _localization.T("Cleared");
        ReconcileDateColumn.Header = _localization.T("Date");
        ReconcileDescriptionColumn.Header = _localization.T("Description");
        ReconcileAmountColumn.Header = _localization.T("Amount");
        ReconcileHistoryDateColumn.Header = _localization.T("StatementDate");
        ReconcileHistoryAccountColumn.Header = _localization.T("BankAccount");
        ReconcileHistoryClearedColumn.Header = _localization.T("Cleared");
        ReconcileHistoryFeesColumn.Header = _localization.T("BankFees");
        ReconcileHistoryInterestColumn.Header = _localization.T("InterestEarned");
        ReconcileHistoryDifferenceColumn.Header = _localization.T("Difference");
        // All four attachment grids (transactions, invoices, payables, fixed assets) share the
        // File, AddedOn and Location headers. Each header key is looked up once per line.
        TransactionAttachmentFileColumn.Header = InvoiceAttachmentFileColumn.Header = PayableAttachmentFileColumn.Header = FixedAssetAttachmentFileColumn.Header = _localization.T("File");
        TransactionAttachmentAddedColumn.Header = InvoiceAttachmentAddedColumn.Header = PayableAttachmentAddedColumn.Header = FixedAssetAttachmentAddedColumn.Header = _localization.T("AddedOn");
        TransactionAttachmentPathColumn.Header = InvoiceAttachmentPathColumn.Header = PayableAttachmentPathColumn.Header = FixedAssetAttachmentPathColumn.Header = _localization.T("Location");
        PayableVendorColumn.Header = _localization.T("Vendor");
        PayableDescriptionColumn.Header = _localization.T("Description");
        PayableCategoryColumn.Header = _localization.T("Category");
        PayableDueDateColumn.Header = _localization.T("DueDate");
        PayableAmountColumn.Header = _localization.T("Amount");
        PayablePaidColumn.Header = _localization.T("Paid");
        AssetNameColumn.Header = _localization.T("AssetName");
        AssetCategoryColumn.Header = _localization.T("Category");
        AssetPurchaseDateColumn.Header = _localization.T("PurchaseDate");
        AssetCostColumn.Header = _localization.T("Cost");
        AssetLifeColumn.Header = _localization.T("UsefulLife");
        AssetDepreciationColumn.Header = _localization.T("AnnualDepreciation");
        AssetBookValueColumn.Header = _localization.T("BookValue");
        // The recalculation and rebinding steps run after all static text is in place. Tax labels,
        // summaries and filter lists built from localized strings then pick up the new language
        // instead of keeping the old text.
        UpdateTaxLabels();
        UpdateBookkeepingSummaries();
        RefreshLocalizedChoices();
        BindReportTransactionFilter();
        BindInvoiceGroupFilter();
        BindAccountsPayableGroupFilter();
        // `_currentTitleKey` and `_currentSubtitleKey` hold keys rather than display text. This is
        // what lets the current page header be translated again here without navigating away.
        PageTitle.Text = _localization.T(_currentTitleKey);
        PageSubtitle.Text = _localization.T(_currentSubtitleKey);
        // The same title key is passed on to decide which navigation button appears active. That
        // only works if page title keys match the keys the navigation buttons are tied to.
        SetActiveNavigationButton(_currentTitleKey);
    }
}
