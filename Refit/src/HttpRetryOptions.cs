using System.Diagnostics;
using System.Net;
using System.Net.Http;

namespace Refit;

/// <summary>Configures the bounded HTTP retry handler.</summary>
[DebuggerDisplay("MaxRetries = {MaxRetries}")]
public sealed class HttpRetryOptions
{
    /// <summary>Gets or sets the maximum number of retries after the initial attempt.</summary>
    public int MaxRetries { get; set; } = 3;

    /// <summary>Gets or sets the base retry delay.</summary>
    public TimeSpan BaseDelay
    {
        // These properties forward to Backoff, Replay and Responses, so both paths set the same
        // value; nothing is checked until a handler is built.
        get => Backoff.BaseDelay;
        set => Backoff.BaseDelay = value;
    }

    /// <summary>Gets or sets the maximum calculated or Retry-After delay.</summary>
    public TimeSpan MaxDelay
    {
        get => Backoff.MaxDelay;
        // Must be at least BaseDelay and at most uint.MaxValue - 1 milliseconds.
        set => Backoff.MaxDelay = value;
    }

    /// <summary>Gets or sets whether exponential backoff jitter is enabled.</summary>
    public bool UseJitter
    {
        get => Backoff.UseJitter;
        set => Backoff.UseJitter = value;
    }

    /// <summary>Gets or sets how local backoff jitter is sampled.</summary>
    public RetryJitterMode JitterMode
    {
        get => Backoff.JitterMode;
        // Undefined enum values are rejected by the handler.
        set => Backoff.JitterMode = value;
    }

    /// <summary>
    /// Gets or sets the fraction used to scale symmetric jitter around the exponential backoff delay.
    /// </summary>
    public double JitterRatio
    {
        get => Backoff.JitterRatio;
        // Must lie in [0, 1], and is used only in symmetric mode.
        set => Backoff.JitterRatio = value;
    }

    /// <summary>
    /// Gets or sets the multiplier range <c>[1, 1+ratio]</c> applied only to server delay
    /// hints: these are server-asserted lower bounds, so we may sleep longer but never shorter.
    /// The jittered value is clamped to <see cref="MaxDelay"/>.
    /// </summary>
    public double ServerDelayJitterRatio
    {
        get => Backoff.ServerDelayJitterRatio;
        set => Backoff.ServerDelayJitterRatio = value;
    }

    /// <summary>Gets or sets whether unsafe HTTP methods may be replayed. The default is safe methods only.</summary>
    public bool RetryUnsafeMethods
    {
        get => Replay.RetryUnsafeMethods;
        // When false, non-safe methods skip retry entirely, body buffering included.
        set => Replay.RetryUnsafeMethods = value;
    }

    /// <summary>Gets or sets the maximum request content replay buffer size in bytes.</summary>
    public int MaxRequestContentBufferSize
    {
        get => Replay.MaxRequestContentBufferSize;
        // Must be positive.
        set => Replay.MaxRequestContentBufferSize = value;
    }

    /// <summary>Gets or sets whether <see cref="HttpRequestException"/> may trigger retries.</summary>
    public bool RetryHttpRequestExceptions
    {
        get => Replay.RetryHttpRequestExceptions;
        // When false, a transport failure surfaces on the first attempt.
        set => Replay.RetryHttpRequestExceptions = value;
    }

    /// <summary>
    /// Gets or sets a caller-owned predicate that decides whether a completed
    /// <see cref="HttpResponseMessage"/> should be handled by Refit retry.
    /// When <see langword="null"/>, Refit retries transient status codes and
    /// <see cref="HttpStatusCode.Forbidden"/> responses that carry
    /// a server delay hint.
    /// </summary>
    /// <remarks>
    /// Evaluated within <see cref="HttpRetryHandler.SendAsync"/>,
    /// so any exception thrown by this delegate aborts the request pipeline and surfaces
    /// to the direct caller of that <see cref="HttpClient"/>.
    /// </remarks>
    public Func<HttpResponseMessage, bool>? ShouldRetry
    {
        get => Responses.ShouldRetry;
        // When set, its result replaces the status-code rules entirely.
        set => Responses.ShouldRetry = value;
    }

    /// <summary>
    /// Gets or sets the delay source between attempts. Defaults to awaiting the committed
    /// <c>Retry-After</c> value. The provider runs on the calling HTTP pipeline and must not
    /// block indefinitely; use <see cref="CancellationToken"/> for bounded custom waits.
    /// </summary>
    public Func<HttpResponseMessage, DateTimeOffset, CancellationToken, TimeSpan?>? DelayProvider
    {
        get => Responses.DelayProvider;
        // A null provider or a null result uses local backoff. A negative result, or one over
        // MaxDelay, returns the response without retrying.
        set => Responses.DelayProvider = value;
    }

    /// <summary>Gets the duration and jitter values for retry delays.</summary>
    public HttpRetryBackoffOptions Backoff { get; } = new();

    /// <summary>Gets the request replay policy and buffer limits.</summary>
    public HttpRetryReplayOptions Replay { get; } = new();

    /// <summary>Gets the response predicate and server delay provider.</summary>
    public HttpRetryResponsesOptions Responses { get; } = new();

    /// <summary>Gets or sets the clock used for backoff and Retry-After calculations.</summary>
    public TimeProvider TimeProvider { get; set; } = TimeProvider.System;
}
