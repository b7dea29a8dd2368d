namespace Refit.Tests;

/// <summary>
/// An inner handler that answers each send with the next step of its script and keeps the bodies it was sent.
/// </summary>
sealed class ScriptedHandler(params Func<HttpResponseMessage>[] script) : HttpMessageHandler
{
    public List<string?> Bodies { get; } = [];

    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        Bodies.Add(request.Content is null ? null : await request.Content.ReadAsStringAsync(cancellationToken));
        return script[Bodies.Count - 1]();
    }
}
