namespace Ralviria.Core.Routing;

/// <summary>
/// A note-list destination. One enum for the two sides it lives on: the path it downloads
/// from, and the single-context controller that displays it.
/// </summary>
public abstract record ListRoute
{
    /// <summary>
    /// <b>Frozen on-disk and navigation vocabulary</b> — macOS cells store it; do not rename.
    /// The platform renderer selects this path and list-state keys off it, and Ralviria.Shared
    /// clients resolve it back through <see cref="FromViewController(string, Uri)"/> for world-panel and
    /// focus navigation. Changing it would orphan persisted state.
    /// </summary>
    public const string DashboardName = "native_dashboard";

    /// <summary>
    /// <b>Frozen on-disk and navigation vocabulary</b> — macOS cells store it; do not rename.
    /// The platform renderer selects this path and list-state keys off it, and Ralviria.Shared
    /// clients resolve it back through <see cref="FromViewController(string, Uri)"/> for world-panel and
    /// focus navigation. Changing it would orphan persisted state.
    /// </summary>
    public const string SearchName = "native_search";

    /// <summary>
    /// <b>Frozen on-disk and navigation vocabulary</b> — macOS cells store it; do not rename.
    /// The platform renderer selects this path and list-state keys off it, and Ralviria.Shared
    /// clients resolve it back through <see cref="FromViewController(string, Uri)"/> for world-panel and
    /// focus navigation. Changing it would orphan persisted state.
    /// </summary>
    public const string InboxName = "native_inbox";

    /// <summary>
    /// <b>Frozen on-disk and navigation vocabulary</b> — macOS cells store it; do not rename.
    /// The platform renderer selects this path and list-state keys off it, and Ralviria.Shared
    /// clients resolve it back through <see cref="FromViewController(string, Uri)"/> for world-panel and
    /// focus navigation. Changing it would orphan persisted state.
    /// </summary>
    public const string FoldersName = "native_folders";

    /// <summary>
    /// <b>Frozen on-disk and navigation vocabulary</b> — macOS cells store it; do not rename.
    /// The platform renderer selects this path and list-state keys off it, and Ralviria.Shared
    /// clients resolve it back through <see cref="FromViewController(string, Uri)"/> for world-panel and
    /// focus navigation. Changing it would orphan persisted state.
    /// </summary>
    public const string FolderName = "native_folder";

    /// <summary>
    /// <b>Frozen on-disk and navigation vocabulary</b> — macOS cells store it; do not rename.
    /// The platform renderer selects this path and list-state keys off it, and Ralviria.Shared
    /// clients resolve it back through <see cref="FromViewController(string, Uri)"/> for world-panel and
    /// focus navigation. Changing it would orphan persisted state.
    /// </summary>
    public const string FavoritesName = "native_favorites";

    /// <summary>
    /// <b>Frozen on-disk and navigation vocabulary</b> — macOS cells store it; do not rename.
    /// The platform renderer selects this path and list-state keys off it, and Ralviria.Shared
    /// clients resolve it back through <see cref="FromViewController(string, Uri)"/> for world-panel and
    /// focus navigation. Changing it would orphan persisted state.
    /// </summary>
    public const string TagName = "native_tag";

    /// <summary>
    /// <b>Frozen on-disk and navigation vocabulary</b> — macOS cells store it; do not rename.
    /// The platform renderer selects this path and list-state keys off it, and Ralviria.Shared
    /// clients resolve it back through <see cref="FromViewController(string, Uri)"/> for world-panel and
    /// focus navigation. Changing it would orphan persisted state.
    /// </summary>
    public const string TagsName = "native_tags";

    /// <summary>Private so the case set stays closed.</summary>
    private ListRoute() { }

    /// <summary>
    /// All known list path names (each renders under a synthetic data-element id in the
    /// runner). Lets host clients keep world-panel navigation without relying on DOM ids.
    /// </summary>
    public static IReadOnlyList<string> KnownNames { get; } =
    [
        DashboardName, SearchName, InboxName, FoldersName, FolderName,
        FavoritesName, TagName, TagsName,
    ];

