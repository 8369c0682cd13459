// Stand-in endpoints for the UniversalPrint calls the appliance makes; not the real service.
// The sign-in service (/mup/signin: device code, the user's sign-in page, token) and the
// printer registration (/mup/print) keep their state in memory.
using System.Collections.Concurrent;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

public static class UniversalPrintStub
{
    private class DeviceCode
    {
        public string UserCode;
        public DateTime Expires;
        public bool SignedIn;
    }

    private static readonly ConcurrentDictionary<string, DeviceCode> DeviceCodes = new();
    private static readonly ConcurrentDictionary<string, bool> AccessTokens = new();

    public static void MapUniversalPrint(this WebApplication app)
    {
        app.MapPost("/mup/signin/devicecode", (HttpRequest request) =>
        {
            var deviceCode = Guid.NewGuid().ToString("N");
            var code = new DeviceCode { UserCode = Guid.NewGuid().ToString("N")[..8].ToUpperInvariant(), Expires = DateTime.UtcNow.AddMinutes(15) };
            DeviceCodes[deviceCode] = code;
            return Results.Json(new
            {
                device_code = deviceCode,
                user_code = code.UserCode,
                verification_uri = $"{request.Scheme}://{request.Host}/mup/signin/devicelogin",
                expires_in = 900,
                interval = 1,
            });
        });
        app.MapGet("/mup/signin/devicelogin", () => Results.Content(
            "<form method=post>Code: <input name=user_code> <button>Sign in</button></form>", "text/html"));
        app.MapPost("/mup/signin/devicelogin", (HttpRequest request) =>
        {
            var code = DeviceCodes.Values.FirstOrDefault(c => c.UserCode == request.Form["user_code"]);
            if (code == null)
                return Results.NotFound("unknown code");
            code.SignedIn = true;
            return Results.Text("signed in");
        });
        app.MapPost("/mup/signin/token", (HttpRequest request) =>
        {
            if (!DeviceCodes.TryGetValue(request.Form["device_code"].ToString(), out var code))
                return Results.Json(new { error = "invalid_grant" }, statusCode: 400);
            if (code.Expires < DateTime.UtcNow)
                return Results.Json(new { error = "expired_token" }, statusCode: 400);
            if (!code.SignedIn)
                return Results.Json(new { error = "authorization_pending" }, statusCode: 400);
            DeviceCodes.TryRemove(request.Form["device_code"].ToString(), out _);
            var token = Guid.NewGuid().ToString("N");
            AccessTokens[token] = true;
            return Results.Json(new { token_type = "Bearer", access_token = token, expires_in = 3600 });
        });
        app.MapPost("/mup/print/printers", (HttpRequest request, PrinterBody body) =>
        {
            var token = request.Headers.Authorization.ToString().Replace("Bearer ", "");
            if (!AccessTokens.ContainsKey(token))
                return Results.Unauthorized();
            var id = Guid.NewGuid().ToString("N");
            return Results.Json(new { id, body.displayName, printerUri = $"ipps://{request.Host}/mup/print/ipp/{id}" }, statusCode: 201);
        });
    }

    public record PrinterBody(string displayName);
}
