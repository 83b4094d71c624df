/*
 * Runs a paged note list: a first-page load that can show a cached copy while the server fetch
 * runs, and follow-on page fetches started near the list end or by select-all. Two cancellation
 * sources track the in-flight first-page and next-page requests, and whether each is set also
 * serves as the loading flags. A result is dropped if its request was cancelled, the screen was
 * disposed, or the route or sort changed during the await. Subclasses supply fetching, cache reads
 * and footer drawing, while failures either show a toast over existing rows or replace the list
 * with an error message.
 */
using Ralviria.App.Contracts;
using Ralviria.Core.Api;
using Ralviria.Core.Json;
using Ralviria.Core.Lists;
using Ralviria.Core.Routing;
using Microsoft.UI.Xaml;

namespace Ralviria.App.Lists;

public abstract class PagedNoteScreen(IAppServices services, IAppWindow window, ListRoute route, string sort) : NoteScreenBase(services, window, route)
{
    CancellationTokenSource _load, _page;
    /// <summary>
    /// Stays set after an opening load until a fetch that asked for a page view succeeds, so a
    /// cancelled or failed opening passes the request on to the next load.
    /// </summary>
    bool _pageViewOwed;

    protected NoteListState State { get; } = new(services.Server, route, sort);
    protected string ErrorMessage { get; private set; }
    protected bool LoadingMore => _page != null;
    protected bool Loading => _load != null;
    protected override string CsrfToken => State.CsrfToken;
    protected override NoteSelection Selection => State.Selection;
    protected override bool SelectingAll => State.SelectingAll;

    protected abstract Task<NativeNotePage> FetchAsync(Uri? url, bool pageView, bool cacheAnswer, CancellationToken token);
    protected abstract Task<NativeNotePage?> CachedAsync(Uri url);
    protected override void Untick(long id) => State.Untick(id);
    protected override void EndSelection() => State.EndSelection();
    protected abstract void RenderFooter();
    protected virtual void FirstPageApplied(NativeNotePage page) { }
    protected virtual bool BackgroundRefreshFailed() => false;
    protected override void Refresh() => Load();

    protected override void NearEnd() => LoadNextPage();

    protected override void CancelLoads()
    {
        _load?.Cancel(); _load = null; _page?.Cancel(); _page = null;
    }

    protected override void RemoveRows(IReadOnlyCollection<long> ids)
    {
        State.Remove(ids);
        Render();
        RaiseChanged();
    }

    /// <summary>
    /// Async void entry point: any exception that escapes the core becomes a toast.
    /// </summary>
    protected async void Load(bool opening = false, bool showingCache = false, (Uri? url, Action action)? pending = null)
    {
        try
        {
            await LoadCoreAsync(opening, showingCache, pending);
        }
        catch (Exception)
        {
            ShowFailureToast("This list could not be shown. Press F5 to try again.");
        }
    }

    async Task LoadCoreAsync(bool opening = false, bool showingCache = false, (Uri? url, Action action)? pending = null)
    {
        CancelLoads();
        // The |= makes sure a non-opening reload never clears a page view that is still owed.
        _pageViewOwed |= opening;
        var cancel = new CancellationTokenSource();
        _load = cancel;
        var first = State.FirstPageUrl;
        // A pending action's URL comes first; otherwise a loaded list fetches its refresh URL and
        // an unloaded one fetches the first page.
        var url = pending?.url ?? (State.IsLoaded ? State.RefreshUrl : first);
        var route = State.Route;
        var sort = State.Sort;
        try
        {
            if (!State.IsLoaded)
                RenderFooter();
            if (pending is null && showingCache)
            {
                var cached = await CachedAsync(first);
                // The cached page is applied only if no load replaced this one and no fresher page
                // has already arrived.
                if (cached is not null && !cancel.IsCancellationRequested && !State.IsLoaded)
                    ApplyFirst(cached);
            }
            var pageView = _pageViewOwed;
            // The answer is cached only for a plain load of the first page, never for a pending
            // action or a refresh URL.
            var page = await FetchAsync(url, pageView, pending is null && url == first, cancel.Token);
            // Route and sort are captured before the await, so a page fetched for an older sort is
            // thrown away.
            if (cancel.IsCancellationRequested || IsDisposed || State.Route != route || State.Sort != sort) return;
            _load = null;
            if (pageView) _pageViewOwed = false;
            ErrorMessage = null;
            // The pending action also runs on the failure path, so it runs whether or not the
            // fetch succeeds.
            pending?.action();
            ApplyFirst(page);
            if (State.SelectingAll) LoadNextPage(true);
        }
        catch (Exception error)
        {
            if (cancel.IsCancellationRequested || IsDisposed || Failures.Classify(error) == FailureKind.AccessChanged) return;
            _load = null;
            // A failed background refresh of a loaded list can keep the current rows when the
            // subclass returns true, and then only the footer is redrawn.
            if (pending is null && State.IsLoaded && !Failures.IsAccessLost(error) && BackgroundRefreshFailed())
            {
                RenderFooter();
                return;
            }
            pending?.action();
            Route = State.Route;
            ShowError(error);
        }
    }

