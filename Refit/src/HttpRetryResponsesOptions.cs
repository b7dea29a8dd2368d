using System.Diagnostics;
using System.Net;
using System.Net.Http;

namespace Refit;

/// <summary>Configures response eligibility and server-requested delays.</summary>
[DebuggerDisplay("HttpRetryResponsesOptions")]
public sealed class HttpRetryResponsesOptions
{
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
    public Func<HttpResponseMessage, bool>? ShouldRetry { get; set; }

    /// <summary>
    /// Gets or sets the delay source between attempts. Defaults to awaiting the committed
    /// <c>Retry-After</c> value. The provider runs on the calling HTTP pipeline and must not
    /// block indefinitely; use <see cref="CancellationToken"/> for bounded custom waits.
    /// </summary>
    public Func<HttpResponseMessage, DateTimeOffset, CancellationToken, TimeSpan?>? DelayProvider { get; set; } = RetryDelayProviders.RetryAfter;
}
