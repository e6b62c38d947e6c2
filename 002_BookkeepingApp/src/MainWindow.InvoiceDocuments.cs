/*
 * Builds printable WPF FlowDocuments for invoices and receipts from an Invoice and the active
 * company's profile, and pairs the attachments of transactions, invoices, payables and fixed
 * assets with readable reference labels. CreateInvoiceDocument stacks blocks in a fixed order: a
 * header table, a bill-to and metadata table, a line-item table, a totals table, and then optional
 * terms and notes paragraphs. CreateReceiptDocument reuses that document with a different title
 * and appends a payment line and a "paid" stamp. Company header text is produced in two parallel
 * ways, as inlines when there is no logo and as plain text beside the logo. Shared row helpers
 * keep the table styling consistent.
 */
using System.Collections.Concurrent;
using System.Globalization;
using Microsoft.Win32;
using System.Net.Http;
using System.Printing;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using System.Windows.Xps.Packaging;
using System.Windows.Documents;
using System.Windows.Controls;
using BookkeepingApp.Localization;
using BookkeepingApp.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BookkeepingApp;

public partial class MainWindow : Window
{
    /// <summary>
    /// Flattens the attachments of all transactions into one lazily evaluated sequence, so a
    /// transaction without attachments adds nothing. The reference label is rebuilt for each
    /// attachment, so it is computed once per attachment rather than once per transaction.
    /// </summary>
    private IEnumerable<AttachmentPrintItem> TransactionAttachmentItems(IEnumerable<BookkeepingTransaction> transactions)
    {
        return transactions.SelectMany(transaction => transaction.Attachments.Select(attachment =>
            new AttachmentPrintItem(TransactionAttachmentReference(transaction), attachment)));
    }

    /// <summary>
    /// Same flattening as for transactions, labelled with the localized invoice word, number and
    /// customer.
    /// </summary>
    private IEnumerable<AttachmentPrintItem> InvoiceAttachmentItems(IEnumerable<Invoice> invoices)
    {
        return invoices.SelectMany(invoice => invoice.Attachments.Select(attachment =>
            new AttachmentPrintItem(InvoiceAttachmentReference(invoice), attachment)));
    }

    /// <summary>
    /// Same flattening for payables; each label goes through PayableDescription's fallback chain.
    /// </summary>
    private IEnumerable<AttachmentPrintItem> PayableAttachmentItems(IEnumerable<AccountsPayableEntry> bills)
    {
        return bills.SelectMany(bill => bill.Attachments.Select(attachment =>
            new AttachmentPrintItem(PayableAttachmentReference(bill), attachment)));
    }

    /// <summary>
    /// Same flattening for fixed assets; assets with blank names are labelled with a placeholder.
    /// </summary>
    private IEnumerable<AttachmentPrintItem> FixedAssetAttachmentItems(IEnumerable<FixedAsset> assets)
    {
        return assets.SelectMany(asset => asset.Attachments.Select(attachment =>
            new AttachmentPrintItem(FixedAssetAttachmentReference(asset), attachment)));
    }

    /// <summary>
    /// Uses the current culture's short date pattern and currency format; for example, an amount of
    /// 12.5 under en-US appears as "$12.50".
    /// </summary>
    private static string TransactionAttachmentReference(BookkeepingTransaction transaction)
    {
        return $"{transaction.Date:d} - {transaction.Description} ({transaction.Amount:C})";
    }

    private string InvoiceAttachmentReference(Invoice invoice)
    {
        return $"{_localization.T("Invoice")} {invoice.Number} - {invoice.Customer}";
    }

    private string PayableAttachmentReference(AccountsPayableEntry bill)
    {
        return $"{_localization.T("AccountsPayableEntries")} - {bill.Vendor} - {PayableDescription(bill)}";
    }

    private string FixedAssetAttachmentReference(FixedAsset asset)
    {
        // A blank or whitespace-only name is replaced by the localized "NewAsset" text, so the
        // label never ends in an empty segment.
        return $"{_localization.T("FixedAssets")} - {(string.IsNullOrWhiteSpace(asset.Name) ? _localization.T("NewAsset") : asset.Name)}";
    }

    private static string NewPayableKey()
    {
        // The "N" format writes the Guid as 32 hex digits with no hyphens, so every key is
        // "PAYABLE-" followed by 32 characters.
        return $"PAYABLE-{Guid.NewGuid():N}";
    }

    private static string EnsurePayableKey(AccountsPayableEntry bill)
    {
        // This mutates the bill. A key is assigned only when the existing one is null, empty or
        // whitespace, so repeated calls return the same key.
        if (string.IsNullOrWhiteSpace(bill.PayableId))
        {
            bill.PayableId = NewPayableKey();
        }

        return bill.PayableId;
    }

