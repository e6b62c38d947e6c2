namespace BookkeepingApp.Services;

public static class AppPaths
{
    public static string DataDirectory => throw new NotImplementedException();

    public static string AttachmentsDirectory => throw new NotImplementedException();

    public static string LogosDirectory => throw new NotImplementedException();
}

public static class AppIdentity
{
    public static string Version => throw new NotImplementedException();
}
