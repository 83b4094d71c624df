/*
 * Shows one notes list (inbox, favorites, folders, a single folder or a tag) as a paged screen
 * over `NativeListResponse` pages, and builds the header, note rows, empty-state footer and "More"
 * menu from the latest response. It also polls a pending export with a one-shot timer.
 * `FirstPageApplied` runs `WatchExport`, which arms the timer while the export is pending. Each
 * tick sets `_exportPolling` and calls `Refresh`. A newer first page is checked again by
 * `WatchExport`, and a failed poll reaches `BackgroundRefreshFailed`, which re-arms the timer.
 * `_exportPolling`, `_exportWasPending` and `_exportWatches` carry the polling state between those
 * calls.
 */
using Ralviria.App.Contracts;
using Ralviria.App.Theme;
using Ralviria.Core.Auth;
using Ralviria.Core.Json;
using Ralviria.Core.Lists;
using Ralviria.Core.Routing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;

namespace Ralviria.App.Lists;

public sealed class NotesListScreen : PagedNoteScreen
{
    /// <summary>
    /// Fingerprint of everything the current header was built from. It starts null, so the first
    /// `Render` always builds a header.
    /// </summary>
    private string? _headerKey;
    private static readonly TimeSpan ExportWatchInterval = TimeSpan.FromSeconds(3);
    private static readonly TimeSpan ExportWatchSlowInterval = TimeSpan.FromSeconds(30);
    /// <summary>
    /// Polls numbered 0 to 99 wait 3 seconds and polls 100 to 159 wait 30 seconds. That is 100×3 s
    /// = 5 min plus 60×30 s = 30 min, so polling gives up after about 35 minutes.
    /// </summary>
    private const int ExportWatchFastLimit = 100;
    private const int ExportWatchLimit = 160;
    private int _exportWatches;
    private bool _exportPolling;
    private bool _exportWasPending;
    /// <summary>
    /// `GetForCurrentThread` has a queue only on a thread that runs one, so this screen has to be
    /// constructed on the UI thread. The timer's ticks then arrive on that thread too.
    /// </summary>
    private readonly Microsoft.UI.Dispatching.DispatcherQueueTimer _exportWatch =
        Microsoft.UI.Dispatching.DispatcherQueue.GetForCurrentThread().CreateTimer();
    private readonly RowCache<NoteRow> _rows = new();

    public NotesListScreen(
        IAppServices services, IAppWindow window, ListRoute route, Uri? link)
        : base(services, window, route, services.Sorts.Opening(route, link))
    {
        // One-shot: each `Start` gives exactly one tick, and every re-arm is explicit.
        _exportWatch.IsRepeating = false;
        _exportWatch.Tick += (_, _) =>
        {
            if (IsDisposed) return;
            if (!IsTop) return;
            if (IsSelecting || Loading || LoadingMore)
            {
                // A request is already in flight; try again once it
                // settles rather than stacking another behind it.
                _exportWatch.Start();
                return;
            }
            // Setting both flags before `Refresh` lets a failure be traced back to this poll. It
            // also lets `WatchExport` know a pending export was being watched when it sees the
            // finished state.
            _exportPolling = true;
            _exportWasPending = true;
            Refresh();
        };
        // The header is built once before any response exists, under the "none" key. `Load` then
        // fills in the rows.
        Render(rebuildHeader: true);
        Load(true, true);
    }

    private NativeListResponse? Response => State.Header as NativeListResponse;

    public override Uri Url => Route.WebUrl(Services.Server);
    /// <summary>
    /// A non-empty server title wins; otherwise three routes have fixed names and any other route
    /// has no title until a response arrives.
    /// </summary>
    public override string? Title => Response?.Title is { Length: > 0 } title
        ? title
        : Route switch
        {
            ListRoute.Inbox => "Inbox",
            ListRoute.Folders => "Folders",
            ListRoute.Favorites => "Favorites",
            _ => null,
        };

    public override Task<Uri?> NewNoteUrlAsync() =>
        Task.FromResult(Response?.NewNoteUrl);

