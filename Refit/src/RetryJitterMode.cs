namespace Refit;

/// <summary>Selects how local backoff jitter is sampled.</summary>
public enum RetryJitterMode
{
    /// <summary>
    /// Scales the delay by a multiplier in <c>[1 - JitterRatio, 1 + JitterRatio]</c>.
    /// </summary>
    Symmetric,

    /// <summary>Scales the delay by a sample in <c>[0, 1)</c>; JitterRatio is not used.</summary>
    Full,
}
