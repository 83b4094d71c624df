using System;
using System.Linq;
using Ralviria.App.Contracts;
using Ralviria.Core.Auth;
using Ralviria.Core.Routing;

namespace Ralviria.App.Shell;

/// <summary>
/// Turns a URL into a screen: runs it through the route table and shows the resulting native
/// list screen, note pane or web page in the window. One per window.
/// </summary>
public sealed class Navigator : INavigator
{
    private readonly IAppWindow _window;

    public Navigator(IAppWindow window) => _window = window;

    private IAppServices Services => _window.Services;

    /// <summary>Fires after a visit has been shown ‒ lets the window refresh itself (e.g. its title bar).</summary>
    public event EventHandler? Navigated;

    /// <summary>
    /// Where this window sits ‒ the URL of the topmost screen on the list side, whether that is
    /// a native list or a web page.
    /// </summary>
    public Uri? CurrentUrl => _window.ListSide.Top?.Url;

    public bool CanGoBack =>
        _window.Pane.CurrentUrl is not null || _window.ListSide.Screens.Count > 1 || _window.ListSide.Top is IWebPageScreen;

    /// <summary>
    /// Builds the request the router decides on from this window's current state; nothing is shown
    /// or changed here. PaneAvailable holds only on a wide main window whose top list screen has a
    /// note pane.
    /// </summary>
    public RouteDecision Decide(Uri url, VisitSource source, VisitOptions? options = null)
    {
        options ??= new VisitOptions();
        var top = _window.ListSide.Top;
        var request = new VisitRequest(url, source)
        {
            Action = options.Action,
            IsFormResponse = options.IsFormResponse,
            SignedIn = _window.IsSignedIn,
            PaneAvailable = !_window.IsNoteWindow && _window.PaneState.Wide && top is INativeListScreen { HasNotePane: true },
            ListSideUrl = top?.Url,
            ListSideAtRoot = _window.ListSide.Screens.Count <= 1,
        };
        return _window.Services.Router.Decide(request);
    }

    public RouteDecision Route(Uri url, VisitSource source, VisitOptions? options = null)
    {
        options ??= new VisitOptions();
        var decision = Decide(url, source, options);

        // A place on a note window is for the main one: hand the visit to the main window, which
        // returns to the list and opens the place, and put this note window away untouched.
        if (_window.IsNoteWindow && _window.IsSignedIn && IsPlace(decision))
            if (_window.Services.Windows is WindowManager windows)
            {
                if (decision.DismissModal)
                    _window.Modals.Dismiss();
                // With no main window left, one is opened so the place still has somewhere to go.
                var main = windows.LastMainWindow ?? (MainWindow)windows.OpenMainWindow();
                main.Activate();
                if (main.IsSignedIn)
                    main.Navigator.Route(url, VisitSource.Sidebar, options);
                else
                    main.Hold(url);
                return decision;
            }

        // Snapshot: screens that stay on top must reload to show what just changed here.
        var listScreens = decision.RefreshLists ? _window.ListSide.Screens.OfType<INativeListScreen>().ToList() : null;

        // The modal and the pane are only put away after the decision has been made.
        if (decision.DismissModal) _window.Modals.Dismiss();
        // Pane routes keep the pane even when the decision asks to clear it, since they are about
        // to fill it.
        if (decision.ClearPane && decision.Kind is not (RouteKind.ShowPane or RouteKind.ReplacePane)) _window.PaneState.Clear();

        switch (decision.Kind)
        {
            case RouteKind.ShowList:
                ShowList(decision, url, source, options);
                break;
            case RouteKind.ShowPane:
                _window.PaneState.Show(url);
                break;
            case RouteKind.ShowWeb:
                ShowPage(decision, url, options);
                break;
            case RouteKind.ShowModal:
                _window.Modals.PresentAsync(url, decision.Modal);
                break;
            case RouteKind.DismissModal:
                _window.Modals.Dismiss();
                break;
            case RouteKind.OpenExternally:
                // Fire-and-forget: Route returns before the launch, download or sign-in finishes,
                // and nothing here observes its failure.
                _ = Services.Launcher.OpenAsync(url);
                break;
            case RouteKind.Download:
                _ = Services.Downloads.DownloadAsync(url, _window);
                break;
            case RouteKind.OAuth:
                _ = Services.Web.StartOAuthAsync(url, _window);
                break;
            case RouteKind.Unhandled:
                break;
        }

        if (listScreens is not null)
        {
            // When this visit rebuilt the list, the sidebar rebuilds its row first so both agree
            // on what is current; the native screens then reload from the server.
            _window.Sidebar.Refresh(force: true);
            foreach (var screen in listScreens)
                if (_window.ListSide.Screens.Contains(screen)) screen.Reload(false);

            // The rebuild above covers this window only. A second main window would otherwise
            // keep the list it has right now ‒ including an item that has just been deleted.
            foreach (var window in Services.Windows.All.OfType<MainWindow>())
                if (window != _window) window.ListsChangedElsewhere();
        }
        if (decision.SidebarKey is { } key) _window.Sidebar.Mark(key);
        // When lists were refreshed the sidebar has already been refreshed above, so it is not
        // refreshed a second time.
        if (!decision.RefreshLists && (decision.SidebarKey is not null || source == VisitSource.Initial))
            _window.Sidebar.Refresh();

        // Modals, external opens, downloads, sign-in and unhandled routes leave the window's place
        // unchanged, so no event fires.
        if (decision.Kind is RouteKind.ShowList or RouteKind.ShowPane or RouteKind.ShowWeb)
            Navigated?.Invoke(this, EventArgs.Empty);

        return decision;
    }

