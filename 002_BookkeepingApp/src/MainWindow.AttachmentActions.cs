/*
 * Handles the attach, scan, open, print and remove buttons for attachments on four kinds of
 * record: transactions, invoices, payables and fixed assets. Each handler finds the selected
 * record and passes lambdas that reach that record's attachment list and acquire a file for it.
 * Two generic methods, AddAttachmentAsync and RemoveAttachmentAsync, then run the shared checks,
 * rebind the attachment grids and save the workspace. Open and print act only on the grid's
 * selected attachment and first restore a managed file that is missing from disk before the shell
 * or the printer gets it.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using BookkeepingApp.Models;

namespace BookkeepingApp;

public partial class MainWindow
{
    /// <summary>
    /// The acquire lambda runs only after AddAttachmentAsync has checked the record, so no file
    /// picker opens without a target record.
    /// </summary>
    private async void AttachToTransactionClicked(object sender, RoutedEventArgs e) =>
        await AddAttachmentAsync(SelectedTransaction(), _localization.T("SelectTransactionFirst"), transaction => transaction.Attachments, transaction => PickAttachment("Transactions", TransactionAttachmentKey(transaction)));

    /// <summary>
    /// Scanning differs from attaching only in the acquire function, so a cancelled scan changes
    /// nothing, just like a cancelled pick.
    /// </summary>
    private async void ScanToTransactionClicked(object sender, RoutedEventArgs e) =>
        await AddAttachmentAsync(SelectedTransaction(), _localization.T("SelectTransactionFirst"), transaction => transaction.Attachments, transaction => ScanAttachment("Transactions", TransactionAttachmentKey(transaction)));

    private void OpenTransactionAttachmentClicked(object sender, RoutedEventArgs e) =>
        OpenAttachment(TransactionAttachmentsGrid);

    /// <summary>
    /// With no selected transaction the printed reference is empty, but PrintAttachment still needs
    /// an attachment selected in the grid.
    /// </summary>
    private void PrintTransactionAttachmentClicked(object sender, RoutedEventArgs e) =>
        PrintAttachment(TransactionAttachmentsGrid, SelectedTransaction() is { } transaction ? TransactionAttachmentReference(transaction) : "", false);

    private async void RemoveTransactionAttachmentClicked(object sender, RoutedEventArgs e) =>
        await RemoveAttachmentAsync(SelectedTransaction(), _localization.T("SelectTransactionFirst"), transaction => transaction.Attachments, TransactionAttachmentsGrid);

    /// <summary>
    /// Invoices are read straight from InvoicesGrid.SelectedItem. The other record kinds go through
    /// their own selection helpers.
    /// </summary>
    private async void AttachToInvoiceClicked(object sender, RoutedEventArgs e) =>
        await AddAttachmentAsync(InvoicesGrid.SelectedItem as Invoice, _localization.T("SelectInvoiceFirst"), invoice => invoice.Attachments, invoice => PickAttachment("Invoices", InvoiceAttachmentKey(invoice)));

    private async void ScanToInvoiceClicked(object sender, RoutedEventArgs e) =>
        await AddAttachmentAsync(InvoicesGrid.SelectedItem as Invoice, _localization.T("SelectInvoiceFirst"), invoice => invoice.Attachments, invoice => ScanAttachment("Invoices", InvoiceAttachmentKey(invoice)));

    private void OpenInvoiceAttachmentClicked(object sender, RoutedEventArgs e) =>
        OpenAttachment(InvoiceAttachmentsGrid);

    private void PrintInvoiceAttachmentClicked(object sender, RoutedEventArgs e) =>
        PrintAttachment(InvoiceAttachmentsGrid, InvoicesGrid.SelectedItem is Invoice invoice ? InvoiceAttachmentReference(invoice) : "", false);

    private async void RemoveInvoiceAttachmentClicked(object sender, RoutedEventArgs e) =>
        await RemoveAttachmentAsync(InvoicesGrid.SelectedItem as Invoice, _localization.T("SelectInvoiceFirst"), invoice => invoice.Attachments, InvoiceAttachmentsGrid);

    private async void AttachToPayableClicked(object sender, RoutedEventArgs e) =>
        await AddAttachmentAsync(SelectedPayable(), _localization.T("SelectPayableFirst"), bill => bill.Attachments, bill => PickAttachment("Payables", PayableAttachmentKey(bill)));

    private async void ScanToPayableClicked(object sender, RoutedEventArgs e) =>
        await AddAttachmentAsync(SelectedPayable(), _localization.T("SelectPayableFirst"), bill => bill.Attachments, bill => ScanAttachment("Payables", PayableAttachmentKey(bill)));

    private void OpenPayableAttachmentClicked(object sender, RoutedEventArgs e) =>
        OpenAttachment(PayableAttachmentsGrid);

    // A bill's page carries its paid, open or overdue status, as in the payable reports.
    private void PrintPayableAttachmentClicked(object sender, RoutedEventArgs e) =>
        PrintAttachment(PayableAttachmentsGrid, SelectedPayable() is { } bill ? PayableAttachmentReference(bill) : "", true);

    private async void RemovePayableAttachmentClicked(object sender, RoutedEventArgs e) =>
        await RemoveAttachmentAsync(SelectedPayable(), _localization.T("SelectPayableFirst"), bill => bill.Attachments, PayableAttachmentsGrid);

    /// <summary>
    /// SelectedFixedAsset prefers the asset just added, while it is still in the company, over the
    /// grid's selection.
    /// </summary>
    private async void AttachToFixedAssetClicked(object sender, RoutedEventArgs e) =>
        await AddAttachmentAsync(SelectedFixedAsset(), _localization.T("SelectFixedAssetFirst"), asset => asset.Attachments, asset => PickAttachment("FixedAssets", FixedAssetAttachmentKey(asset)));

    private async void ScanToFixedAssetClicked(object sender, RoutedEventArgs e) =>
        await AddAttachmentAsync(SelectedFixedAsset(), _localization.T("SelectFixedAssetFirst"), asset => asset.Attachments, asset => ScanAttachment("FixedAssets", FixedAssetAttachmentKey(asset)));

    private void OpenFixedAssetAttachmentClicked(object sender, RoutedEventArgs e) =>
        OpenAttachment(FixedAssetAttachmentsGrid);

    private void PrintFixedAssetAttachmentClicked(object sender, RoutedEventArgs e) =>
        PrintAttachment(FixedAssetAttachmentsGrid, SelectedFixedAsset() is { } asset ? FixedAssetAttachmentReference(asset) : "", false);

    private async void RemoveFixedAssetAttachmentClicked(object sender, RoutedEventArgs e) =>
        await RemoveAttachmentAsync(SelectedFixedAsset(), _localization.T("SelectFixedAssetFirst"), asset => asset.Attachments, FixedAssetAttachmentsGrid);

    /// <summary>
    /// The attachment is acquired through the record so its file lands in that record's managed
    /// folder. A cancelled or failed pick or scan returns null and changes nothing.
    /// </summary>
    private async Task AddAttachmentAsync<TRecord>(
        TRecord? record,
        string selectFirstMessage,
        Func<TRecord, List<BookkeepingAttachment>> attachments,
        Func<TRecord, BookkeepingAttachment?> acquire)
        where TRecord : class
    {
        // The record is checked before acquire is called, so the picker or scanner never opens
        // with nothing to attach to.
        if (record is null)
        {
            MessageBox.Show(selectFirstMessage);
            return;
        }

        // A null result means a cancelled or failed pick or scan; the method returns before
        // anything is changed or saved.
        var attachment = acquire(record);
        if (attachment is null)
        {
            return;
        }

        // The list is changed first, then the grids are rebound, and the save comes last, so the
        // workspace is written with the new attachment in it.
        attachments(record).Add(attachment);
        BindSelectedAttachments();
        await SaveWorkspaceAsync();
    }

    private async Task RemoveAttachmentAsync<TRecord>(
        TRecord? record,
        string selectFirstMessage,
        Func<TRecord, List<BookkeepingAttachment>> attachments,
        DataGrid attachmentsGrid)
        where TRecord : class
    {
        // The record is checked before the attachment, each with its own message, and only then is
        // the user asked to confirm.
        if (record is null)
        {
            MessageBox.Show(selectFirstMessage);
            return;
        }

        // The attachment comes from the grid's selection, not from a lookup in the record's list.
        if (attachmentsGrid.SelectedItem is not BookkeepingAttachment attachment)
        {
            MessageBox.Show(_localization.T("SelectAttachmentFirst"));
            return;
        }

        if (!ConfirmRemove(_localization.T("ConfirmRemoveAttachment")))
        {
            return;
        }

        // Removed from the record before the check, so this record's own reference does not keep
        // the file alive; another record pointing at the same file still does.
        attachments(record).Remove(attachment);
        DeleteManagedAttachmentIfUnused(attachment);
        // Rebinding and saving follow the delete check, so the grids and the saved books show the
        // record without this attachment.
        BindSelectedAttachments();
        await SaveWorkspaceAsync();
    }

    /// <summary>
    /// A file missing from disk is written back from the copy kept in the books before the shell
    /// opens it with the program registered for its type.
    /// </summary>
    private void OpenAttachment(DataGrid attachmentsGrid)
    {
        // Opening needs no record, only an attachment selected in the grid.
        if (attachmentsGrid.SelectedItem is not BookkeepingAttachment attachment)
        {
            MessageBox.Show(_localization.T("SelectAttachmentFirst"));
            return;
        }

        // This runs before Process.Start so the shell finds the file even after it has been
        // deleted from its folder on disk.
        RestoreManagedAttachmentIfMissing(attachment, ActiveCompany.Profile.BusinessName);
        try
        {
            // With UseShellExecute the program registered for the file's type opens it; a missing
            // association or file comes back as an exception, shown to the user below.
            Process.Start(new ProcessStartInfo(attachment.FilePath) { UseShellExecute = true });
        }
        catch (Exception ex) when (ex is Win32Exception or InvalidOperationException)
        {
            MessageBox.Show($"{_localization.T("AttachmentOpenFailed")}: {ex.Message}");
        }
    }

    /// <summary>
    /// Images are printed here on a page headed by the record's reference. Other files (PDFs,
    /// spreadsheets) can only be printed by their own program, through the shell's print verb.
    /// </summary>
    private void PrintAttachment(DataGrid attachmentsGrid, string reference, bool includePayableStatus)
    {
        // Same selection check as opening; the reference passed in only heads the printed page.
        if (attachmentsGrid.SelectedItem is not BookkeepingAttachment attachment)
        {
            MessageBox.Show(_localization.T("SelectAttachmentFirst"));
            return;
        }

        RestoreManagedAttachmentIfMissing(attachment, ActiveCompany.Profile.BusinessName);
        try
        {
            // The choice goes by the file name's extension, so an image saved under another
            // extension is printed through the shell's verb instead.
            if (IsRasterImage(attachment.FileName))
            {
                // The wide column keeps the page in one column, as in the report documents.
                var document = new FlowDocument { PagePadding = new Thickness(48), ColumnWidth = 760 };
                // AppendAttachmentPages takes a list of items; here it gets one, pairing this
                // attachment with its record's reference and, for bills, the payable status.
                AppendAttachmentPages(document, [new AttachmentPrintItem(reference, attachment)], includePayableStatus);
                PrintDocument(document, attachment.FileName);
            }
            else
            {
                // The print verb asks the program registered for the file's type to print it; a
                // type with no such program fails with an exception, caught below.
                Process.Start(new ProcessStartInfo(attachment.FilePath) { UseShellExecute = true, Verb = "print" });
            }
        }
        catch (Exception ex) when (ex is Win32Exception or InvalidOperationException or System.Printing.PrintSystemException)
        {
            MessageBox.Show(_localization.T("PrintFailed") + ": " + ex.Message);
        }
    }

    /// <summary>
    /// Two attachments count as the same when their file paths match ignoring case, so entries that
    /// point at one file are treated as one.
    /// </summary>
    private static bool SameAttachment(BookkeepingAttachment first, BookkeepingAttachment second) =>
        string.Equals(first.FilePath, second.FilePath, StringComparison.OrdinalIgnoreCase);
}
