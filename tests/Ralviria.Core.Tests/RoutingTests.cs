/*
 * Checks how the Router turns a VisitRequest into a RouteDecision, and how PathConfiguration
 * parsing feeds those decisions. The request carries the URL, the proposing view, pane
 * availability, sign-in state, visit action, the form-response flag and the list side's current
 * page. Most tests share one Router on the production Server with the built-in rules, reached
 * through Decide. The cases show the precedence: schemes, relative URLs, downloads and sign-in
 * start are settled first, then the source view chooses between the note pane, modals, native
 * lists and web pages. Later tests cover ListRoute URLs, rule overriding in parsed configurations
 * and swapping the configuration on a live router.
 */
using Ralviria.Core;
using Ralviria.Core.Routing;

namespace Ralviria.Core.Tests;

public class RoutingTests
{
    private static readonly Server Server = Server.Production;
    /// <summary>
    /// Shared by every test that leaves the configuration alone; the reload test at the end builds
    /// its own router, so its swap cannot reach other cases.
    /// </summary>
    private static readonly Router Router = new(Server, PathConfiguration.BuiltIn);

    /// <summary>
    /// The pane defaults to available so that note links can reach it; tests needing other request
    /// fields build the VisitRequest themselves.
    /// </summary>
    private static RouteDecision Decide(string url, VisitSource source, bool pane = true) =>
        Router.Decide(new VisitRequest(new Uri(url), source) { PaneAvailable = pane });

    [Fact]
    public void A_note_link_from_the_list_side_opens_the_pane()
    {
        // With a pane available, a note URL proposed by the list side becomes NotePane instead of
        // a web page.
        Assert.Equal(RouteKind.NotePane, Decide("https://ralviria.com/notes/12", VisitSource.ListSide).Kind);
    }

    [Fact]
    public void A_folder_form_opens_a_modal()
    {
        // The modal kind is refined past the plain modal: this path is recognised as the folder
        // form.
        var decision = Decide("https://ralviria.com/containers/new", VisitSource.ListSide);

        Assert.Equal(RouteKind.Modal, decision.Kind);
        Assert.Equal(ModalKind.FolderForm, decision.Modal);
    }

    [Fact]
    public void A_foreign_host_leaves_the_app()
    {
        // The path is a note path, but the host differs from the server, so the decision leaves
        // the app before any note handling.
        Assert.Equal(RouteKind.ExternalBrowser, Decide("https://example.com/notes/12", VisitSource.ListSide).Kind);
    }

    [Fact]
    public void Every_built_in_list_page_names_its_list()
    {
        // One page per built-in list; query strings such as q=x or sort=oldest must not stop a
        // page from being recognised.
        string[] pages =
        [
            "dashboard", "notes/inbox", "notes/search?q=x", "notes/favorited", "containers", "containers/42?sort=oldest",
            "tags", "tags/9",
        ];

        var decisions = pages.Select(page => Decide("https://ralviria.com/" + page, VisitSource.Sidebar)).ToList();

        // Comparing sorted sequences checks both sides: every known name appears, and no page maps
        // to a missing list, whose null name would fail the match.
        Assert.Equal(ListRoute.KnownNames.Order(), decisions.Select(decision => decision.List?.ViewControllerName).Order());
        // Index 5 is containers/42?sort=oldest: it equals ListRoute.Folder(42) despite the sort
        // query, and its sidebar key is folder: followed by the id.
        Assert.Equal((RouteKind.NativeList, new ListRoute.Folder(42), "folder:42"), (decisions[5].Kind, decisions[5].List, decisions[5].SidebarKey));
    }

