/*
 * Wraps a caller's stream in StreamContent so it can be sent as a request body.
 */
namespace Refit;

internal static class GeneratedRequestRunner
{
    internal static HttpContent CreateStreamContent(Stream stream) => new StreamContent(stream);
}
