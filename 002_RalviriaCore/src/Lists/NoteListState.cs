using Ralviria.Core.Json;
using Ralviria.Core.Routing;

namespace Ralviria.Core.Lists;

/// <summary>
/// One paged list's rows, sort and paging.
///
/// The behaviour both front ends share: the page is read, paging appends the
/// next one, choosing a sort reads from the top, and select all keeps ticking
/// rows as further pages arrive.
///
/// Transport lives in the front end. Each page load has a token so a slow page
/// cannot overwrite the sort or query that replaced it.
/// </summary>
public sealed class NoteListState
{
    private readonly Server _server;
    private List<NativeNote> _notes = new();

    /// <summary>The form token the last page carried.</summary>
    public string CsrfToken { get; private set; } = "";

    /// <summary>A state for one paged list on one server, in the given sort.</summary>
    public NoteListState(Server server, ListRoute route, string sort)
    {
        if (!route.IsPaged)
        {
            throw new ArgumentException(
                "Only a paged list has a note list state.", nameof(route));
        }

        _server = server;
        Route = route;
        // A sort the server does not know falls back to "recent" rather than being sent.
        Sort = Sorts.IsKnown(sort) ? sort : "recent";
        Selection = new NoteSelection(SelectionRule.FilableOnly);
    }

    /// <summary>Which notes this list holds.</summary>
    public ListRoute Route { get; private set; }

    /// <summary>The sort the rows are in. A search's comes from its link.</summary>
    public string Sort { get; private set; }

    /// <summary>How many pages are loaded; 0 before the first request returns.</summary>
    public int LoadedPage { get; private set; }

    /// <summary>Whether the server reported another page.</summary>
    public bool HasMore { get; private set; }

    /// <summary>The filed total. Null for a search, and until a request has returned.</summary>
    public int? Total { get; private set; }

    /// <summary>
    /// The first page read, for what the list carries beside its rows.
    /// </summary>
    public NativeNotePage? Header { get; private set; }

    /// <summary>The notes read so far, duplicates from a moved list removed.</summary>
    public IReadOnlyList<NativeNote> Notes => _notes;

    /// <summary>What is ticked in this list.</summary>
    public NoteSelection Selection { get; }

    /// <summary>Whether select all is ticking every row loaded so far, and the pages still to come.</summary>
    public bool SelectingAll { get; private set; }

    /// <summary>
    /// Whether a page has been read.
    /// </summary>
    public bool IsLoaded => LoadedPage > 0;

    /// <summary>
    /// Counts page loads. A page's answer must carry the token it was asked with;
    /// sorting, searching, clearing and removing rows invalidate older tokens.
    /// </summary>
    public long RequestToken { get; private set; }

    /// <summary>
    /// Whether removing rows removed a page that later pages were before. Paging
    /// stops until the refresh has re-read the loaded prefix: the next page aligned
    /// to the shortened list is the rows the removal pulled up, which the list
    /// already showed, so appending it would put them in twice.
    /// </summary>
    public bool NeedsRefresh { get; private set; }

    /// <summary>
    /// Whether the page came back with nothing in it: no notes, no child folders
    /// and no shared folders.
    /// </summary>
    public bool IsEmpty =>
        IsLoaded && _notes.Count == 0 &&
        Header is not NativeListResponse { Children.Count: > 0 } and not NativeListResponse { Shared.Count: > 0 };

    /// <summary>
    /// The server URL for the first page.
    /// </summary>
    public Uri FirstPageUrl => Route.RequestUrl(_server, Sort, 1, 1);

    /// <summary>
    /// The server URL for the next page, or <c>null</c> when the list is not
    /// paging right now. Null is "disabled, so the watcher does nothing".
    /// </summary>
    public Uri? NextPageUrl
    {
        get
        {
            if (!HasMore || !IsLoaded || NeedsRefresh)
            {
                return null;
            }
            return Route.RequestUrl(
                _server,
                Sort,
                LoadedPage + 1,
                1);
        }
    }

    /// <summary>
    /// The server URL that re-reads the loaded pages from the first one in one
    /// request: at least one page and at most ten.
    /// </summary>
    public Uri RefreshUrl => Route.RequestUrl(
        _server,
        Sort,
        1,
        Math.Clamp(LoadedPage, 1, 10));

    /// <summary>
    /// The server URL select all reads on: the next ten pages where there are more,
    /// or <c>null</c> when paging is off or nothing is loaded.
    /// </summary>
    public Uri? SelectAllNextUrl
    {
        get
        {
            if (!HasMore || !IsLoaded || NeedsRefresh)
            {
                return null;
            }
            return Route.RequestUrl(_server, Sort, LoadedPage + 1, 10);
        }
    }

