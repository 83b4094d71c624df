using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Ralviria.App.Contracts;
using Ralviria.App.Theme;
using Ralviria.Core.Api;
using Ralviria.Core.Json;
using Ralviria.Core.Lists;
using Ralviria.Core.Routing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Windows.System;

namespace Ralviria.App.Lists;

// The native search surface: a search box over a paged list of matching notes, with the
// query held in the route state.
public sealed class SearchScreen : PagedNoteScreen
{
    // Sent with every page request of this screen (X-Search-Preview).
    private static readonly Dictionary<string, string> PreviewHeader = new()
    {
        ["X-Search-Preview"] = "1",
    };

    private readonly TextBox _field;
    private readonly SearchCounter _counter = new();
    private readonly RowCache<NoteRow> _rows = new();

    private SearchQuery _query;
    private IDisposable? _preview;
    private IDisposable? _settle;

    // The header is rebuilt only when this key changes.
    private string _headerKey = "";

    private bool _focusedOnce;

    public SearchScreen(IAppServices services, IAppWindow window, ListRoute.Search route, Uri? link)
        : base(services, window, route, services.Sorts.Opening(route, link))
    {
        _query = route.Query with { Sort = State.Sort };

        _field = new TextBox
        {
            Text = _query.Text,
            PlaceholderText = "Search notes",
            Margin = new Thickness(20, 14, 20, 4),
            MaxWidth = Metrics.ReadableListWidth,
            IsSpellCheckEnabled = false,
        };
        AutomationProperties.SetName(_field, "Search notes");
        _field.TextChanged += (_, _) => Typed();
        _field.PreviewKeyDown += OnFieldKeyDown;
        _field.Loaded += OnFieldLoaded;
        SetTop(_field);

        Render(rebuildHeader: true);
        Load(opening: true);
    }

    public override Uri? Url => _query.WebUrl(Services.Server);
    public override string Title => "Search";

    public override bool Shows(Uri url) => ListRoute.FromUrl(url) is ListRoute.Search;

    protected override Task<NativeNotePage?> CachedAsync(Uri url) => Task.FromResult<NativeNotePage?>(null);

    protected override async Task<NativeNotePage> FetchAsync(
        Uri url, bool pageView, bool cacheAnswer, CancellationToken token) =>
        await Services.Api.GetAsync(
            url, NativeJsonContext.Default.NativeSearchResponse,
            pageView: pageView, headers: PreviewHeader, cancellationToken: token);

    // When the route still asks for the current scope but the answer names another one,
    // the query takes the answer's scope.
    protected override void FirstPageApplied(NativeNotePage page)
    {
        if (page is NativeSearchResponse { } answer &&
            State.Route is ListRoute.Search current &&
            current.Query.Scope == _query.Scope &&
            answer.Scope != _query.Scope)
        {
            _query = _query with { Scope = answer.Scope };
        }
    }

    protected override void NoteOpening(NativeNote note) => CountSearch();

    // A move reloads the list.
    public override void NotesMoved(IReadOnlyCollection<long> noteIds) => Refresh();

    // --- Debounce: the search runs after a short pause, the count after a longer one. ---

    private void Typed()
    {
        var text = _field.Text;
        // TextChanged also fires when the text is set from code. When the box already equals the
        // query, nothing is scheduled, so setting the field from the query never triggers a
        // search.
        if (text == _query.Text)
        {
            return; // Programmatic: the text already matches the query.
        }

        StopSelecting(); // A reload: an open selection does not survive one.
        _query = _query with { Text = text };

        // Each keystroke cancels both pending timers and starts them again. Only the text that
        // stays unchanged for the whole delay is searched or counted.
        _preview?.Dispose();
        _settle?.Dispose();

        _preview = Services.Scheduler.Schedule(SearchCounter.PreviewDelay, () =>
        {
            // The handle is cleared before the work runs, so Enter or Dispose never disposes a
            // timer that has already fired.
            _preview = null;
            Search();
        });

        _settle = Services.Scheduler.Schedule(SearchCounter.SettleDelay, () =>
        {
            _settle = null;
            CountSearch();
        });
    }

    private void Search()
    {
        if (IsDisposed)
        {
            return;
        }

        // The sort is taken from State because the sort button may have changed it since the text
        // was typed.
        var query = _query with { Sort = State.Sort };
        if (!State.IsLoaded)
        {
            // Before the first load finishes there is no list to replace, so the query is applied
            // directly.
            State.ChangeQuery(query); // The screen's first load: the pagination the load makes stands.
            Load(opening: false);
            return;
        }

        var url = new ListRoute.Search(query).RequestUrl(Services.Server, State.Sort, 1, 1);
        // The query change is handed to Load as a callback rather than applied here, so State
        // changes together with the replacing load.
        Load(opening: false, pending: (url, () => State.ChangeQuery(query)));
    }

    private async void CountSearch()
    {
        // The counter deduplicates queries, so the settle timer, Enter and opening a note together
        // count a query only once.
        if (!_counter.ShouldCount(_query))
        {
            return; // An empty line counts nothing, and the query counts once.
        }

        var url = new ListRoute.Search(_query).RequestUrl(Services.Server, _query.Sort, 1, 1);
        try
        {
            await Services.Api.CountSearchAsync(url);
        }
        catch (Exception)
        {
            // A failed count is ignored; the page stands.
        }
    }

