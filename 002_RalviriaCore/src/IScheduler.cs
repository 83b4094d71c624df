namespace Ralviria.Core;

/// <summary>Runs work later on the front end's UI thread.</summary>
public interface IScheduler
{
    /// <summary>Runs the action once after the delay; disposing the result cancels it.</summary>
    IDisposable Schedule(TimeSpan delay, Action action);
}