    [Fact]
    public void Schemes_downloads_and_sign_in_start_are_settled_before_the_source()
    {
        // A custom-scheme URL is ignored even when the note pane proposes it.
        Assert.Equal(RouteKind.Ignore, Decide("ralviria://oauth?token=1", VisitSource.NotePane).Kind);
        // A relative URI is ignored rather than resolved against the server, even for a note path
        // from the app.
        Assert.Equal(RouteKind.Ignore, Router.Decide(new VisitRequest(new Uri("/notes/1", UriKind.Relative), VisitSource.App)).Kind);
        // Downloads are recognised both by an export download path and by a blob storage path,
        // from any source.
        Assert.Equal(RouteKind.Download, Decide("https://ralviria.com/exports/7/download", VisitSource.Modal).Kind);
        Assert.Equal(RouteKind.Download, Decide("https://ralviria.com/rails/active_storage/blobs/x/file.pdf", VisitSource.NotePane).Kind);
        // Sign-in start gets its own kind even from a modal, so it is not loaded inside that
        // modal.
        Assert.Equal(RouteKind.OAuthStart, Decide("https://ralviria.com/native_oauth/start?provider=google", VisitSource.Modal).Kind);
    }

    [Fact]
    public void From_the_note_pane_the_note_stays_a_compose_link_opens_a_modal_and_anything_else_clears_the_pane()
    {
        // A team-scoped edit page of a note still counts as the pane's page.
        var edit = Decide("https://ralviria.com/teams/3/notes/12/edit", VisitSource.NotePane);
        var compose = Decide("https://ralviria.com/notes/new", VisitSource.NotePane);
        var away = Decide("https://ralviria.com/settings", VisitSource.NotePane);

        Assert.Equal(RouteKind.StayInPane, edit.Kind);
        Assert.Equal((RouteKind.Modal, ModalKind.Compose), (compose.Kind, compose.Modal));
        // Leaving the pane for settings yields a web page that clears the pane, asks for a refresh
        // on return and selects the settings sidebar row.
        Assert.Equal(RouteKind.WebPage, away.Kind);
        Assert.True(away.ClearPane);
        Assert.True(away.RefreshOnReturn);
        Assert.Equal("settings", away.SidebarKey);
    }

    [Fact]
    public void From_a_modal_a_modal_page_stays_a_pop_dismisses_and_a_completed_form_refreshes_the_lists()
    {
        // A path the rules mark as modal stays in the modal that proposed it.
        var stay = Decide("https://ralviria.com/ai/instructions/edit", VisitSource.Modal);
        // This path dismisses the modal instead of loading a page.
        var pop = Decide("https://ralviria.com/resume_historical_location", VisitSource.Modal);
        // A form response landing on a folder is routed as that native list, and the flags below
        // tell the shell to close the modal and reload lists.
        var done = Router.Decide(new VisitRequest(new Uri("https://ralviria.com/containers/5"), VisitSource.Modal)
        {
            IsFormResponse = true,
        });

        Assert.Equal(RouteKind.StayInModal, stay.Kind);
        Assert.Equal(RouteKind.DismissModal, pop.Kind);
        Assert.Equal(RouteKind.NativeList, done.Kind);
        Assert.True(done.DismissModal);
        Assert.True(done.RefreshLists);
        Assert.True(done.IsFormReturn);
    }

    [Fact]
    public void The_sidebar_and_the_app_start_a_fresh_stack_and_only_the_list_side_or_app_open_the_pane()
    {
        // Sidebar visits reset the stack, and a sidebar note link is a plain web page, not the
        // pane.
        var sidebar = Decide("https://ralviria.com/notes/trash", VisitSource.Sidebar);
        var fromApp = Decide("https://ralviria.com/notes/12", VisitSource.App);
        var noteFromSidebar = Decide("https://ralviria.com/notes/12", VisitSource.Sidebar);
        // The start visit pushes instead of replacing the root.
        var start = Decide("https://ralviria.com/notes/12", VisitSource.Start);

        Assert.Equal((RouteKind.WebPage, WebPresentation.ReplaceRoot), (sidebar.Kind, sidebar.Presentation));
        Assert.Equal(RouteKind.NotePane, fromApp.Kind);
        Assert.Equal((RouteKind.WebPage, WebPresentation.ReplaceRoot), (noteFromSidebar.Kind, noteFromSidebar.Presentation));
        Assert.Equal((RouteKind.WebPage, WebPresentation.Push), (start.Kind, start.Presentation));
    }

