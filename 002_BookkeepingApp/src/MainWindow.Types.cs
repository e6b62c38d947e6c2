/*
 * Declares fixed, read-only choice lists for invoice statuses, tax systems and invoice line types,
 * plus small private records that carry immutable values inside the window. Being records, the
 * nested types compare by their values rather than by reference.
 */
using System;
using System.ComponentModel;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Mail;
using System.Security.Cryptography;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using BookkeepingApp.Models;
using BookkeepingApp.Services;
using Microsoft.Win32;

namespace BookkeepingApp;

public partial class MainWindow : Window
{
    /// <summary>
    /// Only three statuses are listed here, in the order Pending, Paid, Overdue.
    /// </summary>
    private static readonly InvoiceStatus[] EditableInvoiceStatuses =
    [
        InvoiceStatus.Pending,
        InvoiceStatus.Paid,
        InvoiceStatus.Overdue
    ];
    private static readonly TaxSystem[] TaxSystems = [TaxSystem.UnitedStatesTax, TaxSystem.MexicoIva];
    private static readonly InvoiceLineType[] InvoiceLineTypes =
    [
        InvoiceLineType.Service,
        InvoiceLineType.Labor,
        InvoiceLineType.Item,
        InvoiceLineType.Goods
    ];

    /// <summary>
    /// Pairs a reference string with the attachment it labels.
    /// </summary>
    private sealed record AttachmentPrintItem(string Reference, BookkeepingAttachment Attachment);

    private sealed record RecentActivityItem(DateTime Date, string Description, string Category, decimal Amount, object Target);

    /// <summary>
    /// Holds both a start and an end date beside an interval, so one draft describes a date range.
    /// </summary>
    private sealed record TransactionDraft(
        DateTime StartDate,
        DateTime EndDate,
        string Description,
        string Category,
        decimal Amount,
        bool Reconciled,
        RecurrenceInterval Interval);

    /// <summary>
    /// PaidDate is nullable and kept apart from the Paid flag.
    /// </summary>
    private sealed record PayableDraft(
        DateTime BillDate,
        DateTime DueDate,
        DateTime RecurrenceEndDate,
        string Vendor,
        string Description,
        string Category,
        decimal Amount,
        bool Paid,
        DateTime? PaidDate,
        RecurrenceInterval Interval);

    /// <summary>
    /// Carries a month number together with its display name.
    /// </summary>
    private sealed record MonthChoice(int Number, string Name);

    private sealed partial record UsbRecoveryKey(string App, string KeyName, string Secret, DateTimeOffset CreatedAt);
}
