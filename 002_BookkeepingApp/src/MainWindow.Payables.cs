using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using BookkeepingApp.Models;

namespace BookkeepingApp;

public partial class MainWindow
{
    /// <summary>
    /// Returns null on Cancel or close. The rules of the form live in PayableDialogContext, whose
    /// handlers drive the controls built here and whose Save is the OK button.
    /// </summary>
    private PayableDraft? ShowPayableEditor(PayableDraft initial, bool allowRecurrence)
    {
        var context = new PayableDialogContext
        {
            owner = this,
            allowRecurrence = allowRecurrence,
            billDateBox = new DatePicker { SelectedDate = initial.BillDate, MinWidth = 180 },
            dueDateBox = new DatePicker { SelectedDate = initial.DueDate, MinWidth = 180 },
            vendorBox = new TextBox { Text = initial.Vendor, MinWidth = 420 },
            descriptionBox = new TextBox { Text = initial.Description, MinWidth = 420 },
            // Editable so a category that is not listed yet can be typed; the edit path adds it to
            // the company's categories.
            categoryBox = new ComboBox { ItemsSource = CategoryChoices, IsEditable = true, Text = initial.Category, MinWidth = 420 },
            amountBox = new TextBox { Text = Math.Abs(initial.Amount).ToString("0.00", CultureInfo.CurrentCulture), MinWidth = 180, TextAlignment = TextAlignment.Right },
            statusBox = new ComboBox
            {
                MinWidth = 180,
                ItemsSource = new[] { new Choice<bool>(false, _localization.T("Open")), new Choice<bool>(true, _localization.T("Paid")) },
                DisplayMemberPath = nameof(Choice<bool>.Label),
                SelectedValuePath = nameof(Choice<bool>.Value),
                SelectedValue = initial.Paid
            },
            paidDateBox = new DatePicker { SelectedDate = initial.PaidDate, MinWidth = 180 },
            intervalBox = new ComboBox
            {
                MinWidth = 220,
                ItemsSource = RecurrenceIntervalChoices(),
                DisplayMemberPath = nameof(Choice<RecurrenceInterval>.Label),
                SelectedValuePath = nameof(Choice<RecurrenceInterval>.Value),
                SelectedValue = initial.Interval
            },
            recurrenceEndDateBox = new DatePicker { SelectedDate = initial.RecurrenceEndDate, MinWidth = 180 }
        };

        var okButton = new Button { Content = _localization.T("Save") };
        var content = new StackPanel { Margin = new Thickness(18) };
        content.Children.Add(new TextBlock { Text = _localization.T(allowRecurrence ? "AddPayable" : "EditPayable"), FontSize = 18, FontWeight = FontWeights.SemiBold, Margin = new Thickness(0, 0, 0, 6) });
        AddLabeledControl(content, _localization.T("Vendor"), context.vendorBox);
        AddLabeledControl(content, _localization.T("Description"), context.descriptionBox);
        AddLabeledControl(content, _localization.T("Category"), context.categoryBox);
        AddLabeledControl(content, _localization.T("Amount"), context.amountBox);
        AddLabeledControl(content, _localization.T("BillDate"), context.billDateBox);
        AddLabeledControl(content, _localization.T("DueDate"), context.dueDateBox);
        AddLabeledControl(content, _localization.T("Status"), context.statusBox);
        AddLabeledControl(content, _localization.T("PaidDate"), context.paidDateBox);
        // Editing changes one bill, never a series, so the recurrence controls are left out; with
        // allowRecurrence off the context saves a one-time bill whatever they hold.
        if (allowRecurrence)
        {
            AddLabeledControl(content, _localization.T("RecurrenceInterval"), context.intervalBox);
            AddLabeledControl(content, _localization.T("EndDate"), context.recurrenceEndDateBox);
        }
        context.dialog = CreateDialog(_localization.T(allowRecurrence ? "AddPayable" : "EditPayable"), content, okButton);

        context.intervalBox.SelectionChanged += context.IntervalChanged;
        context.billDateBox.SelectedDateChanged += context.BillDateChanged;
        context.statusBox.SelectionChanged += context.StatusChanged;
        okButton.Click += context.Save;
        // The initial values were set before the handlers were attached, so the dependent boxes
        // are brought into line once here.
        context.UpdateRecurrenceEndState();
        context.UpdatePaidDateState();
        return context.dialog.ShowDialog() == true ? context.result : null;
    }

    private void AddPayableToActiveCompany(AccountsPayableEntry payable)
    {
        if (!ActiveCompany.AccountsPayableEntries.Contains(payable))
            ActiveCompany.AccountsPayableEntries.Add(payable);
    }

    /// <summary>
    /// Prefers the tracked selection while it still belongs to the active company. Otherwise it
    /// falls back to the grid's current item.
    /// </summary>
    private AccountsPayableEntry? SelectedPayable() =>
        _selectedPayable != null && ActiveCompany.AccountsPayableEntries.Contains(_selectedPayable)
            ? _selectedPayable
            : AccountsPayableGrid.SelectedItem as AccountsPayableEntry;

    private async void RemoveAccountsPayableClicked(object sender, RoutedEventArgs e)
    {
        var payable = SelectedPayable();
        if (payable is null)
        {
            MessageBox.Show(_localization.T("SelectPayableFirst"));
            return;
        }

        if (!ConfirmRemove(_localization.T("ConfirmRemovePayable")))
            return;
        ActiveCompany.AccountsPayableEntries.Remove(payable);
        // The bill is gone from the company first, so its own files no longer count as in use.
        foreach (var attachment in payable.Attachments)
            DeleteManagedAttachmentIfUnused(attachment);
        // Its SyncAccountsPayableTransactions drops the payment mirrored from a paid bill, whose
        // PayableId is no longer among the bills.
        await RefreshTotalsAndSaveAsync(true, true);
    }
}
