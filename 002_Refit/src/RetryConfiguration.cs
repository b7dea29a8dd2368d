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
