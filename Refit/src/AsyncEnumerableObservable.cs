namespace Refit;

/// <summary>
/// An observable that enumerates an async stream once for each subscription.
/// </summary>
internal sealed class AsyncEnumerableObservable<T>(IAsyncEnumerable<T> source) : IObservable<T>
{
    public IDisposable Subscribe(IObserver<T> observer)
    {
        ArgumentNullException.ThrowIfNull(observer);
        var subscription = new Subscription();
        _ = ForwardAsync(observer, subscription.Token);
        return subscription;
    }

    private async Task ForwardAsync(IObserver<T> observer, CancellationToken cancellationToken)
    {
        try
        {
            await foreach (var item in source.WithCancellation(cancellationToken).ConfigureAwait(false))
            {
                observer.OnNext(item);
            }
        }
        catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
        {
            // The subscriber disposed the subscription and expects nothing more.
            return;
        }
        catch (Exception exception)
        {
            observer.OnError(exception);
            return;
        }

        observer.OnCompleted();
    }

    /// <summary>
    /// Cancels the enumeration when disposed.
    /// </summary>
    private sealed class Subscription : IDisposable
    {
        private readonly CancellationTokenSource _cancellation = new();

        public CancellationToken Token => _cancellation.Token;

        // Canceled rather than disposed, since the enumeration may still be reading the token; a
        // source with no timer holds nothing that needs releasing.
        public void Dispose() => _cancellation.Cancel();
    }
}
