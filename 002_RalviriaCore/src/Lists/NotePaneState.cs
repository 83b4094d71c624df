namespace Ralviria.Core.Lists;

/// <summary>
/// The pane beside a list, owned by whichever front end shows one: which note
/// the pane shows, when a list opens its newest note, and what leaving or
/// clearing the pane does.
///
/// <see cref="Shown"/> is the address the pane displays, mark included, and
/// <see cref="Current"/> is the note a list row should offer as marked.
/// </summary>
public sealed class NotePaneState
{
    /// <summary>What the pane says while it has no note.</summary>
    public const string ChoosePlaceholder = "Choose a note to read it here.";

    /// <summary>How long the newest note waits before it opens by itself.</summary>
    public static readonly TimeSpan AutoOpenDelay = TimeSpan.FromMilliseconds(350);

    private readonly IScheduler _scheduler;
    private IDisposable? _pending;
    private object? _list;
    private bool _listOpensNewest;
    private object? _paneOwner;
    private (Uri Shown, Uri? Current, object? Owner)? _beforeShow;

    /// <summary>What the pane says while it has no note, or <c>null</c> while a
    /// note is shown or about to open.</summary>
    public string? Placeholder { get; private set; } = ChoosePlaceholder;

    /// <summary>
    /// Runs the newest note's wait on the scheduler the front end owns.
    /// </summary>
    public NotePaneState(IScheduler scheduler)
    {
        _scheduler = scheduler;
    }

    /// <summary>What the pane shows has changed under the front end: open it.</summary>
    public event Action<Uri>? OpenRequested;

    /// <summary>The pane no longer shows anything: close it.</summary>
    public event Action? Cleared;

    /// <summary>A list row should be marked as the pane's note, or unmarked with <c>null</c>.</summary>
    public event Action<Uri?>? MarkRequested;

    /// <summary>Whether the pane is on screen: there is a list, and the window is wide.</summary>
    public bool ShowsPane => _list is not null && Wide;

    /// <summary>Whether the window is at or above the wide pane's minimum.</summary>
    public bool Wide { get; private set; }

    /// <summary>What the pane is displaying right now, mark included.</summary>
    public Uri? Shown { get; private set; }

    /// <summary>The note a row should offer as marked, without the auto-open mark.</summary>
    public Uri? Current { get; private set; }

    /// <summary>Whether the newest note is waiting to open behind its grace period.</summary>
    public bool AutoOpenPending => _pending is not null;

    /// <summary>
    /// The narrowest window that shows the wide pane.
    /// </summary>
    public const double MinimumWidth = 900;

    /// <summary>
    /// The list's width beside the wide pane.
    /// </summary>
    public const double ListWidth = 400;

    /// <summary>
    /// Measured width of the whole list surface. Returns the address the list
    /// should open when the pane stops showing while it held a note.
    /// </summary>
    public Uri? SetWidth(double width)
    {
        bool wasShowing = ShowsPane;
        Wide = width >= MinimumWidth;
        // Narrowing hides the pane; the note it held is handed to the list side, marked, so it
        // opens there instead.
        if (wasShowing && !ShowsPane)
        {
            if (Current is { } current)
            {
                Uri restored = AutoOpenMark.Add(ForListSide(current));
                Clear();
                return restored;
            }
        }
        if (!wasShowing && ShowsPane)
        {
            Sync();
        }
        return null;
    }

    /// <summary>
    /// The list behind the pane changed. A pane opened from another list clears.
    /// </summary>
    public void ListChanged(object list, bool opensNewestNote)
    {
        // A pane shown from a different list would be stale beside this one.
        if (list is not null && Shown is not null && list != _paneOwner)
        {
            Clear();
        }
        bool changed = _list != list;
        _list = list;
        _listOpensNewest = list is not null && opensNewestNote;
        if (changed)
        {
            Sync();
        }
    }

    /// <summary>
    /// A list's rows are ready. <paramref name="newestNote"/> is the first note row
    /// in the list as it stands after loading; it is what opens automatically when
    /// nothing is open yet, and may be null while none is known.
    /// </summary>
    public void ListLoaded(object list, Uri? newestNote)
    {
        if (list != _list) { return; }
        Sync(newestNote);
    }

