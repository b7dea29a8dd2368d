/*
 * Fetches a paged call one page at a time as an async stream, optionally starting the next request
 * while the caller handles the current page. FetchAsync turns every outcome of one request into a
 * FetchedPage value: failure, end, or a page with its continuation. RunAsync raises those failures
 * at a set point in the loop. It owns each yielded page and disposes it once the caller moves on.
 */
namespace Refit;

static class PagePump
{
    internal static async Task<FetchedPage<TPage, TToken>> FetchAsync<TPage, TToken>(
        TToken? token,
        Func<TToken?, CancellationToken, Task<TPage>> fetch,
        Func<TPage, TToken?, PageContinuation<TToken>> next,
        CancellationToken cancellationToken
    )
    {
        TPage page;
        try
        {
            // Checked before fetch runs, so an already-canceled token becomes a Failed result
            // instead of starting a request.
            cancellationToken.ThrowIfCancellationRequested();
            page = await fetch(token, cancellationToken).ConfigureAwait(false);
        }
        catch (Exception exception)
        {
            return FetchedPage<TPage, TToken>.Failed(exception);
        }

        if (page is null)
            return FetchedPage<TPage, TToken>.End;

        // The unsuccessful response is never given to the caller, so it is disposed here and only
        // its error is passed on.
        if (page is IApiResponse response && !response.IsSuccessful)
        {
            var error = response.GetError();
            Dispose(page);
            return FetchedPage<TPage, TToken>.Failed(error!);
        }

        // If computing the continuation throws, the fetched page is still returned, paired with
        // that exception.
        try
        {
            return FetchedPage<TPage, TToken>.Of(page, next(page, token), null);
        }
        catch (Exception exception)
        {
            return FetchedPage<TPage, TToken>.Of(page, default, exception);
        }
    }

    [System.Runtime.CompilerServices.MethodImpl(
        System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining
    )]
    internal static void Dispose<TPage>(TPage page)
    {
        (page as IDisposable)?.Dispose();
    }

    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
#pragma warning disable CA1031, IDE0008
    internal static async IAsyncEnumerable<TPage> RunAsync<TPage, TToken>(
        TToken? first,
        Func<TToken?, CancellationToken, Task<TPage>> fetch,
        Func<TPage, TToken?, PageContinuation<TToken>> next,
        bool prefetch,
        int maxPages,
        [System.Runtime.CompilerServices.EnumeratorCancellationAttribute] CancellationToken cancellationToken
    )
#pragma warning restore CA1031, IDE0008
    {
        // Linked so the finally block can cancel a pending prefetch without canceling the caller's
        // token.
        var cancellation = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        Task<FetchedPage<TPage, TToken>>? prefetched = null;
        var requested = 0;

        try
        {
            var result = await FetchAsync(first, fetch, next, cancellation.Token).ConfigureAwait(false);
            // Counts sequential fetches only, never prefetches; the third page is awaited after
            // requested has become 3.
            requested = 1;

            while (true)
            {
                result.ThrowIfFailed();
                if (!result.TryGetPage(out var page))
                    break;

                // Starting the request before yielding lets it run while the caller processes this
                // page.
                if (prefetch && result.CanAdvance(requested, maxPages)
                    && result.Continuation.TryGetNext(out var prefetchToken))
                    prefetched = FetchAsync(prefetchToken, fetch, next, cancellation.Token);

                try
                {
                    yield return page;
                }
                finally
                {
                    // Runs when the caller asks for the next item or abandons enumeration, so a
                    // page is valid only until then.
                    Dispose(page);
                }

                cancellationToken.ThrowIfCancellationRequested();

                if (!result.ShouldAdvance(requested, maxPages)
                    || !result.Continuation.TryGetNext(out var token))
                    break;

                requested++;
                result = prefetched is null
                    ? await FetchAsync(token, fetch, next, cancellation.Token).ConfigureAwait(false)
                    : await prefetched.ConfigureAwait(false);
                prefetched = null;
            }
        }
        finally
        {
            // FetchAsync returns rather than throws, so awaiting the canceled prefetch is expected
            // to complete, and any page it did get is disposed.
            await cancellation.CancelAsync().ConfigureAwait(false);

            if (prefetched is not null)
            {
                var result = await prefetched.ConfigureAwait(false);
                Dispose(result.Page);
            }

            cancellation.Dispose();
        }
    }
}
