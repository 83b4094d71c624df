using Ralviria.Core.Lists;
using System.Text.RegularExpressions;

namespace Ralviria.Core.Routing;

// Decides what a navigation should do: where it is shown, and whether it
// leaves the app, downloads, or is ignored.
public sealed class Router(Server server, PathConfiguration configuration)
{
    // A note's own page (`/notes/123`, optionally under a team).
    private static readonly Regex NotePage = new(@"^(/teams/\d+)?/notes/\d+$", RegexOptions.CultureInvariant);

    // A note's page or anything under it.
    private static readonly Regex NotePageOrBelow = new(@"^(/teams/\d+)?/notes/\d+(/.*)?$", RegexOptions.CultureInvariant);

    // A visit that ends a folder form — the folder list, a folder, a team or
    // a team's folder.
    private static readonly Regex FolderFormEnd = new(@"^/(containers(/\d+)?|teams/\d+(/containers/\d+)?)/?$", RegexOptions.CultureInvariant);

    // A folder's new/edit form.
    private static readonly Regex FolderForm = new(@"^(/teams/\d+)?/containers/(new|\d+/edit)$", RegexOptions.CultureInvariant);

    /// <summary>
    /// An export's download endpoint, matched on the normalized path.
    /// </summary>
    private static readonly Regex ExportDownload = new(@"^/exports/\d+/download$", RegexOptions.CultureInvariant);

    // Whether `url` is a note's own page.
    public static bool IsNotePage(Uri url) =>
        url.IsAbsoluteUri && NotePage.IsMatch(UrlQuery.NormalizedPath(url));

    // Whether `url` is a note's own page or any page of it.
    public static bool BelongsInPane(Uri url) =>
        url.IsAbsoluteUri && NotePageOrBelow.IsMatch(UrlQuery.NormalizedPath(url));

    // Whether this visit is the form response with which a folder form
    // completed.
    public static bool EndsAFolderForm(Uri url, bool isFormResponse) =>
        isFormResponse && url.IsAbsoluteUri && FolderFormEnd.IsMatch(UrlQuery.NormalizedPath(url));

    // Whether `url` is a folder's new/edit form.
    public static bool IsFolderForm(Uri url) =>
        url.IsAbsoluteUri && FolderForm.IsMatch(UrlQuery.NormalizedPath(url));

    // A visit that streams a file as a download: an export or any Active
    // Storage attachment.
    public static bool IsDownload(Uri url) =>
        url.IsAbsoluteUri &&
        (url.AbsolutePath.StartsWith("/rails/active_storage/", StringComparison.Ordinal) ||
         ExportDownload.IsMatch(UrlQuery.NormalizedPath(url)));

    /// <summary>
    /// The server whose host counts as the app's own; every other host leaves the app.
    /// </summary>
    public Server Server { get; } = server;

    /// <summary>
    /// Settable so a reloaded path configuration takes effect on the next decision.
    /// </summary>
    public PathConfiguration Configuration { get; set; } = configuration;

    /// <summary>
    /// Order matters: ignored schemes, foreign hosts, downloads and sign-in start are settled
    /// before the visit's source is consulted, so none of them can become a modal, pane or list
    /// route.
    /// </summary>
    public RouteDecision Decide(VisitRequest request)
    {
        var url = request.Url;

        // Relative URLs and the app's own, `about:`, `javascript:` and
        // `data:` schemes are never routed.
        if (!url.IsAbsoluteUri || url.Scheme is "ralviria" or "about" or "javascript" or "data")
        {
            return new(RouteKind.Ignore, url);
        }

        // Any other host opens in the default browser.
        if (!Server.IsOwn(url))
        {
            return new(RouteKind.ExternalBrowser, url);
        }

        // A download is decided before anything below.
        if (IsDownload(url))
        {
            return new(RouteKind.Download, url);
        }

        // Sign-in start is matched before source routing so it is never shown inside a modal or
        // the pane.
        if (UrlQuery.NormalizedPath(url) == "/native_oauth/start")
        {
            return new(RouteKind.OAuthStart, url);
        }

        // Pane and modal visits that leave their own context fall through to the list-side rules
        // as an advance.
        var decision = request.Source switch
        {
            VisitSource.NotePane => FromPane(request),
            VisitSource.Modal => FromModal(request),
            _ => OnListSide(request),
        };

        // A completed folder form changes what the lists show.
        if (EndsAFolderForm(url, request.IsFormResponse))
        {
            // Applied after every source, so a folder form completed from a modal, the pane or the
            // list side all refresh the lists.
            decision = decision with { RefreshLists = true };
        }

        return decision;
    }

