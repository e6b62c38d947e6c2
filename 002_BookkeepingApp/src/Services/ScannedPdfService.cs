using System.Globalization;
using System.IO;
using System.Text;

namespace BookkeepingApp.Services;

/// <summary>
/// A PDF can carry a JPEG unchanged as a DCTDecode image, so a one-page scan needs no imaging or
/// PDF package: the file is the JPEG's bytes wrapped in five small objects.
/// </summary>
public static class ScannedPdfService
{
    public static void CreateFromImage(string jpegPath, string pdfPath)
    {
        var jpeg = File.ReadAllBytes(jpegPath);
        var (width, height, components, dpiX, dpiY) = ReadJpegHeader(jpeg);
        // The page takes the scan's physical size, so a letter page scanned at 300 dpi prints as a
        // letter page rather than as 2550 points wide.
        var pageWidth = Points(width * 72 / dpiX);
        var pageHeight = Points(height * 72 / dpiY);
        var colorSpace = components switch
        {
            1 => "DeviceGray",
            4 => "DeviceCMYK",
            _ => "DeviceRGB"
        };
        var content = $"q {pageWidth} 0 0 {pageHeight} 0 0 cm /Im0 Do Q";

        using var pdf = File.Create(pdfPath);
        var offsets = new List<long>();
        void Write(string text) => pdf.Write(Encoding.ASCII.GetBytes(text));
        void BeginObject()
        {
            offsets.Add(pdf.Position);
            Write($"{offsets.Count} 0 obj\n");
        }

        Write("%PDF-1.4\n");
        BeginObject();
        Write("<< /Type /Catalog /Pages 2 0 R >>\nendobj\n");
        BeginObject();
        Write("<< /Type /Pages /Kids [3 0 R] /Count 1 >>\nendobj\n");
        BeginObject();
        Write($"<< /Type /Page /Parent 2 0 R /MediaBox [0 0 {pageWidth} {pageHeight}] /Resources << /XObject << /Im0 4 0 R >> >> /Contents 5 0 R >>\nendobj\n");
        BeginObject();
        Write($"<< /Type /XObject /Subtype /Image /Width {width} /Height {height} /ColorSpace /{colorSpace} /BitsPerComponent 8 /Filter /DCTDecode /Length {jpeg.Length} >>\nstream\n");
        pdf.Write(jpeg);
        Write("\nendstream\nendobj\n");
        BeginObject();
        Write($"<< /Length {content.Length} >>\nstream\n{content}\nendstream\nendobj\n");

        var xref = pdf.Position;
        Write($"xref\n0 {offsets.Count + 1}\n0000000000 65535 f \n");
        foreach (var offset in offsets)
        {
            Write($"{offset:D10} 00000 n \n");
        }

        Write($"trailer\n<< /Size {offsets.Count + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
    }

    private static string Points(double value) => value.ToString("0.##", CultureInfo.InvariantCulture);

    /// <summary>
    /// Walks the marker segments up to the frame header for the pixel size and colour components;
    /// a JFIF density on the way gives the resolution, otherwise 72 dpi maps one pixel to a point.
    /// </summary>
    private static (int Width, int Height, int Components, double DpiX, double DpiY) ReadJpegHeader(byte[] jpeg)
    {
        if (jpeg.Length < 4 || jpeg[0] != 0xFF || jpeg[1] != 0xD8)
        {
            throw new NotSupportedException("The scanned image is not a JPEG.");
        }

        double dpiX = 72, dpiY = 72;
        var position = 2;
        while (position + 4 <= jpeg.Length && jpeg[position] == 0xFF)
        {
            var marker = jpeg[position + 1];
            var length = (jpeg[position + 2] << 8) | jpeg[position + 3];
            var segment = position + 4;
            if (position + 2 + length > jpeg.Length)
            {
                break;
            }

            // JFIF density units: 1 is dots per inch, 2 dots per centimetre, 0 only an aspect ratio.
            if (marker == 0xE0 && length >= 16 && Encoding.ASCII.GetString(jpeg, segment, 5) == "JFIF\0" && jpeg[segment + 7] is 1 or 2)
            {
                var scale = jpeg[segment + 7] == 2 ? 2.54 : 1;
                var densityX = (jpeg[segment + 8] << 8) | jpeg[segment + 9];
                var densityY = (jpeg[segment + 10] << 8) | jpeg[segment + 11];
                if (densityX > 0 && densityY > 0)
                {
                    (dpiX, dpiY) = (densityX * scale, densityY * scale);
                }
            }

            // Every SOFn marker (C0 to CF) holds the frame size, except C4, C8 and CC, which share
            // the range for other tables.
            if (marker is >= 0xC0 and <= 0xCF and not 0xC4 and not 0xC8 and not 0xCC && length >= 8)
            {
                var height = (jpeg[segment + 1] << 8) | jpeg[segment + 2];
                var width = (jpeg[segment + 3] << 8) | jpeg[segment + 4];
                return (width, height, jpeg[segment + 5], dpiX, dpiY);
            }

            position += 2 + length;
        }

        throw new NotSupportedException("The scanned JPEG has no readable frame header.");
    }
}