    [Fact]
    public void A_note_is_a_web_page_without_a_pane_or_on_a_replace()
    {
        // Without a pane, the same list-side note link falls back to a pushed web page.
        var narrow = Decide("https://ralviria.com/notes/12", VisitSource.ListSide, pane: false);
        // A Replace action overrides the pane even when one is available, and the presentation
        // follows the action.
        var replace = Router.Decide(new VisitRequest(new Uri("https://ralviria.com/notes/12"), VisitSource.ListSide)
        {
            PaneAvailable = true,
            Action = VisitAction.Replace,
        });

        Assert.Equal((RouteKind.WebPage, WebPresentation.Push), (narrow.Kind, narrow.Presentation));
        Assert.Equal((RouteKind.WebPage, WebPresentation.Replace), (replace.Kind, replace.Presentation));
    }

    [Fact]
    public void List_side_presentation_follows_the_page_already_shown()
    {
        // The list side is showing settings/profile; ListSideAtRoot says whether that page is the
        // bottom of its stack.
        var settings = new Uri("https://ralviria.com/settings/profile");
        RouteDecision Visit(string url, bool form = false, bool atRoot = true) =>
            Router.Decide(new VisitRequest(new Uri(url), VisitSource.ListSide)
            {
                IsFormResponse = form,
                ListSideUrl = settings,
                ListSideAtRoot = atRoot,
            });

        // Same path with a different query: a form response replaces the page, while a plain link
        // to it is pushed.
        Assert.Equal(WebPresentation.Replace, Visit("https://ralviria.com/settings/profile?saved=1", form: true).Presentation);
        Assert.Equal(WebPresentation.Push, Visit("https://ralviria.com/settings/profile?saved=1").Presentation);
        // Off the root, a plain /settings visit resets the stack, while /settings?tab=x is pushed;
        // only the query differs between them.
        Assert.Equal(WebPresentation.ReplaceRoot, Visit("https://ralviria.com/settings", atRoot: false).Presentation);
        Assert.Equal(WebPresentation.Push, Visit("https://ralviria.com/settings?tab=x", atRoot: false).Presentation);
    }

    [Fact]
    public void Signed_out_every_visit_is_a_web_page_that_replaces_the_root_unless_it_comes_from_the_list_side()
    {
        // The pane is marked available, so its absence cannot explain the results below.
        RouteDecision Visit(string url, VisitSource source) =>
            Router.Decide(new VisitRequest(new Uri(url), source) { SignedIn = false, PaneAvailable = true });

        var list = Visit("https://ralviria.com/notes/inbox", VisitSource.Start);
        var note = Visit("https://ralviria.com/notes/12", VisitSource.ListSide);

        // Signed out, a list URL from start is a web page replacing the root, not a native list,
        // and a list-side note is pushed, not put in the pane.
        Assert.Equal((RouteKind.WebPage, WebPresentation.ReplaceRoot), (list.Kind, list.Presentation));
        Assert.Equal((RouteKind.WebPage, WebPresentation.Push), (note.Kind, note.Presentation));
    }

    [Fact]
    public void The_full_page_escape_is_a_web_page_not_the_list()
    {
        // The native=0 query forces the web page over the native dashboard; the sidebar key stays
        // dashboard, and WithoutFullPage removes the query again.
        var decision = Decide("https://ralviria.com/dashboard?native=0", VisitSource.App);

        Assert.Equal(RouteKind.WebPage, decision.Kind);
        Assert.Equal("dashboard", decision.SidebarKey);
        Assert.Equal(new Uri("https://ralviria.com/dashboard"), ListRoute.WithoutFullPage(decision.Url));
    }

