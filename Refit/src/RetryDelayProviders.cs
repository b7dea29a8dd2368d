/*
 * Turns retry hints in HTTP response headers into a wait time. Each public provider tries its
 * headers in a fixed order and returns the first that parses, or null. ReadHeader checks its
 * arguments, fetches one header value and passes it to ParseValue, which handles Retry-After and
 * ISO 8601 itself and sends numeric formats to ParseNumber. Absolute times become a delay measured
 * from the caller's now.
 */
using System.Globalization;
using System.Net;
using System.Net.Http.Headers;
using System.Runtime.CompilerServices;

namespace Refit;

/// <summary>
/// Delay providers that read retry hints from response headers.
/// </summary>
public static class RetryDelayProviders
{
    /// <summary>
    /// Largest Unix second count accepted; bigger values return null instead of reaching
    /// DateTimeOffset.FromUnixTimeSeconds, which throws for seconds beyond its range.
    /// </summary>
    private const long MaxUnixTimeSeconds = 253402300799L;
    /// <summary>
    /// FFFFFFF makes fractional seconds optional, up to seven digits, and the Z is matched
    /// literally, so this format only fits values ending in Z.
    /// </summary>
    private const string IsoUtcTimestampFormat = "yyyy-MM-dd'T'HH:mm:ss.FFFFFFF'Z'";
    /// <summary>
    /// zzz requires an explicit offset such as +02:00 for values without a trailing Z.
    /// </summary>
    private const string IsoOffsetTimestampFormat = "yyyy-MM-dd'T'HH:mm:ss.FFFFFFFzzz";

