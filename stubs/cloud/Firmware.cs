// Stand-in endpoints for the Firmware calls the appliance makes; not the real service.
// GET /firmware/versions lists one release for every theme; GET /firmware/image/{version} serves
// a small placeholder image for it.
public static class FirmwareStub
{
    private const string Latest = "1.1.0";

    public static void MapFirmware(this WebApplication app)
    {
        app.MapGet("/firmware/versions", (HttpRequest request) => Results.Json(new[]
        {
            new { Version = Latest, DownloadUrl = $"{request.Scheme}://{request.Host}/firmware/image/{Latest}", Themes = Array.Empty<string>() },
        }));
        app.MapGet("/firmware/image/{version}", (string version) => version == Latest
            ? Results.Bytes(System.Text.Encoding.ASCII.GetBytes($"stand-in firmware image {version}\n"), "application/octet-stream")
            : Results.NotFound());
    }
}