    /// <summary>
    /// A place is a list, or a web page that has its own sidebar entry; other web pages stay in the
    /// note window.
    /// </summary>
    private static bool IsPlace(RouteDecision decision) =>
        decision.Kind == RouteKind.ShowList ||
        (decision.Kind == RouteKind.ShowWeb && decision.SidebarKey is not null);

    public bool GoBack()
    {
        // The pane is checked before the list side, so back closes an open note before it leaves
        // the current list.
        if (_window.Pane.CurrentUrl is not null)
        {
            if (!_window.Pane.GoBack()) _window.PaneState.Clear(); // the note's own history is empty ‒ the pane simply closes
            Navigated?.Invoke(this, EventArgs.Empty);
            return true;
        }

        var page = _window.ListSide.Top as IWebPageScreen;
        // A web page first walks back through its own history; only when that is empty is the
        // screen popped. False means there was nowhere to go back to.
        var popped = page is not null && page.GoBack() || _window.ListSide.Pop();
        if (popped) Navigated?.Invoke(this, EventArgs.Empty);
        return popped;
    }

    public void Reload()
    {
        // Reload(true) on the top screen only; screens beneath it keep what they show.
        _window.ListSide.Top?.Reload(true);
        if (_window.Pane.CurrentUrl is not null) _window.Pane.Reload();
        _window.Sidebar.Refresh(force: true);
    }

    private void ShowList(RouteDecision decision, Uri url, VisitSource source, VisitOptions options)
    {
        // Created before reuse too, so a form that just answered is read whether its list was made
        // now or already existed; an empty flash leaves a reused list exactly as it was.
        var flash = options.IsFormResponse ? NativeFlash.FromHtml(options.ResponseHtml) : null;

        // A form's redirect to a list that is already on screen elsewhere in the stack returns to
        // that screen rather than stacking a copy of it.
        if (decision.IsFormReturn)
        {
            // LastOrDefault picks the matching screen nearest the top, so PopTo removes as few
            // screens as possible.
            var existing = _window.ListSide.Screens.LastOrDefault(screen => screen.Shows(url));
            if (existing is not null)
            {
                _window.ListSide.PopTo(existing);
                existing.FormReturned(flash);
                return;
            }
        }

        var listScreen = Services.ListScreens.Create(decision.List!, url, _window);
        // Sidebar and initial visits replace the stack instead of pushing onto it, and an initial
        // visit never animates.
        var presentation = source is VisitSource.Sidebar or VisitSource.Initial ? WebPresentation.Root : WebPresentation.Default;
        _window.ListSide.Show(listScreen, presentation, options.Animated && source != VisitSource.Initial);
        // A newly created list also gets the flash, so a form's message shows whether the list was
        // reused or not.
        if (decision.IsFormReturn) listScreen.FormReturned(flash);
    }

    private void ShowPage(RouteDecision decision, Uri url, VisitOptions options)
    {
        if (decision.Presentation == WebPresentation.ReturningToList)
        {
            _window.ListSide.Pop(); // back to the list — no new page has to load
            return;
        }

        if (decision.Presentation == WebPresentation.Push && _window.ListSide.Top is IWebPageScreen topPage)
        {
            topPage.Visit(url, options); // a path-changing link stays a place in the page screen ‒ no deeper stack
            return;
        }

        // Signed-out windows show sign-in pages; a note window with no screens yet gets its own
        // page.
        var role = !_window.IsSignedIn ? WebPageRole.SignIn :
            _window.IsNoteWindow && _window.ListSide.Screens.Count == 0 ? WebPageRole.NoteWindow :
            WebPageRole.ListSide;
        var page = Services.WebPages.CreatePage(url, role, _window, options);
        _window.ListSide.Show(page, decision.Presentation, options.Animated);
    }
}
