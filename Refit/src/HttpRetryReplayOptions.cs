using System.Diagnostics;

namespace Refit;

/// <summary>Configures request content replay and the transport failure retry opt-in.</summary>
[DebuggerDisplay("HttpRetryReplayOptions")]
public sealed class HttpRetryReplayOptions
{
    /// <summary>Gets or sets whether unsafe methods may replay buffered request content.</summary>
    public bool RetryUnsafeMethods { get; set; }

    /// <summary>Gets or sets the maximum buffered request content size.</summary>
    public int MaxRequestContentBufferSize { get; set; } = 1024 * 1024;

    /// <summary>Gets or sets whether HTTP transport exceptions make a request eligible for retry.</summary>
    public bool RetryHttpRequestExceptions { get; set; } = true;
}