    protected async void LoadNextPage(bool selectingAll = false)
    {
        try
        {
            await LoadNextPageCoreAsync(selectingAll);
        }
        catch (Exception)
        {
            ShowFailureToast("This list could not be shown. Press F5 to try again.");
        }
    }

    async Task LoadNextPageCoreAsync(bool selectingAll = false)
    {
        // Only one request at a time: a first-page load in flight blocks page fetches.
        if (_load != null || _page != null) return;
        var url = selectingAll ? State.SelectAllNextUrl : State.NextPageUrl;
        if (url == null) return;
        var cancel = new CancellationTokenSource();
        _page = cancel;
        var route = State.Route;
        var sort = State.Sort;
        try
        {
            RenderFooter();
            var page = await FetchAsync(url, false, false, cancel.Token);
            if (cancel.IsCancellationRequested || IsDisposed || State.Route != route || State.Sort != sort) return;
            _page = null;
            State.ApplyNextPage(page);
            Render();
            // Select-all keeps chaining page fetches until the state reports no further URL.
            if (State.SelectingAll) LoadNextPage(true);
        }
        catch (Exception error)
        {
            if (cancel.IsCancellationRequested || IsDisposed || Failures.Classify(error) == FailureKind.AccessChanged) return;
            _page = null;
            // The state records the failed page, and the ticks are redrawn to match the rows that
            // loaded.
            State.NextPageFailed();
            UpdateTicks();
            ShowError(error);
        }
    }

    void ApplyFirst(NativeNotePage page)
    {
        State.ApplyFirstPage(page);
        Route = State.Route;
        FirstPageApplied(page);
        Render();
        ListLoaded(State.Notes.Count > 0 ? State.Notes[0].Url : null);
        RaiseChanged();
    }

    protected void ShowError(Exception error)
    {
        var (message, _) = Failures.ListMessage(error, Route.Noun);
        // Header children or shared entries count as visible rows even when no notes are loaded.
        var hasRows = State.Notes.Count > 0
            || (State.Header is NativeListResponse header && (header.Children is { Count: > 0 } || header.Shared is { Count: > 0 }));
        // When rows are visible and access is kept, the error becomes a toast; otherwise the list
        // is cleared and the message is drawn in its place.
        if (hasRows && !Failures.IsAccessLost(error))
        {
            ShowFailureToast(message);
            RenderFooter();
            return;
        }
        StopSelecting();
        State.Clear();
        ErrorMessage = message;
        Render(true);
        ListLoaded(null);
    }

    protected void ChooseSort(string sort)
    {
        // Nothing is reloaded when the state reports that the sort did not change.
        if (!State.ChangeSort(sort)) return;
        Route = State.Route;
        Services.Sorts.Remember(State.Route, sort);
        StopSelecting();
        Load(showingCache: true);
    }

    public override void SelectAll()
    {
        if (!State.CanSelectAll) return;
        StartSelecting();
        State.SelectAll();
        UpdateTicks();
        if (State.SelectingAll) LoadNextPage(true);
    }

    /// <summary>
    /// The order matters: an error comes first, then a spinner before the first load, then a given
    /// empty message, then the more-loading indicator.
    /// </summary>
    protected FrameworkElement? Footer(string emptyMessage, (string label, Action action)? action = null, (string label, Action action)? secondary = null)
    {
        if (ErrorMessage is { } error) return ListParts.EmptyState(Brushes, error);
        if (!State.IsLoaded) return Loading ? ListParts.Loading(Route.Noun) : null;
        if (emptyMessage is not null) return ListParts.EmptyState(Brushes, emptyMessage, action, secondary);
        return LoadingMore ? ListParts.Loading(Route.Noun) : null;
    }
}
