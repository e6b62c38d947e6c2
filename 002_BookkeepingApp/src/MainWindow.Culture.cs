using System.Globalization;
using System.Windows.Controls;
using System.Windows.Markup;
using BookkeepingApp.Models;

namespace BookkeepingApp;

public partial class MainWindow
{
    /// <summary>
    /// Spanish books read as Mexican Spanish and English books as US English, with the symbol of
    /// the company's own currency. Code formats through the thread culture, bindings through the
    /// window's Language.
    /// </summary>
    private void ApplyCulture()
    {
        var culture = (CultureInfo)CultureInfo.GetCultureInfo(ActiveCompany.Profile.Language == "es" ? "es-MX" : "en-US").Clone();
        culture.NumberFormat.CurrencySymbol = new RegionInfo(ActiveCompany.Profile.Currency == "MXN" ? "MX" : "US").CurrencySymbol;
        // The culture set on the thread belongs to the async context, so it is undone when the
        // async handler that reached here ends; the default lasts.
        CultureInfo.DefaultThreadCurrentCulture = culture;
        CultureInfo.DefaultThreadCurrentUICulture = culture;
        CultureInfo.CurrentCulture = culture;
        CultureInfo.CurrentUICulture = culture;
        Language = XmlLanguage.GetLanguage(culture.IetfLanguageTag);
    }

    /// <summary>
    /// The tax system names are enum names used as localization keys. With no system given, the
    /// selected one is kept, and the company's when none is selected yet.
    /// </summary>
    private void RefreshTaxSystemSelector(TaxSystem? selected = null)
    {
        var current = selected ?? TaxSystemSelector.SelectedValue as TaxSystem? ?? ActiveCompany.Profile.TaxSystem;
        // Refilling the list raises TaxSystemSelectorChanged, which would reset the default rate.
        var wasBinding = _isBinding;
        _isBinding = true;
        try
        {
            TaxSystemSelector.DisplayMemberPath = nameof(Choice<TaxSystem>.Label);
            TaxSystemSelector.SelectedValuePath = nameof(Choice<TaxSystem>.Value);
            TaxSystemSelector.ItemsSource = TaxSystems.Select(taxSystem => new Choice<TaxSystem>(taxSystem, _localization.T(taxSystem.ToString()))).ToList();
            TaxSystemSelector.SelectedValue = current;
        }
        finally
        {
            _isBinding = wasBinding;
        }
    }

    private void RefreshMonthSelectorsForCulture()
    {
        foreach (var selector in new[] { TransactionsMonthSelector, InvoicesMonthSelector, ReportsMonthSelector, GroupedReportsMonthSelector, InvoiceReportsMonthSelector, AccountsPayableReportsMonthSelector })
        {
            PopulateMonthSelector(selector, includeAllMonths: true);
        }
    }

    private void RefreshDatePickersForCulture()
    {
        foreach (var picker in new[] { StatementDatePicker, ReportStartDatePicker, ReportEndDatePicker })
        {
            // A picker writes its text only when its date changes, so the date is set again to
            // rewrite it in the new date format.
            var selectedDate = picker.SelectedDate;
            picker.SelectedDate = null;
            picker.SelectedDate = selectedDate;
        }
    }

    private string SelectedCompanyLanguage() =>
        (LanguageSelector.SelectedItem as ComboBoxItem)?.Tag as string ?? "en";
}