    /// <summary>
    /// Prefers the notes, then the category, and trims whichever is used; otherwise it returns a
    /// localized placeholder. For example, Notes "  " and Category " Rent " yield "Rent".
    /// </summary>
    private string PayableDescription(AccountsPayableEntry bill)
    {
        if (!string.IsNullOrWhiteSpace(bill.Notes))
        {
            return bill.Notes.Trim();
        }

        if (!string.IsNullOrWhiteSpace(bill.Category))
        {
            return bill.Category.Trim();
        }

        return _localization.T("NewPayableItem");
    }

    private FlowDocument CreateReceiptDocument(Invoice invoice)
    {
        // Passing the receipt title makes both the uppercase heading and the number label read as
        // a receipt rather than an invoice.
        var document = CreateInvoiceDocument(invoice, _localization.T("Receipt"));
        // The amount shown as received is the invoice total; no separate paid amount is read here.
        document.Blocks.Add(new Paragraph(new Run($"{_localization.T("PaymentReceived")}: {invoice.Total:C}"))
        {
            FontSize = 18,
            FontWeight = FontWeights.SemiBold,
            TextAlignment = TextAlignment.Right,
            Margin = new Thickness(0, 14, 0, 0)
        });
        // The stamp is a WPF element hosted in a BlockUIContainer and rotated -4 degrees around
        // its centre. Its background alpha of 24 out of 255 gives only a faint tint behind the
        // text.
        document.Blocks.Add(new BlockUIContainer(new Border
        {
            BorderBrush = new SolidColorBrush(Color.FromRgb(111, 126, 78)),
            BorderThickness = new Thickness(2),
            CornerRadius = new CornerRadius(8),
            Padding = new Thickness(24, 8, 24, 10),
            Margin = new Thickness(0, 34, 0, 0),
            HorizontalAlignment = HorizontalAlignment.Center,
            Background = new SolidColorBrush(Color.FromArgb(24, 185, 137, 91)),
            Child = new TextBlock
            {
                Text = _localization.T("PaidWatermark"),
                FontSize = 56,
                FontWeight = FontWeights.Bold,
                Foreground = new SolidColorBrush(Color.FromRgb(111, 126, 78)),
                Opacity = 0.62,
                RenderTransformOrigin = new Point(0.5, 0.5),
                RenderTransform = new RotateTransform(-4)
            }
        }));
        return document;
    }

