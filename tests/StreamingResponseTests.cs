/*
 * Tests StreamingResponse.ToObservable, which turns a factory of async sequences into an
 * observable. Items should reach OnNext in order and then OnCompleted, a thrown exception should
 * reach OnError, and disposing the subscription should cancel the running enumeration.
 */
namespace Refit.Tests;

public class StreamingResponseTests
{
    /// <summary>Records what an observable tells it, in order.</summary>
    sealed class Recorder<T> : IObserver<T>
    {
        public List<string> Events { get; } = [];
        /// <summary>
        /// Continuations run asynchronously so the awaiting test does not resume inside OnError or
        /// OnCompleted.
        /// </summary>
        public TaskCompletionSource Done { get; } = new(TaskCreationOptions.RunContinuationsAsynchronously);
        public void OnNext(T value) => Events.Add($"next {value}");
        public void OnError(Exception error) { Events.Add($"error {error.Message}"); Done.SetResult(); }
        public void OnCompleted() { Events.Add("completed"); Done.SetResult(); }
    }

    static async IAsyncEnumerable<int> Numbers(int count, bool fail = false)
    {
        for (var i = 1; i <= count; i++)
        {
            // Yielding makes items arrive after an asynchronous step rather than all at once.
            await Task.Yield();
            yield return i;
        }

        // The throw comes only after every item, so OnNext calls precede the error.
        if (fail)
            throw new InvalidOperationException("stream broke");
    }

    [Fact]
    public async Task ItemsArriveThenCompletion()
    {
        var recorder = new Recorder<int>();
        using var subscription = StreamingResponse.ToObservable(() => Numbers(3)).Subscribe(recorder);
        // The ten-second bound turns a missing completion into a failure instead of a hang.
        await recorder.Done.Task.WaitAsync(TimeSpan.FromSeconds(10));

        Assert.Equal(["next 1", "next 2", "next 3", "completed"], recorder.Events);
    }

    [Fact]
    public async Task FailureReachesOnError()
    {
        var recorder = new Recorder<int>();
        using var subscription = StreamingResponse.ToObservable(() => Numbers(1, fail: true)).Subscribe(recorder);
        await recorder.Done.Task.WaitAsync(TimeSpan.FromSeconds(10));

        Assert.Equal(["next 1", "error stream broke"], recorder.Events);
    }

    [Fact]
    public async Task DisposingTheSubscriptionCancelsTheStream()
    {
        var stopped = new TaskCompletionSource<bool>();
        // The attribute lets the consumer's token reach this parameter, though Endless() is called
        // without one.
        async IAsyncEnumerable<int> Endless([System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken token = default)
        {
            try
            {
                yield return 1;
                await Task.Delay(Timeout.Infinite, token);
            }
            finally
            {
                // The finally block runs when enumeration is torn down and records whether
                // cancellation caused it.
                stopped.SetResult(token.IsCancellationRequested);
            }
        }

        var recorder = new Recorder<int>();
        StreamingResponse.ToObservable(() => Endless()).Subscribe(recorder).Dispose();

        Assert.True(await stopped.Task.WaitAsync(TimeSpan.FromSeconds(10)));
        // A cancelled stream reports neither completion nor error, so only the first item appears.
        Assert.Equal(["next 1"], recorder.Events);
    }
}
