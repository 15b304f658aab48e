/*
 * Drives the shared test program and standalone web hosts over real HTTP on loopback ports.
 * EchoController supplies routes that succeed, throw or wait. The first test uses TestHost.Client
 * to check binding, error status codes, the OpenAPI document, the Swagger page and 404s. The ZHost
 * tests walk its status machine through created, running, stopped and disposed, and check that a
 * start failing on a busy port leaves no hosted service running, as counted by
 * CountingHostedService. The CORS test starts a bare WebHostBuilder with two allowed origins and
 * stops it in a finally block so its port is released.
 */
using System.Net;
using ErrorOr;
using Microsoft.Extensions.Hosting;
using WatsonWebserver.Core;
using Valnotia.CleanCore.Server.Lite.Attributes;
using Valnotia.CleanCore.Server.Lite.Controllers;
using Valnotia.CleanCore.Server.Lite.Extensions;
using Valnotia.CleanCore.Server.Lite.Host;
using Valnotia.CleanCore.Server.Lite.Models;
using Valnotia.Net.Pay.Worker;

namespace Valnotia.Net.Pay.Tests.Host;

/// <summary>Mapped by the program's MapControllers, which scans every loaded assembly.</summary>
[Route("api/echo/")]
public class EchoController : ApiController
{
    /// <summary>
    /// The times query value defaults to 1 and the name is repeated that many times, so name ab
    /// with times=2 gives abab.
    /// </summary>
    [HttpGet("{name}")]
    public ActionResult<string> Get([FromRoute] string name, [FromQuery] int times = 1)
        => Ok(string.Concat(Enumerable.Repeat(name, times)));

    [HttpGet("{name}/broken")]
    public ActionResult<string> Broken([FromRoute] string name) => throw new InvalidOperationException("store down");

    /// <summary>
    /// The 300 ms delay keeps two calls open at once, so the path read from HttpContext after the
    /// await shows whether each request still sees its own context.
    /// </summary>
    [HttpGet("{name}/late")]
    public async Task<ActionResult<string>> Late([FromRoute] string name)
    {
        await Task.Delay(300);
        return Ok(HttpContext.Request.Url.RawWithoutQuery);
    }
}

/// <summary>Counts the starts and stops ZHost gives it.</summary>
public class CountingHostedService : IHostedService
{
    /// <summary>
    /// Public fields let tests snapshot and compare the counts; Interlocked keeps starts and stops
    /// made at the same time from losing increments.
    /// </summary>
    public int Starts, Stops;
    public Task StartAsync(CancellationToken cancellationToken) => Task.FromResult(Interlocked.Increment(ref Starts));
    public Task StopAsync(CancellationToken cancellationToken) => Task.FromResult(Interlocked.Increment(ref Stops));
}

