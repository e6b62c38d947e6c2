/*
 * Attaches files to bookkeeping records by copying a picked file, or a scanned page turned into a
 * PDF, into a folder for each company and record under AppPaths.AttachmentsDirectory. The
 * attachment keeps both the copy's path and its bytes as Base64. The key methods give each record
 * type a folder name, and UniqueManagedAttachmentPath adds a numeric suffix so an existing file is
 * not overwritten. A managed copy is deleted only when no attachment of the active company still
 * matches it. Before a backup, HydrateAttachmentContent fills in missing Base64 from disk; after a
 * restore, RestoreMissingManagedAttachments writes Base64 back out to files that are gone.
 */
using System.IO;
using System.Windows;
using BookkeepingApp.Models;
using BookkeepingApp.Services;
using Microsoft.Win32;

namespace BookkeepingApp;

public partial class MainWindow
{
    /// <summary>
    /// Returns null when the dialog is cancelled or the copy or read fails; otherwise FilePath
    /// points to the managed copy, not to the user's original file.
    /// </summary>
    private BookkeepingAttachment? PickAttachment(string recordType, string recordKey)
    {
        var dialog = new OpenFileDialog
        {
            Title = _localization.T("SelectAttachment"),
            Filter = "Documents and images (*.pdf;*.png;*.jpg;*.jpeg;*.bmp;*.docx;*.xlsx)|*.pdf;*.png;*.jpg;*.jpeg;*.bmp;*.docx;*.xlsx|All files (*.*)|*.*"
        };
        if (dialog.ShowDialog() != true) return null;

        try
        {
            var attachmentPath = CopyAttachmentToManagedFolder(dialog.FileName, recordType, recordKey);
            // Content is read back from the managed copy, so FilePath and ContentBase64 describe
            // the same bytes, while FileName keeps the original name even when the copy got a -1
            // or -2 suffix.
            return new BookkeepingAttachment
            {
                FileName = Path.GetFileName(dialog.FileName),
                FilePath = attachmentPath,
                ContentBase64 = Convert.ToBase64String(File.ReadAllBytes(attachmentPath)),
                AddedOn = DateTime.Today
            };
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or NotSupportedException)
        {
            // Only IO, access and unsupported-path errors are caught here; any other exception
            // goes up to the caller.
            MessageBox.Show($"{_localization.T("AttachmentCopyFailed")}: {ex.Message}");
            return null;
        }
    }

    /// <summary>
    /// The scanner's JPEG is only an intermediate step; the finally block removes it on every path,
    /// including the early null return.
    /// </summary>
    private BookkeepingAttachment? ScanAttachment(string recordType, string recordKey)
    {
        string? temporaryImagePath = null;
        string? pdfPath = null;
        try
        {
            temporaryImagePath = WindowsScannerService.AcquireJpeg();
            // A blank path from AcquireJpeg is treated as nothing scanned, so null is returned
            // without a message.
            if (string.IsNullOrWhiteSpace(temporaryImagePath)) return null;

            // The timestamp goes to the second, and UniqueManagedAttachmentPath still adds a
            // suffix if two scans of one record fall in the same second.
            var fileName = $"Scan-{DateTime.Now:yyyy-MM-dd-HHmmss}.pdf";
            pdfPath = UniqueManagedAttachmentPath(recordType, recordKey, fileName);
            ScannedPdfService.CreateFromImage(temporaryImagePath, pdfPath);
            return new BookkeepingAttachment
            {
                FileName = Path.GetFileName(pdfPath),
                FilePath = pdfPath,
                ContentBase64 = Convert.ToBase64String(File.ReadAllBytes(pdfPath)),
                AddedOn = DateTime.Today
            };
        }
        catch (Exception ex) when (ex is ScannerUnavailableException or IOException or UnauthorizedAccessException or NotSupportedException or InvalidOperationException)
        {
            // pdfPath is set before CreateFromImage runs, so a failure during or after conversion
            // removes the partial PDF, while a failure inside AcquireJpeg leaves pdfPath null and
            // nothing is deleted.
            if (!string.IsNullOrWhiteSpace(pdfPath) && File.Exists(pdfPath)) File.Delete(pdfPath);
            MessageBox.Show($"{_localization.T("ScannerFailed")}: {ex.Message}", _localization.T("ScanToPdf"), MessageBoxButton.OK, MessageBoxImage.Warning);
            return null;
        }
        finally
        {
            if (!string.IsNullOrWhiteSpace(temporaryImagePath) && File.Exists(temporaryImagePath))
            {
                // Deletion errors are swallowed so that cleanup cannot replace the attachment or
                // the error already being returned.
                try { File.Delete(temporaryImagePath); }
                catch (IOException) { }
                catch (UnauthorizedAccessException) { }
            }
        }
    }