    [Fact]
    public void A_list_route_asks_for_its_pages_and_reads_back_from_its_web_page()
    {
        var search = new ListRoute.Search(new SearchQuery("tea", "titles"));

        // Folder lists are requested under /native/folders/{id} with sort, page and pages
        // parameters.
        Assert.Equal("https://ralviria.com/native/folders/42?sort=title&page=3&pages=2",
            new ListRoute.Folder(42).RequestUrl(Server, "title", 3, 2).AbsoluteUri);
        // With no arguments, the search request defaults to sort=recent and page=1.
        Assert.Equal("https://ralviria.com/native/search?q=tea&scope=titles&sort=recent&page=1",
            search.RequestUrl(Server).AbsoluteUri);
        // The dashboard request takes no sort or page, so the arguments passed are dropped.
        Assert.Equal("https://ralviria.com/native/dashboard", new ListRoute.Dashboard().RequestUrl(Server, "title", 2).AbsoluteUri);
        // A team-scoped container URL gives the same folder key as an unscoped one.
        Assert.Equal("folder:9", SidebarKeys.For(new Uri("https://ralviria.com/teams/3/containers/9"), Server));
        // WebUrl followed by FromUrl gives back an equal Search route.
        Assert.Equal(search, ListRoute.FromUrl(search.WebUrl(Server)));
    }

    [Fact]
    public void Parse_lets_later_rules_override_and_reads_settings()
    {
        // Matching rules apply in order, so the second rule overrides context while the tab from
        // the first one survives.
        var configuration = PathConfiguration.Parse("""
            {"settings": {"x": 1}, "rules": [
              {"patterns": [".*"], "properties": {"context": "default", "tab": "inbox"}},
              {"patterns": ["^/notes/new"], "properties": {"context": "modal"}}
            ]}
            """);

        // Patterns are matched against the path, so the ?x=1 query does not stop ^/notes/new from
        // matching.
        var properties = configuration.PropertiesFor(new Uri("https://ralviria.com/notes/new?x=1"));

        Assert.True(properties.IsModal);
        Assert.Equal("inbox", properties.Tab);
        Assert.False(configuration.PropertiesFor(new Uri("https://ralviria.com/notes/1")).IsModal);
        Assert.Equal(1, configuration.Settings["x"].GetInt32());
    }

    [Fact]
    public void Parse_skips_a_bad_pattern_and_drops_a_rule_left_without_one()
    {
        // The invalid pattern "(" is skipped while ^/tags is kept. The second rule has only "["
        // and the number 3, so it has no usable pattern and is dropped. The bare string is not a
        // rule and is ignored.
        var configuration = PathConfiguration.Parse("""
            {"rules": [
              {"patterns": ["(", "^/tags"], "properties": {"view_controller": "native_tags"}},
              {"patterns": ["[", 3], "properties": {"context": "modal"}},
              "not a rule"
            ]}
            """);

        Assert.Equal(1, configuration.RuleCount);
        Assert.Equal("native_tags", configuration.PropertiesFor(new Uri("https://ralviria.com/tags")).ViewController);
    }

    [Fact]
    public void Parse_fails_on_text_that_is_not_a_path_configuration()
    {
        // Text that is not JSON, and rules that are not an array, both raise FormatException
        // instead of yielding an empty configuration.
        Assert.Throws<FormatException>(() => PathConfiguration.Parse("<html>"));
        Assert.Throws<FormatException>(() => PathConfiguration.Parse("""{"rules": {}}"""));
    }

    [Fact]
    public void A_reloaded_configuration_takes_effect_on_the_next_decision()
    {
        var router = new Router(Server, PathConfiguration.BuiltIn);
        // Assigning Configuration is all it takes; the next Decide reads the new rules, which mark
        // /graph as a modal page.
        router.Configuration = PathConfiguration.Parse("""{"rules": [{"patterns": ["^/graph"], "properties": {"context": "modal"}}]}""");

        Assert.Equal(ModalKind.Page, router.Decide(new VisitRequest(new Uri("https://ralviria.com/graph"), VisitSource.ListSide)).Modal);
    }
}
