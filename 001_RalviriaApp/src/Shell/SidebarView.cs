using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Shapes;
using Windows.ApplicationModel.DataTransfer;
using Ralviria.App.Contracts;
using Ralviria.App.Lists;
using Ralviria.App.Theme;
using Ralviria.Core.Api;
using Ralviria.Core.Json;
using Ralviria.Core.Lists;
using Ralviria.Core.Routing;
using Ralviria.Core.Sidebar;

namespace Ralviria.App.Shell;

/// <summary>
/// The destinations column of a main window: the places, the personal
/// folder tree, shared folders, teams and the More section, as Core <see cref="SidebarTree"/>
/// builds them from the sidebar browse answer. Rows route through the window's navigator as
/// sidebar visits; notes dropped on the Inbox or a personal folder move there with Undo.
/// </summary>
public sealed class SidebarView : ISidebar
{
    private readonly MainWindow _window;
    private readonly Border _view = new() { Width = Metrics.SidebarWidth };
    private readonly StackPanel _rows = new() { Padding = new Thickness(8, 8, 8, 24) };
    /// <summary>The row buttons on screen, top to bottom, by row key.</summary>
    private readonly Dictionary<string, Button> _buttons = [];
    /// <summary>What the user opened or closed themselves; a reload keeps it (SidebarTree.Build).</summary>
    private readonly HashSet<string> _expanded = [];
    private readonly HashSet<string> _collapsed = [];
    private readonly EventHandler _onThemeChanged;
    private readonly EventHandler _onFoldersOrganized;
    private SidebarTree _tree;
    private CancellationTokenSource? _load;
    private string? _marked;
    private int? _inboxCount;
    private bool _settingsDot;
    private bool _visible = true;
    private bool _detached;

    public SidebarView(MainWindow window)
    {
        _window = window;
        _tree = SidebarTree.Placeholder(Services.Server);
        // Tab enters and leaves the column as one stop; the arrows move between its rows.
        _rows.TabFocusNavigation = KeyboardNavigationMode.Once;
        _rows.XYFocusKeyboardNavigation = XYFocusKeyboardNavigationMode.Enabled;
        _view.Child = new ScrollViewer { Content = _rows, HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled };
        AutomationProperties.SetName(_view, "Sidebar");
        AutomationProperties.SetLandmarkType(_view, AutomationLandmarkType.Navigation);
        _onThemeChanged = (_, _) => Render();
        // A write elsewhere reorganised folders (a reorder, a delete, a folder action): the tree
        // and its counts are reloaded. The event may come from another thread.
        _onFoldersOrganized = (_, _) => _view.DispatcherQueue?.TryEnqueue(() => Refresh(notifyAccess: false));
        Services.Theme.Changed += _onThemeChanged;
        Services.Api.FoldersOrganized += _onFoldersOrganized;
        Render();
    }

    private IAppServices Services => _window.Services;

    public FrameworkElement View => _view;

