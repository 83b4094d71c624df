/*
 * Turns app-level commands into actions on a MainWindow and keeps the native menu bar, the Window
 * menu and the keyboard accelerators in step with what can run. Menu clicks, accelerators and
 * TryHandleKey all end in Execute. Execute re-checks CanExecute and dispatches to the window's
 * navigator, pages, text fields or services. It then calls NotifyCanExecuteChanged, so every
 * tracked menu item is enabled or disabled again. Keyboard paths pass through RunFromKey first,
 * which drops held-key repeats. BuildMenuBar must run before RebuildWindowMenu and ApplyTheme have
 * a Window menu to work on.
 */
using Ralviria.App.Contracts;
using Ralviria.App.Release;
using Ralviria.Core;
using Ralviria.Core.Api;
using Ralviria.Core.Commands;
using Ralviria.Core.Lists;
using Ralviria.Core.Routing;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Windows.System;

namespace Ralviria.App.Shell;

/// <summary>
/// The native command layer, one file for the whole app. Executes commands, builds the menu
/// bar and the window menu, installs the key accelerators, and disables anything that cannot run.
/// </summary>
public sealed class AppCommands : IAppCommands
{
    /// <summary>
    /// Two keyboard triggers of the same command closer together than this count as key repeat;
    /// RunFromKey compares it with differences of Environment.TickCount64.
    /// </summary>
    private static readonly TimeSpan RepeatWindow = TimeSpan.FromMilliseconds(120);
    private const int F6Key = 0x75;

    /// <summary>
    /// Every command item built by BuildMenuBar, paired with its command, so
    /// NotifyCanExecuteChanged and ApplyTheme can revisit them; the Window menu's items are not
    /// kept here because they are recreated.
    /// </summary>
    private readonly List<(MenuFlyoutItem Item, AppCommand Command)> _items = new();
    /// <summary>
    /// A single shared item, hidden until an update is ready; BuildMenuBar places it right after
    /// the Check for Updates entry, and OnUpdateReady sets its visibility and text.
    /// </summary>
    private readonly MenuFlyoutItem _restartToUpdate = new()
    {
        Text = "Restart to Update",
        Visibility = Visibility.Collapsed,
    };
    private readonly MainWindow _window;
    private MenuBarItem? _windowMenu;
    /// <summary>
    /// Last command run from the keyboard and its tick count, read by RunFromKey to spot repeats.
    /// </summary>
    private AppCommand? _lastKeyCommand;
    private long _lastKeyAt;
    /// <summary>
    /// Theme last given to ApplyTheme, applied again to the Window menu each time RebuildWindowMenu
    /// recreates its items.
    /// </summary>
    private ElementTheme _theme;

    public AppCommands(MainWindow window)
    {
        _window = window;
        _restartToUpdate.Click += (_, _) => Updater.RestartToUpdate();
        // Subscribes to the static updater event and drops the subscription when this window
        // closes, so the static event does not keep a closed window reachable.
        Updater.UpdateReady += OnUpdateReady;
        window.Window.Closed += (_, _) => Updater.UpdateReady -= OnUpdateReady;
        // Runs once now, so an update that was ready before this window opened shows at once.
        OnUpdateReady(null, EventArgs.Empty);
    }

    private void OnUpdateReady(object? sender, EventArgs args)
    {
        _restartToUpdate.Visibility = Updater.IsUpdateReady ? Visibility.Visible : Visibility.Collapsed;
        // When ReadyVersion is null the text keeps its last value; only the visibility follows
        // IsUpdateReady.
        if (Updater.ReadyVersion is { } version)
        {
            _restartToUpdate.Text = $"Restart to Update ({version})";
        }
    }

    public event EventHandler? CanExecuteChanged;

