using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using BookkeepingApp.Models;

namespace BookkeepingApp;

public partial class MainWindow
{
    /// <summary>
    /// Edits copies of the line items and reads the other fields from the controls, so the invoice
    /// is only written on OK; Cancel or close leaves it untouched. Returns true on OK.
    /// </summary>
    private bool EditInvoiceDetails(Invoice invoice)
    {
        var lines = new ObservableCollection<InvoiceLineItem>(invoice.LineItems.Select(line =>
            new InvoiceLineItem(line.Description, line.Quantity, line.UnitPrice) { LineType = line.LineType }));
        // Holds the copied lines under the invoice's rate and tax system, so the totals shown
        // follow the same rules as the invoice itself.
        var draft = new Invoice { TaxRate = invoice.TaxRate, TaxSystem = invoice.TaxSystem };

        var customerBox = new ComboBox { ItemsSource = CustomerChoices, IsEditable = true, Text = invoice.Customer, MinWidth = 300 };
        var addressBox = new TextBox { Text = invoice.CustomerAddress, MinWidth = 300 };
        var emailBox = new TextBox { Text = invoice.CustomerEmail, MinWidth = 300 };
        var categoryBox = new ComboBox { ItemsSource = CategoryChoices, IsEditable = true, Text = invoice.Category, MinWidth = 300 };
        var issueDateBox = new DatePicker { SelectedDate = invoice.IssueDate, MinWidth = 200 };
        var dueDateBox = new DatePicker { SelectedDate = invoice.DueDate, MinWidth = 200 };
        var statusBox = new ComboBox
        {
            ItemsSource = InvoiceStatusChoices,
            DisplayMemberPath = nameof(Choice<InvoiceStatus>.Label),
            SelectedValuePath = nameof(Choice<InvoiceStatus>.Value),
            SelectedValue = invoice.Status,
            MinWidth = 200
        };
        var termsBox = new TextBox { Text = invoice.PaymentTerms, MinWidth = 200 };
        var notesBox = new TextBox { Text = invoice.Notes, AcceptsReturn = true, TextWrapping = TextWrapping.Wrap, MinHeight = 48, MinWidth = 620 };
        // The number cells parse and format in the thread's culture, as the other editors and the
        // "C" totals do, rather than in WPF's default en-US.
        var linesGrid = new DataGrid
        {
            ItemsSource = lines,
            AutoGenerateColumns = false,
            CanUserAddRows = false,
            CanUserDeleteRows = false,
            HeadersVisibility = DataGridHeadersVisibility.Column,
            MinHeight = 140,
            MaxHeight = 260,
            Width = 620,
            Columns =
            {
                new DataGridTextColumn { Header = _localization.T("Description"), Binding = new Binding(nameof(InvoiceLineItem.Description)), Width = new DataGridLength(2, DataGridLengthUnitType.Star) },
                new DataGridComboBoxColumn
                {
                    Header = _localization.T("LineType"),
                    ItemsSource = InvoiceLineTypeChoices,
                    DisplayMemberPath = nameof(Choice<InvoiceLineType>.Label),
                    SelectedValuePath = nameof(Choice<InvoiceLineType>.Value),
                    SelectedValueBinding = new Binding(nameof(InvoiceLineItem.LineType)),
                    Width = new DataGridLength(1, DataGridLengthUnitType.Star)
                },
                new DataGridTextColumn { Header = _localization.T("Quantity"), Binding = new Binding(nameof(InvoiceLineItem.Quantity)) { ConverterCulture = CultureInfo.CurrentCulture }, Width = new DataGridLength(0.7, DataGridLengthUnitType.Star) },
                new DataGridTextColumn { Header = _localization.T("UnitPrice"), Binding = new Binding(nameof(InvoiceLineItem.UnitPrice)) { ConverterCulture = CultureInfo.CurrentCulture }, Width = new DataGridLength(0.9, DataGridLengthUnitType.Star) },
                // Amount has no setter, so its binding must be one-way or WPF refuses it.
                new DataGridTextColumn { Header = _localization.T("LineTotal"), Binding = new Binding(nameof(InvoiceLineItem.Amount)) { Mode = BindingMode.OneWay, StringFormat = "C", ConverterCulture = CultureInfo.CurrentCulture }, IsReadOnly = true, Width = new DataGridLength(0.9, DataGridLengthUnitType.Star) }
            }
        };
        var totalsText = new TextBlock { FontWeight = FontWeights.SemiBold, Margin = new Thickness(0, 8, 0, 12) };
        var taxLabel = ActiveCompany.Profile.TaxSystem == TaxSystem.MexicoIva ? _localization.T("IVA") : _localization.T("Tax");
        void UpdateTotals()
        {
            draft.LineItems = [.. lines];
            totalsText.Text = $"{_localization.T("Subtotal")}: {draft.Subtotal:C}  |  {taxLabel}: {draft.TaxAmount:C}  |  {_localization.T("Total")}: {draft.Total:C}";
        }
        // Line items notify only themselves, so each copy is watched and the totals follow every
        // committed cell as well as added and removed lines.
        void LineChanged(object? sender, PropertyChangedEventArgs e) => UpdateTotals();
        foreach (var line in lines)
            line.PropertyChanged += LineChanged;
        lines.CollectionChanged += (_, e) =>
        {
            foreach (var line in e.NewItems?.OfType<InvoiceLineItem>() ?? Enumerable.Empty<InvoiceLineItem>())
                line.PropertyChanged += LineChanged;
            UpdateTotals();
        };
        UpdateTotals();

        // A cell still in edit mode is committed first: the grid refuses changes to its items
        // during an edit, and OK must not drop a value still being typed.
        void CommitLineEdits()
        {
            linesGrid.CommitEdit(DataGridEditingUnit.Cell, true);
            linesGrid.CommitEdit(DataGridEditingUnit.Row, true);
        }
        var addLineButton = new Button { Content = _localization.T("AddLineItem"), MinWidth = 110 };
        addLineButton.Click += (_, _) =>
        {
            CommitLineEdits();
            var line = new InvoiceLineItem();
            lines.Add(line);
            linesGrid.SelectedItem = line;
        };
        var removeLineButton = new Button { Content = _localization.T("RemoveLineItem"), MinWidth = 110, Margin = new Thickness(8, 0, 0, 0) };
        removeLineButton.Click += (_, _) =>
        {
            CommitLineEdits();
            if (linesGrid.SelectedItem is InvoiceLineItem line)
                lines.Remove(line);
        };

        var customerPanel = new StackPanel { Margin = new Thickness(0, 0, 20, 0) };
        AddLabeledControl(customerPanel, _localization.T("Customer"), customerBox);
        AddLabeledControl(customerPanel, _localization.T("Address"), addressBox);
        AddLabeledControl(customerPanel, _localization.T("Email"), emailBox);
        AddLabeledControl(customerPanel, _localization.T("Category"), categoryBox);
        var termsPanel = new StackPanel();
        AddLabeledControl(termsPanel, _localization.T("InvoiceDate"), issueDateBox);
        AddLabeledControl(termsPanel, _localization.T("DueDate"), dueDateBox);
        AddLabeledControl(termsPanel, _localization.T("Status"), statusBox);
        AddLabeledControl(termsPanel, _localization.T("PaymentTerms"), termsBox);
        var okButton = new Button { Content = _localization.T("Save") };
        var content = new StackPanel
        {
            Margin = new Thickness(18),
            Children =
            {
                new TextBlock { Text = $"{_localization.T("Invoice")} {invoice.Number}", FontSize = 18, FontWeight = FontWeights.SemiBold, Margin = new Thickness(0, 0, 0, 6) },
                new StackPanel { Orientation = Orientation.Horizontal, Children = { customerPanel, termsPanel } }
            }
        };
        AddLabeledControl(content, _localization.T("Notes"), notesBox);
        content.Children.Add(new TextBlock { Text = _localization.T("LineItems"), FontWeight = FontWeights.SemiBold, Margin = new Thickness(0, 6, 0, 4) });
        content.Children.Add(linesGrid);
        content.Children.Add(new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 8, 0, 0), Children = { addLineButton, removeLineButton } });
        content.Children.Add(totalsText);
        // A new invoice is not in the company yet; AddInvoiceClicked adds it only after OK.
        var dialog = CreateDialog(_localization.T(ActiveCompany.Invoices.Contains(invoice) ? "EditInvoice" : "NewInvoice"), content, okButton);
        okButton.Click += (_, _) =>
        {
            CommitLineEdits();
            dialog.DialogResult = true;
        };

        var saved = dialog.ShowDialog() == true;
        // The copies may become the invoice's lines, so they must not keep this closed dialog
        // alive through their handlers.
        foreach (var line in lines)
            line.PropertyChanged -= LineChanged;
        if (!saved)
        {
            return false;
        }

        invoice.Customer = customerBox.Text.Trim();
        invoice.CustomerAddress = addressBox.Text.Trim();
        invoice.CustomerEmail = emailBox.Text.Trim();
        invoice.Category = categoryBox.Text;
        invoice.IssueDate = issueDateBox.SelectedDate ?? invoice.IssueDate;
        invoice.DueDate = dueDateBox.SelectedDate ?? invoice.DueDate;
        // Only the editable statuses are listed, so a status outside them stays as it was.
        if (statusBox.SelectedValue is InvoiceStatus status)
            invoice.Status = status;
        invoice.PaymentTerms = termsBox.Text.Trim();
        invoice.Notes = notesBox.Text.Trim();
        invoice.LineItems = [.. lines];
        // The stored subtotal is what Subtotal reads once no line is left, so it takes the figure
        // the dialog showed.
        invoice.Subtotal = draft.Subtotal;
        AddCustomerChoice(invoice.Customer);
        // A typed category may be new to this company, as after editing a transaction or a bill;
        // an invoice is income, so a new one is typed Income.
        if (!string.IsNullOrWhiteSpace(invoice.Category))
            EnsureCategory(invoice.Category, CategoryType.Income);
        return true;
    }

    /// <summary>
    /// Twin of SyncAccountsPayableTransactions: mirrors Paid invoices into ActiveCompany.Transactions,
    /// one income transaction per invoice number, and removes any whose invoice is no longer Paid or
    /// is gone. Invoices without a number get none, because they could not be found again.
    /// </summary>
    private void SyncInvoiceTransactions()
    {
        if (_isSyncing)
        {
            return;
        }

        _isSyncing = true;

        try
        {
            var paidInvoices = ActiveCompany.Invoices
                .Where(invoice => invoice.Status == InvoiceStatus.Paid && !string.IsNullOrWhiteSpace(invoice.Number))
                .ToList();
            var paidNumbers = paidInvoices
                .Select(invoice => invoice.Number)
                .ToHashSet(StringComparer.OrdinalIgnoreCase);

            RemoveTransactionsMatching(transaction =>
                !string.IsNullOrWhiteSpace(transaction.SourceInvoiceNumber)
                && !paidNumbers.Contains(transaction.SourceInvoiceNumber));

            foreach (var invoice in paidInvoices)
            {
                var transaction = ActiveCompany.Transactions.FirstOrDefault(existing =>
                    string.Equals(existing.SourceInvoiceNumber, invoice.Number, StringComparison.OrdinalIgnoreCase));
                // Income is stored positive whatever the sign of the invoice total.
                var amount = Math.Abs(invoice.Total);
                var description = $"{_localization.T("Invoice")} {invoice.Number} - {invoice.Customer}";

                if (transaction is null)
                {
                    AddTransactionToActiveCompany(new BookkeepingTransaction(invoice.DueDate, description, invoice.Category, amount)
                    {
                        SourceInvoiceNumber = invoice.Number
                    });
                }
                else
                {
                    // As with bills, the invoice wins: manual edits to the mirrored transaction are
                    // overwritten on the next sync.
                    transaction.Date = invoice.DueDate;
                    transaction.Description = description;
                    transaction.Category = invoice.Category;
                    transaction.Amount = amount;
                }
            }
        }
        finally
        {
            _isSyncing = false;
        }
    }
}