    /// <summary>
    /// Reads the standard <c>Retry-After</c> header.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static TimeSpan? RetryAfter(
        HttpResponseMessage response,
        DateTimeOffset now,
        CancellationToken cancellationToken
    ) => ReadHeader(response, "Retry-After", RetryHeaderFormat.RetryAfter, now, cancellationToken);

    /// <summary>
    /// Reads the millisecond retry headers, falling back to <c>Retry-After</c>.
    /// </summary>
    public static TimeSpan? Azure(
        HttpResponseMessage response,
        DateTimeOffset now,
        CancellationToken cancellationToken
    ) =>
        ReadHeader(
            response,
            "x-ms-retry-after-ms",
            RetryHeaderFormat.Milliseconds,
            now,
            cancellationToken
        )
        ?? ReadHeader(
            response,
            "retry-after-ms",
            RetryHeaderFormat.Milliseconds,
            now,
            cancellationToken
        )
        ?? RetryAfter(response, now, cancellationToken);

    /// <summary>
    /// Reads the millisecond retry header, falling back to <c>Retry-After</c>.
    /// </summary>
    public static TimeSpan? Aws(
        HttpResponseMessage response,
        DateTimeOffset now,
        CancellationToken cancellationToken
    ) =>
        ReadHeader(
            response,
            "x-amz-retry-after",
            RetryHeaderFormat.Milliseconds,
            now,
            cancellationToken
        ) ?? RetryAfter(response, now, cancellationToken);

    /// <summary>
    /// Reads <c>Retry-After</c>, then the rate-limit reset time when no requests remain.
    /// </summary>
    public static TimeSpan? GitHub(
        HttpResponseMessage response,
        DateTimeOffset now,
        CancellationToken cancellationToken
    )
    {
        // Retry-After wins over the rate-limit headers whenever it parses.
        var retryAfter = RetryAfter(response, now, cancellationToken);
        if (retryAfter.HasValue)
        {
            return retryAfter;
        }

        // The reset header is only read on 403 or 429 responses whose remaining count is exactly
        // zero; otherwise no hint is returned.
        if (
            response.StatusCode is not (HttpStatusCode.Forbidden or HttpStatusCode.TooManyRequests)
            || !HasZeroRemaining(response)
        )
        {
            return null;
        }

        // x-ratelimit-reset holds an absolute Unix time in seconds, so the result is the time left
        // until then, or zero if it has passed.
        return ReadHeader(
            response,
            "x-ratelimit-reset",
            RetryHeaderFormat.UnixTimeSeconds,
            now,
            cancellationToken
        );
    }

    /// <summary>
    /// Reads <c>Retry-After</c>, then the ISO 8601 rate-limit reset time on 429 responses.
    /// </summary>
    public static TimeSpan? Jira(
        HttpResponseMessage response,
        DateTimeOffset now,
        CancellationToken cancellationToken
    )
    {
        var retryAfter = RetryAfter(response, now, cancellationToken);
        if (retryAfter.HasValue)
        {
            return retryAfter;
        }

        // Unlike GitHub, only 429 qualifies and the remaining count is not checked.
        if (response.StatusCode != HttpStatusCode.TooManyRequests)
        {
            return null;
        }

        return ReadHeader(
            response,
            "X-RateLimit-Reset",
            RetryHeaderFormat.Iso8601Date,
            now,
            cancellationToken
        );
    }

    /// <summary>
    /// Reads a single retry header in the given format.
    /// </summary>
    public static TimeSpan? ReadHeader(
        HttpResponseMessage response,
        string headerName,
        RetryHeaderFormat format,
        DateTimeOffset now,
        CancellationToken cancellationToken
    )
    {
        ArgumentNullException.ThrowIfNull(response);
        ArgumentException.ThrowIfNullOrWhiteSpace(headerName);
        // Rejects enum values cast from undefined integers before any parsing.
        if (!Enum.IsDefined(format))
        {
            throw new ArgumentOutOfRangeException(nameof(format));
        }

        // Cancellation is checked once, before the header is read; parsing does not observe the
        // token.
        cancellationToken.ThrowIfCancellationRequested();
        var value = GetSingleHeader(response, headerName);
        // A missing header yields null so the providers can fall back with ??.
        return value is null ? null : ParseValue(value, format, now);
    }

    private static TimeSpan? ParseValue(string value, RetryHeaderFormat format, DateTimeOffset now)
    {
        if (format == RetryHeaderFormat.RetryAfter)
        {
            // RetryConditionHeaderValue accepts either delta seconds or an HTTP date; anything
            // else yields null.
            if (!RetryConditionHeaderValue.TryParse(value, out var condition))
            {
                return null;
            }

            // A delta is used as is; a date becomes the time remaining until it, measured from
            // now.
            return condition.Delta ?? Until(condition.Date.GetValueOrDefault(), now);
        }

        if (format == RetryHeaderFormat.Iso8601Date)
        {
            // The trailing character picks both format and style; AdjustToUniversal keeps a Z
            // value in UTC.
            var isUtc = value.Length > 0 && value[^1] == 'Z';
            if (
                !DateTimeOffset.TryParseExact(
                    value,
                    isUtc ? IsoUtcTimestampFormat : IsoOffsetTimestampFormat,
                    CultureInfo.InvariantCulture,
                    isUtc ? DateTimeStyles.AdjustToUniversal : DateTimeStyles.None,
                    out var date
                )
            )
            {
                return null;
            }

            return Until(date, now);
        }

        return ParseNumber(value, format, now);
    }

    private static TimeSpan? ParseNumber(string value, RetryHeaderFormat format, DateTimeOffset now)
    {
        // NumberStyles.None permits digits only, so signed, spaced or fractional values return
        // null.
        if (!long.TryParse(value, NumberStyles.None, CultureInfo.InvariantCulture, out var number))
        {
            return null;
        }

        if (format == RetryHeaderFormat.UnixTimeSeconds)
        {
            if (number > MaxUnixTimeSeconds)
            {
                return null;
            }

            return Until(DateTimeOffset.FromUnixTimeSeconds(number), now);
        }

        // Anything other than Milliseconds reaching this point is treated as seconds.
        var ticksPerUnit =
            format == RetryHeaderFormat.Milliseconds
                ? TimeSpan.TicksPerMillisecond
                : TimeSpan.TicksPerSecond;
        // Dividing rather than multiplying keeps the check itself from overflowing; for example
        // 1500 in milliseconds gives 1500 × 10,000 = 15,000,000 ticks, or 1.5 seconds.
        if (number > TimeSpan.MaxValue.Ticks / ticksPerUnit)
        {
            return null;
        }

        return TimeSpan.FromTicks(number * ticksPerUnit);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static string? GetSingleHeader(HttpResponseMessage response, string name) =>
        HttpRetryCompatibility.GetSingleHeader(response, name);

    /// <summary>
    /// Exact string comparison, so a value such as 00 does not count as zero.
    /// </summary>
    private static bool HasZeroRemaining(HttpResponseMessage response) =>
        GetSingleHeader(response, "x-ratelimit-remaining") == "0";

    /// <summary>
    /// Clamps past or equal dates to zero so the delay is never negative.
    /// </summary>
    private static TimeSpan Until(DateTimeOffset date, DateTimeOffset now) =>
        date > now ? date - now : TimeSpan.Zero;
}