    /// <summary>
    /// A note is known: open it in the pane. <paramref name="url"/> may carry the
    /// auto-open mark, which is removed for what is kept as current.
    /// </summary>
    public void Show(Uri url)
    {
        CancelPending();
        // Saved only when something was shown, so KeptEditing has nothing to restore after a first
        // Show.
        _beforeShow = Shown is { } shown ? (shown, Current, _paneOwner) : null;
        Shown = url;
        Current = AutoOpenMark.Remove(url);
        _paneOwner = _list;
        Placeholder = null;
        OpenRequested?.Invoke(url);
        MarkRequested?.Invoke(Current);
    }

    /// <summary>
    /// Goes back to what the pane held before the last <see cref="Show"/>,
    /// without loading it afresh.
    /// </summary>
    public void KeptEditing()
    {
        if (_beforeShow is not (var shown, var current, var owner))
        {
            return;
        }
        _beforeShow = null;
        CancelPending();
        Shown = shown;
        // With no current note saved, the one shown, mark removed, stands in.
        Current = current ?? AutoOpenMark.Remove(shown);
        _paneOwner = owner;
        Placeholder = null;
        MarkRequested?.Invoke(Current);
    }

    /// <summary>
    /// The pane's own page navigated (pane back, or a follow inside a note): the
    /// note it now holds is the row on offer.
    /// </summary>
    public void PaneNavigated(Uri url)
    {
        // A navigation arriving after the pane cleared is ignored.
        if (Shown is null) { return; }
        Current = AutoOpenMark.Remove(url);
    }

    /// <summary>
    /// Notes left the list (filed away, or removed); what the pane was on may no
    /// longer be there, so it clears rather than going stale. Matching is by note
    /// path, since the pane may be on a page below the note's own.
    /// </summary>
    public void NotesLeft(IEnumerable<Uri> notes)
    {
        if (Current is not { } current)
        {
            return;
        }
        if (notes.Any(note => IsPageOf(current, note)))
        {
            Clear();
        }
    }

    /// <summary>
    /// Empties the pane and shows the placeholder again.
    /// </summary>
    public void Clear()
    {
        CancelPending();
        bool wasShown = Shown is not null;
        _beforeShow = null;
        Shown = null;
        Current = null;
        Placeholder = ChoosePlaceholder;
        if (wasShown) { Cleared?.Invoke(); }
        MarkRequested?.Invoke(null);
    }

    /// <summary>
    /// Whether <paramref name="page"/> is the note itself or a page below it.
    /// </summary>
    public static bool IsPageOf(Uri page, Uri note) =>
        UrlQuery.NormalizedPath(page) == UrlQuery.NormalizedPath(note) ||
        UrlQuery.NormalizedPath(page).StartsWith(UrlQuery.NormalizedPath(note) + "/", StringComparison.Ordinal);

    private void Sync(Uri? newest = null)
    {
        CancelPending();
        // Reset first; later steps null it only when the newest note is going to open.
        Placeholder = ChoosePlaceholder;
        if (!ShowsPane)
        {
            return;
        }
        // A note already open keeps the pane; it is only re-marked.
        if (Current is not null)
        {
            Placeholder = null;
            MarkRequested?.Invoke(Current);
            return;
        }
        if (!_listOpensNewest)
        {
            return;
        }
        Placeholder = null;
        if (newest is null)
        {
            // The newest note is not loaded yet; opening waits for the page read that
            // finds it.
            return;
        }
        MarkRequested?.Invoke(newest);
        // Captured so a callback that fires after the list changed does nothing.
        object? list = _list;
        _pending = _scheduler.Schedule(AutoOpenDelay, () =>
        {
            _pending = null;
            // Skips the open if the list changed, the pane went narrow, or the user opened a note
            // during the wait.
            if (list != _list || !ShowsPane || Shown is not null)
            {
                return;
            }
            Shown = AutoOpenMark.Add(newest);
            // Current is kept unmarked while Shown carries the mark.
            Current = newest;
            _paneOwner = _list;
            OpenRequested?.Invoke(Shown);
        });
    }

    private void CancelPending()
    {
        _pending?.Dispose();
        _pending = null;
    }

    /// <summary>
    /// The pane's note as the list side opens it: an edit page hands back the
    /// note itself.
    /// </summary>
    private static Uri ForListSide(Uri current)
    {
        if (!current.AbsolutePath.EndsWith("/edit", StringComparison.Ordinal))
        {
            return current;
        }

        UriBuilder builder = new(current);
        // Strips the trailing "/edit": "/n/5/edit" becomes "/n/5". The query and fragment are
        // kept.
        builder.Path = current.AbsolutePath[..^"/edit".Length];
        return new Uri(builder.Uri.GetComponents(
            UriComponents.HttpRequestUrl, UriFormat.UriEscaped));
    }
}
