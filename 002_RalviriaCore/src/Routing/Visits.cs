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
}

namespace Ralviria.Core.Routing
{
    /// What a visit does: show a native list, the note pane, a web page or a modal, or leave the app.
    public enum RouteKind
    {
        Ignore, ExternalBrowser, Download, OAuthStart, DismissModal, StayInModal, Modal, StayInPane,
        WebPage, NativeList, NotePane,
    }

    /// Where a visit came from.
    public enum VisitSource { NotePane, Modal, ListSide, Sidebar, App, Start }

    /// The page's own visit action, as the wire names it (advance, replace, restore).
    public enum VisitAction { Advance, Replace, Restore }

    /// How a list-side web page joins the stack already shown.
    public enum WebPresentation { Push, Replace, ReplaceRoot, Pop }

    /// Which kind of modal a visit opens.
    public enum ModalKind { None, Page, Compose, FolderForm }
}