    /// <summary>
    /// Puts a sort in effect, as the sort control does. Returns false for a sort
    /// the server does not know or one already in effect (choosing a sort
    /// reads from the first page, replacing the rows).
    /// </summary>
    public bool ChangeSort(string sort)
    {
        if (!Sorts.IsKnown(sort) || sort == Sort)
        {
            return false;
        }
        Sort = sort;
        if (Route is ListRoute.Search search)
        {
            // A search carries its sort in the query, so the route is rebuilt to keep the two in
            // step.
            Route = new ListRoute.Search(search.Query with { Sort = sort });
        }
        ResetRows();
        return true;
    }

    /// <summary>
    /// Runs a changed search, as the search field does. The sort is the page's,
    /// not the query's.
    /// </summary>
    public void ChangeQuery(SearchQuery query)
    {
        if (Route is not ListRoute.Search)
        {
            throw new InvalidOperationException("Only Search has a query.");
        }
        // The page's sort wins over whatever sort the new query carried.
        Route = new ListRoute.Search(query with { Sort = Sort });
        ResetRows();
    }

    /// <summary>
    /// Takes notes out of the loaded rows, as acting on them elsewhere leaves
    /// them: filing into another folder, moving them in bulk. Total drops by
    /// what left, and paging waits for a refresh.
    /// </summary>
    public void Remove(IEnumerable<long> noteIds)
    {
        // Duplicate ids in the argument count once.
        HashSet<long> gone = noteIds.ToHashSet();
        int before = _notes.Count;
        _notes.RemoveAll(note => gone.Contains(note.Id));
        // Nothing matched: the token, paging and total are left alone so an in-flight page still
        // applies.
        if (before == _notes.Count)
        {
            return;
        }
        // Invalidates pages already requested, because their offsets were computed against the
        // longer list.
        RequestToken++;
        NeedsRefresh = true;
        SelectingAll = false;
        if (Total is { } total)
        {
            // Lowers the total by the rows actually removed, floored at zero; a null total stays
            // null.
            Total = Math.Max(0, total - (before - _notes.Count));
        }
        Selection.KeepOnly(_notes);
    }

    /// <summary>
    /// Empties the list before the next request, as removing the pane's filter
    /// does.
    /// </summary>
    public void Clear()
    {
        ResetRows();
        Header = null;
        CsrfToken = "";
    }

    /// <summary>Applies the first page of the current sort or query.</summary>
    public bool ApplyFirstPage(NativeNotePage page, long? requestToken = null)
    {
        if (requestToken is { } token && token != RequestToken)
        {
            return false;
        }
        // A first page re-reads from the top, so whatever a removal misaligned is aligned again.
        NeedsRefresh = false;
        // Duplicate ids within the page are dropped, keeping the first occurrence.
        _notes = Distinct(page.Notes);
        LoadedPage = Math.Max(page.Page, 1);
        HasMore = page.HasMore;
        // A page without a total keeps the one already known.
        Total = page.Total ?? Total;
        Header = page;
        CsrfToken = page.CsrfToken;
        // Ticked notes no longer listed are unticked; the ones still listed take the fresh copy.
        Selection.KeepOnly(_notes);
        if (SelectingAll)
        {
            TickAll();
        }
        return true;
    }

    /// <summary>Applies the next page, dropping rows the list already shows.</summary>
    public bool ApplyNextPage(NativeNotePage page, long? requestToken = null)
    {
        if (requestToken is { } token && token != RequestToken)
        {
            return false;
        }
        // Appending after a removal or before the first page would duplicate or misplace rows, so
        // such pages are refused.
        if (NeedsRefresh || !IsLoaded)
        {
            return false;
        }
        HashSet<long> shown = _notes.Select(note => note.Id).ToHashSet();
        // HashSet.Add is false for an id already shown, so a row that slid onto this page is not
        // added twice.
        _notes.AddRange(page.Notes.Where(note => shown.Add(note.Id)));
        // Never moves backwards, so a stale lower page number cannot shrink the count.
        LoadedPage = Math.Max(page.Page, LoadedPage);
        HasMore = page.HasMore;
        // A page without a token keeps the one the list already has.
        if (!string.IsNullOrEmpty(page.CsrfToken))
        {
            CsrfToken = page.CsrfToken;
        }
        if (SelectingAll)
        {
            TickAll();
        }
        return true;
    }

    /// <summary>
    /// Stops select all paging onward when its next request fails, announcing
    /// nothing and rolling nothing back: the rows already added stay ticked.
    /// </summary>
    public void NextPageFailed() => SelectingAll = false;

    /// <summary>Selects every row the list has, and keeps ticking the rows of later pages until there is nothing more.</summary>
    public void SelectAll()
    {
        if (!CanSelectAll)
        {
            return;
        }
        // Enters selection mode even if no row below is ticked.
        Selection.Begin();
        SelectingAll = true;
        TickAll();
    }

    /// <summary>Unticks one row and stops the select all that put it there.</summary>
    public void Untick(long noteId)
    {
        SelectingAll = false;
        Selection.Remove(noteId);
    }

