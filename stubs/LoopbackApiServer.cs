/*
 * A stand-in for a remote HTTP API, for the example: a server on the framework's own web server,
 * bound to 127.0.0.1 on a free port. Every answer is computed from the request it answers.
 */
using System.Collections.Concurrent;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

namespace Refit.Stubs;

/// <summary>
/// A loopback API with a flaky path, a multipart echo and a JSON stream.
/// </summary>
public sealed class LoopbackApiServer : IAsyncDisposable
{
    private readonly WebApplication _app;

    private LoopbackApiServer(WebApplication app, Uri baseAddress)
    {
        _app = app;
        BaseAddress = baseAddress;
    }

    /// <summary>
    /// The address that the server listens on, ending in a slash.
    /// </summary>
    public Uri BaseAddress { get; }

    /// <summary>
    /// Starts a server on 127.0.0.1 and a port that the system picks.
    /// </summary>
    /// <returns>The running server.</returns>
    public static async Task<LoopbackApiServer> StartAsync()
    {
        var builder = WebApplication.CreateSlimBuilder();
        builder.Logging.ClearProviders();
        var app = builder.Build();
        app.Urls.Add("http://127.0.0.1:0");
        var tries = new ConcurrentDictionary<string, int>();

        // Fails the first `failures` requests for a key with 503 and a Retry-After of one second,
        // then answers with how many tries it took.
        app.MapGet("/flaky/{key}", (string key, int failures, HttpResponse response) =>
        {
            var attempt = tries.AddOrUpdate(key, 1, (_, count) => count + 1);
            if (attempt > failures)
            {
                return Results.Text(attempt.ToString());
            }

            response.Headers.RetryAfter = "1";
            return Results.StatusCode(StatusCodes.Status503ServiceUnavailable);
        });

        app.MapPost("/echo-multipart", async (HttpRequest request) =>
        {
            var form = await request.ReadFormAsync();
            return string.Join(
                "\n",
                form.Files.Select(file => $"{file.Name}: {file.FileName}, {file.ContentType}, {file.Length} bytes"));
        });

        app.MapGet("/items", (int count) => Items(count));

        await app.StartAsync();
        // Once started, Urls holds the address with the port that was bound.
        return new LoopbackApiServer(app, new Uri(app.Urls.First() + "/"));
    }

    /// <inheritdoc/>
    public ValueTask DisposeAsync() => _app.DisposeAsync();

    private static async IAsyncEnumerable<object> Items(int count)
    {
        for (var number = 1; number <= count; number++)
        {
            // Written one by one, so the client reads each item as it comes.
            await Task.Yield();
            yield return new { number, square = number * number };
        }
    }
}
