using System.Diagnostics;

namespace Refit;

/// <summary>Configures retry timing and jitter.</summary>
[DebuggerDisplay("HttpRetryBackoffOptions")]
public sealed class HttpRetryBackoffOptions
{
    /// <summary>
    /// Default cap of 30 s. A server hint beyond MaxDelay returns the response instead of waiting,
    /// while local backoff is clamped to it. It must be at least BaseDelay.
    /// </summary>
    private const int DefaultMaxDelaySeconds = 30;

    /// <summary>Gets or sets the base retry delay.</summary>
    public TimeSpan BaseDelay { get; set; } = TimeSpan.FromSeconds(1.0);

    /// <summary>Gets or sets the maximum calculated or Retry-After delay.</summary>
    public TimeSpan MaxDelay { get; set; } = TimeSpan.FromSeconds(DefaultMaxDelaySeconds);

    /// <summary>Gets or sets whether exponential backoff jitter is enabled.</summary>
    public bool UseJitter { get; set; } = true;

    /// <summary>
    /// Gets or sets the fraction used to scale symmetric jitter around the exponential backoff delay.
    /// </summary>
    public double JitterRatio { get; set; } = 0.2;

    /// <summary>
    /// Gets or sets the multiplier range <c>[1, 1+ratio]</c> applied only to server delay
    /// hints: these are server-asserted lower bounds, so we may sleep longer but never shorter.
    /// The jittered value is clamped to <see cref="MaxDelay"/>.
    /// </summary>
    public double ServerDelayJitterRatio { get; set; }

    /// <summary>Gets or sets how local backoff jitter is sampled.</summary>
    public RetryJitterMode JitterMode { get; set; }
}
