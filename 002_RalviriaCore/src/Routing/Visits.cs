using System;

namespace Ralviria.Core.Routing
{
    /// Everything one resolution depends on, in ordinary values: the URL, where it came from, and the app
    /// state the path configuration's rules are written against.
    public sealed record VisitRequest(
        Uri Url,
        VisitSource Source)
    {
        /// <summary>
        /// Everything below is set with init, so a request is fixed once built and can be compared
        /// by value as a record.
        /// </summary>
        public VisitAction Action { get; init; }

        /// Whether the server answered the navigation with a form.
        public bool IsFormResponse { get; init; }

        /// Whether a person is signed in.
        public bool SignedIn { get; init; } = true;

        public bool PaneAvailable { get; init; }

        public Uri ListSideUrl { get; init; }

        /// <summary>
        /// Defaults to true, as is SignedIn, so leaving it unset means the list side is at its
        /// root.
        /// </summary>
        public bool ListSideAtRoot { get; init; } = true;
    }

    /// A resolution's verdict.
    public sealed record RouteDecision(
        RouteKind Kind,
        Uri Url)
    {
        public ListRoute List { get; init; }

        public WebPresentation Presentation { get; init; }

        public ModalKind Modal { get; init; }

        public bool ClearPane { get; init; }

        public bool DismissModal { get; init; }

        public bool RefreshLists { get; init; }

        public bool IsFormReturn { get; init; }

        public string SidebarKey { get; init; }

        public bool RefreshOnReturn { get; init; }
    }

    /// What a visit does: show a native list, the note pane, a web page or a modal, or leave the app.
    public enum RouteKind
    {
        Ignore, ExternalBrowser, Download, OAuthStart, DismissModal, StayInModal, Modal, StayInPane,
        WebPage, NativeList, NotePane,
        // The App's names for the same routes. A modal that stays in itself is left to its page.
        Unhandled = Ignore, OpenExternally = ExternalBrowser, OAuth = OAuthStart, ShowModal = Modal,
        ReplacePane = StayInPane, ShowWeb = WebPage, ShowList = NativeList, ShowPane = NotePane,
    }

    /// Where a visit came from.
    public enum VisitSource
    {
        NotePane, Modal, ListSide, Sidebar, App, Start,
        // The App's names: a row click, a typed or moved note, a link in a list and a sign-in's
        // landing advance on the list side; menu places are the sidebar's; a web view's first
        // load is its start; the app's own links and a sign-in callback are the app's.
        Click = ListSide, Typed = ListSide, Navigation = ListSide, SignIn = ListSide,
        UserNavigation = Sidebar, Initial = Start, AppInternal = App, Action = App,
    }

    /// The page's own visit action, as the wire names it (advance, replace, restore).
    public enum VisitAction { Advance, Replace, Restore }

    /// How a list-side web page joins the stack already shown.
    public enum WebPresentation
    {
        Push, Replace, ReplaceRoot, Pop,
        // The App's names for the same presentations.
        Default = Push, Root = ReplaceRoot, Replacing = ReplaceRoot, ReturningToList = Pop,
    }

    /// Which kind of modal a visit opens.
    public enum ModalKind
    {
        None, Page, Compose, FolderForm,
        // The App's names for the same modals.
        Capture = Compose, Folder = FolderForm,
    }
}
