/*
 * A delegating handler that resends a request up to a configured number of extra times. SendAsync
 * first decides whether the request may be replayed at all, buffers its body once, then loops,
 * sending a fresh clone on each attempt. Transport exceptions and retryable responses lead to a
 * wait, taken from the delay provider's hint or from exponential backoff with jitter, bounded by
 * MaxDelay. The options are validated and copied into a RetryConfiguration by the constructor, and
 * the handler reads only that snapshot afterwards.
 */
using System.Diagnostics;
using System.Net.Http.Headers;

namespace Refit;

/// <summary>A bounded HTTP retry handler.</summary>
[DebuggerDisplay("HTTP retry handler")]
public sealed class HttpRetryHandler : DelegatingHandler
{
    /// <summary>
    /// Maps a jitter sample s to 2*s-1 before scaling by the ratio; for example s = 0.75 with ratio
    /// 0.2 gives 1 + 0.5*0.2 = 1.1.
    /// </summary>
    private const double SymmetricSampleRange = 2;

    /// <summary>
    /// Snapshot built by ValidateOptions.
    /// </summary>
    private readonly RetryConfiguration _options;

    /// <summary>Initializes a new instance of the <see cref="HttpRetryHandler"/> class.</summary>
    /// <param name="options">The retry options.</param>
    public HttpRetryHandler(HttpRetryOptions options) => _options = ValidateOptions(options);

    /// <summary>Initializes a new instance of the <see cref="HttpRetryHandler"/> class.</summary>
    public HttpRetryHandler() : this(new HttpRetryOptions())
    {
    }

    /// <inheritdoc/>
    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(request);
        // With no retries, or an unsafe method while unsafe replay is off, the request goes
        // straight through without buffering or cloning.
        if (_options.MaxRetries == 0 ||
            (!_options.Replay.RetryUnsafeMethods && !IsSafe(request.Method)))
        {
            return await base.SendAsync(request, cancellationToken).ConfigureAwait(false);
        }

        // The body is read once so every attempt can carry its own copy; this is null when the
        // request has no content, and its size is capped by MaxRequestContentBufferSize.
        var body = await BufferContentAsync(request.Content, cancellationToken).ConfigureAwait(false);

        // Attempt 0 is the first send, so MaxRetries = 3 allows attempts 0 to 3, four sends in
        // all.
        for (var attempt = 0;; attempt++)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // An HttpRequestMessage cannot be sent twice, so each attempt gets a new clone, which
            // is disposed at the end of its iteration.
            using var copy = CloneRequest(request, body);
            HttpResponseMessage response;
            try
            {
                response = await base.SendAsync(copy, cancellationToken).ConfigureAwait(false);
            }
            catch (HttpRequestException) when (CanRetryException(attempt, cancellationToken))
            {
                // No response exists here, so there is no server hint and the computed backoff is
                // used.
                await HttpRetryCompatibility.DelayAsync(
                    GetBackoff(attempt),
                    _options.TimeProvider,
                    cancellationToken).ConfigureAwait(false);
                continue;
            }

            TimeSpan delay;
            try
            {
                // The attempt limit is checked first, so on the last attempt neither the delay
                // provider nor ShouldRetry is called.
                if (attempt >= _options.MaxRetries ||
                    !TryGetDelay(response, attempt, cancellationToken, out delay))
                {
                    // The caller owns a returned final response.  Keep its
                    // diagnostic request identity, but do not propagate the
                    // disposed clone when this handler created it.
                    if (ReferenceEquals(response.RequestMessage, copy))
                    {
                        response.RequestMessage = request;
                    }

                    return response;
                }
            }
            catch
            {
                // A delegate in TryGetDelay may throw; the response would then have no owner, so
                // it is disposed before rethrowing.
                response.Dispose();
                throw;
            }

