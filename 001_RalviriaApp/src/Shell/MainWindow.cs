using System.Runtime.InteropServices;
using Microsoft.UI.Composition.SystemBackdrops;
using Microsoft.UI.Input;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.Windows.AppLifecycle;
using Windows.Graphics;
using WinRT.Interop;
using Ralviria.App.Contracts;
using Ralviria.App.Lists;
using Ralviria.App.Services;
using Ralviria.App.Theme;
using Ralviria.Core;
using Ralviria.Core.Auth;
using Ralviria.Core.Lists;
using Ralviria.Core.Restoration;
using Ralviria.Core.Routing;

namespace Ralviria.App.Shell;

/// <summary>
/// One top-level window of the app: the menu bar, the optional sidebar, the list side stack,
/// the note pane, and the toast presenter, plus everything window-scoped behind them – its own
/// navigator (so Back and Forward are per-window), its own web pages, and its own focus regions.
/// A window is either a main window or a note window. A restored one keeps its id and its saved
/// size and place; a fresh one is centred on its display, or put down and to the right of the
/// window it was opened from.
/// </summary>
public sealed class MainWindow : IAppWindow
{
    /// <summary>
    /// The saved entry for this window, when it is a restored one; the source of its remembered
    /// size and place.
    /// </summary>
    private readonly WindowState? _restoring;
    private readonly Grid _root = new();
    private readonly Grid _columns = new();
    private readonly ColumnDefinition _sidebarColumn = new() { Width = GridLength.Auto };
    private readonly ColumnDefinition _listColumn = new() { Width = new GridLength(1, GridUnitType.Star) };
    private readonly ColumnDefinition _paneColumn = new() { Width = new GridLength(0) };
    private readonly Border _sidebarHost = new();
    private readonly Border _sidebarEdge = new() { Width = 1 };
    private readonly Border _listHost = new();
    private readonly Border _paneHost = new() { BorderThickness = new Thickness(1, 0, 0, 0) };
    private readonly SidebarView _sidebar;
    private readonly ToastPresenter _toasts;
    private readonly ListSideStack _listSide = new();
    private readonly AppCommands _commands;
    private readonly Microsoft.UI.Xaml.Controls.MenuBar _menuBar;
    private readonly EventHandler<AuthEventArgs> _onSignedIn;
    private readonly EventHandler _onSignedOut;
    private readonly EventHandler _onThemeChanged;
    private IListSideScreen? _watchedTop;
    private DependencyObject? _lastFocused;
    private Uri? _heldLink;
    private RectInt32? _normalBounds;
    private WindowState? _finalState;
    private Uri? _restoreNote;
    private bool _closed;

    [DllImport("user32.dll")]
    private static extern uint GetDpiForWindow(nint hwnd);

    public MainWindow(IAppServices services, WindowState? restoring, bool noteWindow, PointInt32? cascadeFrom = null)
    {
        Services = services;
        _restoring = restoring;
        IsNoteWindow = noteWindow;
        // A restored window keeps its own id; a fresh one gets a new one.
        Id = restoring?.Id ?? Guid.NewGuid().ToString("N");

        Window = new Microsoft.UI.Xaml.Window { Title = "Ralviria" };
        PaneState = new NotePaneState(services.Scheduler);
        Navigator = new Navigator(this);
        _toasts = new ToastPresenter(services.Theme);
        _sidebar = new SidebarView(this);
        _commands = new AppCommands(this);
        Pane = services.WebPages.CreateNotePane(this);
        Modals = services.WebPages.CreateModalPresenter(this);
        // The link that belongs to this window until someone is signed in: the saved note in a
        // note window, the saved place otherwise.
        _heldLink = services.Server.OwnUrl(noteWindow ? _restoring?.OpenNote : _restoring?.Place);
        // The note a main window was on, shown once someone is signed in. Own pages only.
        _restoreNote = noteWindow ? null : services.Server.OwnUrl(restoring?.OpenNote);
        _menuBar = _commands.BuildMenuBar();
        // The sign-in location is passed on only when the announcement names this window; others
        // sign in without it.
        _onSignedIn = (_, args) => SignedIn(args.Window == this ? args.Location : null);
        _onSignedOut = (_, _) =>
        {
            // Only a window that was signed in goes back to sign-in, so a repeated sign-out does
            // not rebuild the sign-in page.
            if (IsSignedIn)
            {
                ShowSignIn();
            }
        };
        _onThemeChanged = (_, _) => ApplyTheme();

        BuildLayout();
        Wire();
        SetUpWindow(cascadeFrom);
        ApplyTheme();
        // Every window starts on the sign-in screen; SignedIn takes it on from there.
        ShowSignIn();
    }

