using System.Net.Http.Json;
using Microsoft.AspNetCore;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace BriteLio.Service.Tests;

/// <summary>
/// Runs the real Startup in memory, in Development, with a data folder of its own.
/// Settings can be overridden per factory (key below "Settings").
/// </summary>
public class ServiceFactory : WebApplicationFactory<Program>
{
    public string DataPath { get; } = Path.Combine(Path.GetTempPath(), "britelio-tests", Guid.NewGuid().ToString("N"));
    private readonly Dictionary<string, string> _settings;

    public ServiceFactory(Dictionary<string, string> settings = null)
    {
        _settings = settings ?? new Dictionary<string, string>();
        Directory.CreateDirectory(DataPath);
    }

    public string LogFilePath => Path.Combine(DataPath, "service.log");

    protected override IWebHostBuilder CreateWebHostBuilder()
    {
        return WebHost.CreateDefaultBuilder().UseStartup<Startup>();
    }

    protected override void ConfigureWebHost(IWebHostBuilder builder)
    {
        builder.UseEnvironment("Development");
        // Added after appsettings*.json, so these win over them (UseSetting values lose to them).
        builder.ConfigureAppConfiguration(config => config.AddInMemoryCollection(_settings
            .Append(new("DataPath", DataPath)).Append(new("LogFilePath", LogFilePath))
            .Select(setting => new KeyValuePair<string, string>("Settings:" + setting.Key, setting.Value))));
        builder.ConfigureServices(services => services.AddSingleton<IStartupFilter, RemoteAddressFilter>());
    }

    /// <summary>
    /// The in-memory server has no remote address: requests come from another machine unless they
    /// carry the header "X-Test-Loopback".
    /// </summary>
    private class RemoteAddressFilter : IStartupFilter
    {
        public Action<IApplicationBuilder> Configure(Action<IApplicationBuilder> next) => app =>
        {
            app.Use((context, nextMiddleware) =>
            {
                context.Connection.RemoteIpAddress = context.Request.Headers.ContainsKey("X-Test-Loopback")
                    ? System.Net.IPAddress.Loopback
                    : System.Net.IPAddress.Parse("192.0.2.10");
                return nextMiddleware(context);
            });
            next(app);
        };
    }

    /// <summary>The response body as JSON.</summary>
    public static async Task<Newtonsoft.Json.Linq.JToken> Json(HttpResponseMessage response) => Newtonsoft.Json.Linq.JToken.Parse(await response.Content.ReadAsStringAsync());

    /// <summary>A request from the device itself.</summary>
    public static HttpRequestMessage Loopback(HttpMethod method, string url, object body = null)
    {
        var request = new HttpRequestMessage(method, url);
        request.Headers.Add("X-Test-Loopback", "1");
        if (body != null)
            request.Content = JsonContent.Create(body);
        return request;
    }

    /// <summary>A client that sets the password from loopback and signs in with it.</summary>
    public async Task<HttpClient> SignedInClient(string password = "Secret-1")
    {
        var client = CreateClient();
        await client.SendAsync(Loopback(HttpMethod.Post, "api/v1/Security/ChangePassword", new { NewPassword = password }));
        var response = await client.PostAsJsonAsync("api/v1/Security/Token", new { Password = password });
        var token = (await response.Content.ReadFromJsonAsync<Dictionary<string, object>>())["Token"].ToString();
        client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);
        return client;
    }
}
