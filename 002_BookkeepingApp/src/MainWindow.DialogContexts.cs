/*
 * Holds the state and event handlers behind the transaction and payable dialogs, along with the
 * company-settings save and two enums. A context object holds its dialog's controls. Its
 * selection-changed handlers keep the end-date and paid-date boxes consistent with the chosen
 * interval and status. Its Save handler checks input in a fixed order and stops at the first
 * failure with a localized message. When every check passes, it stores a draft in result and
 * closes the dialog. SaveCompanySettings copies the settings form into the active company profile,
 * pushes the tax rate to invoices, resyncs invoice transactions, refreshes the UI and then
 * persists the workspace.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using BookkeepingApp.Models;

namespace BookkeepingApp;

public partial class MainWindow : Window
{
    private sealed partial record UsbRecoveryKey
    {
    }

    public sealed record Choice<T>(T Value, string Label);

    /// <summary>
    /// Every control field, plus owner and dialog, must be assigned before any handler runs,
    /// because the handlers use them without null checks; result stays null until Save succeeds.
    /// </summary>
    private sealed class TransactionDialogContext
    {
        /// <summary>
        /// When false, the interval box is ignored and everything is treated as OneTime, both here
        /// and in Save.
        /// </summary>
        public bool allowRecurrence;
        public ComboBox intervalBox;
        public DatePicker endDateBox;
        public DatePicker dateBox;
        public MainWindow owner;
        public TextBox amountBox;
        public ComboBox categoryBox;
        public ComboBox amountTypeBox;
        public TransactionDraft result;
        public TextBox descriptionBox;
        public CheckBox reconciledBox;
        public Window dialog;

        /// <summary>
        /// The end date is editable only for a real recurrence; otherwise it is forced back to the
        /// start date. For example, switching Weekly to OneTime disables the box and copies the
        /// start date into it.
        /// </summary>
        internal void UpdateEndDateState()
        {
            bool isRecurring = allowRecurrence
                && intervalBox.SelectedValue is RecurrenceInterval interval
                && interval != RecurrenceInterval.OneTime;
            endDateBox.IsEnabled = isRecurring;
            if (!isRecurring)
            {
                endDateBox.SelectedDate = dateBox.SelectedDate;
            }
        }

        internal void IntervalChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateEndDateState();
        }

        /// <summary>
        /// While the end date is disabled it follows the start date; once enabled, the user's
        /// chosen end date is left untouched.
        /// </summary>
        internal void DateChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!endDateBox.IsEnabled)
            {
                endDateBox.SelectedDate = dateBox.SelectedDate;
            }
        }

        /// <summary>
        /// The checks run in order (date range, amount, category, occurrence count), so only the
        /// first failing one is reported.
        /// </summary>
        internal void Save(object sender, RoutedEventArgs e)
        {
            // A missing start date falls back to today, and a missing end date falls back to the
            // start date.
            DateTime date = dateBox.SelectedDate ?? DateTime.Today;
            DateTime endDate = endDateBox.SelectedDate ?? date;
            RecurrenceInterval interval = allowRecurrence && intervalBox.SelectedValue is RecurrenceInterval selected
                ? selected
                : RecurrenceInterval.OneTime;
            // A one-time entry discards whatever the end-date box holds, so its range is a single
            // day.
            if (interval == RecurrenceInterval.OneTime)
            {
                endDate = date;
            }

            if (endDate < date)
            {
                MessageBox.Show(owner._localization.T("TransactionDateRangeInvalid"));
                return;
            }

            // A zero amount is rejected just like unparsable text.
            if (!TryParseMoney(amountBox.Text, out decimal amount) || amount == 0m)
            {
                MessageBox.Show(owner._localization.T("TransactionAmountRequired"));
                return;
            }

            string category = categoryBox.SelectedItem?.ToString() ?? categoryBox.Text;
            if (string.IsNullOrWhiteSpace(category))
            {
                MessageBox.Show(owner._localization.T("TransactionCategoryRequired"));
                return;
            }

            // Take(1001) pulls at most 1001 dates, which is enough to tell whether the limit of
            // 1000 is exceeded.
            if (RecurrenceDates(date, endDate, interval).Take(1001).Count() > 1000)
            {
                MessageBox.Show(owner._localization.T("TransactionTooManyOccurrences"));
                return;
            }

            // The sign comes from the type box, not from the typed text: "-50" with a non-Debit
            // type gives +50, and "50" with Debit gives -50. Any selection other than a
            // case-insensitive "Debit", including none, stays positive.
            decimal signedAmount = Math.Abs(amount);
            if (string.Equals(amountTypeBox.SelectedValue?.ToString(), "Debit", StringComparison.OrdinalIgnoreCase))
            {
                signedAmount = -signedAmount;
            }

            // A blank description becomes the localized NoDescription text; description and
            // category are trimmed.
            result = new TransactionDraft(
                date,
                endDate,
                string.IsNullOrWhiteSpace(descriptionBox.Text) ? owner._localization.T("NoDescription") : descriptionBox.Text.Trim(),
                category.Trim(),
                signedAmount,
                reconciledBox.IsChecked.GetValueOrDefault(),
                interval);
            // In WPF, setting DialogResult on a modal window closes it and makes ShowDialog return
            // true.
            dialog.DialogResult = true;
        }
    }

    /// <summary>
    /// Follows the same pattern as the transaction context, but adds a due date and a paid status,
    /// and always stores a non-negative amount.
    /// </summary>
    private sealed class PayableDialogContext
    {
        public bool allowRecurrence;
        public ComboBox intervalBox;
        public DatePicker recurrenceEndDateBox;
        public DatePicker billDateBox;
        public ComboBox statusBox;
        public DatePicker paidDateBox;
        public DatePicker dueDateBox;
        public MainWindow owner;
        public TextBox amountBox;
        public TextBox vendorBox;
        public ComboBox categoryBox;
        public PayableDraft result;
        public TextBox descriptionBox;
        public Window dialog;

        internal void UpdateRecurrenceEndState()
        {
            bool isRecurring = allowRecurrence
                && intervalBox.SelectedValue is RecurrenceInterval interval
                && interval != RecurrenceInterval.OneTime;
            recurrenceEndDateBox.IsEnabled = isRecurring;
            if (!isRecurring)
            {
                recurrenceEndDateBox.SelectedDate = billDateBox.SelectedDate;
            }
        }

        /// <summary>
        /// Only a selected value that is the boolean true counts as paid. The paid date is
        /// prefilled, from the due date or else the bill date, only when it is empty, so a date the
        /// user picked survives toggling the status.
        /// </summary>
        internal void UpdatePaidDateState()
        {
            bool isPaid = statusBox.SelectedValue is bool paid && paid;
            paidDateBox.IsEnabled = isPaid;
            if (isPaid && !paidDateBox.SelectedDate.HasValue)
            {
                paidDateBox.SelectedDate = dueDateBox.SelectedDate ?? billDateBox.SelectedDate;
            }
        }

        internal void IntervalChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateRecurrenceEndState();
        }

        internal void BillDateChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!recurrenceEndDateBox.IsEnabled)
            {
                recurrenceEndDateBox.SelectedDate = billDateBox.SelectedDate;
            }
        }

        internal void StatusChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdatePaidDateState();
        }

        /// <summary>
        /// Validates in this order: due date, recurrence range, amount, vendor, category,
        /// occurrence count.
        /// </summary>
        internal void Save(object sender, RoutedEventArgs e)
        {
            DateTime billDate = billDateBox.SelectedDate ?? DateTime.Today;
            DateTime dueDate = dueDateBox.SelectedDate ?? billDate;
            RecurrenceInterval interval = allowRecurrence && intervalBox.SelectedValue is RecurrenceInterval selected
                ? selected
                : RecurrenceInterval.OneTime;
            DateTime recurrenceEndDate = recurrenceEndDateBox.SelectedDate ?? billDate;
            if (interval == RecurrenceInterval.OneTime)
            {
                recurrenceEndDate = billDate;
            }

            // A due date equal to the bill date passes; a bill dated the 10th and due on the 5th
            // is rejected.
            if (dueDate < billDate)
            {
                MessageBox.Show(owner._localization.T("PayableDueDateInvalid"));
                return;
            }

            if (recurrenceEndDate < billDate)
            {
                MessageBox.Show(owner._localization.T("PayableDateRangeInvalid"));
                return;
            }

            if (!TryParseMoney(amountBox.Text, out decimal amount) || amount == 0m)
            {
                MessageBox.Show(owner._localization.T("PayableAmountRequired"));
                return;
            }

            if (string.IsNullOrWhiteSpace(vendorBox.Text))
            {
                MessageBox.Show(owner._localization.T("PayableVendorRequired"));
                return;
            }

            string category = categoryBox.SelectedItem?.ToString() ?? categoryBox.Text;
            if (string.IsNullOrWhiteSpace(category))
            {
                MessageBox.Show(owner._localization.T("PayableCategoryRequired"));
                return;
            }

            if (RecurrenceDates(billDate, recurrenceEndDate, interval).Take(1001).Count() > 1000)
            {
                MessageBox.Show(owner._localization.T("PayableTooManyOccurrences"));
                return;
            }

            bool isPaid = statusBox.SelectedValue is bool paid && paid;
            // An unpaid payable gets no paid date even if the box holds one; a paid one with an
            // empty box uses the due date.
            DateTime? paidDate = isPaid ? paidDateBox.SelectedDate ?? dueDate : null;

            // Math.Abs means a typed "-80" is stored as 80.
            result = new PayableDraft(
                billDate,
                dueDate,
                recurrenceEndDate,
                vendorBox.Text.Trim(),
                string.IsNullOrWhiteSpace(descriptionBox.Text) ? owner._localization.T("NoDescription") : descriptionBox.Text.Trim(),
                category.Trim(),
                Math.Abs(amount),
                isPaid,
                paidDate,
                interval);
            dialog.DialogResult = true;
        }
    }

    /// <summary>
    /// Runs its steps in order: the profile is updated first, so the later invoice tax and
    /// transaction sync see the new values, and the workspace is saved last.
    /// </summary>
    private async void SaveCompanySettings()
    {
        // A blank name box keeps the existing business name rather than clearing it.
        ActiveCompany.Profile.BusinessName = !string.IsNullOrWhiteSpace(BusinessNameBox.Text)
            ? BusinessNameBox.Text.Trim()
            : ActiveCompany.Profile.BusinessName;
        ActiveCompany.Profile.Address = BusinessAddressBox.Text.Trim();
        ActiveCompany.Profile.TaxId = BusinessTaxIdBox.Text.Trim();
        ActiveCompany.Profile.Phone = BusinessPhoneBox.Text.Trim();
        ActiveCompany.Profile.Email = BusinessEmailBox.Text.Trim();
        ActiveCompany.Profile.Website = BusinessWebsiteBox.Text.Trim();
        // Falls back to "USD" when no ComboBoxItem is selected.
        ActiveCompany.Profile.Currency = (CurrencySelector.SelectedItem as ComboBoxItem)?.Content?.ToString() ?? "USD";
        ActiveCompany.Profile.Language = SelectedCompanyLanguage();
        // If the selector's value is not a TaxSystem, the current tax system is kept.
        if (TaxSystemSelector.SelectedValue is TaxSystem taxSystem)
        {
            ActiveCompany.Profile.TaxSystem = taxSystem;
        }
        // The current rate is passed to ParsePercent as its fallback argument.
        ActiveCompany.Profile.DefaultTaxRate = ParsePercent(TaxRateBox.Text, ActiveCompany.Profile.DefaultTaxRate);
        ApplyCompanyTaxRateToInvoices();
        SyncInvoiceTransactions();
        RefreshActiveCompanyUi();
        await SaveWorkspaceAsync();
    }

    /// <summary>
    /// OneTime is the only value Save treats as non-recurring.
    /// </summary>
    private enum RecurrenceInterval
    {
        OneTime = 0,
        Weekly = 1,
        Monthly = 2,
        Yearly = 3,
    }

    private enum ReportPeriod
    {
        Year = 0,
        Month = 1,
        Range = 2,
    }
}
