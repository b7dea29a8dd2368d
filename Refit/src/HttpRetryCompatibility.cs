namespace Refit;

/// <summary>
/// The framework calls that the retry handler and the delay providers rest on.
/// </summary>
internal static class HttpRetryCompatibility
{
    internal static Task DelayAsync(TimeSpan delay, TimeProvider timeProvider, CancellationToken cancellationToken) =>
        Task.Delay(delay, timeProvider, cancellationToken);

    /// <summary>
    /// Copies everything but the content, which the handler sets on each copy itself.
    /// </summary>
    internal static HttpRequestMessage CloneRequestMetadata(HttpRequestMessage request)
    {
        var clone = new HttpRequestMessage(request.Method, request.RequestUri)
        {
            Version = request.Version,
            VersionPolicy = request.VersionPolicy,
        };
        foreach (var header in request.Headers)
        {
            _ = clone.Headers.TryAddWithoutValidation(header.Key, header.Value);
        }

        foreach (var option in request.Options)
        {
            ((IDictionary<string, object?>)clone.Options)[option.Key] = option.Value;
        }

        return clone;
    }

    internal static Task CopyContentAsync(HttpContent content, Stream destination, CancellationToken cancellationToken) =>
        content.CopyToAsync(destination, cancellationToken);

    /// <summary>A uniform sample in [0, 1).</summary>
    internal static double NextJitterSample() => Random.Shared.NextDouble();

    internal static double ScaleBackoff(double baseMilliseconds, int attempt) =>
        baseMilliseconds * Math.Pow(2, attempt);

    /// <summary>
    /// The raw value of a header that the response carries exactly once, else null, since a
    /// repeated hint is ambiguous.
    /// </summary>
    internal static string? GetSingleHeader(HttpResponseMessage response, string name) =>
        response.Headers.NonValidated.TryGetValues(name, out var values) && values.Count == 1
            ? values.ToString()
            : null;
}