    public override bool Shows(Uri url) => ListRoute.FromUrl(url) == Route;

    protected override async Task<NativeNotePage> FetchAsync(
        Uri url, bool pageView, bool cacheAnswer, CancellationToken token) =>
        await Services.Api.GetAsync(
            url, NativeJsonContext.Default.NativeListResponse,
            pageView: pageView, cacheAnswer: cacheAnswer, cancellationToken: token);

    protected override async Task<NativeNotePage?> CachedAsync(Uri url) =>
        await Services.Api.CachedAsync(
            url, NativeJsonContext.Default.NativeListResponse);

    /// <summary>
    /// Runs the export check on every first page that gets applied, whether it came from a poll or
    /// from an ordinary load.
    /// </summary>
    protected override void FirstPageApplied(NativeNotePage page)
    {
        // The Inbox number is now the live count, not a start-up bet.
        if (Route is ListRoute.Inbox) Window.Sidebar.SetInboxCount(page.Total);

        WatchExport();
    }

    /// <summary>
    /// Decides whether polling continues. It clears `_exportPolling` first, so a later failure is
    /// not blamed on a poll that already got its answer.
    /// </summary>
    private void WatchExport()
    {
        _exportPolling = false;
        var export = Response?.Export;
        // While pending, the count is not reset, so the 160-poll limit covers the whole wait,
        // including pages loaded for other reasons.
        if (export is { IsPending: true })
        {
            ScheduleExportWatch();
            return;
        }
        _exportWatch.Stop();
        // `_exportWasPending` is read and cleared together. A finished export produces at most one
        // toast, and only when a tick had seen it pending. An export already finished on the first
        // load stays silent.
        var wasPending = _exportWasPending;
        _exportWasPending = false;
        _exportWatches = 0;
        if (!wasPending || export is null || !IsTop) return;

        // The ready toast needs a download URL that `Router` accepts; otherwise an alert-state
        // export shows its own text instead.
        if (export.IsReady && export.DownloadUrl is { } url
            && Router.IsDownload(url))
        {
            Window.Toasts.Show("The export is ready.", ToastKind.Info,
                action: new ToastAction("Download",
                    () => { Ui.Open(Window, url); return Task.CompletedTask; }));
        }
        else if (export.IsAlert)
        {
            Window.Toasts.Show(export.Text, ToastKind.Alert);
        }
    }

    /// <summary>
    /// Stops before deciding, so at most one tick is ever queued. Worked example: with
    /// `_exportWatches` at 99 the interval is 3 s and the count becomes 100; the next call picks 30
    /// s. At 160 it returns with the timer stopped.
    /// </summary>
    private void ScheduleExportWatch()
    {
        _exportWatch.Stop();
        if (_exportWatches >= ExportWatchLimit) return;
        _exportWatch.Interval = _exportWatches < ExportWatchFastLimit
            ? ExportWatchInterval : ExportWatchSlowInterval;
        _exportWatches++;
        _exportWatch.Start();
    }

    /// <summary>
    /// Returns true only for the first failure of a refresh started by an export tick, clearing the
    /// flag so it is not counted twice. Any other failure returns false.
    /// </summary>
    protected override bool BackgroundRefreshFailed()
    {
        if (!_exportPolling) return false;
        _exportPolling = false;
        // A dead server is not an export answer: keep the last screen up, and
        // keep asking while this one stays on top instead of going silent
        // with an "Export running..." banner that will never move again.
        ScheduleExportWatch();
        return true;
    }

    public override void Dispose()
    {
        // Stops the timer before base disposal; a tick already queued is still caught by the
        // `IsDisposed` check in the handler.
        _exportWatch.Stop();
        base.Dispose();
    }

