namespace BookkeepingApp.Localization;

public sealed class LocalizationService
{
    public LocalizationService(string language) => throw new NotImplementedException();

    public string T(string key) => throw new NotImplementedException();

    public void ChangeLanguage(string language) => throw new NotImplementedException();
}