    private FlowDocument CreateInvoiceDocument(Invoice invoice, string? documentTitle = null)
    {
        // When no title is given, "Invoice" is used. The title appears uppercased in the heading
        // and unchanged before the number.
        documentTitle ??= _localization.T("Invoice");
        // The 48-unit page padding and the 720-unit column width set the printable layout; every
        // block below is added to this document in order.
        var document = new FlowDocument
        {
            PagePadding = new Thickness(48),
            FontFamily = new FontFamily("Segoe UI"),
            FontSize = 12,
            ColumnWidth = 720,
            Background = new SolidColorBrush(Color.FromRgb(255, 253, 248)),
            Foreground = new SolidColorBrush(Color.FromRgb(43, 41, 36))
        };
        var headerTable = new Table { CellSpacing = 0 };
        // Star widths of 2 and 1 give the company cell two thirds of the header width and the
        // title one third.
        headerTable.Columns.Add(new TableColumn { Width = new GridLength(2, GridUnitType.Star) });
        headerTable.Columns.Add(new TableColumn { Width = new GridLength(1, GridUnitType.Star) });
        var headerRows = new TableRowGroup();
        var headerRow = new TableRow();
        // These inlines are always built but are only placed in the document when no logo is
        // loaded.
        var companyBlocks = new Paragraph();
        companyBlocks.Inlines.Add(new Run(ActiveCompany.Profile.BusinessName) { FontSize = 22, FontWeight = FontWeights.SemiBold });
        if (!string.IsNullOrWhiteSpace(ActiveCompany.Profile.Address))
        {
            companyBlocks.Inlines.Add(new LineBreak());
            companyBlocks.Inlines.Add(new Run(ActiveCompany.Profile.Address));
        }
        if (!string.IsNullOrWhiteSpace(ActiveCompany.Profile.TaxId))
        {
            companyBlocks.Inlines.Add(new LineBreak());
            companyBlocks.Inlines.Add(new Run(_localization.T("TaxId") + ": " + ActiveCompany.Profile.TaxId));
        }
        AddCompanyContactInline(companyBlocks, _localization.T("Phone"), ActiveCompany.Profile.Phone);
        AddCompanyContactInline(companyBlocks, _localization.T("Email"), ActiveCompany.Profile.Email);
        AddCompanyContactInline(companyBlocks, _localization.T("Website"), ActiveCompany.Profile.Website);
        var companyCell = new TableCell
        {
            BorderBrush = new SolidColorBrush(Color.FromRgb(222, 212, 195)),
            BorderThickness = new Thickness(0, 0, 0, 2),
            Padding = new Thickness(0, 0, 0, 12)
        };
        // A null result means no logo. With a logo, the company text comes from CompanyHeaderText
        // as one TextBlock, so any new header field must be added to both this paragraph and that
        // method.
        var logoImage = LoadCompanyLogoImage();
        if (logoImage is not null)
        {
            companyCell.Blocks.Add(new BlockUIContainer(new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Children =
                {
                    new Image
                    {
                        Source = logoImage,
                        Width = 82,
                        Height = 82,
                        Stretch = Stretch.Uniform,
                        Margin = new Thickness(0, 0, 14, 0)
                    },
                    new TextBlock
                    {
                        Text = CompanyHeaderText(),
                        FontSize = 12,
                        Foreground = new SolidColorBrush(Color.FromRgb(43, 41, 36)),
                        TextWrapping = TextWrapping.Wrap,
                        VerticalAlignment = VerticalAlignment.Center
                    }
                }
            }));
        }
        else
        {
            // Without a logo, the paragraph built above fills the company cell directly.
            companyCell.Blocks.Add(companyBlocks);
        }
        headerRow.Cells.Add(companyCell);
        // ToUpperInvariant keeps the uppercasing independent of the current culture.
        var invoiceHeading = new Paragraph(new Run(documentTitle.ToUpperInvariant()))
        {
            FontSize = 28,
            FontWeight = FontWeights.Bold,
            Foreground = new SolidColorBrush(Color.FromRgb(70, 83, 56)),
            TextAlignment = TextAlignment.Right
        };
        // Both header cells share the bottom rule, so it spans the full width of the page.
        headerRow.Cells.Add(new TableCell(invoiceHeading)
        {
            BorderBrush = new SolidColorBrush(Color.FromRgb(222, 212, 195)),
            BorderThickness = new Thickness(0, 0, 0, 2),
            Padding = new Thickness(0, 0, 0, 12)
        });
        headerRows.Rows.Add(headerRow);
        headerTable.RowGroups.Add(headerRows);
        document.Blocks.Add(headerTable);

        // The two equal star columns put the bill-to block on the left and the right-aligned
        // invoice details on the right.
        var metadataTable = new Table { CellSpacing = 0, Margin = new Thickness(0, 24, 0, 18) };
        metadataTable.Columns.Add(new TableColumn { Width = new GridLength(1, GridUnitType.Star) });
        metadataTable.Columns.Add(new TableColumn { Width = new GridLength(1, GridUnitType.Star) });
        var metadataRows = new TableRowGroup();
        var metadataRow = new TableRow();
        var billTo = new Paragraph();
        billTo.Inlines.Add(new Run(_localization.T("BillTo")) { FontWeight = FontWeights.SemiBold });
        billTo.Inlines.Add(new LineBreak());
        // The customer line is always written; address and email lines appear only when they are
        // not blank.
        billTo.Inlines.Add(new Run(invoice.Customer));
        if (!string.IsNullOrWhiteSpace(invoice.CustomerAddress))
        {
            billTo.Inlines.Add(new LineBreak());
            billTo.Inlines.Add(new Run(invoice.CustomerAddress));
        }
        if (!string.IsNullOrWhiteSpace(invoice.CustomerEmail))
        {
            billTo.Inlines.Add(new LineBreak());
            billTo.Inlines.Add(new Run(invoice.CustomerEmail));
        }
        var invoiceNumber = new Paragraph
        {
            TextAlignment = TextAlignment.Right
        };
        invoiceNumber.Inlines.Add(new Run(documentTitle + ": " + invoice.Number) { FontWeight = FontWeights.SemiBold });
        invoiceNumber.Inlines.Add(new LineBreak());
        invoiceNumber.Inlines.Add(new Run($"{_localization.T("InvoiceDate")}: {invoice.IssueDate:d}"));
        invoiceNumber.Inlines.Add(new LineBreak());
        invoiceNumber.Inlines.Add(new Run($"{_localization.T("DueDate")}: {invoice.DueDate:d}"));
        invoiceNumber.Inlines.Add(new LineBreak());
        // The status enum's name is used as the localization key, so each status value needs a
        // matching translation entry.
        invoiceNumber.Inlines.Add(new Run(_localization.T("Status") + ": " + _localization.T(invoice.Status.ToString())));
        invoiceNumber.Inlines.Add(new LineBreak());
        invoiceNumber.Inlines.Add(new Run(_localization.T("Category") + ": " + invoice.Category));
        metadataRow.Cells.Add(new TableCell(billTo));
        metadataRow.Cells.Add(new TableCell(invoiceNumber));
        metadataRows.Rows.Add(metadataRow);
        metadataTable.RowGroups.Add(metadataRows);
        document.Blocks.Add(metadataTable);
        // Column weights of 3, 1.2, 1, 1 and 1 total 7.2, so the description takes about 42% of
        // the width.
        var itemsTable = new Table { CellSpacing = 0 };
        itemsTable.Columns.Add(new TableColumn { Width = new GridLength(3, GridUnitType.Star) });
        itemsTable.Columns.Add(new TableColumn { Width = new GridLength(1.2, GridUnitType.Star) });
        itemsTable.Columns.Add(new TableColumn { Width = new GridLength(1, GridUnitType.Star) });
        itemsTable.Columns.Add(new TableColumn { Width = new GridLength(1, GridUnitType.Star) });
        itemsTable.Columns.Add(new TableColumn { Width = new GridLength(1, GridUnitType.Star) });
        var itemRows = new TableRowGroup();
        // The header row is added first. An invoice with no line items therefore prints only this
        // row.
        itemRows.Rows.Add(CreateInvoiceTableRow(new[]
        {
            _localization.T("Description"),
            _localization.T("LineType"),
            _localization.T("Quantity"),
            _localization.T("UnitPrice"),
            _localization.T("LineTotal")
        }, isHeader: true));

