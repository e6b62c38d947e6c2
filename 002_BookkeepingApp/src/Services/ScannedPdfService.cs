namespace BookkeepingApp.Services;

public static class ScannedPdfService
{
    public static void CreateFromImage(string jpegPath, string pdfPath) => throw new NotImplementedException();
}