    /// <summary>
    /// Leaves selection, as Cancel and the system back do. Select all's paging
    /// stops with it, or it would keep ticking rows after the user walked away.
    /// </summary>
    public void EndSelection()
    {
        SelectingAll = false;
        Selection.End();
    }

    /// <summary>Ticks every loaded row; duplicates across pages are ignored.</summary>
    private void TickAll()
    {
        foreach (NativeNote note in _notes)
        {
            Selection.Add(note);
        }
        // Select all ends itself once the last page is in.
        if (!HasMore)
        {
            SelectingAll = false;
        }
    }

    /// <summary>
    /// Whether select all would tick anything: at least one loaded row that the
    /// selection accepts.
    /// </summary>
    public bool CanSelectAll => _notes.Any(Selection.CanSelect);

    /// <summary>
    /// Empties everything read so far; sorts, queries and pages read again.
    /// Shared by sorting, searching and clearing, which differ only in what comes
    /// back afterwards.
    /// </summary>
    private void ResetRows()
    {
        RequestToken++;
        NeedsRefresh = false;
        _notes = new List<NativeNote>();
        LoadedPage = 0;
        HasMore = false;
        Total = null;
        SelectingAll = false;
        Selection.KeepOnly(_notes);
    }

    private static List<NativeNote> Distinct(IEnumerable<NativeNote> notes)
    {
        HashSet<long> seen = new();
        return notes.Where(note => seen.Add(note.Id)).ToList();
    }
}

/// <summary>
/// The notes a list has ticked, in the order they were ticked.
/// </summary>
public sealed class NoteSelection
{
    private readonly List<long> _ids = new();
    private readonly Dictionary<long, NativeNote> _notes = new();

    /// <summary>What may be ticked in this list.</summary>
    public NoteSelection(SelectionRule rule)
    {
        Rule = rule;
    }

    /// <summary>
    /// What may be ticked in this list: only filable notes, or notes of the one
    /// scope (a team, or the user's own) the selection began in.
    /// </summary>
    public SelectionRule Rule { get; }

    /// <summary>Whether the list is in selection mode.</summary>
    public bool IsActive { get; private set; }

    /// <summary>The ticked notes, in the order they were ticked.</summary>
    public IReadOnlyList<long> Ids => _ids;

    /// <summary>How many notes are ticked.</summary>
    public int Count => _ids.Count;

    /// <summary>Whether this note is ticked.</summary>
    public bool Contains(long id) => _ids.Contains(id);

    /// <summary>
    /// Whether this row's note may be ticked: under the filable rule, whether the
    /// note is filable; otherwise whether it has a scope, and the same scope as
    /// the first note ticked.
    /// </summary>
    public bool CanSelect(NativeNote note)
    {
        if (Rule == SelectionRule.FilableOnly)
        {
            return note.Filable;
        }
        string? scope = ScopeOf(note);
        // The scope is compared against the first note ticked, so every later tick must share it;
        // a note with no scope can never be ticked.
        return scope is not null && (_ids.Count == 0 || ScopeOf(_notes[_ids[0]]) == scope);
    }

    /// <summary>The scope a note belongs to: its team, the user's own, or none.</summary>
    private static string? ScopeOf(NativeNote note) =>
        note.TeamId is { } team ? "team:" + team :
        note.Filable ? "personal" : null;

    /// <summary>Enters selection mode.</summary>
    public void Begin() => IsActive = true;

    /// <summary>Unticks everything and leaves the mode.</summary>
    public void End()
    {
        IsActive = false;
        _ids.Clear();
        _notes.Clear();
    }

    /// <summary>
    /// Ticks a note. Returns false when it was already ticked or may not join
    /// the selection.
    /// </summary>
    public bool Add(NativeNote note)
    {
        if (_notes.ContainsKey(note.Id) || !CanSelect(note))
        {
            return false;
        }
        IsActive = true;
        _ids.Add(note.Id);
        _notes[note.Id] = note;
        return true;
    }

    /// <summary>Unticks a note.</summary>
    public void Remove(long id)
    {
        // The id list is touched only when the note was ticked, keeping both collections in step.
        if (_notes.Remove(id))
        {
            _ids.Remove(id);
        }
    }

    /// <summary>
    /// Drops ticked notes the list no longer holds and refreshes the ones it
    /// still does.
    /// </summary>
    public void KeepOnly(IEnumerable<NativeNote> listed)
    {
        Dictionary<long, NativeNote> present = listed.ToDictionary(note => note.Id);
        // Copied because Remove changes the list being walked.
        foreach (long id in _ids.ToList())
        {
            if (present.TryGetValue(id, out NativeNote? note))
            {
                _notes[id] = note;
            }
            else
            {
                Remove(id);
            }
        }
    }

    /// <summary>The ticked notes, in the order they were ticked.</summary>
    public IReadOnlyList<NativeNote> Notes => _ids.Select(id => _notes[id]).ToList();
}

/// <summary>
/// What a selection may hold: only filable notes, or (None) any notes of one scope.
/// </summary>
public enum SelectionRule { FilableOnly, None }
