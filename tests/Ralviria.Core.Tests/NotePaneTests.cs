/*
 * Tests NotePaneState, which decides which note the side pane shows and when the newest note opens
 * by itself. ManualScheduler holds the delayed jobs, so a wait runs only when a test calls RunAll.
 * Each test can then check what is waiting first. The constructor records the pane's events as
 * text in the order they fire and sets a width at which the pane is shown.
 */
using Ralviria.Core.Lists;

namespace Ralviria.Core.Tests;

public class NotePaneTests
{
    /// <summary>A scheduler the test runs by hand.</summary>
    private sealed class ManualScheduler : IScheduler
    {
        /// <summary>
        /// Jobs are never removed. A cancelled one is only flagged.
        /// </summary>
        private readonly List<Job> _jobs = new();

        /// <summary>
        /// Lists the delays of the jobs still waiting, which shows whether a wait is pending.
        /// </summary>
        public IReadOnlyList<TimeSpan> Delays => _jobs.Where(job => !job.Cancelled).Select(job => job.Delay).ToList();

        public IDisposable Schedule(TimeSpan delay, Action action)
        {
            var job = new Job(delay, action);
            _jobs.Add(job);
            return job;
        }

        public void RunAll()
        {
            // ToList takes a snapshot, so a job scheduled while actions run waits for the next
            // RunAll. Each job is flagged before it runs, so a second RunAll does not run it
            // again.
            foreach (var job in _jobs.ToList().Where(job => !job.Cancelled))
            {
                job.Cancelled = true;
                job.Action();
            }
        }

        private sealed class Job(TimeSpan delay, Action action) : IDisposable
        {
            public TimeSpan Delay { get; } = delay;
            public Action Action { get; } = action;
            public bool Cancelled { get; set; }
            /// <summary>
            /// Disposing the handle is how the pane cancels a wait it no longer wants.
            /// </summary>
            public void Dispose() => Cancelled = true;
        }
    }

    private static readonly Uri Newest = new("https://ralviria.com/notes/1");
    private static readonly Uri Other = new("https://ralviria.com/notes/2");

    private readonly ManualScheduler _scheduler = new();
    private readonly NotePaneState _pane;
    private readonly List<string> _events = new();
    /// <summary>
    /// Stands for a list only by its identity. Passing the same object means the same list, and a
    /// new object means another list.
    /// </summary>
    private readonly object _list = new();

    public NotePaneTests()
    {
        _pane = new NotePaneState(_scheduler);
        _pane.OpenRequested += url => _events.Add("open " + url.PathAndQuery);
        _pane.MarkRequested += url => _events.Add("mark " + url?.PathAndQuery);
        _pane.Cleared += () => _events.Add("cleared");
        // Wide enough for the pane, so the tests see a shown pane unless they narrow it.
        _pane.SetWidth(1200);
    }

    [Fact]
    public void A_list_opens_its_newest_note_after_the_wait()
    {
        _pane.ListChanged(_list, opensNewestNote: true);
        Assert.Null(_pane.Placeholder);
        // Loading the list schedules exactly one job, with AutoOpenDelay as its wait.
        _pane.ListLoaded(_list, Newest);

        Assert.Equal([NotePaneState.AutoOpenDelay], _scheduler.Delays);
        Assert.True(_pane.AutoOpenPending);
        _scheduler.RunAll();

        // The newest note is marked before it opens. Current keeps the plain URL, while Shown adds
        // auto_open=1.
        Assert.Equal(["mark /notes/1", "open /notes/1?auto_open=1"], _events);
        Assert.Equal((Newest, new Uri("https://ralviria.com/notes/1?auto_open=1")), (_pane.Current, _pane.Shown));
    }

    [Fact]
    public void A_note_the_user_opens_or_another_list_cancels_the_wait()
    {
        _pane.ListChanged(_list, opensNewestNote: true);
        _pane.ListLoaded(_list, Newest);
        // A note opened by the user cancels the pending auto-open, so RunAll leaves Other in
        // place.
        _pane.Show(Other);
        _scheduler.RunAll();

        Assert.Equal(Other, _pane.Shown);
        Assert.DoesNotContain("open /notes/1?auto_open=1", _events);
        _pane.ListLoaded(_list, Newest);
        Assert.Null(_pane.Placeholder);

        var pane = new NotePaneState(_scheduler);
        pane.SetWidth(1200);
        pane.ListChanged(_list, opensNewestNote: true);
        pane.ListLoaded(_list, Newest);
        // Another list arriving cancels this pane's pending auto-open, so nothing is shown.
        pane.ListChanged(new object(), opensNewestNote: false);
        _scheduler.RunAll();
        Assert.Null(pane.Shown);
    }

    [Fact]
    public void A_narrow_window_opens_nothing_by_itself()
    {
        var pane = new NotePaneState(_scheduler);
        // Just below MinimumWidth the pane is hidden, nothing is scheduled, and the choose
        // placeholder shows.
        pane.SetWidth(NotePaneState.MinimumWidth - 1);
        pane.ListChanged(_list, opensNewestNote: true);
        pane.ListLoaded(_list, Newest);

        Assert.False(pane.ShowsPane);
        Assert.Empty(_scheduler.Delays);
        Assert.Equal(NotePaneState.ChoosePlaceholder, pane.Placeholder);
    }

    [Fact]
    public void Narrowing_hands_the_note_to_the_list_side_without_its_edit_page()
    {
        _pane.ListChanged(_list, opensNewestNote: false);
        _pane.Show(new Uri("https://ralviria.com/notes/5/edit?mode=full"));

        // Narrowing returns the note for the list side to open. The /edit part is removed, its
        // query is kept, and auto_open=1 is added.
        var handed = _pane.SetWidth(600);

        Assert.Equal("https://ralviria.com/notes/5?mode=full&auto_open=1", handed?.AbsoluteUri);
        Assert.Null(_pane.Shown);
        // The pane is cleared before its last event.
        Assert.Equal("cleared", _events[^2]);
        Assert.Equal(NotePaneState.ChoosePlaceholder, _pane.Placeholder);
    }

    [Fact]
    public void The_pane_clears_when_its_note_leaves_the_list_or_another_list_comes()
    {
        _pane.ListChanged(_list, opensNewestNote: false);
        _pane.Show(new Uri("https://ralviria.com/notes/5/history"));
        // Current drops the auto_open query but follows the pane to the history page.
        _pane.PaneNavigated(new Uri("https://ralviria.com/notes/5/history/2?auto_open=1"));

        // notes/55 is a different note, not a longer form of notes/5, so the pane stays. Removing
        // notes/5 clears it, even on its history page.
        _pane.NotesLeft([new Uri("https://ralviria.com/notes/55")]);
        Assert.Equal(new Uri("https://ralviria.com/notes/5/history/2"), _pane.Current);
        _pane.NotesLeft([new Uri("https://ralviria.com/notes/5")]);
        Assert.Null(_pane.Current);

        _pane.Show(Other);
        // A different list object clears whatever the pane showed.
        _pane.ListChanged(new object(), opensNewestNote: false);
        Assert.Null(_pane.Shown);
    }

    [Fact]
    public void Kept_editing_goes_back_to_the_note_shown_before()
    {
        _pane.ListChanged(_list, opensNewestNote: false);
        _pane.Show(Newest);
        _pane.Show(Other);

        // KeptEditing returns to the note shown before Other and marks it again.
        _pane.KeptEditing();

        Assert.Equal((Newest, Newest), (_pane.Shown, _pane.Current));
        Assert.Equal("mark /notes/1", _events[^1]);
    }
}
