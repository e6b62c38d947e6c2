/*
 * Runs the scan pipeline inside a temporary folder per test: a hand-built JPEG header becomes a
 * PDF whose bytes are checked, non-JPEG input must throw NotSupportedException, and scanner
 * acquisition must throw ScannerUnavailableException. Dispose deletes the folder recursively.
 */
using System.Text;
using BookkeepingApp.Services;

namespace BookkeepingApp.Tests;

public sealed class ScanningTests : IDisposable
{
    private readonly string _folder = Directory.CreateTempSubdirectory("bookkeeping-scan-").FullName;

    public void Dispose() => Directory.Delete(_folder, recursive: true);

    [Fact]
    public void The_pdf_embeds_the_jpeg_on_a_page_sized_from_its_header()
    {
        // SOI, a JFIF header at 300 dpi, a baseline frame of 600 x 300 pixels with three
        // components, EOI: enough header for the PDF, which never decodes the image.
        byte[] jpeg =
        [
            0xFF, 0xD8,
            0xFF, 0xE0, 0x00, 0x10, (byte)'J', (byte)'F', (byte)'I', (byte)'F', 0x00, 0x01, 0x01, 0x01, 0x01, 0x2C, 0x01, 0x2C, 0x00, 0x00,
            0xFF, 0xC0, 0x00, 0x11, 0x08, 0x01, 0x2C, 0x02, 0x58, 0x03, 0x01, 0x22, 0x00, 0x02, 0x11, 0x01, 0x03, 0x11, 0x01,
            0xFF, 0xD9
        ];
        var jpegPath = Path.Combine(_folder, "scan.jpg");
        var pdfPath = Path.Combine(_folder, "scan.pdf");
        File.WriteAllBytes(jpegPath, jpeg);

        ScannedPdfService.CreateFromImage(jpegPath, pdfPath);

        var pdf = File.ReadAllBytes(pdfPath);
        // Latin-1 maps each byte to one char, so binary stream data cannot break the text
        // searches.
        var text = Encoding.Latin1.GetString(pdf);
        Assert.StartsWith("%PDF", text);
        // The JPEG bytes must appear unchanged somewhere after the PDF header.
        Assert.True(pdf.AsSpan().IndexOf(jpeg) > 0);
        // 600 px at 300 dpi is 2 inches, so 2 × 72 = 144 points; 300 px is 1 inch, so 72 points.
        Assert.Contains("/MediaBox [0 0 144 72]", text);
        // The three frame components are expected to map to DeviceRGB.
        Assert.Contains("/Width 600 /Height 300 /ColorSpace /DeviceRGB", text);
    }

    [Fact]
    public void A_file_that_is_not_a_jpeg_is_refused()
    {
        var path = Path.Combine(_folder, "scan.jpg");
        File.WriteAllText(path, "not an image");

        Assert.Throws<NotSupportedException>(() => ScannedPdfService.CreateFromImage(path, Path.Combine(_folder, "scan.pdf")));
    }

    [Fact]
    public void Without_windows_image_acquisition_the_scanner_is_unavailable()
    {
        Assert.Throws<ScannerUnavailableException>(() => WindowsScannerService.AcquireJpeg());
    }
}
