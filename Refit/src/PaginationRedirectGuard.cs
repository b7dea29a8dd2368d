/*
 * Refuses restricted pagination requests unless the handler that finally sends them cannot follow
 * redirects. Require runs before sending: it rejects clients that were neither registered nor
 * trusted and tags the request with the trust flag. SendAsync and Send then read that tag and
 * inspect the innermost handler beneath this one.
 */
using System.Runtime.CompilerServices;

namespace Refit;

sealed class PaginationRedirectGuard : DelegatingHandler
{
    const string RequestKey = "Refit.RestrictedPagination";
    const string UnverifiedTransportMessage =
        "Restricted link pagination requires a transport without automatic redirects. "
        + "Set AllowAutoRedirect to false and configure RefitSettings"
        + ".Requests.PaginationClientDisablesAutomaticRedirects"
        + " for a caller-supplied HttpClient.";

    static readonly HttpRequestOptionsKey<bool> RedirectOption = new(RequestKey);
    /// <summary>
    /// Weakly keyed, so registering a client does not keep it alive; only the presence of a key
    /// matters, never the value.
    /// </summary>
    static readonly ConditionalWeakTable<HttpClient, object> GuardedClients = [];
    static readonly object GuardedClient = new();

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal static void RegisterClient(HttpClient client)
    {
        GuardedClients.GetValue(client, static _ => GuardedClient);
    }

    internal static void Require(
        HttpClient client,
        HttpRequestMessage request,
        bool trustClient)
    {
        // The request is disposed before throwing because it will never be sent.
        if (!GuardedClients.TryGetValue(client, out _) && !trustClient)
        {
            request.Dispose();
            throw new InvalidOperationException(UnverifiedTransportMessage);
        }

        // The key's presence marks the request as restricted, and its value carries trustClient
        // for the check at send time.
        request.Options.Set(RedirectOption, trustClient);
    }

    internal static bool IsRestricted(HttpRequestMessage request, out bool trustClient)
    {
        return request.Options.TryGetValue(RedirectOption, out trustClient);
    }

    protected override Task<HttpResponseMessage> SendAsync(
        HttpRequestMessage request,
        CancellationToken cancellationToken)
    {
        return ShouldBlock(request)
            ? Task.FromException<HttpResponseMessage>(
                new InvalidOperationException(UnverifiedTransportMessage))
            : base.SendAsync(request, cancellationToken);
    }

    protected override HttpResponseMessage Send(
        HttpRequestMessage request,
        CancellationToken cancellationToken)
    {
        if (ShouldBlock(request))
            throw new InvalidOperationException(UnverifiedTransportMessage);

        return base.Send(request, cancellationToken);
    }

    static bool IsSafeTransport(HttpMessageHandler handler, bool trustClient)
    {
        // Unwraps every delegating layer, so only the terminal handler decides.
        while (handler is DelegatingHandler delegating)
            handler = delegating.InnerHandler!;

        return handler switch
        {
            PaginationTransport => PaginationTransport.CanSendRestricted,
            HttpClientHandler clientHandler
                => !clientHandler.AllowAutoRedirect
                    && (trustClient || clientHandler.GetType() == typeof(HttpClientHandler)),
            SocketsHttpHandler socketsHandler
                => !socketsHandler.AllowAutoRedirect,
            _ => trustClient,
        };
    }

    bool ShouldBlock(HttpRequestMessage request)
    {
        return IsRestricted(request, out var trustClient)
            && !IsSafeTransport(InnerHandler!, trustClient);
    }
}
