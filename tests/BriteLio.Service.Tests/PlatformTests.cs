/*
 * Covers the service's host-wide rules: serving the UI, the version answer, sign-in by token and
 * cookie, login delays, password changes, loopback access, UI version checks, theme limits, task
 * results, request logging and the generic error answer. Tests create their ServiceFactory
 * directly, often with one setting changed, and most sign in through SignedInClient, whose
 * password the password tests show to be Secret-1. FailingCommand is queued straight into the task
 * manager to check how task results are handed out.
 */
using System.Net;
using System.Net.Http.Json;
using BriteLio.Common.Tasks;
using BriteLio.Config;
using Microsoft.Extensions.DependencyInjection;
using Xunit;
using static BriteLio.Service.Tests.ServiceFactory;

namespace BriteLio.Service.Tests;

public class PlatformTests
{
    /// <summary>
    /// The UI version is the service assembly's version, the same value the index page and version
    /// endpoint report.
    /// </summary>
    private static readonly string UiVersion = typeof(Startup).Assembly.GetName().Version.ToString();

    [Fact]
    public async Task IndexPageAndUiFilesAreServed()
    {
        using var factory = new ServiceFactory();
        var client = factory.CreateClient();

        var index = await client.GetStringAsync("/");
        // The index page links app.js under a folder named after that version, so each build
        // serves the UI under new URLs.
        Assert.Contains($"/UI/{UiVersion}/app.js", index);
        Assert.Equal(HttpStatusCode.OK, (await client.GetAsync($"/UI/{UiVersion}/app.js")).StatusCode);
    }

    [Fact]
    public async Task VersionIsAnsweredWithoutTokenAndRestartIsCleared()
    {
        using var factory = new ServiceFactory();
        // Marks the service as restarting before the first request.
        File.WriteAllText(Path.Combine(factory.DataPath, "maintenance.json"), "{\"IsRestarting\":true}");

        // Sent by a client that never signed in, so Version/GetConfig needs no token.
        var status = await Json(await factory.CreateClient().GetAsync("api/v1/Version/GetConfig"));

        Assert.Equal(UiVersion, (string)status["Frontend"]);
        // IsRestarting reads back false although the file had set it true.
        Assert.False((bool)status["IsRestarting"]);
    }