    // A visit made while a modal is open.
    private RouteDecision FromModal(VisitRequest request)
    {
        var url = request.Url;
        var properties = Configuration.PropertiesFor(url);

        // Resuming a historical location, or a path configured to pop, closes the modal instead of
        // navigating inside it.
        if (url.AbsolutePath.StartsWith("/resume_historical_location", StringComparison.Ordinal) ||
            properties.Presentation == "pop")
        {
            return new(RouteKind.DismissModal, url);
        }

        // A modal page reached without a form response stays in the modal.
        if (ModalKindFor(url, properties) != ModalKind.None && !request.IsFormResponse)
        {
            return new(RouteKind.StayInModal, url);
        }

        // Rerouted as a plain list-side advance, so a replace or pane-source action from inside
        // the modal is not carried over.
        var decision = OnListSide(request with
        {
            Source = VisitSource.ListSide,
            Action = VisitAction.Advance,
        });

        // Whatever the destination decides, the modal is dismissed first.
        return decision with
        {
            DismissModal = true,
            RefreshLists = decision.RefreshLists || request.IsFormResponse,
        };
    }

    // A visit made from inside the note pane.
    private RouteDecision FromPane(VisitRequest request)
    {
        var url = request.Url;
        var properties = Configuration.PropertiesFor(url);
        var modal = ModalKindFor(url, properties);

        if (modal != ModalKind.None)
        {
            return new(RouteKind.Modal, url) { Modal = modal };
        }

        if (BelongsInPane(url))
        {
            // A form posted within the note's pages stays in the pane but still refreshes the
            // lists.
            return new(RouteKind.StayInPane, url) { RefreshLists = request.IsFormResponse };
        }

        // A navigation off the note's own pages is routed as a list-side
        // advance, and the pane is cleared.
        var decision = OnListSide(request with { Source = VisitSource.ListSide, PaneAvailable = false, Action = VisitAction.Advance });

        return decision with
        {
            ClearPane = true,
            RefreshLists = decision.RefreshLists || request.IsFormResponse,
        };
    }

    // A visit whose column is the list column — native lists where the
    // configuration names one, the note pane for a note's page, and a web
    // page for everything else.
    private RouteDecision OnListSide(VisitRequest request)
    {
        var url = request.Url;
        var properties = Configuration.PropertiesFor(url);
        var sidebarKey = SidebarKeys.For(url, Server);

        // Signed out, every visit is a web page.
        if (!request.SignedIn)
        {
            // Signed out, a visit from anywhere but the list side always replaces the root rather
            // than stacking.
            var signedOutPresentation =
                properties.Presentation == "replace_root" || request.Source != VisitSource.ListSide
                ? WebPresentation.ReplaceRoot
                : Presentation(request, properties);
            return new(RouteKind.WebPage, url) { Presentation = signedOutPresentation };
        }

        // A modal presentation takes precedence over everything below.
        var modal = ModalKindFor(url, properties);

        if (modal != ModalKind.None)
        {
            return new(RouteKind.Modal, url) { Modal = modal };
        }

        // A null result means the configuration names no native list for this URL.
        var list = ListRoute.FromViewController(properties.ViewController, url);

        if (list is not null)
        {
            return new(RouteKind.NativeList, url)
            {
                List = list,
                SidebarKey = sidebarKey,
                IsFormReturn = request.IsFormResponse,
                RefreshOnReturn = true,
            };
        }

        // A note's own page opens in the note pane when one is available and
        // the visit advances from the list side or the app.
        if (IsNotePage(url) && request.PaneAvailable && request.Action == VisitAction.Advance && request.Source is VisitSource.ListSide or VisitSource.App)
        {
            // Only an advance from the list side or the app lands here; replace actions and pane
            // or modal sources are shown as web pages.
            return new(RouteKind.NotePane, url);
        }

        return new(RouteKind.WebPage, url)
        {
            Presentation = Presentation(request, properties),
            SidebarKey = sidebarKey ?? PlaceKey(properties.Tab),
            RefreshOnReturn = properties.RefreshOnReturn,
            ClearPane = true,
        };
    }

