/*
 * Sends HTTP requests through one of two invokers. Ordinary requests use a shared
 * HttpClientHandler, and requests tagged as restricted pagination use a handler with automatic
 * redirects turned off. The restricted invoker is created lazily under a lock and shares the
 * ordinary handler's cookie container. Both are released once on disposal.
 */
using System.Diagnostics.CodeAnalysis;
using System.Net;
using System.Runtime.CompilerServices;

namespace Refit;

sealed class PaginationTransport : HttpMessageHandler
{
    readonly HttpMessageInvoker _ordinary;
    readonly Lock _gate = new();
    HttpMessageInvoker? _restricted;
    bool _disposed;

    internal PaginationTransport()
    {
        // Field initializers run before this body, so _ordinaryHandler already exists here even
        // though it is declared below.
        _ordinary = new HttpMessageInvoker(_ordinaryHandler, disposeHandler: false);
    }

    internal static bool CanSendRestricted => !OperatingSystem.IsBrowser();

    protected override Task<HttpResponseMessage> SendAsync(
        HttpRequestMessage request,
        CancellationToken cancellationToken)
    {
        return SelectInvoker(request).SendAsync(request, cancellationToken);
    }

    protected override HttpResponseMessage Send(
        HttpRequestMessage request,
        CancellationToken cancellationToken)
    {
        return SelectInvoker(request).Send(request, cancellationToken);
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            HttpMessageInvoker? restricted;
            using (_gate.EnterScope())
            {
                if (_disposed)
                    return;

                _disposed = true;
                // The restricted invoker is captured under the lock but disposed outside it. The
                // _disposed flag makes later disposal calls return early.
                restricted = _restricted;
            }

            restricted?.Dispose();
            _ordinary.Dispose();
            _ordinaryHandler.Dispose();
        }

        base.Dispose(disposing);
    }

    readonly HttpClientHandler _ordinaryHandler = new();

    [ExcludeFromCodeCoverage]
    static void ThrowIfRedirectsCannotBeDisabled()
    {
        if (!CanSendRestricted)
        {
            throw new PlatformNotSupportedException(
                "Restricted link pagination requires control over automatic redirects.");
        }
    }

    HttpMessageInvoker SelectInvoker(HttpRequestMessage request)
    {
        return PaginationRedirectGuard.IsRestricted(request, out _)
            ? GetRestrictedInvoker()
            : _ordinary;
    }

    HttpMessageInvoker GetRestrictedInvoker()
    {
        ThrowIfRedirectsCannotBeDisabled();

        using var lockScope = _gate.EnterScope();
        ObjectDisposedException.ThrowIf(_disposed, this);

        // Created on first use only. The cookie container is shared so cookies set on ordinary
        // requests also apply to restricted ones.
        return _restricted ??= new HttpMessageInvoker(new HttpClientHandler
        {
            AllowAutoRedirect = false,
            CookieContainer = _ordinaryHandler.CookieContainer,
        });
    }
}
