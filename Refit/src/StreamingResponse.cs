using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Refit;

/// <summary>
/// Helpers for building reactive streaming responses from Refit clients.
/// </summary>
public static class StreamingResponse
{
    /// <summary>
    /// Converts an <see cref="IAsyncEnumerable{T}"/> startup callback into an <see cref="IObservable{T}"/>.
    /// </summary>
    /// <typeparam name="T">Streamed response element type.</typeparam>
    /// <param name="startStream">Starts the underlying streaming Refit request.</param>
    /// <returns>An observable over the streamed elements.</returns>
    public static IObservable<T> ToObservable<T>(Func<IAsyncEnumerable<T>> startStream)
    {
        // Checked eagerly, since the deferred iterator would otherwise surface a null only on
        // first read.
        ArgumentNullException.ThrowIfNull(startStream);

        // A token supplied when enumerating still reaches the inner stream through the
        // EnumeratorCancellation parameter.
        return new AsyncEnumerableObservable<T>(ReadAsync(startStream, CancellationToken.None));
    }

    /// <summary>
    /// startStream runs only when enumeration begins, and once for each enumeration.
    /// </summary>
    private static async IAsyncEnumerable<T> ReadAsync<T>(
        Func<IAsyncEnumerable<T>> startStream,
        [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken cancellationToken
    )
    {
        await foreach (
            T item in startStream().WithCancellation(cancellationToken).ConfigureAwait(false)
        )
        {
            yield return item;
        }
    }
}
