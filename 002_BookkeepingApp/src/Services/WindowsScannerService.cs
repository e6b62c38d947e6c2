namespace BookkeepingApp.Services;

public sealed class ScannerUnavailableException : Exception
{
    public ScannerUnavailableException(string message, Exception? innerException = null) : base(message, innerException)
    {
    }
}

public static class WindowsScannerService
{
    public static string? AcquireJpeg() => throw new NotImplementedException();
}