    [Fact]
    public async Task SignInGivesTokenAndCookieThatOpenTheApi()
    {
        using var factory = new ServiceFactory();
        var client = factory.CreateClient();
        Assert.Equal(HttpStatusCode.Unauthorized, (await client.GetAsync("api/v1/Security/GetConfig")).StatusCode);
        // Sets the first password through a loopback request, which needs no token while loopback
        // access is allowed.
        await client.SendAsync(ServiceFactory.Loopback(HttpMethod.Post, "api/v1/Security/ChangePassword", new { NewPassword = "Secret-1" }));

        var response = await client.PostAsJsonAsync("api/v1/Security/Token", new { Password = "Secret-1" });

        // Sign-in answers 202 Accepted, not 200.
        Assert.Equal(HttpStatusCode.Accepted, response.StatusCode);
        var token = (string)(await Json(response))["Token"];
        Assert.Contains(response.Headers.GetValues("Set-Cookie"), c => c.StartsWith("tpbx-auth=" + token));
        // The same token is accepted from the token query parameter, the tpbx-auth cookie and a
        // Bearer Authorization header alike.
        Assert.Equal(HttpStatusCode.OK, (await client.GetAsync("api/v1/Security/GetConfig?token=" + token)).StatusCode);
        var withCookie = new HttpRequestMessage(HttpMethod.Get, "api/v1/Security/GetConfig");
        withCookie.Headers.Add("Cookie", "tpbx-auth=" + token);
        Assert.Equal(HttpStatusCode.OK, (await client.SendAsync(withCookie)).StatusCode);
        var withHeader = new HttpRequestMessage(HttpMethod.Get, "api/v1/Security/GetConfig");
        withHeader.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);
        var config = await client.SendAsync(withHeader);
        Assert.Equal(HttpStatusCode.OK, config.StatusCode);
        // The stored hash is not handed out; HashedPassword comes back empty.
        Assert.Equal("", (string)(await Json(config))["HashedPassword"]);
        Assert.Equal(HttpStatusCode.Unauthorized, (await client.GetAsync("api/v1/Security/GetConfig?token=wrong")).StatusCode);
        var logOut = new HttpRequestMessage(HttpMethod.Post, "api/v1/Security/LogOut");
        logOut.Headers.Authorization = withHeader.Headers.Authorization;
        // The removal cookie takes its domain from X-Original-Host and its path from X-Ezp-Hubgw,
        // as the assertions below check.
        logOut.Headers.Add("X-Original-Host", "hub.example");
        logOut.Headers.Add("X-Ezp-Hubgw", "/ezhub");
        // A second client with cookie handling off sends the logout, and exactly one Set-Cookie
        // header is expected back.
        var noCookies = factory.CreateClient(new Microsoft.AspNetCore.Mvc.Testing.WebApplicationFactoryClientOptions { HandleCookies = false });
        var removal = Assert.Single((await noCookies.SendAsync(logOut)).Headers.GetValues("Set-Cookie"));
        Assert.StartsWith("tpbx-auth=;", removal);
        Assert.Contains("domain=hub.example", removal);
        Assert.Contains("path=/ezhub", removal);
    }

    [Fact]
    public async Task WrongPasswordIsRefusedAndTheWaitDoubles()
    {
        using var factory = new ServiceFactory();
        var client = await factory.SignedInClient();

        var first = await client.PostAsJsonAsync("api/v1/Security/Token", new { Password = "wrong" });
        var second = await client.PostAsJsonAsync("api/v1/Security/Token", new { Password = "wrong" });

        Assert.Equal(HttpStatusCode.BadRequest, first.StatusCode);
        var errors = await Json(second);
        // Refusals are keyed: Password carries the error, LoginTimeout the wait in effect after
        // the second failure, here 4.
        Assert.Equal("ERROR_PASSWORD_CUR_INCORRECT", (string)errors["Password"][0]);
        Assert.Equal("4", (string)errors["LoginTimeout"][0]);
        // A correct sign-in from another client waits out the pending delay only, not the next one.
        var third = client.PostAsJsonAsync("api/v1/Security/Token", new { Password = "wrong" });
        // Gives the third wrong attempt time to start its wait before the correct sign-in is sent.
        await Task.Delay(500);
        var watch = System.Diagnostics.Stopwatch.StartNew();
        Assert.Equal(HttpStatusCode.Accepted, (await factory.CreateClient().PostAsJsonAsync("api/v1/Security/Token", new { Password = "Secret-1" })).StatusCode);
        // The stopwatch starts after the 500 ms pause, so only the correct sign-in's own wait is
        // measured.
        Assert.True(watch.Elapsed < TimeSpan.FromSeconds(3.5), watch.Elapsed.ToString());
        await third;
        // Signs the first client in again after its refused attempts.
        await client.PostAsJsonAsync("api/v1/Security/Token", new { Password = "Secret-1" });
    }

    [Fact]
    public async Task ChangePasswordChecksTheCurrentOne()
    {
        using var factory = new ServiceFactory();
        var client = await factory.SignedInClient();

        var wrong = await client.PostAsJsonAsync("api/v1/Security/ChangePassword", new { CurrentPassword = "nope", NewPassword = "Other-2" });
        // Same client as the refused request; only the current password differs.
        var right = await client.PostAsJsonAsync("api/v1/Security/ChangePassword", new { CurrentPassword = "Secret-1", NewPassword = "Other-2" });
        await client.PostAsJsonAsync("api/v1/Security/ChangeSecurity", new { IsHidden = true });

        // The error is keyed by CurrentPassword here, where sign-in uses Password.
        Assert.Equal("ERROR_PASSWORD_CUR_INCORRECT", (string)(await Json(wrong))["CurrentPassword"][0]);
        Assert.Equal(HttpStatusCode.OK, right.StatusCode);
        Assert.True((bool)(await Json(await client.GetAsync("api/v1/Security/GetConfig")))["IsHidden"]);
        // Sign-in with the new password shows the change took effect.
        Assert.Equal(HttpStatusCode.Accepted, (await client.PostAsJsonAsync("api/v1/Security/Token", new { Password = "Other-2" })).StatusCode);
    }

    [Fact]
    public async Task LoopbackNeedsNoTokenOnlyWhenAllowed()
    {
        using var allowed = new ServiceFactory();
        // The same service with loopback access turned off through AllowLocalhost.
        using var refused = new ServiceFactory(new() { ["AllowLocalhost"] = "false" });

        // Builds a fresh request each time, since one HttpRequestMessage cannot be sent twice.
        var request = () => ServiceFactory.Loopback(HttpMethod.Get, "api/v1/Security/GetConfig");

        Assert.Equal(HttpStatusCode.OK, (await allowed.CreateClient().SendAsync(request())).StatusCode);
        Assert.Equal(HttpStatusCode.Unauthorized, (await refused.CreateClient().SendAsync(request())).StatusCode);
    }

    [Fact]
    public async Task OtherUiVersionIsRefusedUnlessAnyVersionIsAllowed()
    {
        using var factory = new ServiceFactory();
        var client = await factory.SignedInClient();

        var refused = await client.GetAsync("api/v1/Security/GetConfig?uiversion=0.0.1");
        // The version can also come from a UI/<version>/ path prefix; a mismatch there answers a
        // reload error key.
        var inPath = await client.GetAsync($"UI/0.0.1/api/v1/Security/GetConfig");
        var current = await client.GetAsync($"UI/{UiVersion}/api/v1/Security/GetConfig");
        // Version/GetConfig accepts any UI version, so an outdated UI can still learn the current
        // one.
        var anyVersion = await client.GetAsync("api/v1/Version/GetConfig?uiversion=0.0.1");

        Assert.Equal(HttpStatusCode.Forbidden, refused.StatusCode);
        Assert.Equal("VERSION_MISMATCH_PLEASE_RELOAD_APPLICATION", (string)(await Json(inPath))["Errors"][0]);
        Assert.Equal(HttpStatusCode.OK, current.StatusCode);
        Assert.Equal(HttpStatusCode.OK, anyVersion.StatusCode);
    }

    [Fact]
    public async Task RestrictedThemeIsRefused()
    {
        // Under Theme boc the DalroTo endpoints are refused, while the printer endpoints in
        // PrinterTests still answer with the same theme.
        using var factory = new ServiceFactory(new() { ["Theme"] = "boc" });
        var client = await factory.SignedInClient();

        var response = await client.GetAsync("api/v1/DalroTo/GetDefConfig");

        Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        // Errors not tied to a field are listed under the key general.
        Assert.Equal("ERROR_INVALID_THEME", (string)(await Json(response))["general"][0]);
    }

    private class FailingCommand : CommandBase
    {
        public override async Task Execute()
        {
            // The delay keeps the task running for a moment after it is queued, before the
            // CommandException fails it.
            await Task.Delay(300);
            throw new CommandException("ERROR_TEST_FAILED");
        }
    }

    [Fact]
    public async Task TaskResultIsListedThenHandedOutOnce()
    {
        using var factory = new ServiceFactory();
        var client = await factory.SignedInClient();
        // Queued directly through ITaskManager, bypassing any controller.
        var task = factory.Services.GetRequiredService<ITaskManager>().Enqueue(new FailingCommand());

        var listed = await Json(await client.GetAsync("api/v1/Tasks/GetTasks"));
        var result = await Json(await client.GetAsync($"api/v1/Tasks/GetResult?TaskId={task.TaskId}"));

        Assert.Contains(listed, t => (string)t["TaskId"] == task.TaskId.ToString());
        Assert.True((bool)result["HasFailed"]);
        Assert.Equal("ERROR_TEST_FAILED", (string)result["Errors"][0]);
        // Once GetResult has handed out the result, the task is gone from GetTasks.
        Assert.Empty(await Json(await client.GetAsync("api/v1/Tasks/GetTasks")));
    }

    [Fact]
    public async Task ActionsAreLoggedToTheLogFile()
    {
        using var factory = new ServiceFactory();
        var client = await factory.SignedInClient();

        await client.GetAsync("api/v1/Security/GetConfig");

        var log = File.ReadAllText(factory.LogFilePath);
        // Each request writes a line on the way in (==>> with method and path) and one on the way
        // out (<<== with method, status and path).
        Assert.Contains("==>> GET /api/v1/Security/GetConfig", log);
        Assert.Contains("<<== GET 200 /api/v1/Security/GetConfig", log);
    }

    [Fact]
    public async Task UnexpectedFailureAnswersGenericKey()
    {
        using var factory = new ServiceFactory();
        var client = await factory.SignedInClient();
        // Unparsable JSON makes reading the security settings throw.
        File.WriteAllText(Path.Combine(factory.DataPath, "security.json"), "{ broken");

        var response = await client.GetAsync("api/v1/Security/GetConfig");

        Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        // The exception is answered with 400 and the generic key under general rather than a
        // server error.
        Assert.Equal("ERROR_UNEXPECTED_ERROR", (string)(await Json(response))["general"][0]);
    }
}