        foreach (var item in invoice.LineItems)
        {
            // Items keep the list's order. "0.##" drops trailing zeros, so 3 prints as "3", 2.5 as
            // "2.5" and 1.234 as "1.23".
            itemRows.Rows.Add(CreateInvoiceTableRow(new[]
            {
                item.Description,
                _localization.T(item.LineType.ToString()),
                item.Quantity.ToString("0.##", CultureInfo.CurrentCulture),
                item.UnitPrice.ToString("C"),
                item.Amount.ToString("C")
            }, isHeader: false));
        }

        itemsTable.RowGroups.Add(itemRows);
        document.Blocks.Add(itemsTable);
        // Every total is read from the invoice's own properties; nothing is summed or recomputed
        // from the line items here.
        var totalsTable = new Table { CellSpacing = 0 };
        totalsTable.Margin = new Thickness(0, 12, 0, 18);
        totalsTable.Columns.Add(new TableColumn { Width = new GridLength(3, GridUnitType.Star) });
        totalsTable.Columns.Add(new TableColumn { Width = new GridLength(1, GridUnitType.Star) });
        var totalRows = new TableRowGroup();
        totalRows.Rows.Add(CreateInvoiceTotalRow(_localization.T("Subtotal"), invoice.Subtotal));
        totalRows.Rows.Add(CreateInvoiceTotalRow(_localization.T("TaxableSubtotal"), invoice.TaxableSubtotal));
        // The "P2" format multiplies by 100, so a rate of 0.16 shows as 16.00 percent, with the
        // sign placement set by the current culture.
        totalRows.Rows.Add(CreateInvoiceTotalTextRow(TaxRateDisplayLabel(), invoice.TaxRate.ToString("P2", CultureInfo.CurrentCulture)));
        // The tax row is labelled "IVA" only for the Mexico IVA tax system and "Tax" for every
        // other system.
        totalRows.Rows.Add(CreateInvoiceTotalRow(ActiveCompany.Profile.TaxSystem == TaxSystem.MexicoIva ? _localization.T("IVA") : _localization.T("Tax"), invoice.TaxAmount));
        // Only the final row is marked as the total, which makes it bold and draws a rule above
        // it.
        totalRows.Rows.Add(CreateInvoiceTotalRow(_localization.T("Total"), invoice.Total, isTotal: true));
        totalsTable.RowGroups.Add(totalRows);
        document.Blocks.Add(totalsTable);
        // Terms and notes are added after the totals, and only when they contain non-whitespace
        // text.
        if (!string.IsNullOrWhiteSpace(invoice.PaymentTerms))
        {
            document.Blocks.Add(new Paragraph(new Run(_localization.T("PaymentTerms") + ": " + invoice.PaymentTerms)));
        }
        if (!string.IsNullOrWhiteSpace(invoice.Notes))
        {
            document.Blocks.Add(new Paragraph(new Run(_localization.T("Notes") + ": " + invoice.Notes)));
        }