    public string Id { get; }
    public IAppServices Services { get; }
    public Microsoft.UI.Xaml.Window Window { get; }
    public XamlRoot? XamlRoot => Window.Content?.XamlRoot;
    public bool IsNoteWindow { get; }
    public bool IsSignedIn { get; private set; }
    public INavigator Navigator { get; }
    public IListSide ListSide => _listSide;
    public INotePane Pane { get; }
    public NotePaneState PaneState { get; }
    public IModalPresenter Modals { get; }
    public ISidebar Sidebar => _sidebar;
    public IToastPresenter Toasts => _toasts;
    public IAppCommands Commands => _commands;
    public bool IsClosed => _closed;

    public event EventHandler? Closed;
    public event EventHandler? StateChanged;

    /// <summary>The title bar text, with the app's name after the page's.</summary>
    public void SetTitle(string title)
    {
        var full = string.IsNullOrWhiteSpace(title) ? "Ralviria" : title.Trim() + " – Ralviria";
        // An unchanged title raises no StateChanged.
        if (Window.Title == full)
        {
            return;
        }
        Window.Title = full;
        StateChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Where this window is now. Once it is gone the answer is what it was when it went, no
    /// matter what was still queued behind it.
    /// </summary>
    public WindowState CaptureState()
    {
        if (_finalState is not null)
        {
            return _finalState;
        }
        var appWindow = Window.AppWindow;
        // The normal bounds are preferred so a maximized window saves the size it returns to, not
        // the maximized one.
        var bounds = _normalBounds ?? new RectInt32(appWindow.Position.X, appWindow.Position.Y, appWindow.Size.Width, appWindow.Size.Height);
        var sideTop = IsSignedIn ? ListSide.Top?.Url : null;
        var state = new WindowState { Id = Id, Kind = IsNoteWindow ? "note" : "main" };
        // A main window that is not yet signed in has only the sign-in page on top, so it falls
        // back to the held link to keep its saved place.
        state.Place = IsNoteWindow ? null : (sideTop ?? _heldLink)?.AbsoluteUri;
        state.OpenNote = IsNoteWindow
            ? (NoteWindowNote() ?? _heldLink ?? Services.Server.OwnUrl(_restoring?.OpenNote))?.AbsoluteUri
            : (PaneState.Current?.AbsoluteUri ?? (IsSignedIn ? null : _restoreNote?.AbsoluteUri));
        // Before sign-in the sidebar is collapsed by layout, so the saved choice, or true when
        // there is none, is kept instead of the hidden state.
        state.SidebarVisible = IsNoteWindow || _sidebar.IsVisible || (!IsSignedIn && (_restoring?.SidebarVisible ?? true));
        state.Maximized = appWindow.Presenter is OverlappedPresenter { State: OverlappedPresenterState.Maximized };
        state.Bounds = new WindowBounds { X = bounds.X, Y = bounds.Y, Width = bounds.Width, Height = bounds.Height };
        return state;
    }

    /// <summary>
    /// The address of the note this note window is showing: the topmost note page in the list
    /// side, without its auto-open mark.
    /// </summary>
    private Uri? NoteWindowNote()
    {
        if (!IsSignedIn)
        {
            return null;
        }
        // The search runs from the top of the stack, so the most recent note page wins.
        for (var index = ListSide.Screens.Count - 1; index >= 0; index--)
        {
            var url = ListSide.Screens[index].Url;
            if (Router.IsNotePage(url))
            {
                return AutoOpenMark.Remove(url);
            }
        }
        return null;
    }

    public void Activate()
    {
        // A minimized window is restored first; Activate alone does not do that.
        if (Window.AppWindow.Presenter is OverlappedPresenter { State: OverlappedPresenterState.Minimized } presenter)
        {
            presenter.Restore();
        }
        Window.Activate();
    }

    public void Close()
    {
        // Calling Close again after the window is closed does nothing.
        if (!_closed)
        {
            Window.Close();
        }
    }

    public async Task<bool> TryCloseAsync()
    {
        if (_closed)
        {
            return true;
        }
        if (!await ConfirmLeavingAsync())
        {
            return false;
        }
        // Nothing between asking and acting, so what the user confirmed is what goes.
        Close();
        return true;
    }

    public async Task<bool> ConfirmLeavingAsync()
    {
        if (_closed)
        {
            return true;
        }
        // An open modal is asked first.
        if (Modals.IsPresenting && !await Modals.ConfirmLeavingAsync())
        {
            Activate();
            return false;
        }
        // The modal's own confirm may itself have closed the window; stop there.
        if (_closed)
        {
            return true;
        }
        var pages = new List<IWebPageScreen>();
        // The pane's page is asked first, then the list side's web pages from the top down.
        if (Pane.CurrentUrl is not null && Pane.Page is { } notePage)
        {
            pages.Add(notePage);
        }
        // Reverse puts the topmost screen first, so the prompt the user meets is on the page in
        // view.
        pages.AddRange(_listSide.Screens.OfType<IWebPageScreen>().Reverse());
        foreach (var page in pages)
        {
            // Each page prompt awaits, and the window may be closed meanwhile; a closed window
            // counts as confirmed.
            if (_closed)
            {
                return true;
            }
            if (!await page.ConfirmLeavingAsync())
            {
                Activate();
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Remembers a link for this window before anyone is signed in, so that the same link can
    /// land after signing in; note windows do not hold one.
    /// </summary>
    public void Hold(Uri url)
    {
        // Once signed in the link goes through navigation, so a held link would be stale.
        if (IsNoteWindow || IsSignedIn)
        {
            return;
        }
        _heldLink = url;
    }

    /// <summary>
    /// Re-applies the remembered presenter once the window is in sight: an overlapped window
    /// created maximized keeps the restored bounds, so the maximize is asked again once the
    /// window is loaded.
    /// </summary>
    public void ApplyRestoredPresenter()
    {
        if (_restoring?.Maximized == true && Window.AppWindow.Presenter is OverlappedPresenter presenter)
        {
            presenter.Maximize();
        }
    }

    /// <summary>
    /// The app came back from the background: the sidebar and the top of the list side are
    /// refreshed.
    /// </summary>
    public void ReturnedFromAway()
    {
        if (!IsSignedIn)
        {
            return;
        }
        _sidebar.Refresh(notifyAccess: true);
        // The top screen is not refreshed under an open modal.
        if (!Modals.IsPresenting)
        {
            ListSide.Top?.RefreshAfterAway();
        }
    }

    /// <summary>
    /// A list changed through another window or a sync pass: the sidebar is refreshed
    /// and the native list screen on top, if any, is reloaded; the pane is left alone.
    /// </summary>
    public void ListsChangedElsewhere()
    {
        if (!IsSignedIn || _closed || IsNoteWindow)
        {
            return;
        }
        _sidebar.Refresh(notifyAccess: true);
        if (ListSide.Top is INativeListScreen list)
        {
            list.Reload(false);
        }
    }

    /// <summary>A window opened or closed somewhere: the Window menu lists them too.</summary>
    public void WindowsChanged() => _commands.RebuildWindowMenu();

    /// <summary>
    /// Whatever holds the keyboard focus right now, readable later: a menu click takes focus
    /// away before its command sees it.
    /// </summary>
    public DependencyObject? FocusedElement
    {
        get
        {
            // Focus outside the columns, such as on the menu bar, is ignored, and the last focus
            // inside the columns is returned.
            if (XamlRoot is { } root
                && FocusManager.GetFocusedElement(root) is DependencyObject focused
                && IsInside(focused, _columns))
            {
                return focused;
            }
            return _lastFocused;
        }
    }

    public bool FocusIsInWebView()
    {
        for (var element = FocusedElement; element is not null; element = VisualTreeHelper.GetParent(element))
        {
            if (element is WebView2)
            {
                return true;
            }
        }
        return false;
    }

    public WindowRegion FocusRegion()
    {
        var focused = FocusedElement;
        if (focused is null)
        {
            return WindowRegion.None;
        }
        if (IsInside(focused, _paneHost))
        {
            return WindowRegion.Pane;
        }
        if (IsInside(focused, _sidebar.View))
        {
            return WindowRegion.Sidebar;
        }
        return IsInside(focused, _listHost) ? WindowRegion.ListSide : WindowRegion.None;
    }

    /// <summary>
    /// Tab cycles the regions together: which ones are there at all
    /// depends on the window kind and the pane.
    /// </summary>
    public void CycleFocus(bool backwards)
    {
        var order = new List<WindowRegion>();
        if (_sidebar.IsVisible && IsSignedIn && !IsNoteWindow)
        {
            order.Add(WindowRegion.Sidebar);
        }
        order.Add(WindowRegion.ListSide);
        if (PaneState.ShowsPane && Pane.CurrentUrl is not null)
        {
            order.Add(WindowRegion.Pane);
        }
        var current = order.IndexOf(FocusRegion());
        // Each region is tried at most once; one that has nothing focusable is skipped and the
        // next in the same direction is tried, and if none takes focus nothing changes.
        for (var step = 1; step <= order.Count; step++)
        {
            // Adding twice the count keeps the sum non-negative before the modulo. With no current
            // region, forward starts from -1 so step 1 lands on index 0, and backwards starts from
            // 0 so step 1 lands on the last region; with three regions and current 0 going back,
            // (0 - 1 + 6) % 3 = 2.
            var index = ((current < 0 ? (backwards ? 0 : -1) : current) + (backwards ? -step : step) + order.Count * 2) % order.Count;
            if (Focus(order[index]))
            {
                return;
            }
        }
    }

    private bool Focus(WindowRegion region)
    {
        if (region == WindowRegion.Sidebar)
        {
            return _sidebar.TakeFocus();
        }
        var start = region == WindowRegion.Pane ? _paneHost : _listHost;
        if (FocusManager.FindFirstFocusableElement(start) is not UIElement element)
        {
            return false;
        }
        // Focus is requested without waiting; true only means a focusable element was found.
        _ = FocusManager.TryFocusAsync(element, FocusState.Keyboard);
        return true;
    }

    private static bool IsInside(DependencyObject element, DependencyObject ancestor)
    {
        for (var current = element; current is not null; current = VisualTreeHelper.GetParent(current))
        {
            if (ReferenceEquals(current, ancestor))
            {
                return true;
            }
        }
        return false;
    }

    private void BuildLayout()
    {
        _root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        _root.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
        _root.Children.Add(_menuBar);

        _columns.ColumnDefinitions.Add(_sidebarColumn);
        _columns.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        _columns.ColumnDefinitions.Add(_listColumn);
        _columns.ColumnDefinitions.Add(_paneColumn);
        _listHost.Child = _listSide.View;
        _paneHost.Child = Pane.View;
        AutomationProperties.SetName(_listHost, "List");
        AutomationProperties.SetLandmarkType(_listHost, AutomationLandmarkType.Main);
        AutomationProperties.SetName(_paneHost, "Note");
        AutomationProperties.SetLandmarkType(_paneHost, AutomationLandmarkType.Custom);
        AutomationProperties.SetLocalizedLandmarkType(_paneHost, "Note");
        _sidebarHost.Child = _sidebar.View;
        Grid.SetColumn(_sidebarHost, 0);
        Grid.SetColumn(_sidebarEdge, 1);
        Grid.SetColumn(_listHost, 2);
        Grid.SetColumn(_paneHost, 3);
        _columns.Children.Add(_sidebarHost);
        _columns.Children.Add(_sidebarEdge);
        _columns.Children.Add(_listHost);
        _columns.Children.Add(_paneHost);
        Grid.SetRow(_columns, 1);
        _root.Children.Add(_columns);
        Grid.SetRow(_toasts.View, 1);
        _root.Children.Add(_toasts.View);
        _commands.InstallAccelerators(_root);
        // Only focus inside the columns is remembered, so a menu click does not overwrite it.
        _root.GotFocus += (_, args) =>
        {
            if (args.OriginalSource is DependencyObject target && IsInside(target, _columns))
            {
                _lastFocused = target;
            }
        };
        // Content is set before LayOutColumns, so XamlRoot exists for later lookups.
        Window.Content = _root;
        LayOutColumns();
    }

    private void Wire()
    {
        PaneState.OpenRequested += url => Pane.Show(url);
        PaneState.Cleared += () =>
        {
            Pane.Clear(PaneState.Placeholder);
            RefreshTitle();
            _commands.NotifyCanExecuteChanged();
        };
        PaneState.MarkRequested += url =>
        {
            (ListSide.Top as INativeListScreen)?.MarkNote(url);
            _commands.NotifyCanExecuteChanged();
        };
        Pane.KeptEditing += (_, _) => { PaneState.KeptEditing(); _commands.NotifyCanExecuteChanged(); };
        Pane.TitleChanged += (_, _) => RefreshTitle();
        Pane.Navigated += (_, url) => { PaneState.PaneNavigated(url); RefreshTitle(); _commands.NotifyCanExecuteChanged(); StateChanged?.Invoke(this, EventArgs.Empty); };
        _listSide.TopChanged += (_, _) => TopChanged();
        _columns.SizeChanged += (_, _) => Resized();
        _sidebar.VisibilityChanged += (_, _) => { LayOutColumns(); Resized(); StateChanged?.Invoke(this, EventArgs.Empty); };
        Navigator.Navigated += (_, _) => { _commands.NotifyCanExecuteChanged(); StateChanged?.Invoke(this, EventArgs.Empty); };
        Services.Web.SignedIn += _onSignedIn;
        Services.Web.SignedOut += _onSignedOut;
        Services.Theme.Changed += _onThemeChanged;
        Window.Closed += (_, _) => TearDown();
    }

    /// <summary>
    /// The list side's top changed: the note pane follows the list on top when that list has a
    /// note pane, and the title and commands follow it too.
    /// </summary>
    private void TopChanged()
    {
        var top = ListSide.Top;
        // Only a different top screen is re-subscribed, so the same screen never gets OnTopScreenChanged
        // attached twice.
        if (!ReferenceEquals(_watchedTop, top))
        {
            if (_watchedTop is not null)
            {
                _watchedTop.Changed -= OnTopScreenChanged;
            }
            _watchedTop = top;
            if (top is not null)
            {
                top.Changed += OnTopScreenChanged;
            }
        }
        // The pane follows the top only when it is a native list with a note pane in a main
        // window; otherwise the pane is given null.
        PaneState.ListChanged(top is INativeListScreen list && list.HasNotePane && !IsNoteWindow ? top : null, top is INativeListScreen { Route.OpensNewestNote: true });
        LayOutColumns();
        RefreshTitle();
        _commands.NotifyCanExecuteChanged();
        StateChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// The note pane has the final say over the title while it holds a note; a pane-less screen
    /// or the placeholder is named by its own page.
    /// </summary>
    private void RefreshTitle()
    {
        if (_closed)
        {
            return;
        }
        var note = PaneState.ShowsPane ? Pane.Title : null;
        SetTitle(string.IsNullOrWhiteSpace(note) ? ListSide.Top?.Title : note);
    }

    private void OnTopScreenChanged(object? sender, EventArgs args)
    {
        RefreshTitle();
        _commands.NotifyCanExecuteChanged();
        StateChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// The window was resized: narrowing past the breakpoint moves the pane's
    /// note onto the list side, and widening back past it returns the note to the pane.
    /// </summary>
    private void Resized()
    {
        if (_closed)
        {
            return;
        }
        var wasWide = PaneState.Wide;
        // The list side is everything after the sidebar and its one-pixel edge.
        var listWidth = _columns.ActualWidth - (_sidebar.IsVisible && !IsNoteWindow ? Metrics.SidebarWidth + 1 : 0);
        var narrowed = IsNoteWindow ? null : PaneState.SetWidth(listWidth);
        LayOutColumns();
        // A note moved off the pane by narrowing is routed onto the list side without animation.
        if (narrowed is not null)
        {
            Navigator.Route(narrowed, VisitSource.Typed, new VisitOptions { Animated = false });
        }
        // Only the narrow-to-wide crossing returns the note; it is queued so the pop runs after
        // the current layout pass.
        if (!wasWide && PaneState.Wide)
        {
            Window.DispatcherQueue.TryEnqueue(ReturnNoteToPane);
        }
    }

    /// <summary>
    /// Pops a note page that sits on top of a list with a note pane and shows it in the pane
    /// instead: only in an ordinary window with no modal up.
    /// </summary>
    private void ReturnNoteToPane()
    {
        var screens = ListSide.Screens;
        if (IsNoteWindow || Modals.IsPresenting || screens.Count < 2)
        {
            return;
        }
        // Only a note page on top of a list that has a note pane is moved back; any other stack is
        // left as it is.
        if (screens[^1] is not IWebPageScreen { Url: var noteUrl } || !Router.IsNotePage(noteUrl))
        {
            return;
        }
        if (screens[^2] is not INativeListScreen { HasNotePane: true })
        {
            return;
        }
        // Any existing auto-open mark is removed before adding one, so the pane route carries
        // exactly one.
        var route = AutoOpenMark.Add(AutoOpenMark.Remove(noteUrl));
        ListSide.Pop();
        // After the pop the pane may no longer show, and then the note is not re-shown.
        if (PaneState.ShowsPane)
        {
            PaneState.Show(route);
        }
    }

    /// <summary>
    /// Puts the sidebar, the note host, and the two grid columns where the window shape wants
    /// them: no sidebar on the sign-in screen or in a note window, a
    /// one-pixel rule against the list when it is up, and the note pane beside a 400-pixel list
    /// when the pane shows.
    /// </summary>
    private void LayOutColumns()
    {
        var hasSidebar = IsSignedIn && !IsNoteWindow;
        _sidebarHost.Visibility = hasSidebar ? Visibility.Visible : Visibility.Collapsed;
        // The edge shows only alongside a visible sidebar; the sidebar host itself stays in place
        // once signed in.
        _sidebarEdge.Visibility = hasSidebar && _sidebar.IsVisible ? Visibility.Visible : Visibility.Collapsed;
        if (PaneState.ShowsPane && IsSignedIn && !IsNoteWindow)
        {
            // With the pane showing, the list is fixed at 400 pixels and the pane takes the rest;
            // otherwise the list takes all and the pane column is zero.
            _listColumn.Width = new GridLength(Metrics.ListWidthBesidePane, GridUnitType.Pixel);
            _paneColumn.Width = new GridLength(1, GridUnitType.Star);
            _paneHost.Visibility = Visibility.Visible;
        }
        else
        {
            _listColumn.Width = new GridLength(1, GridUnitType.Star);
            _paneColumn.Width = new GridLength(0);
            _paneHost.Visibility = Visibility.Collapsed;
        }
    }

    private void SetUpWindow(PointInt32? cascadeFrom)
    {
        var appWindow = Window.AppWindow;
        AppIcon.Apply(appWindow);
        if (appWindow.Presenter is OverlappedPresenter presenter)
        {
            var scale = Scale();
            // The minimum size is given in effective pixels and scaled to the window's DPI; at 144
            // DPI the scale is 1.5, so 720×520 becomes 1080×780.
            presenter.PreferredMinimumWidth = (int)(Metrics.WindowMinWidth * scale);
            presenter.PreferredMinimumHeight = (int)(Metrics.WindowMinHeight * scale);
        }
        Place(cascadeFrom);
        if (_restoring is { SidebarVisible: false })
        {
            _sidebar.IsVisible = false;
        }
        // The normal bounds are what restoring goes back to after a maximize, so a window is
        // always captured at the place it was last in its normal state.
        appWindow.Changed += (sender, args) =>
        {
            // Changes that move, resize or change presenter state are the only ones that matter to
            // saved state; others are ignored.
            if (!args.DidPositionChange && !args.DidSizeChange && !args.DidPresenterChange)
            {
                return;
            }
            // Bounds are recorded only in the restored state, so maximizing or minimizing leaves
            // the last normal rectangle in place.
            if (sender.Presenter is OverlappedPresenter { State: OverlappedPresenterState.Restored })
            {
                _normalBounds = new RectInt32(sender.Position.X, sender.Position.Y, sender.Size.Width, sender.Size.Height);
            }
            StateChanged?.Invoke(this, EventArgs.Empty);
        };
        _root.Loaded += (_, _) =>
        {
            // The scale is only trusted once there is a tree to ask.
            if (XamlRoot is { } root)
            {
                root.Changed += (_, _) => UpdateMinimumSize();
            }
        };
    }

    private void UpdateMinimumSize()
    {
        if (Window.AppWindow.Presenter is not OverlappedPresenter presenter)
        {
            return;
        }
        // The XAML rasterization scale is preferred once it exists; before that the DPI of the
        // window handle is used.
        var scale = XamlRoot?.RasterizationScale ?? Scale();
        presenter.PreferredMinimumWidth = (int)(Metrics.WindowMinWidth * scale);
        presenter.PreferredMinimumHeight = (int)(Metrics.WindowMinHeight * scale);
    }

    /// <summary>
    /// Puts the window in place: a restored window at its saved bounds, otherwise below and to
    /// the right of the window it was opened from, or centred on its display. Every place is
    /// clamped so the window stays on a screen that exists.
    /// </summary>
    private void Place(PointInt32? cascadeFrom)
    {
        var appWindow = Window.AppWindow;
        var scale = Scale();
        var saved = _restoring?.Bounds;
        if (saved is not null)
        {
            // Saved bounds are clamped onto a current work area before use, so a layout that lost
            // a monitor still shows the window.
            var rect = Clamp(new RectInt32(saved.X, saved.Y, saved.Width, saved.Height));
            appWindow.Move(new PointInt32(rect.X, rect.Y));
            appWindow.Resize(new SizeInt32(rect.Width, rect.Height));
            _normalBounds = rect;
            return;
        }
        var width = (int)((IsNoteWindow ? Metrics.NoteWindowWidth : Metrics.NewWindowWidth) * scale);
        var height = (int)(Metrics.NewWindowHeight * scale);
        // The work area of the display the window is on, or of the primary one.
        var area = DisplayArea.GetFromWindowId(appWindow.Id, DisplayAreaFallback.Primary).WorkArea;
        int x;
        int y;
        if (cascadeFrom is { } from)
        {
            // The cascade step is 32 effective pixels, 48 at 150 % scale; the clamp below pulls a
            // step that runs off screen back inside.
            var step = (int)(32.0 * scale);
            x = from.X + step;
            y = from.Y + step;
        }
        else
        {
            // Math.Max keeps a window larger than the work area at its left or top edge instead of
            // a negative offset; the clamp then shrinks it to fit.
            x = area.X + Math.Max(0, (area.Width - width) / 2);
            y = area.Y + Math.Max(0, (area.Height - height) / 2);
        }
        var bounds = Clamp(new RectInt32(x, y, width, height));
        appWindow.MoveAndResize(bounds);
        _normalBounds = bounds;
    }

    /// <summary>
    /// Pulls a remembered rectangle back onto a screen that still exists at that place, for a
    /// monitor layout that changed underneath it.
    /// </summary>
    private static RectInt32 Clamp(RectInt32 rect)
    {
        var area = DisplayArea.GetFromRect(rect, DisplayAreaFallback.Nearest).WorkArea;
        // The size is cut to the work area first, so the clamp range for x and y never runs
        // backwards.
        var width = Math.Min(rect.Width, area.Width);
        var height = Math.Min(rect.Height, area.Height);
        var x = Math.Clamp(rect.X, area.X, area.X + area.Width - width);
        var y = Math.Clamp(rect.Y, area.Y, area.Y + area.Height - height);
        return new RectInt32(x, y, width, height);
    }

    private double Scale()
    {
        try
        {
            var dpi = GetDpiForWindow(WindowNative.GetWindowHandle(Window));
            // 96 DPI is scale 1; a zero from the call falls back to 1.
            return dpi > 0 ? dpi / 96.0 : 1;
        }
        catch (Exception caught) when (caught is DllNotFoundException or EntryPointNotFoundException or COMException)
        {
            return 1;
        }
    }

    private void ApplyTheme()
    {
        var theme = Services.Theme;
        _root.RequestedTheme = theme.Current;
        if (theme is ThemeService concrete)
        {
            concrete.ApplyToTitleBar(Window.AppWindow);
        }
        _commands.ApplyTheme(theme.Current);
        if (theme.IsHighContrast)
        {
            // The backdrop is disabled under a contrast theme;
            // the system brushes are used instead.
            Window.SystemBackdrop = null;
            _root.Background = ThemeService.SystemBrush("SystemControlBackgroundAltHighBrush");
            // Under high contrast the host backgrounds are cleared so the system theme brushes
            // show through.
            _listHost.ClearValue(Border.BackgroundProperty);
            _paneHost.ClearValue(Border.BackgroundProperty);
            _paneHost.BorderBrush = ThemeService.SystemBrush("SystemControlForegroundBaseHighBrush");
            _sidebarEdge.Background = ThemeService.SystemBrush("SystemControlForegroundBaseHighBrush");
            return;
        }
        var card = Palette.Brush(PaletteColor.Background, theme.Current);
        if (MicaController.IsSupported())
        {
            // The Mica backdrop is created only when none is set, so theme changes do not replace
            // it each time.
            if (Window.SystemBackdrop is not MicaBackdrop)
            {
                Window.SystemBackdrop = new MicaBackdrop();
            }
            // With Mica the root is transparent so the backdrop shows; the list and pane still get
            // the card colour below.
            _root.Background = new SolidColorBrush(Microsoft.UI.Colors.Transparent);
        }
        else
        {
            Window.SystemBackdrop = null;
            _root.Background = Palette.Brush(PaletteColor.Subtle, theme.Current);
        }
        _listHost.Background = card;
        _paneHost.Background = card;
        _paneHost.BorderBrush = Palette.Brush(PaletteColor.CardBorder, theme.Current);
        _sidebarEdge.Background = Palette.Brush(PaletteColor.CardBorder, theme.Current);
    }

    /// <summary>
    /// The sign-in screen: no note pane and no sidebar, the launch
    /// address replacing the list side. A modal still up is dismissed first.
    /// </summary>
    private void ShowSignIn()
    {
        IsSignedIn = false;
        // The pane and sidebar are reset before the sign-in page replaces the list side, so
        // nothing from the last account is left showing.
        PaneState.Clear();
        _sidebar.Reset();
        if (Modals.IsPresenting)
        {
            Modals.Dismiss();
        }
        var signIn = Services.WebPages.CreatePage(Services.Server.LaunchUri, WebPageRole.SignIn, this);
        _listSide.Show(signIn, WebPresentation.Replacing, animated: false);
        LayOutColumns();
        _commands.NotifyCanExecuteChanged();
    }

    /// <summary>
    /// Someone signed in: a note window opens its note, a main window
    /// the dashboard and then where the held link or the sign-in leads; a second announcement
    /// is ignored. The location only counts when the sign-in happened in this window.
    /// </summary>
    private void SignedIn(string? location)
    {
        // A second sign-in announcement, or one arriving after close, is ignored.
        if (IsSignedIn || _closed)
        {
            return;
        }
        IsSignedIn = true;
        // The columns change with the sign-in; lay them out again.
        LayOutColumns();
        // Resized is run after layout so the pane width is worked out against the signed-in
        // columns.
        Resized();
        var server = Services.Server;
        var sidePage = _heldLink;
        // The held link and the restore note are used once; they are cleared so a later sign-in
        // starts clean.
        _heldLink = null;
        var notePage = _restoreNote;
        _restoreNote = null;
        if (IsNoteWindow)
        {
            // A note window holds one page: its held link, its saved note, or the dashboard,
            // opened without the auto-open mark.
            var placed = sidePage ?? server.OwnUrl(_restoring?.OpenNote) ?? server.Resolve("dashboard");
            var noteAddress = AutoOpenMark.Remove(placed);
            var note = Services.WebPages.CreatePage(noteAddress, WebPageRole.NoteWindow, this);
            _listSide.Show(note, WebPresentation.Replacing, animated: false);
            _commands.NotifyCanExecuteChanged();
            return;
        }
        var dashboard = server.Resolve("dashboard");
        var destination = AuthLanding.Destination(sidePage, location, dashboard, server);
        // The sign-in pages go first, so the dashboard is the root the landing stacks on.
        foreach (var screen in _listSide.Screens.ToList()) _listSide.Remove(screen);
        // The dashboard is put under a link that lands elsewhere, so Back from that leads to it.
        Navigator.Route(dashboard, VisitSource.SignIn, new VisitOptions { Animated = false });
        if (destination is not null)
        {
            Navigator.Route(destination, VisitSource.SignIn, new VisitOptions { Animated = false });
        }
        // The restored note is skipped when the landing already put a note in the pane.
        if (notePage is not null && Router.IsNotePage(notePage) && PaneState.Current is null)
        {
            // The note the window was on at quit: in the pane when it shows, otherwise visited
            // over a native list.
            if (PaneState.ShowsPane)
            {
                PaneState.Show(AutoOpenMark.Add(notePage));
            }
            else if (ListSide.Top is INativeListScreen)
            {
                Navigator.Route(notePage, VisitSource.Typed, new VisitOptions { Animated = false });
            }
        }
        _sidebar.Refresh(notifyAccess: true);
        _commands.NotifyCanExecuteChanged();
    }

    private void TearDown()
    {
        if (_closed)
        {
            return;
        }
        // The state is captured before _closed is set and before the screens are disposed, so it
        // still reads the live list side and pane; CaptureState returns this snapshot from then
        // on.
        _finalState = CaptureState();
        _closed = true;
        // Closed is raised before handlers are detached and screens disposed, so listeners still
        // see the window's screens intact.
        Closed?.Invoke(this, EventArgs.Empty);
        Services.Web.SignedIn -= _onSignedIn;
        Services.Web.SignedOut -= _onSignedOut;
        Services.Theme.Changed -= _onThemeChanged;
        if (_watchedTop is not null)
        {
            _watchedTop.Changed -= OnTopScreenChanged;
        }
        _sidebar.Detach();
        _toasts.Detach();
        PaneState.Clear();
        // A copy is iterated because disposing a screen may change the live collection.
        foreach (var screen in _listSide.Screens.ToList())
        {
            screen.Dispose();
        }
    }
}