    /// <summary>
    /// The notes named in `noteIds` leave the list at once only on routes where `Route.IsOnePlace`
    /// holds. Every route still calls `Refresh` afterwards.
    /// </summary>
    public override void NotesMoved(IReadOnlyCollection<long> noteIds)
    {
        if (Route.IsOnePlace)
        {
            // The URLs are collected before `State.Remove`, because the removed notes can no
            // longer be looked up afterwards.
            var stale = State.Notes.Where(note => noteIds.Contains(note.Id))
                .Select(note => note.Url).ToList();
            CancelLoads();
            State.Remove(noteIds);
            Render();
            if (stale.Count > 0) Window.PaneState.NotesLeft(stale);
        }
        Refresh();
    }

    //------------------------------------------------------------------
    // Render
    //------------------------------------------------------------------

    private bool GroupsByMonth => Route is ListRoute.Folder or ListRoute.Folders
        && State.Sort is "recent" or "oldest";

    protected override void Render(bool rebuildHeader = false)
    {
        var response = Response;
        // The header is rebuilt only when its key changes or a rebuild is forced. The rows are
        // redone on every call.
        var headerKey = HeaderKey(response);
        if (rebuildHeader || headerKey != _headerKey)
        {
            _headerKey = headerKey;
            Rows.Header = BuildHeader(response);
        }

        // One clock reading for the whole pass, so every row and month heading is computed against
        // the same time and offset.
        var now = DateTimeOffset.Now;
        // `headings` is parallel to `State.Notes` and is read by the same index.
        var headings = GroupsByMonth
            ? ListText.MonthHeadings(State.Notes, now.Offset)
            : null;
        var entries = new List<RowEntry>(State.Notes.Count);
        // Rows come from `_rows` keyed by "n" plus the note id, so a note keeps its row object
        // across renders. `Begin` and `End` bracket that pass.
        _rows.Begin();
        for (int index = 0; index < State.Notes.Count; index++)
        {
            var note = State.Notes[index];
            var row = _rows.Get("n" + note.Id);
            row.Update(note, Brushes, showLocation: !Route.IsOnePlace,
                month: headings is null ? null : headings[index], now);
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
        Rows.Footer = BuildFooter(Response);
    }

    /// <summary>
    /// The key has to change whenever anything `BuildHeader` reads changes. A field left out here
    /// keeps a stale header on screen until a caller passes `rebuildHeader: true`.
    /// </summary>
    private string HeaderKey(NativeListResponse? response)
    {
        if (response is null) return "none|" + State.Sort + "|" + ErrorMessage;
        // The separator keeps neighbouring fields from running together: title "a" with total 12
        // and title "a1" with total 2 both give "a12" without it, and differ with it. Null fields
        // add nothing.
        const char separator = (char)0x1F;
        return string.Concat(
            response.Title, separator, response.Total, separator,
            State.Sort, separator,
            response.Banner?.Text, separator, response.Banner?.Url, separator,
            BesidePane, separator,
            string.Join("|", response.Details), separator,
            response.Folder?.Description, separator, response.Folder?.NegativeSpace, separator,
            string.Join("|", response.Folder?.Crumbs.Select(crumb => crumb.Name + crumb.Url?.ToString()) ?? Array.Empty<string>()), separator,
            string.Join("|", response.Setup.Select(chip => chip.Label)), separator,
            response.Export?.Text, separator, response.Export?.State, separator,
            response.Export?.ClickUrl, separator,
            Instructions(response) is { } instructions
                ? instructions.Layers.Count + string.Concat(instructions.Layers.Select(layer => layer.Body)) : "", separator,
            string.Join("|", response.Children.Select(child =>
                $"{child.Id} {child.Name} {child.Emoji} {child.ItemsCount ?? child.NotesCount} {child.Description}")), separator,
            string.Join("|", response.Shared.Select(child =>
                $"{child.Id} {child.Name} {child.Emoji} {child.ItemsCount ?? child.NotesCount} {child.Owner}")), separator,
            State.Notes.Any(CanFile), separator,
            string.Join("|", response.Folder?.Actions?.Select(action => action.Title) ?? Array.Empty<string>()), separator,
            ErrorMessage);
    }

    /// <summary>
    /// Folder instructions take precedence over list-level ones. With no layers, the add prompt is
    /// kept only when an add URL exists and no visible "ai" setup chip is shown. Example: no
    /// layers, an `AddUrl`, and an "ai" chip while not beside a pane gives null.
    /// </summary>
    private NativeInstructions? Instructions(NativeListResponse response)
    {
        var aiReady = !BesidePane
            && response.Setup.Any(chip => chip.Kind == "ai");
        var instructions = response.Folder?.Instructions ?? response.Instructions;
        if (instructions is not { Layers.Count: > 0 }
            && (instructions?.AddUrl is not { } || aiReady))
        {
            return null;
        }
        return instructions;
    }

    private FrameworkElement BuildHeader(NativeListResponse? response)
    {
        var stack = HeaderStack();
        if (response?.Banner is { } banner)
        {
            var element = ListParts.Banner(Window, Brushes, banner);
            element.Margin = new Thickness(0, 0, 0, 8);
            stack.Children.Add(element);
        }
        if (response?.Folder?.Crumbs is { Count: > 0 } crumbs)
        {
            stack.Children.Add(ListParts.Crumbs(Window, Brushes, crumbs));
        }
        stack.Children.Add(TitleRow(Title, SelectButton(State.Notes), MoreButton(response)));

        // Description, then the "Not here" text, then the server details. Only the first line is
        // styled as the lead.
        var lines = new List<string>();
        if (response?.Folder?.Description is { } description) lines.Add(description);
        if (response?.Folder?.NegativeSpace is { } negative) lines.Add("Not here: " + negative);
        if (response is not null) lines.AddRange(response.Details);
        for (int index = 0; index < lines.Count; index++)
        {
            stack.Children.Add(Line(lines[index], index == 0));
        }

        var status = new StackPanel { Spacing = 10, Margin = new Thickness(0, 4, 0, 0) };
        if (response?.Export is { } export)
        {
            status.Children.Add(ListParts.Banner(Window, Brushes, export));
        }
        if (response is not null && Instructions(response) is { } instructions)
        {
            status.Children.Add(ListParts.InstructionsRow(Window, Brushes, instructions));
        }
        if (response?.Setup is { Count: > 0 } && !BesidePane)
        {
            status.Children.Add(ListParts.SetupChips(Window, Brushes, response.Setup));
        }
        if (status.Children.Count > 0) stack.Children.Add(status);

        // The count-and-sort row appears when `Total` is above zero, or when the loaded notes are,
        // if `Total` is missing. Example: `Total` 12 with no details labels the count with
        // `Counted(12, "note")`; any details leave the label text null.
        if (response is not null && (response.Total ?? State.Notes.Count) > 0)
        {
            var count = response.Details.Count == 0 && response.Total is { } total
                ? ListText.Counted(total, "note") : null;
            var line = new Grid { Margin = new Thickness(0, 6, 0, 0) };
            line.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            line.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            line.Children.Add(ListParts.CountLabel(Brushes, count));
            var button = ListParts.SortButton(State.Sort, ChooseSort);
            Grid.SetColumn(button, 1);
            line.Children.Add(button);
            stack.Children.Add(line);
        }

        if (response is not null)
        {
            if (response.Children.Count > 0)
            {
                stack.Children.Add(Ui.SectionLabel(
                    Brushes, "Folders", response.Children.Count));
                stack.Children.Add(ListParts.FolderCard(
                    Window, Brushes, response.Children));
            }
            if (response.Shared.Count > 0)
            {
                stack.Children.Add(Ui.SectionLabel(
                    Brushes, "Shared with you", null));
                stack.Children.Add(ListParts.FolderCard(
                    Window, Brushes, response.Shared));
            }
            if (response.Children.Count > 0 || response.Shared.Count > 0)
            {
                // Notes had no heading at all next to two folder sections;
                // it is a section like the other two once those are here.
                if (State.Notes.Count > 0 && !GroupsByMonth)
                {
                    stack.Children.Add(Ui.SectionLabel(
                        Brushes, "Notes"));
                }
            }
        }
        return stack;
    }

    private FrameworkElement? BuildFooter(NativeListResponse? response)
    {
        string? empty = null;
        (string Title, Action Action)? primary = null, secondary = null;

        if (response is not null)
        {
            // A footer is offered only for an empty list with a response. In every other case
            // `Footer` gets all nulls.
            if (State.IsEmpty)
            {
                empty = Route is ListRoute.Inbox
                    ? ListText.EmptyInbox(response.CaptureAddress, Route.EmptyMessage)
                    : Route.EmptyMessage;
                if (response.Folder is not null
                    && response.NewNoteUrl is { } create)
                {
                    primary = ("New note",
                        () => Window.Navigator.Route(create, VisitSource.ListSide));
                }
                if (response.ImportUrl is { } import)
                {
                    secondary = ("Import from Obsidian",
                        () => Ui.Open(Window, import));
                }
                // A capture address replaces "New note" as the primary action when both apply.
                if (response.CaptureAddress is { } address)
                {
                    primary = ("Copy address", () =>
                    {
                        Services.Clipboard.SetText(address);
                        Window.Toasts.Show("Address copied.", ToastKind.Info);
                    });
                }
            }
        }

        return Footer(empty, primary, secondary);
    }

    private FrameworkElement? MoreButton(NativeListResponse? response)
    {
        var menu = new MenuFlyout { Placement = FlyoutPlacementMode.BottomEdgeAlignedRight };
        FillMore(menu, response);
        // A menu with no items means no "More" button at all, and `TitleRow` receives null.
        if (menu.Items.Count == 0) return null;

        var button = new Button
        {
            Content = Ui.Glyph("\uE712", 14, Brushes[PaletteColor.Ink]),
            Flyout = menu,
            Padding = new Thickness(10, 7, 10, 7),
        };
        AutomationProperties.SetName(button, "More");
        ToolTipService.SetToolTip(button, "More");
        return button;
    }

    private void FillMore(MenuFlyout menu, NativeListResponse? response)
    {
        // Paths are resolved against the configured server and opened on the list side.
        void Go(string title, string glyph, string path) =>
            menu.Items.Add(ListParts.MenuItem(title, glyph,
                () => Window.Navigator.Route(Services.Server.Resolve(path), VisitSource.ListSide)));

        switch (Route)
        {
            case ListRoute.Folder folder:
            {
                // When the server sends folder actions, they replace the built-in items. Only
                // open, copy and write actions are listed, followed by reorder.
                if (response?.Folder?.Actions is { } actions)
                {
                    foreach (var action in actions.Where(
                        action => action.IsOpen || action.IsCopy || action.IsWrite))
                    {
                        menu.Items.Add(ListParts.MenuItem(action.Title,
                            SymbolGlyphs.ForToken(action.Icon),
                            () => _ = RunAsync(action)));
                    }
                    AddReorder(menu, response, folder.Id);
                    break;
                }
                var id = folder.Id;
                var linkUrl = response?.Folder?.LinkUrl;
                // A shared folder offers only copy link and the full page, with no editing items.
                if (response?.Folder?.Shared == true)
                {
                    if (linkUrl is not null)
                    {
                        menu.Items.Add(ListParts.MenuItem("Copy link", "\uE71B", () => CopyLink(linkUrl)));
                    }
                    Go("Open full folder page",
                        "\uE774", $"containers/{id}?native=0");
                    break;
                }
                Go("New folder inside",
                    "\uE8F4", $"containers/new?parent_id={id}");
                Go("Edit folder", "\uE70F", $"containers/{id}/edit");
                if (linkUrl is not null)
                {
                    menu.Items.Add(ListParts.MenuItem("Copy link", "\uE71B", () => CopyLink(linkUrl)));
                }
                if (response?.Folder?.CanShare == true)
                {
                    Go("Share", "\uE72D", $"containers/{id}/edit?tab=sharing");
                }
                Go("AI instructions", "\uE945", $"containers/{id}/edit#llm-instructions");
                AddReorder(menu, response, id);
                menu.Items.Add(new MenuFlyoutSeparator());
                Go("Email, export and more", "\uE712", $"containers/{id}?native=0");
                break;
            }
            case ListRoute.Folders:
                Go("New folder", "\uE8F4", "containers/new");
                AddReorder(menu, response, null);
                Go("Import, export and more", "\uE712", "containers?native=0");
                break;
            case ListRoute.Tag tag:
                Go("Rename, merge or delete tag", "\uE8EC", $"tags/{tag.Id}?native=0");
                break;
            case ListRoute.Inbox:
                Go("Email addresses", "\uE715", "email-addresses");
                break;
        }
    }

    private void CopyLink(Uri url)
    {
        Services.Clipboard.SetText(url.AbsoluteUri);
        Window.Toasts.Show("Link copied.", ToastKind.Info);
    }

    /// <summary>
    /// Reorder is offered only when there are at least two child folders, all with ids, the folder
    /// is not shared, and a CSRF token exists. The folder list and token are captured now, so the
    /// dialog uses them as they were when the menu was built.
    /// </summary>
    private void AddReorder(MenuFlyout menu, NativeListResponse? response, long? parent)
    {
        if (response is null
            || response.Folder?.Shared == true
            || response.Children.Count < 2
            || response.Children.Any(child => child.Id is null)
            || CsrfToken.Length == 0) return;
        var folders = response.Children
            .Select(child => (child.Id!.Value, child.Name, child.Emoji)).ToList();
        var token = CsrfToken;
        menu.Items.Add(ListParts.MenuItem(
            "Reorder folders", "\uE8CB",
            async () =>
            {
                // Any exception from the dialog is swallowed, and the list refreshes only when it
                // reports a change.
                try
                {
                    if (await FolderReorderDialog.ReorderAsync(
                        Window, "Reorder folders", folders, parent, token))
                    {
                        Refresh();
                    }
                }
                catch (Exception) { }
            }));
    }

    /// <summary>
    /// Open and copy actions run locally without a token. Other actions confirm first when the
    /// server supplied a message, and do nothing without a CSRF token.
    /// </summary>
    private async Task RunAsync(NativeFolderAction action)
    {
        if (action.IsOpen)
        {
            Ui.Open(Window, action.Url);
            return;
        }
        if (action.IsCopy)
        {
            CopyLink(action.Url);
            return;
        }
        if (action.Confirm is { } message
            && !await Ui.ConfirmAsync(Window, message, action.Title))
        {
            return;
        }
        var token = CsrfToken;
        if (token.Length == 0) return;

        try
        {
            var reply = await Services.Api.RunFolderActionAsync(action, token);
            if (reply.Error is { } error)
            {
                // A server error is shown and then the list is refreshed, so it reflects whatever
                // state the server ended in.
                await Ui.AlertAsync(Window, error, null);
                Refresh();
                return;
            }
            NativeFlash? flash = reply.Notice is { } notice
                ? new NativeFlash(notice, false) : null;
            // A "back" action on top with a screen beneath pops this one and hands the notice
            // down. With this screen alone on the stack, it falls through to refresh-and-toast.
            if (action.After == "back" && IsTop && Window.ListSide.Screens.Count > 1)
            {
                var beneath = Window.ListSide.Screens[^2];
                Window.ListSide.Pop();
                beneath.FormReturned(flash);
            }
            else if (action.After == "back" && !IsTop)
            {
                // A note page is up, not the list: say the thing succeeded and
                // stop. Refreshing would rebuild the navigation beneath it.
                if (flash is not null) Window.Toasts.Show(flash.Message, ToastKind.Info);
            }
            else
            {
                Refresh();
                if (flash is not null) Window.Toasts.Show(flash.Message, ToastKind.Info);
            }
        }
        catch (Exception error)
        {
            // Transport or parse failures go to `WriteFailedAsync` without refreshing.
            await WriteFailedAsync(error);
        }
    }
}
