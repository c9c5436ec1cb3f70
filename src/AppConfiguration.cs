// The app's own settings. The demo project ids (1, 2) are those of the stand-in for the Rex web API
// (stubs/Server/data/projects.json); the URLs are built on the real API address.

/// <summary>
/// App-wide settings: supported project file types, the demo projects, the Rex tag prefix and the
/// photo album. Address-based values are properties, read when BuildSettings exists.
/// </summary>
public static class AppConfiguration
{
    /// <summary>A project file is viewable when its type contains one of these.</summary>
    public static readonly string[] SupportedFileTypes = { "rex" };

    private const string ApiPath = "/rex-gateway/api/v2";

    /// <summary>Project URLs of the demo models, readable by everyone.</summary>
    public static string[] DemoModelLinks => new[]
    {
        WebApiConfiguration.RexServerAddress + ApiPath + "/projects/1",
        WebApiConfiguration.RexServerAddress + ApiPath + "/projects/2"
    };

    /// <summary>Rex tags and deep links carry reference URLs that start with this.</summary>
    public static string QRPrefix => WebApiConfiguration.RexServerAddress + ApiPath + "/rexReferences/";

    public const string AlbumName = "Rex Show";
}
