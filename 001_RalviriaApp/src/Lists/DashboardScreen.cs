/*
 * Shows the top-level dashboard by fetching one request, optionally showing a cached answer first,
 * then turning the response into sections that Render draws as rows between a header and a footer.
 * Control runs Load → LoadCoreAsync → Show → Build → Render, and a size change reruns Build when
 * sidebar visibility no longer matches the last build. A web-only answer, or a hand-over left
 * pending, replaces this screen with the web dashboard, but only once the screen is on top and no
 * modal is presented. The fields _response, _sections, _error and _load are shared by loading,
 * rendering and dismissal. Each load's cancellation source lets a newer load or disposal discard
 * an older answer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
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
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Text;
using Windows.System;

namespace Ralviria.App.Lists;

/// <summary>The top level: a fixed stack of bands, not a sorted list.</summary>
public sealed class DashboardScreen : NoteScreenBase
{
    /// <summary>
    /// Last response that was built; null before the first one and after an error that clears the
    /// content. CsrfToken, Render and DismissAsync read it.
    /// </summary>
    private NativeDashboardResponse? _response;
    /// <summary>
    /// Message shown as the footer when no content can be kept; Show clears it.
    /// </summary>
    private string? _error;
    private readonly NoteSelection _selection = new(SelectionRule.None);
    /// <summary>
    /// Derived from _response by Build, though DismissAsync filters it directly without rebuilding.
    /// </summary>
    private IReadOnlyList<DashboardSection> _sections = Array.Empty<DashboardSection>();
    /// <summary>
    /// Source of the load in flight; set to null once a load settles, which also stops Render's
    /// footer from showing Loading.
    /// </summary>
    private CancellationTokenSource? _load;
    // Kept while hidden and resumed when seen.
    private bool _handOverWhenVisible;
    /// <summary>
    /// Sidebar visibility at the last Build, compared on each size change.
    /// </summary>
    private bool _builtWithSidebar;
    /// <summary>
    /// Banner text and link of the header last built; null means no header has been built yet.
    /// </summary>
    private string? _headerKey;
    // The settling load -- not the one shown stale -- is the view.
    private bool _pageViewOwed;
    /// <summary>
    /// Note row views reused across renders, keyed by section prefix and note id.
    /// </summary>
    private readonly RowCache<DashboardNoteRow> _rows = new();

    public DashboardScreen(IAppServices services, IAppWindow window)
        : base(services, window, new ListRoute.Dashboard())
    {
        // The bands depend on the sidebar, so rebuild when it appears or disappears.
        View.SizeChanged += (_, _) =>
        {
            // Rebuilding is skipped while selecting, so the bands stay as built until selection
            // ends and a later size change or load rebuilds them.
            if (_response != null
                && Window.Sidebar.IsVisible != _builtWithSidebar
                && !IsSelecting)
            {
                Build(_response);
            }
        };
        // The first load owes a page view and tries the cached answer before the network one.
        Load(opening: true, showingCache: true);
    }

    public override Uri Url => Route.WebUrl(Services.Server);
    public override string Title => "Dashboard";
    /// <summary>
    /// An empty token means no response is held; CanFile and DismissAsync treat it as unavailable.
    /// </summary>
    protected override string CsrfToken => _response?.CsrfToken ?? "";
    protected override NoteSelection Selection => _selection;
    protected override bool OffersSelectAll => false;
    protected override bool MovedNotesLeave => false;

    public override bool Shows(Uri url) => ListRoute.FromUrl(url) is ListRoute.Dashboard;

    public override void SelectAll() { }

    /// <summary>
    /// Because moved notes stay listed here, the whole dashboard is fetched again instead of rows
    /// being removed.
    /// </summary>
    public override void NotesMoved(IReadOnlyCollection<long> noteIds) => Refresh();

    public override bool CanFile(NativeNote note) => (note.TeamId != null || note.Filable) && CsrfToken.Length > 0;

    /// <summary>
    /// Succeeds only when every note has a team or is filable and all share one TeamId. For
    /// example, TeamIds 5 and 5 give (true, 5); 5 and a filable null give (false, null); two
    /// filable nulls give (true, null).
    /// </summary>
    protected override (bool, long?) TeamOf(IReadOnlyList<NativeNote> notes)
    {
        if (notes.Count == 0 || notes.Any(note => note.TeamId == null && !note.Filable))
        {
            return (false, null);
        }
        long? team = notes[0].TeamId;
        return notes.All(note => note.TeamId == team) ? (true, team) : (false, null);
    }

    protected override void Refresh() => Load();

    protected override void CancelLoads()
    {
        _load?.Cancel();
        _load = null;
    }

    /// <summary>
    /// Load is async void, so this catch is the last place an exception from LoadCoreAsync can be
    /// handled before it reaches the synchronization context.
    /// </summary>
    private async void Load(bool opening = false, bool showingCache = false)
    {
        try { await LoadCoreAsync(opening, showingCache); }
        catch (Exception)
        {
            // UI tail failure after data was fetched: keep what is shown,
            // name the failure, let F5 try again
            ShowFailureToast("This list could not be shown. Press F5 to try again.");
        }
    }

    private async Task LoadCoreAsync(bool opening = false, bool showingCache = false)
    {
        // A pending hand-over takes priority over loading once the screen is on top again.
        if (_handOverWhenVisible && IsTop) { HandOver(); return; }
        CancelLoads();
        // The owed flag survives cancelled loads, so whichever load finally succeeds reports the
        // page view.
        _pageViewOwed |= opening;
        var cancel = new CancellationTokenSource();
        _load = cancel;
        Uri url = Route.RequestUrl(Services.Server, "recent", 1, 1);
        NativeDashboardResponse? cached = null;
        try
        {
            // With nothing shown yet, render once so the header and the Loading footer appear
            // while the request runs; the header is forced only if it was never built.
            if (_response == null)
            {
                Render(rebuildHeader: _headerKey == null);
            }
            if (showingCache)
            {
                // The cache read gets no cancellation token; staleness is checked after it returns
                // instead.
                cached = await Services.Api.CachedAsync(url, NativeJsonContext.Default.NativeDashboardResponse, default);
                if (cached is { WebOnly: false })
                {
                    // The cached answer is shown only if this load is still current and nothing
                    // else is shown; a web-only cached answer is ignored rather than triggering a
                    // hand-over.
                    if (!cancel.IsCancellationRequested && _response == null)
                    {
                        Show(cached);
                    }
                }
            }
            // Captured before the await, so the flag is cleared only when the request that carried
            // the page view succeeds.
            bool pageView = _pageViewOwed;
            var response = await Services.Api.GetAsync(
                url, NativeJsonContext.Default.NativeDashboardResponse,
                pageView: pageView, cacheAnswer: true, cancellationToken: cancel.Token);
            // A newer load or disposal owns the screen now, so this answer is dropped without
            // touching any state.
            if (cancel.IsCancellationRequested || IsDisposed)
            {
                return;
            }
            // Cleared before Show so that Render's footer no longer counts a load in flight.
            _load = null;
            if (pageView)
            {
                _pageViewOwed = false;
            }
            Show(response);
        }
        catch (Exception e)
        {
            // a cancelled request (sign-out) is no failure
            if (cancel.IsCancellationRequested || IsDisposed || Failures.Classify(e) == FailureKind.Aborted)
            {
                return;
            }
            // A real failure ends this load, so the footer can show the error instead of Loading.
            _load = null;
            ShowError(e);
        }
    }

    private void Show(NativeDashboardResponse response)
    {
        // A web-only answer is never built; the screen hands over to the web dashboard instead.
        if (response.WebOnly)
        {
            HandOver();
            return;
        }
        Window.Sidebar.SetInboxCount(response.InboxCount);
        _error = null;
        // Selection is ended before the rows change, so it cannot refer to rows that are gone.
        StopSelecting();
        Build(response);
    }

    private void Build(NativeDashboardResponse response)
    {
        _response = response;
        _builtWithSidebar = Window.Sidebar.IsVisible;
        // Sections are built for the current sidebar state; the SizeChanged handler rebuilds when
        // that state flips.
        _sections = DashboardSections.Build(response, Services.Server, sidebarShowsFolders: _builtWithSidebar);
        Render();
        RaiseChanged();
        ListLoaded(null);
    }

    private void HandOver()
    {
        CancelLoads();
        // Deferred while covered or under a modal; the flag makes the next LoadCoreAsync call on
        // top complete the hand-over.
        if (!IsTop || Window.Modals.IsPresenting)
        {
            _handOverWhenVisible = true;
            return;
        }
        _handOverWhenVisible = false;
        // Deliberately not into history, and never with the native flag.
        var options = new VisitOptions { Action = VisitAction.Replace, Animated = false };
        Window.Navigator.Route(Services.Server.Resolve("dashboard?native=0"), VisitSource.App, options);
    }

    private void ShowError(Exception error)
    {
        // Only the first element of the ListMessage result is used.
        string message = Failures.ListMessage(error, "Your dashboard", showing: true).Item1;
        // A refresh failure keeps the current content, naming the failure in
        // a toast. With nothing shown yet, there is nothing to keep.
        if (_response != null && !Failures.IsAccessLost(error))
        {
            ShowFailureToast(message);
            return;
        }
        // Clearing the response and sections makes Render show only the header and this error as
        // the footer.
        StopSelecting();
        _response = null;
        _sections = Array.Empty<DashboardSection>();
        _error = message;
        Render(rebuildHeader: true);
    }

    protected override void Render(bool rebuildHeader = false)
    {
        var banner = _response?.Banner;
        // The key is "|" when there is no banner; it differs from the initial null, so the first
        // Render always builds a header.
        string key = $"{banner?.Text}|{banner?.Url}";
        if (rebuildHeader || key != _headerKey)
        {
            _headerKey = key;
            var header = HeaderStack();
            if (banner != null)
            {
                var bar = ListParts.Banner(Window, Brushes, banner);
                bar.Margin = new Thickness(0, 0, 0, 8);
                header.Children.Add(bar);
            }
            header.Children.Add(TitleRow("Dashboard"));
            Rows.Header = header;
        }

        // One clock per build, shared by every row's relative time.
        var now = DateTimeOffset.Now;
        var rows = new List<RowEntry>();
        _rows.Begin();
        for (int index = 0; index < _sections.Count; index++)
        {
            DashboardSection section = _sections[index];
            // The index keeps keys unique when titles repeat. Note 42 in section 1 titled T gets
            // the key "s1:T:n42", and an untitled section gives "s1::n42".
            string prefix = $"s{index}:{section.Title}:";
            // Untitled sections get no label row; a section label's view-all link routes only when
            // one is given.
            if (section.Title is { } title)
            {
                var viewAll = section.ViewAll;
                rows.Add(RowEntry.ForElement($"{prefix}label", Constrained(
                    Ui.SectionLabel(
                        Brushes, title,
                        viewAll: viewAll == null ? null : () => Window.Navigator.Route(viewAll, VisitSource.App)))));
            }
            for (int position = 0; position < section.Rows.Count; position++)
            {
                switch (section.Rows[position])
                {
                    case DashboardRow.Card card:
                        rows.Add(RowEntry.ForElement($"{prefix}card", NudgeCard(card.Nudge)));
                        break;
                    case DashboardRow.Meter meter:
                        rows.Add(RowEntry.ForElement($"{prefix}meter", PlanMeter(meter.PlanMeter)));
                        break;
                    case DashboardRow.Folders folders:
                        rows.Add(RowEntry.ForElement($"{prefix}folders", ListParts.FolderCard(Window, Brushes, folders.Rows)));
                        break;
                    case DashboardRow.Empty empty:
                        // carries its text, so several cannot share a key
                        rows.Add(RowEntry.ForElement($"{prefix}empty{position}", ListParts.EmptyCard(Window, Brushes, empty.State)));
                        break;
                    case DashboardRow.Note note:
                        // consecutive rows form one stack
                        var row = note.Value;
                        // A stack opens after any non-note row and closes before one. Rows [Note,
                        // Note, Empty, Note] give: first opens, second closes, fourth both opens
                        // and closes.
                        bool opensStack = position == 0 || section.Rows[position - 1] is not DashboardRow.Note;
                        bool closesStack = position == section.Rows.Count - 1 || section.Rows[position + 1] is not DashboardRow.Note;
                        // Only rows fetched between Begin and End belong to this build; a matching
                        // key returns the cached row, which is updated in place.
                        var cached = _rows.Get($"{prefix}n{row.Id}");
                        cached.Update(row, Brushes, opensStack, closesStack, now);
                        rows.Add(RowEntry.ForNote($"{prefix}n{row.Id}", cached));
                        break;
                }
            }
        }
        _rows.End();
        Rows.SetRows(rows);
        // An error takes precedence; Loading shows only while nothing is displayed and a load is
        // in flight.
        Rows.Footer = _error != null
            ? ListParts.EmptyState(Brushes, _error)
            : _response == null && _load != null ? ListParts.Loading("Dashboard")
            : null;
        ApplyMarks();
        UpdateTicks();
    }

    // the whole top level is one column
    private static FrameworkElement Constrained(FrameworkElement element)
    {
        // Mutates and returns the same element so it can wrap a constructor call inline.
        element.MaxWidth = Metrics.ReadableListWidth;
        return element;
    }

    /// <summary>
    /// Builds a three-column grid: icon, text with an optional action, and an optional dismiss
    /// button in the trailing column.
    /// </summary>
    private FrameworkElement NudgeCard(NativeNudgeCard card)
    {
        var icon = new Border
        {
            Width = 36,
            Height = 36,
            CornerRadius = new CornerRadius(8),
            Background = Brushes[PaletteColor.Subtle],
            VerticalAlignment = VerticalAlignment.Top,
            Child = Ui.Glyph(SymbolGlyphs.ForSymbol(card.Symbol), 15, Brushes[PaletteColor.Secondary]),
        };
        var text = new StackPanel { Spacing = 2 };
        text.Children.Add(Ui.Text(card.Title, new TextStyle(15, FontWeights.Medium), Brushes[PaletteColor.Heading], 0));
        text.Children.Add(Ui.Text(card.Body, new TextStyle(13, FontWeights.Normal), Brushes[PaletteColor.Muted], 0));
        // The action appears only when both a label and a link exist; soft cards get a text link,
        // others a bordered button.
        if (card.CtaLabel is { } label && card.CtaUrl is { } url)
        {
            FrameworkElement action;
            if (card.IsSoft)
            {
                var link = new HyperlinkButton
                {
                    Content = Ui.Text(label + " ›", new TextStyle(13, FontWeights.Medium),
                        Brushes[PaletteColor.Secondary], 1),
                    Padding = new Thickness(0, 6, 0, 6),
                };
                link.Click += (_, _) => Ui.Open(Window, url);
                action = link;
            }
            else
            {
                var pill = new Button
                {
                    Content = label,
                    Padding = new Thickness(12, 6, 12, 7),
                    Background = Brushes[PaletteColor.Card],
                    BorderBrush = Brushes[PaletteColor.CardBorder],
                };
                pill.Click += (_, _) => Ui.Open(Window, url);
                action = pill;
            }
            action.Margin = new Thickness(0, 8, 0, 0);
            action.HorizontalAlignment = HorizontalAlignment.Left;
            text.Children.Add(action);
        }
        var grid = new Grid { ColumnSpacing = 14, Padding = new Thickness(16, 14, 6, 14) };
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        grid.Children.Add(icon);
        Grid.SetColumn(text, 1);
        grid.Children.Add(text);
        if (card.DismissPath != null)
        {
            // the dismiss sits in the card's own trailing corner
            var dismiss = new Button
            {
                Content = Ui.Glyph("\uE711", 11, Brushes[PaletteColor.Muted]),
                Background = ListBrushes.Transparent,
                BorderThickness = new Thickness(0),
                Width = 36,
                Height = 36,
                Padding = new Thickness(0),
                VerticalAlignment = VerticalAlignment.Top,
            };
            AutomationProperties.SetName(dismiss, "Dismiss");
            ToolTipService.SetToolTip(dismiss, "Dismiss");
            // The returned task is not awaited; DismissAsync handles its own request failures.
            dismiss.Click += (_, _) => DismissAsync(card);
            Grid.SetColumn(dismiss, 2);
            grid.Children.Add(dismiss);
        }
        var nudgeCard = Ui.Card(Brushes, grid, radius: 12);
        nudgeCard.Margin = new Thickness(0, 8, 0, 4);
        nudgeCard.MaxWidth = Metrics.ReadableListWidth;
        AutomationProperties.SetName(nudgeCard, card.Title);
        return nudgeCard;
    }

    private async Task DismissAsync(NativeNudgeCard card)
    {
        // Without a path, a token or a held response there is nothing to dismiss against.
        if (card.DismissPath is not { } path || CsrfToken.Length == 0 || _response == null)
        {
            return;
        }
        // The token is read before the response is changed below.
        string csrf = CsrfToken;
        // Optimistic: every section holding a card is dropped before the server answers, and the
        // kept response loses its card so a rebuild does not bring it back. Any failure refreshes
        // from the server to restore the true state.
        _response.Card = null;
        // Whole sections that contain a card row are removed, not only the card row itself.
        _sections = _sections.Where(section => !section.Rows.Any(row => row is DashboardRow.Card)).ToList();
        Render();
        try
        {
            await Services.Api.DismissNudgeAsync(path, csrf);
        }
        catch (Exception e)
        {
            // Refresh runs first so the restored state is already loading while the failure is
            // reported.
            Refresh();
            await WriteFailedAsync(e);
        }
    }

    private FrameworkElement PlanMeter(NativePlanMeter meter)
    {
        var labels = new Grid();
        labels.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        labels.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        labels.Children.Add(Ui.Text(meter.Label, new TextStyle(12, FontWeights.Medium), Brushes[PaletteColor.Muted], 1));
        var count = Ui.Text($"{meter.Used} / {meter.Limit}", new TextStyle(11, FontWeights.Normal), Brushes[PaletteColor.Muted], 1);
        Grid.SetColumn(count, 1);
        labels.Children.Add(count);

        // For example, Used 30 and Limit 40 give 0.75; Limit 0 gives 0; Used 50 and Limit 40 clamp
        // to 1.
        double fill = Math.Clamp(meter.Limit > 0 ? (double)meter.Used / meter.Limit : 0, 0, 1);
        var track = new Grid { Height = 4, CornerRadius = new CornerRadius(2), Background = Brushes[PaletteColor.CardBorder] };
        // a star column of zero width means the platform default; keep it positive
        track.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(Math.Max(fill, 0.0001), GridUnitType.Star) });
        // With a fill of 1, this column gets 0.0001 star instead of zero.
        track.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(Math.Max(1 - fill, 0.0001), GridUnitType.Star) });
        // The border sits in column 0 and draws the filled share of the track.
        track.Children.Add(new Border { Background = Brushes[PaletteColor.Faint], CornerRadius = new CornerRadius(2) });

        var content = new StackPanel { Spacing = 5 };
        content.Children.Add(labels);
        content.Children.Add(track);
        var action = Ui.Text("Go unlimited ›", new TextStyle(12, FontWeights.Medium), Brushes[PaletteColor.Accent], 1);
        action.VerticalAlignment = VerticalAlignment.Center;
        var inner = new Grid { ColumnSpacing = 12, Padding = new Thickness(12, 10, 12, 10) };
        inner.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        inner.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        inner.Children.Add(content);
        Grid.SetColumn(action, 1);
        inner.Children.Add(action);

        // subtle fill, hairline border
        var meterCard = ListParts.PlainButton(
            new Border
            {
                Background = Brushes[PaletteColor.Subtle],
                BorderBrush = Brushes[PaletteColor.CardBorder],
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(12),
                Child = inner,
            },
            () => Ui.Open(Window, meter.Url),
            Brushes);
        meterCard.CornerRadius = new CornerRadius(12);
        meterCard.Margin = new Thickness(0, 4, 0, 4);
        meterCard.MaxWidth = Metrics.ReadableListWidth;
        // Screen readers hear the label, the count and the action as one name, because the visible
        // pieces are separate texts.
        AutomationProperties.SetName(
            meterCard, $"{meter.Label}, {meter.Used} of {meter.Limit} notes. Go unlimited");
        return meterCard;
    }
}
