/*
 * Drives HttpRetryHandler over a scripted inner handler. Each test passes a sequence of response
 * factories and then checks the final status and the request bodies the inner handler recorded;
 * the count of those bodies is how the tests measure the number of sends. The helpers build
 * responses, throw transport failures and zero the base delay, and SendAsync wires up the handler
 * chain.
 */
using System.Net;

namespace Refit.Tests;

public class HttpRetryHandlerTests
{
    /// <summary>
    /// Returns a factory rather than a response, so each send gets a fresh message. The header is
    /// added without validation, so a test can pass any raw Retry-After value.
    /// </summary>
    static Func<HttpResponseMessage> Status(HttpStatusCode status, string? retryAfter = null) => () =>
    {
        var response = new HttpResponseMessage(status);
        if (retryAfter is not null)
            response.Headers.TryAddWithoutValidation("Retry-After", retryAfter);
        return response;
    };

    /// <summary>
    /// Simulates a transport failure, the exception that RetryHttpRequestExceptions governs.
    /// </summary>
    static Func<HttpResponseMessage> Fail => () => throw new HttpRequestException("connection refused");

    /// <summary>
    /// A zero base delay makes the scaled backoff zero, so retries don't wait. The configure
    /// callback runs afterwards and can still override BaseDelay.
    /// </summary>
    static HttpRetryOptions Fast(Action<HttpRetryOptions>? configure = null)
    {
        var options = new HttpRetryOptions { BaseDelay = TimeSpan.Zero };
        configure?.Invoke(options);
        return options;
    }

    /// <summary>
    /// Only non-GET requests carry a JSON body, so Bodies shows whether a replayed request sent the
    /// same content.
    /// </summary>
    static async Task<(HttpStatusCode Status, List<string?> Bodies)> SendAsync(
        HttpRetryOptions options, HttpMethod method, params Func<HttpResponseMessage>[] script)
    {
        var inner = new ScriptedHandler(script);
        using var client = new HttpClient(new HttpRetryHandler(options) { InnerHandler = inner });
        using var request = new HttpRequestMessage(method, "http://api.test/orders");
        if (method != HttpMethod.Get)
            request.Content = new StringContent("{\"id\":7}");
        using var response = await client.SendAsync(request);
        return (response.StatusCode, inner.Bodies);
    }

    [Fact]
    public async Task OptedInPostIsReplayedWithTheSameBody()
    {
        var (status, bodies) = await SendAsync(
            Fast(o => o.RetryUnsafeMethods = true), HttpMethod.Post,
            Status(HttpStatusCode.ServiceUnavailable), Status(HttpStatusCode.OK));

        Assert.Equal(HttpStatusCode.OK, status);
        // Both sends saw the same body, so the content was buffered and set again on the second
        // request rather than consumed by the first.
        Assert.Equal(["{\"id\":7}", "{\"id\":7}"], bodies);
    }

    [Fact]
    public async Task ResponseRulesDecideHowOftenARequestIsSent()
    {
        // MaxRetries = 2 allows three sends in total: the first plus two retries. After that, the
        // last 502 is returned as it is.
        var spent = await SendAsync(Fast(o => o.MaxRetries = 2), HttpMethod.Get,
            Status(HttpStatusCode.BadGateway), Status(HttpStatusCode.BadGateway), Status(HttpStatusCode.BadGateway));
        Assert.Equal((HttpStatusCode.BadGateway, 3), (spent.Status, spent.Bodies.Count));

        var notFound = await SendAsync(Fast(), HttpMethod.Get, Status(HttpStatusCode.NotFound));
        Assert.Single(notFound.Bodies);

        // A POST without RetryUnsafeMethods is sent once, even on a retryable 503.
        var unsafeMethod = await SendAsync(Fast(), HttpMethod.Post, Status(HttpStatusCode.ServiceUnavailable));
        Assert.Equal((HttpStatusCode.ServiceUnavailable, 1), (unsafeMethod.Status, unsafeMethod.Bodies.Count));

        // A 60-second Retry-After is not waited for, so the 429 comes back after a single send.
        var hintTooLong = await SendAsync(Fast(), HttpMethod.Get, Status(HttpStatusCode.TooManyRequests, "60"));
        Assert.Equal((HttpStatusCode.TooManyRequests, 1), (hintTooLong.Status, hintTooLong.Bodies.Count));

        // The predicate takes the place of the status rules. The 404 is retried, and the following
        // 503, which the predicate rejects, ends the run after two sends.
        var predicate = await SendAsync(Fast(o => o.ShouldRetry = r => r.StatusCode == HttpStatusCode.NotFound), HttpMethod.Get,
            Status(HttpStatusCode.NotFound), Status(HttpStatusCode.ServiceUnavailable));
        Assert.Equal((HttpStatusCode.ServiceUnavailable, 2), (predicate.Status, predicate.Bodies.Count));
    }

    [Fact]
    public async Task TransportFailuresAreRetriedOnlyWhenAllowed()
    {
        // By default a thrown HttpRequestException is retried, and the second scripted response
        // answers.
        var retried = await SendAsync(Fast(), HttpMethod.Get, Fail, Status(HttpStatusCode.OK));
        Assert.Equal((HttpStatusCode.OK, 2), (retried.Status, retried.Bodies.Count));

        // Built by hand because SendAsync would throw before returning Bodies. With transport
        // retries off, the exception reaches the caller after one send.
        var inner = new ScriptedHandler(Fail, Status(HttpStatusCode.OK));
        using var client = new HttpClient(new HttpRetryHandler(Fast(o => o.RetryHttpRequestExceptions = false)) { InnerHandler = inner });
        await Assert.ThrowsAsync<HttpRequestException>(() => client.GetAsync("http://api.test/orders"));
        Assert.Single(inner.Bodies);
    }

    [Fact]
    public async Task BodyOverTheBufferLimitThrows()
    {
        // The 4-byte limit is below the 8-byte body, so buffering the PUT for replay fails with a
        // message that names the option.
        var options = Fast(o => { o.RetryUnsafeMethods = true; o.MaxRequestContentBufferSize = 4; });

        var error = await Assert.ThrowsAsync<HttpRequestException>(
            () => SendAsync(options, HttpMethod.Put, Status(HttpStatusCode.OK)));
        Assert.Contains("MaxRequestContentBufferSize", error.Message);
    }

    [Fact]
    public void BadOptionsAreRejectedWhenTheHandlerIsBuilt()
    {
        // Options are checked in the constructor: a one-minute base delay, a NaN jitter ratio and
        // an undefined jitter mode each throw.
        Assert.Throws<ArgumentOutOfRangeException>(() => new HttpRetryHandler(new HttpRetryOptions { BaseDelay = TimeSpan.FromMinutes(1) }));
        Assert.Throws<ArgumentOutOfRangeException>(() => new HttpRetryHandler(new HttpRetryOptions { JitterRatio = double.NaN }));
        Assert.Throws<ArgumentOutOfRangeException>(() => new HttpRetryHandler(new HttpRetryOptions { JitterMode = (RetryJitterMode)7 }));
    }
}
