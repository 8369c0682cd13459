using System.Net.Http.Json;
using Microsoft.AspNetCore;
using Microsoft.AspNetCore.Mvc.Testing;
using BriteLio.Service;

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
        builder.UseSetting("Settings:DataPath", DataPath);
        builder.UseSetting("Settings:LogFilePath", LogFilePath);
        foreach (var setting in _settings)
            builder.UseSetting("Settings:" + setting.Key, setting.Value);
    }

    /// <summary>A client that sets the password from loopback and signs in with it.</summary>
    public async Task<HttpClient> SignedInClient(string password = "Secret-1")
    {
        var client = CreateClient();
        await client.PostAsJsonAsync("api/v1/Security/ChangePassword", new { NewPassword = password, NewPasswordRepeat = password });
        var response = await client.PostAsJsonAsync("api/v1/Security/Token", new { Password = password });
        var token = (await response.Content.ReadFromJsonAsync<Dictionary<string, object>>())["Token"].ToString();
        client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);
        return client;
    }
}