    /// <summary>
    /// The path the controller downloads this list from. <i>Not</i> <see cref="WebUrl"/>: that
    /// one is also the place you can come back to in a browser tab, and pointing downloads at it
    /// made every list user-visible.
    /// </summary>
    public Uri RequestUrl(Server server, string sort = "recent", int page = 1, int pages = 1)
    {
        // Each case here must have a matching case in ViewControllerName, WebUrl and FromPath. A
        // new record type with no arm throws here, and then RequestUrl, SortKey and
        // ViewControllerName all throw for it.
        var name = this switch
        {
            Dashboard => "native/dashboard",
            Tags => "native/tags",
            Inbox => "native/inbox",
            Folders => "native/folders",
            Folder f => $"native/folders/{f.Id}",
            Favorites => "native/favorites",
            Tag t => $"native/tags/{t.Id}",
            Search => "native/search",
            _ => throw new InvalidOperationException()
        };

        // One-place lists ignore every parameter; sorting them needed new plumbing for no gain.
        if (!IsPaged) return server.Resolve(name);

        // Pairs are kept as an ordered list, not a dictionary, so the parameter order in the URL
        // stays fixed for a given route. SortKey and any cache keyed on the full URL see one
        // stable string.
        var pairs = new List<KeyValuePair<string, string>>();
        if (this is Search search)
        {
            // For Search the query text and scope come first, then sort and page. The query string
            // therefore starts with q and scope in that order, unless UrlQuery.Build reorders its
            // pairs.
            pairs.Add(new("q", search.Query.TrimmedText));
            pairs.Add(new("scope", search.Query.Scope));
        }
        // User-selected sort order (Swift's NotesSort.listToken is the ground truth).
        pairs.Add(new("sort", sort));
        // Page numbers are formatted with the invariant culture so the query never picks up locale
        // digits or separators. The same applies to pages below.
        pairs.Add(new("page", page.ToString(System.Globalization.CultureInfo.InvariantCulture)));
        // "pages" is sent only when more than one page is wanted, so an ordinary single-page
        // request keeps the shorter query. Zero or a negative count is also left out.
        if (pages > 1) pairs.Add(new("pages", pages.ToString(System.Globalization.CultureInfo.InvariantCulture)));

        // Example: a Folder with Id 42 on page 3 of 3, sorted "recent", resolves
        // "native/folders/42?sort=recent&page=3&pages=3". For page 1 of 1 it resolves
        // "native/folders/42?sort=recent&page=1", with no pages pair.
        return server.Resolve(name + "?" + UrlQuery.Build(pairs));
    }

    /// <summary>Whether this list pages at all. Dashboard and Tags have their whole set in the first response.</summary>
    public bool IsPaged => this is not (Dashboard or Tags);

    /// <summary>
    /// True for lists that are one place and nothing else (<c>Inbox</c>, <c>Folders</c>,
    /// <c>Folder</c>) — the controller greys its create-folder button the way the dashboard
    /// greys its inbox tile, rather than naming a place you may not be in.
    /// </summary>
    public bool IsOnePlace => this is Inbox or Folders or Folder;

    /// <summary>
    /// True when arriving at the list means "that note": Inbox/Folder/Favorites/Tag sort
    /// ascending and land on the <i>oldest</i> note, so a tile mirrors <c>WebListSort</c>
    /// leg 2 by selecting the global first note — newest in every case. Dashboard, Folders,
    /// Tags and Search list something else, so first-row selection stays off for them.
    /// </summary>
    public bool OpensNewestNote => this is Inbox or Folder or Favorites or Tag;

    /// <summary>
    /// Tags opens with no note pane — picking one is what summons it. Every other list has
    /// one: Notes/Favorites/Tagged open on their oldest note, and downloading a pane only
    /// when someone asks for the column would cost a hop on every switch between lists.
    /// </summary>
    public bool HasNotePane => this is not Tags;

