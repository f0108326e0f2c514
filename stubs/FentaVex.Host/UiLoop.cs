// Part of the host, the stand-in for the phone: the app's one UI thread.
using System.Collections.Concurrent;

namespace FentaVex.Host;

/// <summary>
/// A thread that runs, one at a time, what is posted to it: main-thread invocations, timers and
/// awaited continuations of code that started on it. An exception escaping a work item is what
/// would crash the app on a phone; it is reported and the loop goes on.
/// </summary>
public sealed class UiLoop : SynchronizationContext
{
    private readonly BlockingCollection<(SendOrPostCallback Callback, object State)> _queue = new();
    private readonly Thread _thread;

    public UiLoop(Action<Exception> onCrash, Action afterEach)
    {
        _thread = new Thread(() =>
        {
            SetSynchronizationContext(this);
            foreach (var (callback, state) in _queue.GetConsumingEnumerable())
            {
                try
                {
                    callback(state);
                    afterEach();
                }
                catch (Exception e)
                {
                    onCrash(e);
                }
            }
        }) { IsBackground = true, Name = "UI" };
        _thread.Start();
    }

    public bool IsOnLoop => Thread.CurrentThread == _thread;

    public override void Post(SendOrPostCallback d, object state)
    {
        if (!_queue.IsAddingCompleted)
        {
            try
            {
                _queue.Add((d, state));
            }
            catch (InvalidOperationException)
            {
                // Stopped meanwhile: the app is gone, as after a phone closes it.
            }
        }
    }

    public override void Send(SendOrPostCallback d, object state)
    {
        if (IsOnLoop)
        {
            d(state);
            return;
        }
        RunAsync(() => d(state)).GetAwaiter().GetResult();
    }

    public override SynchronizationContext CreateCopy() => this;

    /// <summary>
    /// Runs the function on the UI thread and gives its result.
    /// </summary>
    public Task<T> RunAsync<T>(Func<T> function)
    {
        var completion = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
        Post(_ =>
        {
            try
            {
                completion.SetResult(function());
            }
            catch (Exception e)
            {
                completion.SetException(e);
            }
        }, null);
        return completion.Task;
    }

    public Task RunAsync(Action action) => RunAsync(() => { action(); return true; });

    public void Stop() => _queue.CompleteAdding();

    public void Join() => _thread.Join();
}
