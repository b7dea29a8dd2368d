/*
 * Tests the RetryDelayProviders functions that turn response headers into a wait. Each is called
 * with a fixed clock and a built response, and the result, a TimeSpan or null when there is no
 * usable hint, is compared with the expected value. The cases cover plain Retry-After, vendor
 * millisecond headers that fall back to Retry-After, rate-limit resets gated on status and
 * remaining count, and malformed or repeated values.
 */
using System.Net;

namespace Refit.Tests;

public class RetryDelayProvidersTests
{
    /// <summary>
    /// A fixed "now" lets date-based hints give exact differences, since the providers take the
    /// clock as an argument.
    /// </summary>
    static readonly DateTimeOffset Now = new(2026, 3, 1, 12, 0, 0, TimeSpan.Zero);

    static HttpResponseMessage Response(HttpStatusCode status, params (string Name, string Value)[] headers)
    {
        var response = new HttpResponseMessage(status);
        foreach (var (name, value) in headers)
            response.Headers.TryAddWithoutValidation(name, value);
        return response;
    }

    /// <summary>
    /// Calls a provider with that fixed time and no cancellation.
    /// </summary>
    static TimeSpan? Read(
        Func<HttpResponseMessage, DateTimeOffset, CancellationToken, TimeSpan?> provider,
        HttpStatusCode status, params (string, string)[] headers) =>
        provider(Response(status, headers), Now, CancellationToken.None);

    [Fact]
    public void RetryAfterReadsSecondsAndDates()
    {
        Assert.Equal(TimeSpan.FromSeconds(120), Read(RetryDelayProviders.RetryAfter, HttpStatusCode.ServiceUnavailable, ("Retry-After", "120")));
        // An HTTP date 90 seconds after Now, in the RFC 1123 "R" format, gives 90 seconds.
        Assert.Equal(TimeSpan.FromSeconds(90), Read(RetryDelayProviders.RetryAfter, HttpStatusCode.ServiceUnavailable, ("Retry-After", Now.AddSeconds(90).ToString("R"))));
    }

    [Fact]
    public void MillisecondHeadersFallBackToRetryAfter()
    {
        // When both headers are present the millisecond header wins: 250 ms, not 9 s.
        Assert.Equal(TimeSpan.FromMilliseconds(250), Read(RetryDelayProviders.Azure, HttpStatusCode.TooManyRequests, ("x-ms-retry-after-ms", "250"), ("Retry-After", "9")));
        Assert.Equal(TimeSpan.FromMilliseconds(40), Read(RetryDelayProviders.Azure, HttpStatusCode.TooManyRequests, ("retry-after-ms", "40")));
        Assert.Equal(TimeSpan.FromSeconds(9), Read(RetryDelayProviders.Azure, HttpStatusCode.TooManyRequests, ("Retry-After", "9")));
        Assert.Equal(TimeSpan.FromMilliseconds(1500), Read(RetryDelayProviders.Aws, HttpStatusCode.TooManyRequests, ("x-amz-retry-after", "1500")));
        Assert.Equal(TimeSpan.FromSeconds(3), Read(RetryDelayProviders.Aws, HttpStatusCode.TooManyRequests, ("Retry-After", "3")));
    }

    [Fact]
    public void GitHubReadsTheResetOnlyWhenNoRequestsRemain()
    {
        // A Unix time five minutes after Now.
        var reset = ("x-ratelimit-reset", Now.AddMinutes(5).ToUnixTimeSeconds().ToString());

        Assert.Equal(TimeSpan.FromMinutes(5), Read(RetryDelayProviders.GitHub, HttpStatusCode.Forbidden, ("x-ratelimit-remaining", "0"), reset));
        Assert.Equal(TimeSpan.FromMinutes(5), Read(RetryDelayProviders.GitHub, HttpStatusCode.TooManyRequests, ("x-ratelimit-remaining", "0"), reset));
        // With requests still remaining, or on a 503, the reset is ignored.
        Assert.Null(Read(RetryDelayProviders.GitHub, HttpStatusCode.Forbidden, ("x-ratelimit-remaining", "12"), reset));
        Assert.Null(Read(RetryDelayProviders.GitHub, HttpStatusCode.ServiceUnavailable, ("x-ratelimit-remaining", "0"), reset));
    }

    [Fact]
    public void JiraReadsTheIsoResetOnTooManyRequests()
    {
        var reset = ("X-RateLimit-Reset", "2026-03-01T12:00:30Z");

        Assert.Equal(TimeSpan.FromSeconds(30), Read(RetryDelayProviders.Jira, HttpStatusCode.TooManyRequests, reset));
        // 13:00:30+01:00 is 12:00:30 UTC, so the offset is applied and the wait is still 30
        // seconds.
        Assert.Equal(TimeSpan.FromSeconds(30), Read(RetryDelayProviders.Jira, HttpStatusCode.TooManyRequests, ("X-RateLimit-Reset", "2026-03-01T13:00:30+01:00")));
        Assert.Null(Read(RetryDelayProviders.Jira, HttpStatusCode.ServiceUnavailable, reset));
    }

    [Fact]
    public void MalformedOrRepeatedHeadersGiveNull()
    {
        Assert.Null(Read(RetryDelayProviders.RetryAfter, HttpStatusCode.ServiceUnavailable, ("Retry-After", "soon")));
        // A negative count gives null rather than no wait.
        Assert.Null(Read(RetryDelayProviders.Azure, HttpStatusCode.ServiceUnavailable, ("x-ms-retry-after-ms", "-5")));
        // Two Retry-After values are ambiguous, so the header must appear exactly once.
        Assert.Null(Read(RetryDelayProviders.RetryAfter, HttpStatusCode.ServiceUnavailable, ("Retry-After", "1"), ("Retry-After", "2")));
        // A fractional value in the Seconds format is not read and gives null.
        Assert.Null(RetryDelayProviders.ReadHeader(
            Response(HttpStatusCode.ServiceUnavailable, ("Retry-Seconds", "1.5")), "Retry-Seconds", RetryHeaderFormat.Seconds, Now, CancellationToken.None));
    }
}
