// Stand-in endpoints for the Ezeep calls the appliance makes; not the real service.
// The connector service (/ezeep/conn), the sign-in server (/ezeep/auth) and the page where an
// administrator confirms a pairing code (/ezeep/pair) keep their state in memory.
using System.Collections.Concurrent;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

public static class EzeepStub
{
    private class Connector
    {
        public string Id, PairingCode, AccessToken, RefreshToken;
        public bool Confirmed, Online;
    }

    private static readonly ConcurrentDictionary<string, Connector> Connectors = new();

    private static string NewToken() => Convert.ToHexString(Guid.NewGuid().ToByteArray());

    private static Connector Authorized(HttpRequest request, string id) =>
        Connectors.TryGetValue(id, out var c) && c.AccessToken != null && request.Headers.Authorization == "Bearer " + c.AccessToken ? c : null;

    public static void MapEzeep(this WebApplication app)
    {
        app.MapPost("/ezeep/conn/connectors", () =>
        {
            var connector = new Connector { Id = Guid.NewGuid().ToString("N"), PairingCode = Random.Shared.Next(100000, 1000000).ToString() };
            Connectors[connector.Id] = connector;
            return Results.Json(new { connector_id = connector.Id, pairing_code = connector.PairingCode });
        });
        app.MapGet("/ezeep/pair", () => Results.Content(
            "<form method=post>Pairing code: <input name=pairing_code> <button>Confirm</button></form>", "text/html"));
        app.MapPost("/ezeep/pair", (HttpRequest request) =>
        {
            var connector = Connectors.Values.FirstOrDefault(c => c.PairingCode == request.Form["pairing_code"]);
            if (connector == null)
                return Results.NotFound("unknown pairing code");
            connector.Confirmed = true;
            return Results.Text("connector paired");
        });
        app.MapPost("/ezeep/auth/oauth/token", (HttpRequest request) =>
        {
            var form = request.Form;
            var connector = form["grant_type"] == "pairing_code"
                ? Connectors.Values.FirstOrDefault(c => c.Id == form["connector_id"] && c.PairingCode == form["pairing_code"])
                : Connectors.Values.FirstOrDefault(c => form["grant_type"] == "refresh_token" && c.RefreshToken != null && c.RefreshToken == form["refresh_token"]);
            if (connector == null)
                return Results.Json(new { error = "invalid_grant" }, statusCode: 400);
            if (!connector.Confirmed)
                return Results.Json(new { error = "authorization_pending" }, statusCode: 400);
            connector.PairingCode = null;
            connector.AccessToken = NewToken();
            connector.RefreshToken = NewToken();
            return Results.Json(new { access_token = connector.AccessToken, refresh_token = connector.RefreshToken, organization_id = "stand-in-organization" });
        });
        app.MapPut("/ezeep/conn/connectors/{id}/status", (HttpRequest request, string id, StatusBody body) =>
        {
            var connector = Authorized(request, id);
            if (connector == null)
                return Results.Unauthorized();
            connector.Online = body.online;
            return Results.NoContent();
        });
        app.MapDelete("/ezeep/conn/connectors/{id}", (HttpRequest request, string id) =>
            Authorized(request, id) != null && Connectors.TryRemove(id, out _) ? Results.NoContent() : Results.Unauthorized());
    }

    public record StatusBody(bool online);
}
