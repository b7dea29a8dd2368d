namespace Refit;

/// <summary>The format of a retry header's value, for <see cref="RetryDelayProviders.ReadHeader"/>.</summary>
public enum RetryHeaderFormat
{
    /// <summary>A <c>Retry-After</c> value: a number of seconds or an HTTP date.</summary>
    RetryAfter,

    /// <summary>A number of seconds to wait.</summary>
    Seconds,

    /// <summary>A number of milliseconds to wait.</summary>
    Milliseconds,

    /// <summary>The Unix time, in seconds, at which to retry.</summary>
    UnixTimeSeconds,

    /// <summary>The ISO 8601 date and time at which to retry.</summary>
    Iso8601Date,
}