    protected override void Render(bool rebuildHeader = false)
    {
        var answer = State.Header as NativeSearchResponse;
        // Chips appear when the answer offers more than two scopes, or when the scope is not
        // "all". That keeps a narrowed search able to return to the other scopes.
        var scopes = answer is { Scopes.Count: > 2 } || _query.Scope != "all"
            ? answer?.Scopes ?? Array.Empty<NativeSearchScope>()
            : Array.Empty<NativeSearchScope>();
        var count = answer?.Total is { } total && !_query.IsBlank
            ? ListText.Counted(total, "result")
            : null;

        // The key holds every input the header depends on: the chip values, the scope, the sort,
        // the count text and whether any note can be filed (which drives the Select button). Any
        // of these changing rebuilds the header.
        var key = string.Join("|", scopes.Select(scope => scope.Value)) + "|" + _query.Scope + "|" +
            State.Sort + "|" + count + "|" + State.Notes.Any(CanFile);
        if (rebuildHeader || key != _headerKey)
        {
            _headerKey = key;
            Rows.Header = BuildHeader(scopes, count);
        }

        // One timestamp is shared by all rows, so relative times agree within a single render.
        var now = DateTimeOffset.Now;
        // Rows are keyed by "n" plus the note id and reused between renders. Begin and End must
        // bracket every Get.
        _rows.Begin();
        var entries = new List<RowEntry>(State.Notes.Count);
        foreach (var note in State.Notes)
        {
            var row = _rows.Get("n" + note.Id);
            row.Update(note, Brushes, showLocation: true, month: null, now: now);
            entries.Add(RowEntry.ForNote("n" + note.Id, row));
        }

        _rows.End();
        Rows.SetRows(entries);
        RenderFooter();
        ApplyMarks();
        UpdateTicks();
    }

    protected override void RenderFooter()
    {
        Rows.Footer = Footer(
            State is { IsLoaded: true, Notes.Count: 0 } ? ListText.NoSearchResults(_query.Text) : null);
    }

    // The scope chips, or the count when there are none, then the Select and sort buttons;
    // with chips shown, the count goes on its own line below.
    private FrameworkElement BuildHeader(IReadOnlyList<NativeSearchScope> scopes, string? count)
    {
        var header = HeaderStack();
        header.Padding = new Thickness(20, 4, 20, 6);

        var line = new Grid { ColumnSpacing = 10 };
        line.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        line.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        line.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        if (scopes.Count > 0)
        {
            line.Children.Add(ListParts.Pills(Brushes, scopes.Select(scope => (scope.Label, scope.Value)).ToList(),
                _query.Scope, value =>
                {
                    // Tapping the chip that is already active does not reload the list.
                    if (_query.Scope == value)
                    {
                        return;
                    }

                    _query = _query with { Scope = value };
                    Search();
                }));
        }
        else
        {
            line.Children.Add(ListParts.CountLabel(Brushes, count));
        }

        if (SelectButton(State.Notes) is { } select)
        {
            Grid.SetColumn(select, 1);
            line.Children.Add(select);
        }

        var sortButton = ListParts.SortButton(State.Sort, value =>
        {
            // The query's sort is updated before ChooseSort, so a later Search keeps the chosen
            // order.
            _query = _query with { Sort = value };
            ChooseSort(value);
        });
        Grid.SetColumn(sortButton, 2);
        line.Children.Add(sortButton);

        header.Children.Add(line);
        if (scopes.Count > 0 && count is not null)
        {
            header.Children.Add(ListParts.CountLabel(Brushes, count));
        }

        return header;
    }

    // Enter counts at once, Down carries the focus to the first note, Escape clears a
    // non-empty line and swallows the key.
    private void OnFieldKeyDown(object sender, KeyRoutedEventArgs e)
    {
        switch (e.Key)
        {
            case VirtualKey.Enter:
                // The pending settle count is dropped because Enter counts immediately.
                _settle?.Dispose();
                CountSearch();
                e.Handled = true;
                break;
            // If there is no note to focus, the key is left unhandled and the box keeps its
            // default behaviour.
            case VirtualKey.Down when Rows.FocusFirstNote():
                e.Handled = true;
                break;
            // With an empty box, Escape is not swallowed and passes on to outer handlers. Clearing
            // the text goes through Typed, which runs a blank search.
            case VirtualKey.Escape when _field.Text.Length > 0:
                _field.Text = "";
                e.Handled = true;
                break;
        }
    }

    // Focuses the box once, and only when the search is still empty.
    private void OnFieldLoaded(object sender, RoutedEventArgs e)
    {
        // Loaded can fire again when the box is re-attached. The flag keeps focus from being
        // stolen more than once.
        if (_focusedOnce || !_query.IsBlank)
        {
            return;
        }

        _focusedOnce = true;
        _field.Focus(FocusState.Programmatic);
    }

    public override void Dispose()
    {
        // Pending timers are cancelled so they do not fire on a disposed screen. Search also
        // checks IsDisposed as a second guard.
        _preview?.Dispose();
        _settle?.Dispose();
        base.Dispose();
    }
}