    /// <summary>
    /// Per-list flavour for the sort control, matching Swift's
    /// <c>WebListSort.storageKey(for:)</c>.
    /// </summary>
    public string SortKey =>
        $"listSort:{RequestUrl(Server.Production).AbsolutePath}";

    /// <summary>
    /// The word for the thing a list holds:
    /// <c>native_notes</c> holds notes, <c>native_tags</c> holds tags. It only appears in the
    /// empty-state message — the selection announcement says <b>Notes</b> regardless, matching
    /// macOS, which names the tab. Push one home so a new list cannot be missed.
    /// </summary>
    public string Noun => this switch
    {
        Dashboard => "The Dashboard",
        Inbox => "The Inbox",
        Folders => "Your folders",
        Folder => "This folder",
        Favorites => "Favorites",
        Tag => "This tag",
        Tags => "Your tags",
        Search => "Search",
        _ => "This list",  // unreachable while ListRoute stays a closed set
    };

    /// <summary>
    /// What an empty list says in its one place of honour.
    /// Mirrors <c>NotesView.emptyList</c> — except the Inbox: macOS's IS the Swift default,
    /// which carries <b>two</b> sentences, and the runner+Swift contract tests hold its own
    /// strings, so it stays untouched (shared-strings). Naming Inbox here would have changed
    /// all three numbers for the sake of a one-word nicety. `macos` imports what Swift says.
    /// </summary>
    public string EmptyMessage => this switch
    {
        Inbox => "Inbox is empty.\nNotes you or your AI capture without a folder land here.",
        Folders => "No folders yet.",
        Folder => "Nothing in this folder yet.",
        Favorites => "No favorites yet.\nStar a note to keep it here.",
        Tag => "No notes carry this tag.",
        Tags => "No tags yet.",
        Search => "No notes match.",
        _ => "",
    };

    /// <summary>
    /// The bare list name for `/report` — what prose calls a list, so the picture lines up with
    /// the one visible sentence in the tray. Not <see cref="ViewControllerName"/>: that carries
    /// a `native_` prefix which is internal identity and stays internal.
    /// </summary>
    public string ReportName => ViewControllerName.Replace("native_", "", StringComparison.Ordinal);

    /// <remarks>This differs from <see cref="ToString()"/> only in the name, because the
    /// controller name is the one thing about this value that is true on the server. And it is
    /// how the runner knows the mode it asked after arrived — a location-only check allowed the
    /// downward completion handlers to paint the mode being left.</remarks>
    public string ViewControllerName => this switch
    {
        Dashboard => DashboardName,
        Inbox => InboxName,
        Folders => FoldersName,
        Folder => FolderName,
        Favorites => FavoritesName,
        Tag => TagName,
        Tags => TagsName,
        Search => SearchName,
        _ => throw new InvalidOperationException(),
    };

    /// <summary>
    /// This is the browser-facing address and uses a different path vocabulary from RequestUrl:
    /// "containers" rather than "native/folders", and "notes/favorited" rather than
    /// "native/favorites". FromPath parses only this form, so a RequestUrl address never
    /// round-trips through FromUrl.
    /// </summary>
    public Uri WebUrl(Server server) => this switch
    {
        Dashboard => server.Resolve("dashboard"),
        Inbox => server.Resolve("notes/inbox"),
        Folders => server.Resolve("containers"),
        Folder f => server.Resolve($"containers/{f.Id}"),
        Favorites => server.Resolve("notes/favorited"),
        Tag t => server.Resolve($"tags/{t.Id}"),
        Tags => server.Resolve("tags"),
        Search search => search.Query.WebUrl(server),
        _ => throw new InvalidOperationException(),
    };

    /// <summary>
    /// Is this URL a list the runner's panes know? The website's `?native=0` escape is NOT:
    /// it renders the real page, so callers leave it be — claiming it made the header
    /// back-chevron disappear on the escape with no way back.
    /// </summary>
    public static ListRoute? FromUrl(Uri url) => IsFullPage(url) ? null : FromPath(url);