    /// <summary>
    /// File.Copy is called without overwrite, so a destination that appears after the existence
    /// check makes it throw IOException, which PickAttachment reports.
    /// </summary>
    private string CopyAttachmentToManagedFolder(string sourcePath, string recordType, string recordKey)
    {
        var fileName = Path.GetFileName(sourcePath);
        var destinationPath = UniqueManagedAttachmentPath(recordType, recordKey, fileName);
        File.Copy(sourcePath, destinationPath);
        return destinationPath;
    }

    private string UniqueManagedAttachmentPath(string recordType, string recordKey, string fileName)
    {
        // The folder nests root, company business name, record type and record key, each passed
        // through CleanFileName; CreateDirectory does nothing when the folder already exists.
        var folder = Path.Combine(
            ManagedAttachmentsRoot(),
            CleanFileName(ActiveCompany.Profile.BusinessName),
            CleanFileName(recordType),
            CleanFileName(recordKey));
        Directory.CreateDirectory(folder);

        var baseName = Path.GetFileNameWithoutExtension(fileName);
        var extension = Path.GetExtension(fileName);
        var destinationPath = Path.Combine(folder, fileName);
        var duplicate = 1;
        // With receipt.pdf and receipt-1.pdf already present, the loop tries receipt-1.pdf and
        // then receipt-2.pdf, which it returns; the suffix goes before the extension.
        while (File.Exists(destinationPath))
        {
            destinationPath = Path.Combine(folder, $"{baseName}-{duplicate}{extension}");
            duplicate++;
        }

        return destinationPath;
    }

    private string ManagedAttachmentsRoot() => AppPaths.AttachmentsDirectory;

    /// <summary>
    /// Keys become folder names, so records with equal keys share one folder; the amount uses two
    /// decimals in the current culture, so 12.5 ends the key in 12.50.
    /// </summary>
    private static string TransactionAttachmentKey(BookkeepingTransaction transaction)
    {
        return $"{transaction.Date:yyyy-MM-dd}-{transaction.Description}-{transaction.Amount:0.00}";
    }

    private static string InvoiceAttachmentKey(Invoice invoice)
    {
        // A blank invoice number falls back to customer plus due date; payables and assets below
        // follow the same pattern.
        return string.IsNullOrWhiteSpace(invoice.Number) ? $"{invoice.Customer}-{invoice.DueDate:yyyy-MM-dd}" : invoice.Number;
    }

    private static string PayableAttachmentKey(AccountsPayableEntry bill)
    {
        return string.IsNullOrWhiteSpace(bill.PayableId) ? $"{bill.Vendor}-{bill.DueDate:yyyy-MM-dd}" : bill.PayableId;
    }

    private static string FixedAssetAttachmentKey(FixedAsset asset)
    {
        return string.IsNullOrWhiteSpace(asset.Name) ? $"Asset-{asset.PurchaseDate:yyyy-MM-dd}" : $"{asset.Name}-{asset.PurchaseDate:yyyy-MM-dd}";
    }

