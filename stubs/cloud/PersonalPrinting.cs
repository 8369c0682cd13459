// Stand-in endpoints for the PersonalPrinting calls the appliance makes; not the real service.
// Any number of personal printing servers live under /pp/{server}: GET /pp/{server}/api/version
// answers the server's version and activation state (a server named "unlicensed" is not
// activated). A server that is down is an address where nothing listens.
public static class PersonalPrintingStub
{
    public static void MapPersonalPrinting(this WebApplication app)
    {
        app.MapGet("/pp/{server}/api/version", (string server) =>
            Results.Json(new { version = "4.2.0", activated = server != "unlicensed" }));
    }
}