    /// <summary>
    /// Is <paramref name="url"/> one of the website's own escapes — the header's full-page
    /// button, which hands the browser back the real page running lists for you?
    /// </summary>
    public static bool IsFullPage(Uri url) =>
        url.IsAbsoluteUri && UrlQuery.Has(url, "native", "0");

    /// <summary>
    /// Everything the client takes out before working in routes — the escape, and the session
    /// key now the proxy can invent one.
    /// </summary>
    public static Uri WithoutFullPage(Uri url) => UrlQuery.Without(url, "native");

    /// <summary>
    /// Which list is on screen right now, asked of the controller in a hand's reach rather
    /// than of the state that is about to change.
    /// </summary>
    /// <remarks>
    /// <b>Guards navigation, not paint</b> — a hinted download's other views are blanked first
    /// (<c>RouteRunner.BlankOtherLists</c>), so a list that turns out not to match has nothing
    /// to paint. This answers <i>which</i> list, and guards the views hints cannot reach:
    /// the header says "Notes on Encode", so every intercepted forward action opening a
    /// <c>native_note</c> over a list is vetted through here.
    /// </remarks>
    public static ListRoute? FromViewController(string viewController, Uri url)
    {
        // Full page wins over the path, wherever it is in the URL — `route.tag(n)?native=0`
        // renders the website's page, so it must not be reported as the tag list.
        if (viewController is null || IsFullPage(url)) return null;

        // FromPath ignores any ?native=0, which was ruled out above, and then the parsed route
        // must also carry the same controller name the caller passed. A URL that parses as a tag
        // list while the caller names native_folder gives null, not the tag route.
        var route = FromPath(url);
        return route is not null && route.ViewControllerName == viewController ? route : null;
    }

    /// <summary>
    /// The URL's path in list-route terms, ignoring any `?native=0`. Callers that must
    /// distinguish "is a list" from "is *this* list" use both.
    /// </summary>
    private static ListRoute? FromPath(Uri url)
    {
        // A relative URL has no path this parser can read, so it never maps to a list. IsFullPage
        // checks the same thing, which means a relative URL is neither a list nor a full-page
        // escape.
        if (!url.IsAbsoluteUri) return null;

        // RemoveEmptyEntries makes "/dashboard/" and "//dashboard" both match ["dashboard"], so
        // trailing or doubled slashes never change the result.
        var components = UrlQuery.NormalizedPath(url)
            .Split('/', StringSplitOptions.RemoveEmptyEntries);

        // Only these exact segment shapes are lists. Extra segments such as "tags/5/edit" fall
        // through to null, and so do unparsed ids like "containers/abc". A folder or tag id must
        // parse as a long, so an id past long's range gives null rather than throwing.
        return components switch
        {
            ["dashboard"] => new Dashboard(),
            ["notes", "inbox"] => new Inbox(),
            ["notes", "favorited"] => new Favorites(),
            ["notes", "search"] => new Search(SearchQuery.FromUrl(url)),
            ["containers"] => new Folders(),
            ["containers", var c] when long.TryParse(c, out var f) => new Folder(f),
            ["tags"] => new Tags(),
            ["tags", var t] when long.TryParse(t, out var tag) => new Tag(tag),
            _ => null
        };
    }

    /// <summary>
    /// Dashboard, Inbox, Folders, Favorites and Tags carry no data. As records, any two instances
    /// of the same case compare equal, so a route rebuilt by FromPath equals the one it came from.
    /// </summary>
    public sealed record Dashboard : ListRoute;
    public sealed record Inbox : ListRoute;
    public sealed record Folders : ListRoute;
    /// <summary>
    /// Folder and Tag compare by Id as well as by type. A Folder and a Tag with the same Id are
    /// never equal.
    /// </summary>
    public sealed record Folder(long Id) : ListRoute;
    public sealed record Favorites : ListRoute;
    public sealed record Tag(long Id) : ListRoute;
    public sealed record Tags : ListRoute;
    /// <summary>
    /// Search equality depends on SearchQuery's own equality, so two searches are equal only as far
    /// as that type says.
    /// </summary>
    public sealed record Search(SearchQuery Query) : ListRoute;
}