    /// <summary>
    /// Only paths that start with the managed root, compared without case, are ever deleted;
    /// anything else is left alone.
    /// </summary>
    private void DeleteManagedAttachmentIfUnused(BookkeepingAttachment attachment)
    {
        if (string.IsNullOrWhiteSpace(attachment.FilePath) ||
            !attachment.FilePath.StartsWith(ManagedAttachmentsRoot(), StringComparison.OrdinalIgnoreCase))
        {
            return;
        }

        // Only the active company's four record lists are searched, and the file is kept while any
        // attachment there matches under SameAttachment.
        var stillUsed = ActiveCompany.Transactions.SelectMany(transaction => transaction.Attachments)
            .Concat(ActiveCompany.Invoices.SelectMany(invoice => invoice.Attachments))
            .Concat(ActiveCompany.AccountsPayableEntries.SelectMany(bill => bill.Attachments))
            .Concat(ActiveCompany.FixedAssets.SelectMany(asset => asset.Attachments))
            .Any(existing => SameAttachment(existing, attachment));
        if (stillUsed) return;

        try
        {
            // Delete errors are ignored, so a locked file simply stays on disk.
            if (File.Exists(attachment.FilePath)) File.Delete(attachment.FilePath);
        }
        catch (IOException) { }
        catch (UnauthorizedAccessException) { }
    }

    /// <summary>
    /// Content is filled only where it is empty and the file exists; existing Base64 is never
    /// reread, and a read error leaves it empty.
    /// </summary>
    private void HydrateAttachmentContent(IEnumerable<CompanyBook> companies)
    {
        foreach (var attachment in AllAttachments(companies))
        {
            if (string.IsNullOrWhiteSpace(attachment.ContentBase64) &&
                !string.IsNullOrWhiteSpace(attachment.FilePath) &&
                File.Exists(attachment.FilePath))
            {
                try { attachment.ContentBase64 = Convert.ToBase64String(File.ReadAllBytes(attachment.FilePath)); }
                catch (IOException) { }
                catch (UnauthorizedAccessException) { }
            }
        }
    }

    private void RestoreMissingManagedAttachments()
    {
        // Goes company by company so each attachment is restored under its own company's name.
        foreach (var company in _workspace.Companies)
            foreach (var attachment in AllAttachments([company]))
                RestoreManagedAttachmentIfMissing(attachment, company.Profile.BusinessName);
    }

    private void RestoreManagedAttachmentIfMissing(BookkeepingAttachment attachment, string companyName)
    {
        // Nothing is written when there is no stored content, or when FilePath is set and the file
        // exists.
        if (string.IsNullOrWhiteSpace(attachment.ContentBase64) ||
            (File.Exists(attachment.FilePath) && !string.IsNullOrWhiteSpace(attachment.FilePath)))
        {
            return;
        }

        try
        {
            var folder = Path.Combine(ManagedAttachmentsRoot(), CleanFileName(companyName), "Restored");
            Directory.CreateDirectory(folder);
            // An attachment that still has a FilePath is written back to that path, with its
            // directory recreated; one with no path goes to the company's Restored folder under
            // its FileName, and that path is stored.
            var targetPath = string.IsNullOrWhiteSpace(attachment.FilePath)
                ? Path.Combine(folder, CleanFileName(attachment.FileName))
                : attachment.FilePath;
            Directory.CreateDirectory(Path.GetDirectoryName(targetPath)!);
            File.WriteAllBytes(targetPath, Convert.FromBase64String(attachment.ContentBase64));
            attachment.FilePath = targetPath;
        }
        catch (Exception ex) when (ex is FormatException or IOException or UnauthorizedAccessException)
        {
            // Bad Base64 or write errors are only traced, so one broken attachment does not stop
            // the loop.
            System.Diagnostics.Trace.WriteLine($"Attachment restore failed: {ex.Message}");
        }
    }

    /// <summary>
    /// The sequence is lazy and yields the records' own attachment objects, so changes made while
    /// iterating, such as setting ContentBase64, land on the records.
    /// </summary>
    private static IEnumerable<BookkeepingAttachment> AllAttachments(IEnumerable<CompanyBook> companies)
    {
        return companies.SelectMany(company =>
            company.Transactions.SelectMany(transaction => transaction.Attachments)
                .Concat(company.Invoices.SelectMany(invoice => invoice.Attachments))
                .Concat(company.AccountsPayableEntries.SelectMany(bill => bill.Attachments))
                .Concat(company.FixedAssets.SelectMany(asset => asset.Attachments)));
    }
}
