/*
 * Shows the user's tags as a native list. The constructor hooks theme changes and window closing,
 * renders a loading placeholder and starts the first load, which may show a cached answer before
 * the live one. Each load cancels the one before it, and only the newest may store its result in
 * _response or _error. Every Render rebuilds the whole tree from that state: tags, an error, or
 * loading. Dispose unhooks both handlers and cancels any load in flight, so a late completion
 * returns without rendering.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.UI;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Ralviria.App.Contracts;
using Ralviria.App.Theme;
using Ralviria.Core.Api;
using Ralviria.Core.Auth;
using Ralviria.Core.Json;
using Ralviria.Core.Lists;
using Ralviria.Core.Routing;

namespace Ralviria.App.Lists;

/// <summary>
/// The native /tags index. Its only action is creating a tag: tags are otherwise added while editing a note.
/// </summary>
public sealed partial class TagsScreen : INativeListScreen
{
    private readonly IAppServices _services;
    private readonly IAppWindow _window;
    /// <summary>
    /// Both handlers are kept in fields so Dispose can unsubscribe the same delegate instances it
    /// subscribed.
    /// </summary>
    private readonly EventHandler _themeChanged;
    private readonly EventHandler _windowClosed;
    /// <summary>
    /// The scroller is the screen's View; each Render swaps in new content instead of editing old
    /// elements.
    /// </summary>
    private readonly ScrollViewer _scroller = new() { HorizontalScrollMode = ScrollMode.Disabled, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
    private ListBrushes _brushes;
    private NativeTagsResponse? _response;
    private string? _error;
    /// <summary>
    /// The token source of the newest load; it is cleared once that load settles, and a new load
    /// cancels it first.
    /// </summary>
    private CancellationTokenSource? _load;
    /// <summary>
    /// False until the first Appeared, which skips reloading because the constructor has already
    /// started a load.
    /// </summary>
    private bool _hasAppeared;
    /// <summary>
    /// Only one flash is held, so a later FormReturned while hidden replaces an unshown earlier
    /// one.
    /// </summary>
    private NativeFlash? _pendingFlash;
    private bool _disposed;
    // An opening's page view stays owed until a load that carries it completes, so a superseded load does not lose it.
    private bool _pageViewOwed;
    /// <summary>
    /// The last rendered root, kept so FitStack can resize it when the scroller's size changes.
    /// </summary>
    private StackPanel? _stack;

    public TagsScreen(IAppServices services, IAppWindow window)
    {
        _services = services;
        _window = window;
        _brushes = ListBrushes.For(services.Theme.Current);
        // A theme change rebuilds the brushes and then the whole view, since every element takes
        // its brushes at build time.
        _themeChanged = (_, _) => { _brushes = ListBrushes.For(_services.Theme.Current); Render(); };
        services.Theme.Changed += _themeChanged;
        // Closing the window disposes the screen, which removes both subscriptions.
        _windowClosed = (_, _) => Dispose();
        window.Closed += _windowClosed;
        _scroller.SizeChanged += (_, _) => FitStack();
        // With no response and no error yet, this first Render shows the loading placeholder.
        Render();
        Load(opening: true, showingCache: true);
    }

    public ListRoute Route { get; } = new ListRoute.Tags();

    public FrameworkElement View => _scroller;

    public Uri Url => Route.WebUrl(_services.Server);

    public string Title => "Tags";

    public event EventHandler? Changed;

    public bool HasNotePane => false;

    public bool HasKeyboardFocus => false;

    public Task<Uri?> NewNoteUrlAsync() => Task.FromResult<Uri?>(null);

    // ---- INativeListScreen ----

    public void Appeared()
    {
        _services.Api.ForgetSession();
        // Later appearances reload so the list catches changes made while it was hidden.
        if (_hasAppeared)
        {
            Load();
        }
        _hasAppeared = true;
        if (_pendingFlash is { } flash)
        {
            _pendingFlash = null;
            _window.Toasts.Show(flash.Message, flash.IsAlert ? ToastKind.Alert : ToastKind.Info);
        }
        // Changed is raised on every appearance, including the first.
        Changed?.Invoke(this, EventArgs.Empty);
    }

    public void Disappeared()
    {
    }

    public void Reload(bool force = true) => Load();

    public void RefreshAfterAway()
    {
        _services.Api.ForgetSession();
        Load();
    }

    public void FormReturned(NativeFlash? flash)
    {
        // The list reloads whether or not a flash came back.
        Load();
        if (flash == null)
        {
            return;
        }
        // Shown now when this list is on top; otherwise held until it appears.
        if (ReferenceEquals(_window.ListSide.Top, this))
        {
            _window.Toasts.Show(flash.Message, flash.IsAlert ? ToastKind.Alert : ToastKind.Info);
        }
        else
        {
            _pendingFlash = flash;
        }
    }

    public bool Shows(Uri url) => ListRoute.FromUrl(url) is ListRoute.Tags;

    public void MarkNote(Uri note) { }

    public void StepNote(int delta) { }

    public INoteActions? ActionsFor(Uri note) => null;

    public void SelectAll() { }

    /// <summary>
    /// Rows show per-tag note counts, so a move reloads the whole list.
    /// </summary>
    public void NotesMoved(IReadOnlyCollection<long> noteIds) => Load();

    public void Dispose()
    {
        // Dispose is idempotent; a second call does nothing.
        if (_disposed)
        {
            return;
        }
        _disposed = true;
        _services.Theme.Changed -= _themeChanged;
        _window.Closed -= _windowClosed;
        // Cancelling makes the pending load return early instead of rendering into a disposed
        // screen.
        _load?.Cancel();
    }

    // ---- Loading and rendering ----

    /// <param name="showingCache">
    /// Render the cached answer first, while the list has no answer of its own to show yet.
    /// </param>
    private async void Load(bool opening = false, bool showingCache = false)
    {
        // Load is async void, so this catch keeps a failure from escaping to the caller.
        try
        {
            await LoadCoreAsync(opening, showingCache);
        }
        catch (Exception)
        {
            // Request failures are handled inside; what reaches here is a failure to show the screen.
            _window.Toasts.Show("Your tags could not be shown. Press F5 to try again.", ToastKind.Info);
        }
    }

    private async Task LoadCoreAsync(bool opening = false, bool showingCache = false)
    {
        // The earlier load sees its cancellation after its await and returns without touching
        // state.
        _load?.Cancel();
        // The flag is ORed in, so it survives supersession: Load(opening: true) followed by Load()
        // before the first completes still sends the page view on the second request.
        _pageViewOwed |= opening;
        var cancel = new CancellationTokenSource();
        _load = cancel;
        var url = Route.RequestUrl(_services.Server, "recent", 1, 1);
        try
        {
            // A cached answer is used only while this load is current and nothing has been shown
            // yet, so it never overwrites a live answer.
            if (showingCache && await _services.Api.CachedAsync(url, NativeJsonContext.Default.NativeTagsResponse) is { } cached
                && !cancel.IsCancellationRequested && _response == null)
            {
                _response = cached;
                Render();
            }
            // A snapshot of the flag, so only the load that actually carried the page view clears
            // it.
            var pageView = _pageViewOwed;
            var response = await _services.Api.GetAsync(url, NativeJsonContext.Default.NativeTagsResponse,
                pageView, cacheAnswer: true, cancellationToken: cancel.Token);
            // A superseded load leaves the page view owed to the load that replaced it.
            if (cancel.IsCancellationRequested || _disposed || _window.IsClosed)
            {
                return;
            }
            // Reached only by the current load, so clearing _load cannot drop a newer load's
            // source.
            _load = null;
            if (pageView)
            {
                _pageViewOwed = false;
            }
            _response = response;
            _error = null;
            Render();
        }
        catch (Exception failure)
        {
            // Cancelled, disposed, closed or aborted requests end silently, leaving the screen as
            // it was.
            if (cancel.IsCancellationRequested || _disposed || _window.IsClosed || Failures.Classify(failure) == FailureKind.Aborted)
            {
                return;
            }
            _load = null;
            // Only the heading is used, both for the toast and the inline error.
            var (heading, _) = Failures.ListMessage(failure, Route.Noun, true);
            // Over an answer already on screen, the failure is a notice rather than a reason to blank the list —
            // except when access was lost.
            if (_response != null && !Failures.IsAccessLost(failure))
            {
                _window.Toasts.Show(heading, ToastKind.Info);
                return;
            }
            // With nothing to keep on screen, or after access is lost, the list is blanked and
            // shows the error.
            _response = null;
            _error = heading;
            Render();
        }
    }

    private void Render()
    {
        // The layout follows the state in order: a response wins over an error, and with neither
        // it shows loading.
        var root = new StackPanel { Spacing = 6, Padding = new Thickness(20, 14, 20, 24), HorizontalAlignment = HorizontalAlignment.Center };

        var newButton = Ui.IconButton("\uE710", "New tag", "New tag", () => _ = AskForNewTagAsync());
        // A form needs an answer to build on, so creating cannot start while there is none.
        newButton.IsEnabled = !string.IsNullOrEmpty(_response?.CsrfToken);
        var header = new Grid();
        header.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        header.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        header.Children.Add(ListParts.PageTitle(_brushes, "Tags"));
        newButton.VerticalAlignment = VerticalAlignment.Center;
        Grid.SetColumn(newButton, 1);
        header.Children.Add(newButton);
        root.Children.Add(header);

        if (_response is { } response)
        {
            root.Children.Add(ListParts.CountLabel(_brushes, ListText.Counted(response.Tags.Count, "tag")));
            if (response.Tags.Count == 0)
            {
                var empty = ListParts.EmptyCard(_window, _brushes, new DashboardEmpty(
                    "tag", "No tags yet",
                    "Tags let you categorize notes across collections. Add them when editing a note, or with New tag."));
                empty.Margin = new Thickness(0, 10, 0, 0);
                root.Children.Add(empty);
            }
            else
            {
                var rows = new StackPanel();
                for (var i = 0; i < response.Tags.Count; i++)
                {
                    // Every row except the first draws a one-pixel divider along its top edge.
                    rows.Children.Add(TagRow(response.Tags[i], divided: i > 0));
                }
                var card = Ui.Card(_brushes, rows);
                card.Margin = new Thickness(0, 10, 0, 0);
                Microsoft.UI.Xaml.Automation.AutomationProperties.SetName(card, "Tags");
                root.Children.Add(card);
            }
        }
        else if (_error is { } error)
        {
            root.Children.Add(ListParts.EmptyState(_brushes, error));
        }
        else
        {
            root.Children.Add(ListParts.Loading("Tags"));
        }

        _stack = root;
        // The width is set before the root becomes content, so each rebuilt root starts at the
        // right width.
        FitStack();
        _scroller.Content = root;
        _scroller.Background = _brushes[PaletteColor.Background];
    }

    private void FitStack()
    {
        // Before the first layout ActualWidth is zero; the SizeChanged handler calls this again
        // once the size is known.
        if (_stack == null || _scroller.ActualWidth <= 0)
        {
            return;
        }
        // The column is capped at 760: a 1000-wide scroller gives 760, a 500-wide one gives 500.
        _stack.Width = Math.Min(_scroller.ActualWidth, 760);
    }

    private FrameworkElement TagRow(NativeTag tag, bool divided)
    {
        var grid = new Grid { ColumnSpacing = 12, Padding = new Thickness(16, 13, 14, 13), MinHeight = 50 };
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

        // Tag names are shown with a leading "#" and wrap to at most two lines.
        grid.Children.Add(Ui.Text("#" + tag.Name, TextStyle.RowTitle, _brushes[PaletteColor.Ink], maxLines: 2));

        // The count is formatted with the current culture.
        var count = Ui.Text(tag.NotesCount.ToString(System.Globalization.CultureInfo.CurrentCulture),
            new TextStyle(14, FontWeights.Normal), _brushes[PaletteColor.Muted], maxLines: 1);
        count.VerticalAlignment = VerticalAlignment.Center;
        Grid.SetColumn(count, 1);
        grid.Children.Add(count);

        var chevron = Ui.Glyph("\uE76C", 11, _brushes[PaletteColor.Muted]);
        Grid.SetColumn(chevron, 2);
        grid.Children.Add(chevron);

        var inner = new Grid();
        if (divided)
        {
            inner.Children.Add(new Border
            {
                Height = 1, Background = _brushes[PaletteColor.CardBorder],
                VerticalAlignment = VerticalAlignment.Top, Margin = new Thickness(16, 0, 0, 0),
            });
        }
        inner.Children.Add(grid);

        // Activating a row routes to the tag's URL from the list side; the context menu's action
        // routes to the same URL.
        var button = ListParts.PlainButton(inner, () => _window.Navigator.Route(tag.Url, VisitSource.ListSide), _brushes);
        // The accessible name joins the tag name with its counted note text, without the "#" shown
        // on screen.
        Microsoft.UI.Xaml.Automation.AutomationProperties.SetName(button, tag.Name + ", " + ListText.Counted(tag.NotesCount, "note"));
        button.ContextFlyout = ListParts.LinkMenu(_window, tag.Url, "#" + tag.Name, () => _window.Navigator.Route(tag.Url, VisitSource.ListSide));
        return button;
    }
}