    /// <summary>View › Show or Hide Sidebar; the window lays its columns out again on the change.</summary>
    public bool IsVisible
    {
        get => _visible;
        set
        {
            if (_visible == value)
            {
                return;
            }
            _visible = value;
            _view.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
            VisibilityChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    public event EventHandler? VisibilityChanged;

    /// <summary>
    /// Reloads the rows and counts. With <paramref name="notifyAccess"/>, an answer saying access
    /// was lost is told to the user as well as clearing the folders.
    /// </summary>
    public void Refresh(bool notifyAccess) => _ = LoadAsync(notifyAccess);

    /// <summary>
    /// Reloads the rows and counts; a load already on its way answers an unforced refresh, and a
    /// forced one starts over so the answer reflects what just changed.
    /// </summary>
    void ISidebar.Refresh(bool force)
    {
        if (force || _load is null)
        {
            _ = LoadAsync(notifyAccess: false);
        }
    }

    public void Mark(string key)
    {
        var before = _marked;
        _marked = key;
        Paint(before);
        Paint(key);
    }

    public void SetInboxCount(int? count)
    {
        // Zero shows no count, as in the browse answer.
        var shown = count is > 0 ? count : null;
        if (_inboxCount == shown)
        {
            return;
        }
        _inboxCount = shown;
        Render();
    }

    public void SetSettingsDot(bool dot)
    {
        if (_settingsDot == dot)
        {
            return;
        }
        _settingsDot = dot;
        Render();
    }

    /// <summary>Focuses the current place's row, or the first row; false when none can take it.</summary>
    public bool TakeFocus()
    {
        if (!_visible)
        {
            return false;
        }
        var button = _marked is { } key && _buttons.TryGetValue(key, out var marked) ? marked : _buttons.Values.FirstOrDefault();
        return button?.Focus(FocusState.Keyboard) ?? false;
    }

    /// <summary>Back to the signed-out placeholder: nothing of the last account stays.</summary>
    public void Reset()
    {
        _load?.Cancel();
        _load = null;
        _marked = null;
        _inboxCount = null;
        _settingsDot = false;
        _expanded.Clear();
        _collapsed.Clear();
        _tree = SidebarTree.Placeholder(Services.Server);
        Render();
    }

    /// <summary>The window closed: loads stop and the app-wide services let go of this view.</summary>
    public void Detach()
    {
        _detached = true;
        _load?.Cancel();
        _load = null;
        Services.Theme.Changed -= _onThemeChanged;
        Services.Api.FoldersOrganized -= _onFoldersOrganized;
    }

    private async Task LoadAsync(bool notifyAccess)
    {
        // A note window has no sidebar, and a signed-out window has nothing to ask for.
        if (_detached || _window.IsNoteWindow || !_window.IsSignedIn)
        {
            return;
        }
        _load?.Cancel();
        var cancel = _load = new CancellationTokenSource();
        try
        {
            var response = await Services.Api.GetAsync(
                NativeEndpoints.Browse(Services.Server),
                NativeJsonContext.Default.NativeBrowseResponse,
                cancellationToken: cancel.Token);
            if (cancel.IsCancellationRequested || _detached)
            {
                return;
            }
            _load = null;
            _tree = SidebarTree.Build(response, Services.Server, _expanded, _collapsed);
            _inboxCount = _tree.InboxCount is > 0 ? _tree.InboxCount : null;
            Render();
        }
        catch (Exception error)
        {
            if (cancel.IsCancellationRequested || _detached)
            {
                return;
            }
            _load = null;
            // Any other failure keeps the rows already shown; the next refresh tries again.
            if (!Failures.IsAccessLost(error))
            {
                return;
            }
            _tree = SidebarTree.Placeholder(Services.Server);
            Render();
            // A lost session signs the window out instead, so only a signed-in window is told.
            if (notifyAccess && _window.IsSignedIn)
            {
                _window.Toasts.Show(Failures.ListMessage(error, "The sidebar", showing: false).Text, ToastKind.Alert);
            }
        }
    }

    /// <summary>
    /// Draws the visible rows again, with the focus kept on the row that had it.
    /// </summary>
    private void Render()
    {
        var focused = _window.XamlRoot is { } root ? FocusManager.GetFocusedElement(root) as DependencyObject : null;
        var focusedKey = _buttons.FirstOrDefault(pair => Ui.IsWithin(focused, pair.Value)).Key;
        var brushes = ListBrushes.For(Services.Theme.Current);
        _rows.Children.Clear();
        _buttons.Clear();
        SidebarSection? section = null;
        foreach (var row in _tree.VisibleRows)
        {
            // The New folder row belongs under the personal folders' heading.
            var heading = row.Section == SidebarSection.Folders ? SidebarSection.Personal : row.Section;
            if (heading != section)
            {
                section = heading;
                if (Heading(heading) is { } text)
                {
                    _rows.Children.Add(Ui.SectionLabel(brushes, text));
                }
            }
            _rows.Children.Add(Row(row, brushes));
        }
        Paint(_marked);
        if (focusedKey is not null && _buttons.TryGetValue(focusedKey, out var again))
        {
            again.Focus(FocusState.Programmatic);
        }
    }

    private static string? Heading(SidebarSection section) => section switch
    {
        SidebarSection.Personal => "Folders",
        SidebarSection.Shared => "Shared with you",
        SidebarSection.Teams => "Teams",
        SidebarSection.More => "More",
        _ => null,
    };

    private FrameworkElement Row(SidebarRow row, ListBrushes brushes)
    {
        var count = row.Key == SidebarKeys.Inbox ? _inboxCount : row.Count;
        var dot = row.Key == SidebarKeys.Settings ? _settingsDot : row.Dot;

        var content = new Grid { ColumnSpacing = 10, Padding = new Thickness(6, 7, 10, 7) };
        content.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(20) });
        content.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        content.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        content.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        // A folder's own emoji stands in for its icon.
        FrameworkElement icon = row.Emoji is { } emoji
            ? new TextBlock { Text = emoji, FontSize = 14, HorizontalAlignment = HorizontalAlignment.Center }
            : Ui.Glyph(Glyph(row.Icon), 15, brushes[PaletteColor.Secondary]);
        icon.VerticalAlignment = VerticalAlignment.Center;
        content.Children.Add(icon);
        var title = Ui.Text(row.Title, TextStyle.SidebarRow, brushes[PaletteColor.Ink], 1);
        title.VerticalAlignment = VerticalAlignment.Center;
        Grid.SetColumn(title, 1);
        content.Children.Add(title);
        if (count is { } shown)
        {
            var number = Ui.Text(shown.ToString(System.Globalization.CultureInfo.CurrentCulture), TextStyle.RowMeta, brushes[PaletteColor.Muted], 1);
            number.VerticalAlignment = VerticalAlignment.Center;
            Grid.SetColumn(number, 2);
            content.Children.Add(number);
        }
        if (dot)
        {
            var mark = new Ellipse { Width = 7, Height = 7, Fill = brushes[PaletteColor.Accent], VerticalAlignment = VerticalAlignment.Center };
            Grid.SetColumn(mark, 3);
            content.Children.Add(mark);
        }

        var button = ListParts.PlainButton(content, () => Open(row), brushes);
        button.CornerRadius = new CornerRadius(6);
        var name = count is { } n ? $"{row.Title}, {ListText.Counted(n, row.CountNoun ?? "note")}" : row.Title;
        AutomationProperties.SetName(button, dot && row.Detail is null ? name + ", needs attention" : name);
        if (row.Detail is { } detail)
        {
            AutomationProperties.SetHelpText(button, detail);
            ToolTipService.SetToolTip(button, detail);
        }
        if (row.HasChildren)
        {
            // Right opens a folder's subfolders and Left closes them, as in a tree.
            button.KeyDown += (_, args) =>
            {
                if (args.Key == Windows.System.VirtualKey.Right && !row.Expanded
                    || args.Key == Windows.System.VirtualKey.Left && row.Expanded)
                {
                    Toggle(row);
                    args.Handled = true;
                }
            };
        }
        // Every row is asked on a drag; the tree decides which can take the notes.
        button.AllowDrop = true;
        button.DragOver += (_, args) => DragOver(row, args);
        button.Drop += (_, args) => _ = DropAsync(row, args);
        if (Menu(row) is { } menu)
        {
            button.ContextFlyout = menu;
        }
        _buttons[row.Key] = button;

        // The chevron sits beside the row, indented with its level.
        var line = new Grid { Margin = new Thickness(16 * row.Level, 0, 0, 0) };
        line.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(22) });
        line.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        if (row.HasChildren)
        {
            var chevron = ListParts.PlainButton(
                Ui.Glyph(row.Expanded ? SymbolGlyphs.ChevronDown : SymbolGlyphs.ChevronRight, 10, brushes[PaletteColor.Muted]),
                () => Toggle(row), brushes);
            chevron.IsTabStop = false;
            chevron.CornerRadius = new CornerRadius(4);
            AutomationProperties.SetName(chevron, (row.Expanded ? "Collapse " : "Expand ") + row.Title);
            line.Children.Add(chevron);
        }
        Grid.SetColumn(button, 1);
        line.Children.Add(button);
        return line;
    }

    /// <summary>The icon font's glyph for the icon name a row carries.</summary>
    private static string Glyph(string icon) => icon switch
    {
        "house" => "\uE80F",
        "inbox" => SymbolGlyphs.Inbox,
        "search" => "\uE721",
        "checklist" => "\uE9D5",
        "star" => "\uE734",
        "add" => SymbolGlyphs.NewFolder,
        "folder" => SymbolGlyphs.Folder,
        "folder-shared" => SymbolGlyphs.People,
        "team" => "\uE902",
        "team-add" => SymbolGlyphs.AddFriend,
        "instructions" => SymbolGlyphs.Sparkle,
        "tag" => SymbolGlyphs.Tag,
        "graph" => "\uE9D2",
        "archive" => SymbolGlyphs.Archive,
        "delete" => SymbolGlyphs.Delete,
        "gauge" => "\uEC4A",
        "settings" => "\uE713",
        _ => SymbolGlyphs.ForSymbol(icon),
    };

    /// <summary>The current place's row is drawn chosen; any other row plain.</summary>
    private void Paint(string? key)
    {
        if (key is null || !_buttons.TryGetValue(key, out var button))
        {
            return;
        }
        var chosen = key == _marked;
        button.Background = chosen ? ListBrushes.For(Services.Theme.Current)[PaletteColor.ChosenFill] : ListBrushes.Transparent;
        AutomationProperties.SetItemStatus(button, chosen ? "Current" : "");
    }

    private void Open(SidebarRow row) => _window.Navigator.Route(row.Url, VisitSource.Sidebar);

    private void Toggle(SidebarRow row)
    {
        row.Expanded = !row.Expanded;
        (row.Expanded ? _expanded : _collapsed).Add(row.Key);
        (row.Expanded ? _collapsed : _expanded).Remove(row.Key);
        Render();
    }

    /// <summary>Reorder and delete, where the tree offers them for this folder.</summary>
    private MenuFlyout? Menu(SidebarRow row)
    {
        var brushes = ListBrushes.For(Services.Theme.Current);
        var menu = new MenuFlyout();
        if (_tree.ReorderLevel(row).Count > 1)
        {
            menu.Items.Add(ListParts.MenuItem("Reorder folders…", SymbolGlyphs.Reorder, () => _ = ReorderAsync(row)));
        }
        if (row.Deletable)
        {
            menu.Items.Add(ListParts.MenuItem("Delete folder…", SymbolGlyphs.Delete, () => _ = DeleteAsync(row), true, brushes));
        }
        if (menu.Items.Count == 0)
        {
            return null;
        }
        FlyoutTheme.Apply(menu, Services.Theme.Current);
        return menu;
    }

    private async Task ReorderAsync(SidebarRow row)
    {
        var level = _tree.ReorderLevel(row);
        if (_tree.CsrfToken is not { Length: > 0 } token || level.Count < 2)
        {
            return;
        }
        var folders = level.Select(folder => (folder.FolderId!.Value, folder.Title, folder.Emoji ?? "")).ToList();
        // A saved order raises the API's FoldersOrganized, which reloads this tree and the lists.
        await Lists.FolderReorderDialog.ReorderAsync(_window, "Reorder folders", folders, row.ParentId, token, row.Tree?.TeamId);
    }

    private async Task DeleteAsync(SidebarRow row)
    {
        if (_tree.CsrfToken is not { Length: > 0 } token
            || !await Ui.ConfirmAsync(_window, $"Delete the folder \u201c{row.Title}\u201d?", "Delete"))
        {
            return;
        }
        try
        {
            // Each delete raises the API's FoldersOrganized, which reloads this tree and the lists.
            foreach (var (tree, ids) in _tree.DeletionsByTree([row.Key]))
            {
                var answer = await Services.Api.DeleteFoldersAsync(ids, token, tree.TeamId);
                if (answer.Error is { Length: > 0 } error)
                {
                    _window.Toasts.Show(error, ToastKind.Alert);
                }
                else if (answer.Notice is { Length: > 0 } notice)
                {
                    _window.Toasts.Show(notice, ToastKind.Info);
                }
            }
        }
        catch (Exception error)
        {
            await Ui.AlertAsync(_window, NoteScreenBase.WriteMessage(error));
            return;
        }
        // The folder on screen is gone, so the window goes back to the dashboard.
        if (_marked == row.Key)
        {
            _window.Navigator.Route(Services.Server.Resolve("dashboard"), VisitSource.Sidebar);
        }
    }

    private void DragOver(SidebarRow row, DragEventArgs args)
    {
        if (!NoteDrag.Carries(args.DataView))
        {
            return;
        }
        // A drag from this process names its notes at once; any other is checked on the drop.
        var notes = NoteDrag.Current;
        var target = notes is null ? null : _tree.DropTargetFor(row, notes);
        if (notes is not null && target is null)
        {
            return;
        }
        args.AcceptedOperation = DataPackageOperation.Move;
        args.DragUIOverride.Caption = "Move to " + row.Title;
    }

    /// <summary>Moves the dropped notes into the row's folder, with the list's Undo toast.</summary>
    private async Task DropAsync(SidebarRow row, DragEventArgs args)
    {
        if (!NoteDrag.Carries(args.DataView))
        {
            return;
        }
        args.AcceptedOperation = DataPackageOperation.Move;
        var deferral = args.GetDeferral();
        IReadOnlyList<NativeNote>? notes;
        try
        {
            notes = await NoteDrag.ReadAsync(args.DataView);
        }
        finally
        {
            deferral.Complete();
        }
        if (notes is null || _tree.DropTargetFor(row, notes) is not { } target || _tree.CsrfToken is not { Length: > 0 } token)
        {
            return;
        }
        // Notes already in the folder stay out of the write and the count, as with the picker.
        var moving = notes.Where(note => note.ContainerId != target.FolderId).ToList();
        var ids = moving.Select(note => note.Id).ToList();
        try
        {
            // Only notes of no team take a drop, so the write is the personal one.
            var answer = await Services.Api.BulkAsync(BulkAction.Move(target.FolderId), ids, token, null);
            var changed = UndoRule.ChangedIds(answer, ids);
            var previous = UndoRule.PreviousFolders(answer, ids);
            ListsChanged(changed);
            if (changed.Count == 0)
            {
                _window.Toasts.Show("Nothing changed: those notes were already filed.", ToastKind.Info);
                return;
            }
            var referrers = answer.Referrers;
            _window.Toasts.Show(
                ListText.WithReferrers(ListText.Moved(moving.Count, target.Title), referrers.Count),
                ToastKind.Info,
                new ToastAction("Undo", async () =>
                {
                    try
                    {
                        await Services.Api.BulkAsync(BulkAction.RevertMove(previous), changed, token, null);
                    }
                    catch (Exception error)
                    {
                        await Ui.AlertAsync(_window, NoteScreenBase.WriteMessage(error));
                    }
                    ListsChanged(changed);
                }),
                referrers.Count == 0 ? null : new ToastAction("Review", () => Lists.ReferrersDialog.ShowAsync(_window, ListBrushes.For(Services.Theme.Current), referrers)));
        }
        catch (Exception error)
        {
            await Ui.AlertAsync(_window, NoteScreenBase.WriteMessage(error));
        }
    }

    /// <summary>
    /// Folders or notes changed from here: this sidebar and the list on top follow, and every
    /// other main window reloads its own.
    /// </summary>
    private void ListsChanged(IReadOnlyCollection<long> moved)
    {
        Refresh(notifyAccess: false);
        (_window.ListSide.Top as INativeListScreen)?.NotesMoved(moved);
        foreach (var window in Services.Windows.All.OfType<MainWindow>())
        {
            if (window != _window)
            {
                window.ListsChangedElsewhere();
            }
        }
    }
}