    // Where a list-side web page presents, against what is already on
    // screen.
    private WebPresentation Presentation(VisitRequest request, PathProperties properties)
    {
        var url = request.Url;

        // An explicit configured presentation wins over the source and action; unknown values fall
        // through.
        switch (properties.Presentation)
        {
            case "replace_root":
            case "clear_all":
                return WebPresentation.ReplaceRoot;
            case "replace":
                return WebPresentation.Replace;
            case "pop":
                return WebPresentation.Pop;
        }

        // A sidebar or app visit starts a fresh stack.
        if (request.Source is VisitSource.Sidebar or VisitSource.App)
        {
            return WebPresentation.ReplaceRoot;
        }

        if (request.Action == VisitAction.Replace)
        {
            return WebPresentation.Replace;
        }

        // A form response or a query-only change against the page already on
        // the list side replaces it rather than stacking on it.
        var listSideUrl = request.ListSideUrl;

        // The page already on the list side is only compared when it is on the app's own host.
        if (listSideUrl is not null && Server.IsOwn(listSideUrl))
        {
            // A form posted from a page configured as a root resets the stack instead of replacing
            // one page.
            if (request.IsFormResponse &&
                Configuration.PropertiesFor(listSideUrl).Presentation is "replace_root" or "clear_all")
            {
                return WebPresentation.ReplaceRoot;
            }

            // Compared by normalized path only, so `/notes/search?q=a` to `/notes/search?q=b`
            // replaces when the path asks for query-only replacement.
            if ((request.IsFormResponse || properties.QueryStringPresentation == "replace") &&
                UrlQuery.NormalizedPath(listSideUrl) == UrlQuery.NormalizedPath(url))
            {
                return WebPresentation.Replace;
            }
        }

        // Reaching a tab's root path while deeper in the stack resets to that root rather than
        // pushing a second copy.
        if (!request.ListSideAtRoot && properties.Tab is { } tab && IsPlaceRoot(url, tab))
        {
            return WebPresentation.ReplaceRoot;
        }

        return WebPresentation.Push;
    }

    // Whether the served URL is exactly its tab's root path, with no query.
    private bool IsPlaceRoot(Uri url, string tab)
    {
        var expected = tab switch
        {
            "dashboard" => "/dashboard",
            "inbox" => "/notes/inbox",
            "search" => "/notes/search",
            "settings" => "/settings",
            _ => null,
        };

        // A query of just `?` counts as no query, since the leading `?` is trimmed first.
        return expected is not null &&
            UrlQuery.NormalizedPath(url) == expected &&
            string.IsNullOrEmpty(url.Query.TrimStart('?'));
    }

    private static string? PlaceKey(string? tab) =>
        tab is "dashboard" or "inbox" or "search" or "settings"
            ? tab
            : null;

    // A URL's own modal presentation — a folder form, or the configuration's
    // modal declaration for the rest.
    private static ModalKind ModalKindFor(Uri url, PathProperties properties)
    {
        // Folder forms are modals regardless of the configuration's modal flag.
        if (IsFolderForm(url))
        {
            return ModalKind.FolderForm;
        }

        if (!properties.IsModal)
        {
            return ModalKind.None;
        }

        // Note creation and capture are compose modals; other modals are
        // pages.
        var normalized = UrlQuery.NormalizedPath(url);

        // Matched on the path's end, so the team-scoped `/teams/5/notes/new` is also a compose
        // modal.
        return normalized.EndsWith("/notes/new", StringComparison.Ordinal) ||
               normalized.EndsWith("/notes/capture", StringComparison.Ordinal)
            ? ModalKind.Compose
            : ModalKind.Page;
    }
}