            // The discarded response is disposed before the wait so it does not hold its
            // connection while sleeping.
            response.Dispose();
            await HttpRetryCompatibility.DelayAsync(
                delay,
                _options.TimeProvider,
                cancellationToken).ConfigureAwait(false);
        }
    }

    private static RetryConfiguration ValidateOptions(HttpRetryOptions options)
    {
        ArgumentNullException.ThrowIfNull(options);
        ArgumentOutOfRangeException.ThrowIfNegative(options.MaxRetries);
        // BaseDelay must lie between zero and MaxDelay inclusive.
        if (options.BaseDelay < TimeSpan.Zero ||
            options.BaseDelay > options.MaxDelay)
        {
            throw new ArgumentOutOfRangeException(nameof(options.BaseDelay));
        }

        // Reject bounds above the largest supported timer period.
        if (options.MaxDelay.TotalMilliseconds > uint.MaxValue - 1)
        {
            throw new ArgumentOutOfRangeException(nameof(options.MaxDelay));
        }

        // A zero or negative buffer size is rejected.
        ArgumentOutOfRangeException.ThrowIfNegativeOrZero(options.MaxRequestContentBufferSize);
        ArgumentNullException.ThrowIfNull(options.TimeProvider);
        // Catches integers cast to RetryJitterMode that name no member.
        if (!Enum.IsDefined(options.JitterMode))
        {
            throw new ArgumentOutOfRangeException(nameof(options.JitterMode));
        }

        ValidateJitterRatio(options.JitterRatio, nameof(options.JitterRatio));
        ValidateJitterRatio(options.ServerDelayJitterRatio, nameof(options.ServerDelayJitterRatio));
        // Nested values are copied out, so later changes to the options object do not reach the
        // handler; delegate references are kept as they are.
        return new RetryConfiguration(
            options.MaxRetries,
            new(
                options.BaseDelay,
                options.MaxDelay,
                new(
                    options.JitterRatio,
                    options.ServerDelayJitterRatio,
                    options.JitterMode,
                    options.UseJitter)),
            new(
                options.MaxRequestContentBufferSize,
                options.RetryUnsafeMethods,
                options.RetryHttpRequestExceptions),
            new(options.ShouldRetry, options.DelayProvider),
            options.TimeProvider);
    }

    /// <summary>
    /// Only these four methods count as safe to replay by default.
    /// </summary>
    private static bool IsSafe(HttpMethod method) => method == HttpMethod.Get || method == HttpMethod.Head || method == HttpMethod.Options || method == HttpMethod.Trace;

    /// <summary>
    /// Statuses 408, 429, 500, 502, 503 and 504.
    /// </summary>
    private static bool IsTransient(System.Net.HttpStatusCode status) => status is
        System.Net.HttpStatusCode.RequestTimeout or
        System.Net.HttpStatusCode.TooManyRequests or
        System.Net.HttpStatusCode.InternalServerError or
        System.Net.HttpStatusCode.BadGateway or
        System.Net.HttpStatusCode.ServiceUnavailable or
        System.Net.HttpStatusCode.GatewayTimeout;

    private static void ValidateJitterRatio(double ratio, string name)
    {
        // NaN fails every comparison, so it needs its own check.
        if (ratio is < 0 or > 1 || double.IsNaN(ratio))
        {
            throw new ArgumentOutOfRangeException(name);
        }
    }

    private static HttpRequestMessage CloneRequest(HttpRequestMessage request, byte[]? body)
    {
        var clone = HttpRetryCompatibility.CloneRequestMetadata(request);
        if (body is not null)
        {
            clone.Content = new ByteArrayContent(body);
            // Content headers such as Content-Type are copied without validation so they reach the
            // clone as they were set; Content is non-null here because a body is only buffered
            // when content exists.
            foreach (var header in request.Content!.Headers)
            {
                _ = clone.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
            }
        }

        return clone;
    }

    private async Task<byte[]?> BufferContentAsync(HttpContent? content, CancellationToken cancellationToken)
    {
        if (content is null)
        {
            return null;
        }

        // The buffer is disposed once ToArray has copied out its bytes.
        await using var buffer = new RetryRequestContentBuffer(
            _options.Replay.MaxRequestContentBufferSize,
            cancellationToken);
        await HttpRetryCompatibility.CopyContentAsync(content, buffer, cancellationToken).ConfigureAwait(false);
        return buffer.ToArray();
    }

    /// <summary>Gets whether an HTTP request exception can be retried before surfacing to the caller.</summary>
    private bool CanRetryException(int attempt, CancellationToken cancellationToken) =>
        _options.Replay.RetryHttpRequestExceptions &&
        attempt < _options.MaxRetries &&
        !cancellationToken.IsCancellationRequested;

    /// <summary>
    /// A hint from the delay provider takes precedence over backoff, and the provider is called
    /// before retry eligibility is known. A delay above MaxDelay is not clamped: a 60 s hint with
    /// MaxDelay 30 s returns the response to the caller instead of waiting.
    /// </summary>
    private bool TryGetDelay(
        HttpResponseMessage response,
        int attempt,
        CancellationToken cancellationToken,
        out TimeSpan delay)
    {
        var hint = _options.Responses.DelayProvider?.Invoke(response, _options.TimeProvider.GetUtcNow(), cancellationToken);
        delay = hint ?? GetBackoff(attempt);
        if (!ShouldRetryResponse(response, hint) || delay < TimeSpan.Zero)
        {
            return false;
        }

        // Skip the retry when the delay exceeds the configured maximum.
        if (delay > _options.Backoff.MaxDelay)
        {
            return false;
        }

        // Apply server-delay jitter for server delay hints only, and clamp it to the same MaxDelay bound.
        if (hint is not null)
        {
            if (_options.Backoff.Jitter.ServerDelayRatio > 0)
            {
                // This factor is never below 1, so the server's delay is only lengthened and then
                // clamped to MaxDelay.
                var jitterFactor = 1 + (_options.Backoff.Jitter.ServerDelayRatio * HttpRetryCompatibility.NextJitterSample());
                delay = TimeSpan.FromMilliseconds(Math.Min(_options.Backoff.MaxDelay.TotalMilliseconds, delay.TotalMilliseconds * jitterFactor));
            }
        }

        return true;
    }

    /// <summary>
    /// ?? binds more loosely than ||, so when a ShouldRetry predicate is set, its result alone
    /// decides; otherwise transient statuses, or 403 with a hint, qualify.
    /// </summary>
    private bool ShouldRetryResponse(HttpResponseMessage response, TimeSpan? hint) =>
        _options.Responses.ShouldRetry?.Invoke(response) ??
        IsTransient(response.StatusCode) || (response.StatusCode is System.Net.HttpStatusCode.Forbidden && hint is not null);

    private TimeSpan GetBackoff(int attempt)
    {
        // A zero base delay disables waiting entirely, jitter included.
        if (_options.Backoff.BaseDelay == TimeSpan.Zero)
        {
            return TimeSpan.Zero;
        }

        // The scaled value is clamped to MaxDelay before jitter and again after it.
        var exponential =
            Math.Min(
                _options.Backoff.MaxDelay.TotalMilliseconds,
                HttpRetryCompatibility.ScaleBackoff(_options.Backoff.BaseDelay.TotalMilliseconds, attempt));

        // Symmetric mode applies a [1-r, 1+r] multiplier; otherwise the raw sample scales the delay.
        if (_options.Backoff.Jitter.Enabled)
        {
            var sample = HttpRetryCompatibility.NextJitterSample();
            // In non-symmetric mode the raw sample itself is the multiplier.
            var jitterFactor = _options.Backoff.Jitter.Mode == RetryJitterMode.Symmetric
                ? 1 + (((SymmetricSampleRange * sample) - 1) * _options.Backoff.Jitter.Ratio)
                : sample;
            exponential = Math.Min(_options.Backoff.MaxDelay.TotalMilliseconds, exponential * jitterFactor);
        }

        return TimeSpan.FromMilliseconds(exponential);
    }
}
