/*
 * Groups retry settings into immutable value records: how many retries, backoff delays with
 * jitter, when request bodies and methods may be replayed, and response callbacks that decide
 * whether to retry and how long a server asks to wait.
 */
namespace Refit;

internal readonly record struct RetryJitterConfiguration(
    double Ratio,
    double ServerDelayRatio,
    RetryJitterMode Mode,
    bool Enabled
);

internal readonly record struct RetryReplayConfiguration(
    int MaxRequestContentBufferSize,
    bool RetryUnsafeMethods,
    bool RetryHttpRequestExceptions
);

internal readonly record struct RetryResponseConfiguration(
    Func<HttpResponseMessage, bool> ShouldRetry,
    Func<HttpResponseMessage, DateTimeOffset, CancellationToken, TimeSpan?> DelayProvider
);

internal readonly record struct RetryBackoffConfiguration(
    TimeSpan BaseDelay,
    TimeSpan MaxDelay,
    RetryJitterConfiguration Jitter
);

internal readonly record struct RetryConfiguration(
    int MaxRetries,
    RetryBackoffConfiguration Backoff,
    RetryReplayConfiguration Replay,
    RetryResponseConfiguration Responses,
    TimeProvider TimeProvider
);
