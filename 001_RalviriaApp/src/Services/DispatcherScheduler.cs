using Microsoft.UI.Dispatching;
using Ralviria.Core;

namespace Ralviria.App.Services;

/// <summary>
/// Runs work later on the UI thread, through a one-shot timer on its dispatcher queue.
/// </summary>
public sealed class DispatcherScheduler : IScheduler
{
    private readonly DispatcherQueue _queue;

    public DispatcherScheduler(DispatcherQueue queue)
    {
        _queue = queue;
    }

    /// <summary>
    /// May be called from any thread; the action always runs on the queue's thread, once.
    /// </summary>
    public IDisposable Schedule(TimeSpan delay, Action action)
    {
        var timer = _queue.CreateTimer();
        timer.Interval = delay;
        timer.IsRepeating = false;
        timer.Tick += (ticked, _) =>
        {
            ticked.Stop();
            action();
        };
        timer.Start();
        return new Scheduled(timer);
    }

    /// <summary>
    /// Stopping a timer that has already ticked does nothing, so disposing late is harmless.
    /// </summary>
    private sealed class Scheduled(DispatcherQueueTimer timer) : IDisposable
    {
        public void Dispose() => timer.Stop();
    }
}