        return document;
    }

    /// <summary>
    /// Mirrors the inline header as newline-joined text for the TextBlock shown next to the logo.
    /// The business name is always the first line, even if it is blank.
    /// </summary>
    private string CompanyHeaderText()
    {
        var headerLines = new List<string> { ActiveCompany.Profile.BusinessName };
        if (!string.IsNullOrWhiteSpace(ActiveCompany.Profile.Address))
        {
            headerLines.Add(ActiveCompany.Profile.Address);
        }
        if (!string.IsNullOrWhiteSpace(ActiveCompany.Profile.TaxId))
        {
            headerLines.Add(_localization.T("TaxId") + ": " + ActiveCompany.Profile.TaxId);
        }

        AddCompanyContactLine(headerLines, _localization.T("Phone"), ActiveCompany.Profile.Phone);
        AddCompanyContactLine(headerLines, _localization.T("Email"), ActiveCompany.Profile.Email);
        AddCompanyContactLine(headerLines, _localization.T("Website"), ActiveCompany.Profile.Website);
        return string.Join(Environment.NewLine, headerLines);
    }

    private static void AddCompanyContactInline(Paragraph paragraph, string label, string value)
    {
        // A whitespace-only value is skipped, so no empty "Label:" line is printed.
        if (string.IsNullOrWhiteSpace(value))
        {
            return;
        }

        // The break comes before the run, so each contact lands on its own line after the earlier
        // content without leaving a trailing break.
        paragraph.Inlines.Add(new LineBreak());
        paragraph.Inlines.Add(new Run($"{label}: {value.Trim()}"));
    }

    private static void AddCompanyContactLine(List<string> lines, string label, string value)
    {
        // This is the list counterpart of AddCompanyContactInline; it applies the same skip rule
        // and the same trimming.
        if (!string.IsNullOrWhiteSpace(value))
        {
            lines.Add($"{label}: {value.Trim()}");
        }
    }

    /// <summary>
    /// Creates one cell per string, so the number of columns follows the array length. Callers pass
    /// five values to match the items table.
    /// </summary>
    private static TableRow CreateInvoiceTableRow(string[] values, bool isHeader)
    {
        var row = new TableRow();
        foreach (var value in values)
        {
            row.Cells.Add(new TableCell(new Paragraph(new Run(value)))
            {
                // Header cells get a tinted background and semibold text, while body rows stay
                // transparent. Each cell gets its own new brushes.
                Background = isHeader ? new SolidColorBrush(Color.FromRgb(232, 221, 204)) : Brushes.Transparent,
                BorderBrush = new SolidColorBrush(Color.FromRgb(222, 212, 195)),
                BorderThickness = new Thickness(0, 0, 0, 1),
                Padding = new Thickness(8),
                FontWeight = isHeader ? FontWeights.SemiBold : FontWeights.Normal,
                Foreground = new SolidColorBrush(isHeader ? Color.FromRgb(43, 41, 36) : Color.FromRgb(54, 50, 43))
            });
        }

        return row;
    }

    private static TableRow CreateInvoiceTotalRow(string label, decimal amount, bool isTotal = false)
    {
        // Formats the amount with the current culture's currency pattern before delegating, so
        // text rows and amount rows share one layout.
        return CreateInvoiceTotalTextRow(label, amount.ToString("C"), isTotal);
    }

    private static TableRow CreateInvoiceTotalTextRow(string label, string value, bool isTotal = false)
    {
        var row = new TableRow();
        // Both the label and the value are right-aligned so they sit together at the right edge.
        // The top border appears only on the total row.
        row.Cells.Add(new TableCell(new Paragraph(new Run(label)))
        {
            TextAlignment = TextAlignment.Right,
            Padding = new Thickness(8),
            FontWeight = isTotal ? FontWeights.Bold : FontWeights.Normal,
            BorderBrush = new SolidColorBrush(Color.FromRgb(222, 212, 195)),
            BorderThickness = isTotal ? new Thickness(0, 1, 0, 0) : new Thickness(0)
        });

        row.Cells.Add(new TableCell(new Paragraph(new Run(value)))
        {
            TextAlignment = TextAlignment.Right,
            Padding = new Thickness(8),
            FontWeight = isTotal ? FontWeights.Bold : FontWeights.Normal,
            BorderBrush = new SolidColorBrush(Color.FromRgb(222, 212, 195)),
            BorderThickness = isTotal ? new Thickness(0, 1, 0, 0) : new Thickness(0)
        });
        return row;
    }
}
