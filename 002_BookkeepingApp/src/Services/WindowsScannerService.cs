using System.IO;
using System.Runtime.InteropServices;

namespace BookkeepingApp.Services;

public sealed class ScannerUnavailableException : Exception
{
    public ScannerUnavailableException(string message, Exception? innerException = null) : base(message, innerException)
    {
    }
}

public static class WindowsScannerService
{
    // WIA's FormatID for JPEG and its constants for ShowAcquireImage: scanner device, colour
    // intent, bias towards quality.
    private const string JpegFormatId = "{B96B3CAE-0728-11D3-9D7B-0000F81EF32E}";
    private const int ScannerDeviceType = 1;
    private const int ColorIntent = 1;
    private const int MaximizeQuality = 131072;

    /// <summary>
    /// Late-bound, so the app needs no WIA interop assembly and still starts on a machine without
    /// WIA. Returns null when the user cancels the dialog.
    /// </summary>
    public static string? AcquireJpeg()
    {
        var dialogType = OperatingSystem.IsWindows() ? Type.GetTypeFromProgID("WIA.CommonDialog") : null;
        if (dialogType is null)
        {
            throw new ScannerUnavailableException("Windows Image Acquisition is not available on this computer.");
        }

        try
        {
            dynamic dialog = Activator.CreateInstance(dialogType)!;
            // CancelError is false, so cancelling returns null instead of raising an error.
            object? image = dialog.ShowAcquireImage(ScannerDeviceType, ColorIntent, MaximizeQuality, JpegFormatId, false, true, false);
            if (image is null)
            {
                return null;
            }

            // The format id is only a request: a device that cannot give JPEG returns its own
            // format (often BMP), which WIA's Convert filter turns into JPEG.
            if (!string.Equals((string)((dynamic)image).FormatID, JpegFormatId, StringComparison.OrdinalIgnoreCase))
            {
                dynamic process = Activator.CreateInstance(Type.GetTypeFromProgID("WIA.ImageProcess", throwOnError: true)!)!;
                process.Filters.Add(process.FilterInfos["Convert"].FilterID);
                process.Filters[1].Properties["FormatID"].Value = JpegFormatId;
                image = process.Apply(image);
            }

            var path = Path.Combine(Path.GetTempPath(), $"EasyBookkeeperScan-{Guid.NewGuid():N}.jpg");
            ((dynamic)image).SaveFile(path);
            return path;
        }
        catch (COMException exception)
        {
            // WIA reports a missing or disconnected scanner as a COM error.
            throw new ScannerUnavailableException("No scanner could be reached through Windows Image Acquisition.", exception);
        }
    }
}