    /// <summary>
    /// Re-evaluates each tracked menu item, then raises CanExecuteChanged for other listeners;
    /// Execute and RunNoteAction call it after every command because a command can change sign-in,
    /// modals or the note in front.
    /// </summary>
    public void NotifyCanExecuteChanged()
    {
        foreach (var (item, command) in _items)
        {
            item.IsEnabled = CanExecute(command);
        }
        CanExecuteChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Checks three tiers in order: signed out allows only window, edit, navigation and help
    /// commands; a presenting modal allows only Save, editing and help; otherwise only a few
    /// commands depend on what is in front. Example: Delete while signed out is false at the first
    /// tier, even when a note is shown.
    /// </summary>
    public bool CanExecute(AppCommand command)
    {
        if (!_window.IsSignedIn)
        {
            return command is AppCommand.NewWindow or AppCommand.Close
                or AppCommand.Quit or AppCommand.Undo or AppCommand.Redo or AppCommand.Cut
                or AppCommand.Copy or AppCommand.Paste or AppCommand.SelectAll
                or AppCommand.Reload or AppCommand.Back or AppCommand.Help or AppCommand.About
                || command == AppCommand.CheckForUpdates;
        }

        if (_window.Modals.IsPresenting)
        {
            return command is AppCommand.Save or AppCommand.Undo or AppCommand.Redo or AppCommand.Cut
                or AppCommand.Copy or AppCommand.Paste or AppCommand.SelectAll or AppCommand.Help
                or AppCommand.About;
        }

        return command switch
        {
            AppCommand.Sidebar => !_window.IsNoteWindow,
            AppCommand.OpenInNewWindow or AppCommand.CopyLink => NoteInFront() is not null,
            AppCommand.Move or AppCommand.Archive or AppCommand.Delete => NoteActions() is { CanFile: true },
            _ => true,
        };
    }

    public void Execute(AppCommand command)
    {
        // Menu clicks arrive here too, so an item clicked just before it became disabled still
        // does nothing.
        if (!CanExecute(command))
        {
            return;
        }

        var services = _window.Services;
        var server = services.Server;
        switch (command)
        {
            case AppCommand.New: NewNoteAsync(); break;
            case AppCommand.NewContainer: Go(server.Resolve("containers/new")); break;
            case AppCommand.NewWindow: services.Windows.OpenMainWindow(); break;
            case AppCommand.Save: FocusedPage(true)?.ExecutePageCommand(PageCommand.Save); break;
            case AppCommand.Settings:
            // Settings and Sign Out both go to the settings place; GoPlace sends it to a main
            // window when this one is a note window.
            case AppCommand.SignOut: GoPlace(server.Resolve("settings")); break;
            case AppCommand.Close: _ = _window.TryCloseAsync(); break;
            case AppCommand.Quit: _ = services.Windows.QuitAsync(); break;
            case AppCommand.Undo: Edit(PageCommand.Undo); break;
            case AppCommand.Redo: Edit(PageCommand.Redo); break;
            case AppCommand.Cut: Edit(PageCommand.Cut); break;
            case AppCommand.Copy: Edit(PageCommand.Copy); break;
            case AppCommand.Paste: Edit(PageCommand.Paste); break;
            case AppCommand.SelectAll: Edit(PageCommand.SelectAll); break;
            case AppCommand.Sidebar: _window.Sidebar.IsVisible = !_window.Sidebar.IsVisible; break;
            case AppCommand.Reload: _window.Navigator.Reload(); break;
            case AppCommand.Back: _window.Navigator.GoBack(); break;
            case AppCommand.Dashboard: GoPlace(server.Resolve("dashboard")); break;
            case AppCommand.Inbox: GoPlace(server.Resolve("notes/inbox")); break;
            case AppCommand.Search: GoPlace(server.Resolve("notes/search")); break;
            case AppCommand.OpenInNewWindow:
                // Prefers the native list's own action for the note and falls back to opening the
                // bare note URL in a note window.
                if (NoteActions() is { } opening) opening.OpenInNewWindow();
                else if (NoteInFront() is { } noteUrl) services.Windows.OpenNoteWindow(noteUrl);
                break;
            case AppCommand.Move: RunNoteAction(a => a.MoveAsync()); break;
            case AppCommand.Archive: RunNoteAction(a => a.ArchiveAsync()); break;
            case AppCommand.Delete: RunNoteAction(a => a.DeleteAsync()); break;
            case AppCommand.CopyLink:
                // Same preference as OpenInNewWindow: the native list's copy, or else the note's
                // absolute URL on the clipboard with an info toast.
                if (NoteActions() is { } copying) copying.CopyLink();
                else if (NoteInFront() is { } noteLink)
                {
                    services.Clipboard.SetText(noteLink.AbsoluteUri);
                    _window.Toasts.Show("Link copied.", ToastKind.Info);
                }
                break;
            case AppCommand.Help: services.Launcher.OpenAsync(server.Resolve("docs/windows-app")); break;
            case AppCommand.CheckForUpdates: Updater.CheckNowAsync(_window); break;
            case AppCommand.About: ShowAboutAsync(); break;
            // Steps the native list's selection by -1 or +1; when the top screen is anything else,
            // nothing happens.
            case AppCommand.Older: (_window.ListSide.Top as INativeListScreen)?.StepNote(-1); break;
            case AppCommand.Newer: (_window.ListSide.Top as INativeListScreen)?.StepNote(1); break;
        }
        NotifyCanExecuteChanged();
    }

    /// <summary>
    /// Handles a raw key and returns true only when it consumed it, so the caller can pass anything
    /// else on. The Ctrl+K chord, a chord with no command and a disabled command all return false.
    /// </summary>
    public bool TryHandleKey(KeyModifiers modifiers, int virtualKey)
    {
        // F6 / Shift+F6 cycle the regions. Ctrl+K is left to the web page's own quick search.
        if (virtualKey == F6Key && modifiers is KeyModifiers.None or KeyModifiers.Shift)
        {
            _window.CycleFocus(modifiers == KeyModifiers.Shift);
            return true;
        }

        if (IsCtrlK(modifiers, virtualKey))
        {
            return false;
        }

        if (Shortcuts.CommandFor(modifiers, virtualKey) is not { } command)
        {
            return false;
        }

        if (!CanExecute(command))
        {
            return false;
        }

        RunFromKey(command);
        return true;
    }

    /// <summary>
    /// Builds one MenuBarItem per spec in Shortcuts.MenuBar. Each command entry becomes an item
    /// whose click runs Execute; the item is tracked in _items and shows the chord text from
    /// Shortcuts. The method ends with NotifyCanExecuteChanged, so the items start in the right
    /// enabled state.
    /// </summary>
    public MenuBar BuildMenuBar()
    {
        var bar = new MenuBar();
        AutomationProperties.SetName(bar, "Menu bar");
        foreach (var spec in Shortcuts.MenuBar)
        {
            // The Window menu is inserted just before the spec titled Help; if no spec has that
            // title, there is no Window menu and RebuildWindowMenu stays a no-op.
            if (spec.Title == "Help")
            {
                _windowMenu = new MenuBarItem { Title = "Window" };
                bar.Items.Add(_windowMenu);
                RebuildWindowMenu();
            }

            var menu = new MenuBarItem { Title = spec.Title };
            foreach (var entry in spec.Entries)
            {
                if (entry.IsSeparator)
                {
                    menu.Items.Add(new MenuFlyoutSeparator());
                    continue;
                }

                // Every non-separator entry must carry a command; Value on a null Nullable throws.
                var command = entry.Command!.Value;
                var item = new MenuFlyoutItem
                {
                    Text = Shortcuts.TitleOf(entry),
                    KeyboardAcceleratorTextOverride = Shortcuts.ChordOf(entry)?.Display ?? "",
                    Icon = IconFor(command),
                };
                item.Click += (_, _) => Execute(command);
                _items.Add((item, command));
                menu.Items.Add(item);
                if (command == AppCommand.CheckForUpdates)
                {
                    menu.Items.Add(_restartToUpdate);
                }
            }
            bar.Items.Add(menu);
        }
        NotifyCanExecuteChanged();
        return bar;
    }

    /// <summary>
    /// Recreates the Window menu from scratch with Minimize and Maximize or Restore. When any
    /// windows are listed, it adds a separator and one toggle item per window, with only this
    /// window checked.
    /// </summary>
    public void RebuildWindowMenu()
    {
        if (_windowMenu is null)
        {
            return;
        }

        _windowMenu.Items.Clear();
        var minimize = new MenuFlyoutItem { Text = "Minimize" };
        // Only an overlapped presenter can minimize; with any other presenter the click does
        // nothing.
        minimize.Click += (_, _) => (_window.Window.AppWindow.Presenter as OverlappedPresenter)?.Minimize();
        _windowMenu.Items.Add(minimize);
        var maximize = new MenuFlyoutItem { Text = "Maximize or Restore" };
        maximize.Click += (_, _) =>
        {
            if (_window.Window.AppWindow.Presenter is not OverlappedPresenter presenter)
            {
                return;
            }
            if (presenter.State == OverlappedPresenterState.Maximized) presenter.Restore();
            else presenter.Maximize();
        };
        _windowMenu.Items.Add(maximize);

        var windows = _window.Services.Windows.All;
        if (windows.Count == 0)
        {
            return;
        }

        _windowMenu.Items.Add(new MenuFlyoutSeparator());
        foreach (var other in windows)
        {
            // Untitled windows show the app name.
            var title = string.IsNullOrWhiteSpace(other.Window.Title) ? "Ralviria" : other.Window.Title;
            var entry = new ToggleMenuFlyoutItem { Text = title, IsChecked = ReferenceEquals(other, _window) };
            entry.Click += (_, _) =>
            {
                // A toggle item flips its own check on click; resetting it keeps the check on this
                // window's entry only.
                entry.IsChecked = ReferenceEquals(other, _window);
                other.Activate();
            };
            _windowMenu.Items.Add(entry);
        }
        // New items need the current theme set explicitly, for the same reason ApplyTheme sets it
        // per item.
        FlyoutTheme.Apply(_windowMenu.Items, _theme);
    }

    /// <summary>
    /// Adds one accelerator per chord in Shortcuts.Accelerators, plus F6 and Shift+F6, to root.
    /// Command accelerators go through CanExecute and RunFromKey and mark the event handled only
    /// when the command ran, so a disabled chord stays unhandled. Hidden placement keeps the
    /// accelerators from showing as tooltips.
    /// </summary>
    public void InstallAccelerators(UIElement root)
    {
        foreach (var (chord, command) in Shortcuts.Accelerators)
        {
            var accelerator = new KeyboardAccelerator
            {
                Key = (VirtualKey)chord.VirtualKey,
                Modifiers = (VirtualKeyModifiers)chord.Modifiers,
            };
            // Computed once per chord, outside the handler, and captured by it.
            var isCtrlK = IsCtrlK(chord.Modifiers, chord.VirtualKey);
            accelerator.Invoked += (_, args) =>
            {
                // Inside the web page Ctrl+K belongs to its in-page quick search; the app-level
                // accelerator only takes over on our own chrome.
                if (isCtrlK && _window.FocusIsInWebView())
                {
                    return;
                }

                if (!CanExecute(command))
                {
                    return;
                }
                RunFromKey(command);
                args.Handled = true;
            };
            root.KeyboardAccelerators.Add(accelerator);
        }

        // F6 / Shift+F6 cycle the regions. The window's own accelerator, not a pair on every
        // control: tree focus wanders the chrome, and these must work wherever it lands.
        foreach (var backwards in new[] { false, true })
        {
            var accelerator = new KeyboardAccelerator
            {
                Key = (VirtualKey)F6Key,
                Modifiers = backwards ? VirtualKeyModifiers.Shift : VirtualKeyModifiers.None,
            };
            accelerator.Invoked += (_, args) =>
            {
                _window.CycleFocus(backwards);
                args.Handled = true;
            };
            root.KeyboardAccelerators.Add(accelerator);
        }
        root.KeyboardAcceleratorPlacementMode = KeyboardAcceleratorPlacementMode.Hidden;
    }

    /// <summary>
    /// WinUI does not suppress key repeat, so a held accelerator would run its command once per
    /// repeat. Drop repeats inside a short window.
    /// </summary>
    private void RunFromKey(AppCommand command)
    {
        // Example: the same command at 1000 ms and again at 1080 ms is dropped (80 < 120), while a
        // different command at 1080 ms runs and becomes the new last. A dropped repeat does not
        // refresh _lastKeyAt, so a key that is still held runs again once 120 ms have passed since
        // the last run.
        var now = Environment.TickCount64;
        var isRepeat = _lastKeyCommand == command
            && now - _lastKeyAt < RepeatWindow.TotalMilliseconds;
        if (isRepeat)
        {
            return;
        }
        _lastKeyCommand = command;
        _lastKeyAt = now;
        Execute(command);
    }

    /// <summary>
    /// Also records the theme in _theme, so later Window menu rebuilds pick it up.
    /// </summary>
    public void ApplyTheme(ElementTheme theme)
    {
        // Explicit per item, not RequestedTheme on the MenuBar: inheritance does not reach flyout
        // popups.
        foreach (var (item, _) in _items)
        {
            item.RequestedTheme = theme;
        }
        _restartToUpdate.RequestedTheme = theme;
        if (_windowMenu is not null)
        {
            FlyoutTheme.Apply(_windowMenu.Items, theme);
        }
        _theme = theme;
    }

    /// <summary>
    /// True only for the Command modifier alone with one fixed key; TryHandleKey and
    /// InstallAccelerators use it to leave that chord to the web page.
    /// </summary>
    private static bool IsCtrlK(KeyModifiers modifiers, int virtualKey)
        => modifiers == KeyModifiers.Command && virtualKey == 0x4B;

    /// <summary>The note to act on among the regions that are in front, the pane first.</summary>
    private Uri? NoteInFront()
    {
        // While the pane shows a page the result is never null: Current wins if it is a note page,
        // otherwise the shown URL with its auto-open mark removed is returned, even when that is
        // not a note page.
        var state = _window.PaneState;
        if (state.ShowsPane && state.Shown is { } shown)
        {
            var current = state.Current ?? AutoOpenMark.Remove(shown);
            return Router.IsNotePage(current) ? current : AutoOpenMark.Remove(shown);
        }

        // Only when no pane is shown does the side stack's top web page count, and only if it is a
        // note page.
        if (_window.ListSide.Top is IWebPageScreen page && Router.IsNotePage(page.Url))
        {
            return AutoOpenMark.Remove(page.Url);
        }
        return null;
    }

    /// <summary>
    /// Searches the side stack from the top down for the first native list that offers actions for
    /// the note in front; returns null when no note is in front or no list claims it.
    /// </summary>
    private INoteActions? NoteActions()
    {
        if (NoteInFront() is not { } note)
        {
            return null;
        }

        var stack = _window.ListSide.Screens;
        for (var i = stack.Count - 1; i >= 0; i--)
        {
            if (stack[i] is INativeListScreen { } native && native.ActionsFor(note) is { } actions)
            {
                return actions;
            }
        }
        return null;
    }

    /// <summary>
    /// A failing action shows an alert toast instead of propagating; enabled states are refreshed
    /// after the action either way.
    /// </summary>
    private async Task RunNoteAction(Func<INoteActions, Task> action)
    {
        if (NoteActions() is not { } actions)
        {
            return;
        }
        try
        {
            await action(actions);
        }
        catch (Exception ex)
        {
            _window.Toasts.Show(Failures.WriteMessage(ex), ToastKind.Alert);
        }
        NotifyCanExecuteChanged();
    }

    /// <summary>
    /// Sends an edit command to the most specific target: a focused native list for Select All,
    /// then any focused TextBox, then the focused web page.
    /// </summary>
    private void Edit(PageCommand command)
    {
        // Select All on a native list selects its rows: there is no page-wide text to select.
        if (command == PageCommand.SelectAll
            && _window.ListSide.Top is INativeListScreen { HasKeyboardFocus: true } nativeList)
        {
            nativeList.SelectAll();
            return;
        }

        // The field itself, whoever owns it: an inbox inline field just as easily as the editor
        // pane's body.
        if (_window.FocusedElement is TextBox box)
        {
            switch (command)
            {
                case PageCommand.Undo: box.Undo(); break;
                case PageCommand.Redo: box.Redo(); break;
                case PageCommand.Cut: box.CutSelectionToClipboard(); break;
                case PageCommand.Copy: box.CopySelectionToClipboard(); break;
                case PageCommand.Paste: box.PasteFromClipboard(); break;
                case PageCommand.SelectAll: box.SelectAll(); break;
            }
            return;
        }

        FocusedPage(false)?.ExecutePageCommand(command);
    }

    /// <summary>
    /// The page the user is working on: the region they last focused. Failing that, saves go to
    /// the pane's page; everything else to the side stack's top.
    /// </summary>
    private IWebPageScreen? FocusedPage(bool preferPane)
    {
        // Example: with focus in the side region on a native list, which is not a web page, the
        // region checks fall through. Save then takes the pane's page if the pane has a URL, while
        // Copy takes the side top if that is a web page, and otherwise the pane's page.
        var region = _window.FocusRegion();
        if (region == WindowRegion.Pane)
        {
            // Focus in the pane returns the pane's page, even when that is null.
            return _window.Pane.Page;
        }
        if (region == WindowRegion.ListSide && _window.ListSide.Top is IWebPageScreen preferred)
        {
            return preferred;
        }

        if (preferPane && _window.Pane.CurrentUrl is not null && _window.Pane.Page is { } paneFallback)
        {
            return paneFallback;
        }

        return _window.ListSide.Top as IWebPageScreen ?? (_window.Pane.CurrentUrl is not null ? _window.Pane.Page : null);
    }

    private void Go(Uri url) => _window.Navigator.Route(url, VisitSource.UserNavigation);

    /// <summary>
    /// From a note window, a place opens in the first non-note window, and one is created if none
    /// exists; the route is skipped if that window is not signed in.
    /// </summary>
    private void GoPlace(Uri url)
    {
        if (!_window.IsNoteWindow)
        {
            Go(url);
            return;
        }
        var windows = _window.Services.Windows;
        var main = windows.All.FirstOrDefault(window => !window.IsNoteWindow) ?? windows.OpenMainWindow();
        main.Activate();
        if (main.IsSignedIn) { main.Navigator.Route(url, VisitSource.UserNavigation); }
    }

    /// <summary>
    /// Asks the top side screen for a new-note URL and keeps it only if it belongs to this server
    /// and its path ends in /notes/new. Example: a null URL or one from another host becomes
    /// server.Resolve of notes/new.
    /// </summary>
    private async Task NewNoteAsync()
    {
        var url = _window.ListSide.Top is { } top ? await top.NewNoteUrlAsync() : null;
        var server = _window.Services.Server;
        if (url is null || !server.IsOwn(url) || !url.AbsolutePath.EndsWith("/notes/new", StringComparison.Ordinal))
        {
            url = server.Resolve("notes/new");
        }
        _window.Navigator.Route(url, VisitSource.UserNavigation);
    }

    private async Task ShowAboutAsync()
    {
        // A ContentDialog needs a XamlRoot, so without one nothing is shown; the body lists the
        // version and the server host and uses the current theme from services.
        var root = _window.XamlRoot;
        if (root is null)
        {
            return;
        }

        var dialog = new ContentDialog
        {
            XamlRoot = root,
            Title = "Ralviria for Windows",
            Content = new TextBlock
            {
                Text = $"Version {BuildInfo.Version}\nYour notes, readable by your AI.\n{_window.Services.Server.BaseUri.Host}",
                TextWrapping = TextWrapping.Wrap,
                IsTextSelectionEnabled = true,
            },
            CloseButtonText = "OK",
            DefaultButton = ContentDialogButton.Close,
            RequestedTheme = _window.Services.Theme.Current,
        };
        try
        {
            await dialog.ShowAsync();
        }
        catch (System.Runtime.InteropServices.COMException)
        {
            // Another dialog is already open.
        }
    }

    /// <summary>
    /// Segoe MDL2 Assets codepoints for the menu items' icons.
    /// </summary>
    private static IconElement? IconFor(AppCommand command)
    {
        // Commands without a listed glyph get no icon.
        var glyph = command switch
        {
            AppCommand.New => "\uE70F",
            AppCommand.NewContainer => "\uE8F4",
            AppCommand.NewWindow => "\uE78B",
            AppCommand.Save => "\uE74E",
            AppCommand.Settings or AppCommand.SignOut => "\uE713",
            AppCommand.Undo => "\uE7A7",
            AppCommand.Redo => "\uE7A6",
            AppCommand.Cut => "\uE8C6",
            AppCommand.Copy => "\uE8C8",
            AppCommand.Paste => "\uE77F",
            AppCommand.Reload => "\uE72C",
            AppCommand.Back => "\uE72B",
            AppCommand.Dashboard => "\uE80F",
            AppCommand.Inbox => "\uE715",
            AppCommand.Search => "\uE721",
            AppCommand.OpenInNewWindow => "\uE8A7",
            AppCommand.Move => "\uE8DE",
            AppCommand.Archive => "\uE7B8",
            AppCommand.Delete => "\uE74D",
            AppCommand.CopyLink => "\uE71B",
            AppCommand.Help => "\uE897",
            _ => null,
        };
        return glyph is null ? null : new FontIcon { Glyph = glyph };
    }
}