public class WebHostTests
{
    [Fact]
    public async Task Serves_mapped_routes_the_openapi_document_and_404_for_unknown_paths()
    {
        var client = TestHost.Client;

        // The reply body is JSON, so the string result arrives in quotes.
        var echo = await client.GetAsync("api/echo/ab?times=2");
        Assert.Equal(HttpStatusCode.OK, echo.StatusCode);
        Assert.Equal("\"abab\"", await echo.Content.ReadAsStringAsync());

        // A query value that cannot bind to int gives 400 instead of reaching the action.
        var badQuery = await client.GetAsync("api/echo/ab?times=x");
        Assert.Equal(HttpStatusCode.BadRequest, badQuery.StatusCode);

        // An exception thrown inside the action comes back as 500.
        Assert.Equal(HttpStatusCode.InternalServerError, (await client.GetAsync("api/echo/ab/broken")).StatusCode);

        var document = await client.GetStringAsync("swagger/swagger.json");
        Assert.Contains("\"openapi\": \"3.", document);
        Assert.Contains("/api/echo/{name}", document);

        var page = await client.GetAsync("swagger");
        Assert.Contains("swagger-ui", await page.Content.ReadAsStringAsync());

        // Two overlapping requests from one address each read their own request.
        var late = await Task.WhenAll(client.GetStringAsync("api/echo/a/late"), client.GetStringAsync("api/echo/b/late"));
        Assert.Equal(["\"/api/echo/a/late\"", "\"/api/echo/b/late\""], late);

        // Unknown paths answer 404 with the plain text Not Found, not with a JSON body.
        var unknown = await client.GetAsync("api/nothing-here");
        Assert.Equal(HttpStatusCode.NotFound, unknown.StatusCode);
        Assert.Equal("Not Found", await unknown.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task ZHost_allows_each_transition_once_and_forbids_the_rest()
    {
        // The value is discarded; only the read of TestHost.Client matters here.
        _ = TestHost.Client;
        var port = TestHost.FreePort();
        var client = new HttpClient { BaseAddress = new Uri($"http://127.0.0.1:{port}/") };
        // A host on a fresh port, separate from the shared test host.
        var host = new ZHost(new WebHostBuilder(new WebserverSettings("127.0.0.1", port)));
        Assert.Equal(ZHostServiceStatus.CREATED, host.Status);

        Assert.Equal(ZHostServiceStatus.RUNNING, host.Run().Value);
        // Polls until the server answers before the forbidden transitions are tried.
        TestHost.WaitUntilServing(client);
        AssertForbidden(host.Run(), ZHostErrors.CANNOT_START);
        // A running host refuses Dispose; it has to be stopped first.
        AssertForbidden(host.Dispose(), ZHostErrors.CANNOT_DISPOSE);

        Assert.Equal(ZHostServiceStatus.STOPPED, (await host.Stop()).Value);
        // Once stopped, nothing listens on the port, so the request itself fails instead of
        // returning a status.
        await Assert.ThrowsAsync<HttpRequestException>(() => client.GetAsync("swagger"));
        AssertForbidden(await host.Stop(), ZHostErrors.CANNOT_STOP);

        // A stopped host may run again; only a disposed one is final.
        Assert.Equal(ZHostServiceStatus.RUNNING, host.Run().Value);
        TestHost.WaitUntilServing(client);
        Assert.Equal(ZHostServiceStatus.STOPPED, (await host.Stop()).Value);
        Assert.Equal(ZHostServiceStatus.DISPOSED, host.Dispose().Value);

        AssertForbidden(host.Run(), ZHostErrors.CANNOT_START);
        AssertForbidden(await host.Stop(), ZHostErrors.CANNOT_STOP);
        AssertForbidden(host.Dispose(), ZHostErrors.CANNOT_DISPOSE);

        // A host that never ran can be disposed straight from CREATED, and it can reuse the port
        // because it never binds it.
        var unused = new ZHost(new WebHostBuilder(new WebserverSettings("127.0.0.1", port)));
        Assert.Equal(ZHostServiceStatus.DISPOSED, unused.Dispose().Value);
    }

    [Fact]
    public async Task A_preflight_allows_the_requesting_origin_when_several_are_configured()
    {
        _ = TestHost.Client;
        var port = TestHost.FreePort();
        var web = new WebHostBuilder(new WebserverSettings("127.0.0.1", port)).UseCors(["http://a.test", "http://b.test"]);
        web.Start();
        try
        {
            var preflight = new HttpRequestMessage(System.Net.Http.HttpMethod.Options, $"http://127.0.0.1:{port}/api/echo/ab") { Headers = { { "Origin", "http://b.test" } } };
            var response = await new HttpClient().SendAsync(preflight);
            // Only the origin that asked is echoed back, as a single value, not the whole
            // configured list.
            Assert.Equal(["http://b.test"], response.Headers.GetValues("Access-Control-Allow-Origin"));
        }
        finally
        {
            web.Stop();
        }
    }

    [Fact]
    public async Task ZHost_whose_server_cannot_start_stops_the_hosted_services_it_started()
    {
        // The test host already serves on its port, so a second server there cannot start. The
        // failed start may come before or after Run starts the service; either way none is left
        // running.
        var (starts, stops) = (TestHost.HostedService.Starts, TestHost.HostedService.Stops);
        var host = new ZHost(new WebHostBuilder(new WebserverSettings("127.0.0.1", TestHost.Client.BaseAddress!.Port)));
        host.Run();
        // Starts minus stops since the snapshot; the counters are shared with the test host, so
        // only the difference counts.
        int Running() => TestHost.HostedService.Starts - starts - (TestHost.HostedService.Stops - stops);
        // Polls up to 100 times at 50 ms, about 5 seconds, until the host reports STOPPED and
        // every start has a matching stop.
        for (var i = 0; i < 100 && (host.Status != ZHostServiceStatus.STOPPED || Running() != 0); i++) await Task.Delay(50);

        Assert.Equal(ZHostServiceStatus.STOPPED, host.Status);
        Assert.Equal(0, Running());
    }

    /// <summary>
    /// A refused transition must be an error of type Forbidden carrying the expected ZHostErrors
    /// code.
    /// </summary>
    private static void AssertForbidden(ErrorOr<ZHostServiceStatus> result, string code)
    {
        Assert.True(result.IsError);
        Assert.Equal(ErrorType.Forbidden, result.FirstError.Type);
        Assert.Equal(code, result.FirstError.Code);
    }
}
