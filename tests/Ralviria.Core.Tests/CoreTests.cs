/*
 * Covers the shared core: choosing the server from a base url, resolving and recognising its own
 * urls, reading and rewriting query strings, normalising paths, round-tripping a search through
 * its link and counting it once, scrubbing reports of identifying url and path parts, and reading
 * a list answer's snake-case JSON. Most tests use the production server; the base-url tests build
 * their own.
 */
using System.Text.Json;
using Ralviria.Core.Diagnostics;
using Ralviria.Core.Json;
using Ralviria.Core.Routing;

namespace Ralviria.Core.Tests;

public class CoreTests
{
    private static readonly Server Server = Server.Production;

    [Fact]
    public void A_valid_base_url_overrides_the_server_of_an_unpackaged_app_and_anything_else_gives_production()
    {
        // An absolute http base url is taken only for an unpackaged app; the launch and
        // path-configuration urls hang off it.
        var local = Server.Resolve("http://localhost:5000", isPackaged: false);

        Assert.Equal("http://localhost:5000/", local.BaseUri.AbsoluteUri);
        Assert.Equal("http://localhost:5000/session/new", local.LaunchUri.AbsoluteUri);
        Assert.Equal("http://localhost:5000/native/path_configuration.json", local.PathConfigurationUri.AbsoluteUri);
        // A packaged app, no value, or a value without a scheme prefix all give the very same
        // production instance.
        Assert.Same(Server.Production, Server.Resolve("http://localhost:5000", isPackaged: true));
        Assert.Same(Server.Production, Server.Resolve(null, isPackaged: false));
        Assert.Same(Server.Production, Server.Resolve("localhost:5000", isPackaged: false));
    }

    [Fact]
    public void The_server_resolves_under_its_base_and_knows_its_own_urls()
    {
        // The base has a path but no trailing slash, yet a resolved path with a leading slash
        // still lands under /app rather than the host root.
        var sub = new Server(new Uri("http://localhost:5000/app"));

        Assert.Equal("http://localhost:5000/app/native/folders/42?sort=recent&page=1", sub.Resolve("/native/folders/42?sort=recent&page=1").AbsoluteUri);
        // The fragment survives resolution.
        Assert.Equal("https://ralviria.com/ai/instructions/edit#llm-instructions", Server.Resolve("ai/instructions/edit#llm-instructions").AbsoluteUri);
        // Own means an absolute http(s) url on exactly the server's host, regardless of case;
        // another scheme, a relative uri or a host that merely begins with it is not own.
        Assert.True(Server.IsOwn(new Uri("HTTP://RALVIRIA.COM/notes")));
        Assert.False(Server.IsOwn(new Uri("/notes/1", UriKind.Relative)));
        Assert.False(Server.IsOwn(new Uri("ralviria://ralviria.com/x")));
        Assert.False(Server.IsOwn(new Uri("https://ralviria.com.evil.example/")));
        // OwnUrl parses text and returns it only when it is an absolute url on the server.
        Assert.Equal(new Uri("https://ralviria.com/notes/1"), Server.OwnUrl("https://ralviria.com/notes/1"));
        Assert.Null(Server.OwnUrl("notes/1"));
        Assert.Null(Server.OwnUrl("https://example.com/notes/1"));
    }

    [Fact]
    public void A_query_is_read_unescaped_and_rewritten_in_order()
    {
        // q appears twice and holds a plus and an escaped ampersand.
        var url = new Uri("https://ralviria.com/notes/search?q=green+tea%26milk&scope=&q=second&native=0#results");

        // Get returns the first value, unescaped with + as a space; an empty value gives "" and a
        // missing key null.
        Assert.Equal("green tea&milk", UrlQuery.Get(url, "q"));
        Assert.Equal("", UrlQuery.Get(url, "scope"));
        Assert.Null(UrlQuery.Get(url, "sort"));
        Assert.True(UrlQuery.Has(url, "native", "0"));
        Assert.False(UrlQuery.Has(url, "native", "1"));
        // Without drops every occurrence of the key, keeps the rest in order with the fragment,
        // and leaves no ? when nothing remains.
        Assert.Equal("https://ralviria.com/notes/search?scope=&native=0#results", UrlQuery.Without(url, "q").AbsoluteUri);
        Assert.Equal("https://ralviria.com/notes/5", UrlQuery.Without(new Uri("https://ralviria.com/notes/5?auto_open=1"), "auto_open").AbsoluteUri);
        // With appends a further value even when the key exists, escaping the space as %20.
        Assert.Equal("http://localhost:5000/a?x=1&x=a%20b", UrlQuery.With(new Uri("http://localhost:5000/a?x=1"), "x", "a b").AbsoluteUri);
        // Build escapes values and keeps the pairs' order.
        Assert.Equal("q=a%26b&sort=title", UrlQuery.Build([new("q", "a&b"), new("sort", "title")]));
    }

    [Fact]
    public void Paths_are_compared_without_a_trailing_slash()
    {
        // Trailing slash and query are cut, the root stays /, and relative uris work too.
        Assert.Equal("/notes/inbox", UrlQuery.NormalizedPath(new Uri("https://ralviria.com/notes/inbox/?x=1")));
        Assert.Equal("/", UrlQuery.NormalizedPath(new Uri("https://ralviria.com")));
        Assert.Equal("/notes", UrlQuery.NormalizedPath(new Uri("/notes/?a=1", UriKind.Relative)));
        // PathAndQuery drops the fragment.
        Assert.Equal("/tags?x=1", UrlQuery.PathAndQuery(new Uri("https://ralviria.com/tags?x=1#top")));
        // A relative uri yields no pairs, even with a query.
        Assert.Empty(UrlQuery.Parse(new Uri("/tags?x=1", UriKind.Relative)));
    }

    [Fact]
    public void A_search_reads_its_link_and_writes_only_what_differs_from_the_defaults()
    {
        var query = SearchQuery.FromUrl(new Uri("https://ralviria.com/notes/search?q=+tea+&scope=&sort=title"));

        // The text stays untrimmed, an empty scope becomes all, and the sort is kept.
        Assert.Equal(new SearchQuery(" tea ", "all", "title"), query);
        // The web url trims the text and leaves out the default scope.
        Assert.Equal("https://ralviria.com/notes/search?q=tea&sort=title", query.WebUrl(Server).AbsoluteUri);
        // Whitespace-only text gives no q, and with defaults no query at all.
        Assert.Equal("https://ralviria.com/notes/search", new SearchQuery("  ").WebUrl(Server).AbsoluteUri);
        // A non-default scope appears on its own.
        Assert.Equal("https://ralviria.com/notes/search?scope=titles", new SearchQuery(Scope: "titles").WebUrl(Server).AbsoluteUri);
    }

    [Fact]
    public void A_search_is_counted_once_until_its_text_or_scope_changes()
    {
        var counter = new SearchCounter();

        // Trace: tea counts; tea padded with spaces under another sort does not; an empty query
        // never counts and does not reset the memory, so tea again does not; a new scope counts,
        // and so does new text under that scope.
        Assert.True(counter.ShouldCount(new SearchQuery("tea")));
        Assert.False(counter.ShouldCount(new SearchQuery(" tea ", Sort: "oldest")));
        Assert.False(counter.ShouldCount(new SearchQuery("")));
        Assert.False(counter.ShouldCount(new SearchQuery("tea")));
        Assert.True(counter.ShouldCount(new SearchQuery("tea", "titles")));
        Assert.True(counter.ShouldCount(new SearchQuery("teas", "titles")));
    }

    [Fact]
    public void A_report_keeps_route_shapes_of_own_urls_and_only_the_origin_of_others()
    {
        var text = ReportScrubber.Text(
            "GET https://ralviria.com/notes/2922/share/ab12cd?token=s3cret failed; see https://example.com/private/path?x=1. " +
            "Blob http://localhost:5000/rails/active_storage/blobs/redirect/eyJfcmFpbHMi/file.pdf and /rails/active_storage/disk/x");

        // On the own host, the id and token segments become placeholders and the query goes; a
        // foreign url keeps only its origin with [path]; active-storage urls, absolute or
        // relative, are replaced whole.
        Assert.Equal(
            "GET https://ralviria.com/notes/:id/share/:token failed; see https://example.com/[path]. " +
            "Blob [active-storage-url] and [active-storage-url]",
            text);
        // This url is kept as given, port and path included; a foreign origin loses its trailing
        // slash, and a url with no host gets [url].
        Assert.Equal("https://app.ralviria.com:8443/settings", ReportScrubber.Url("https://app.ralviria.com:8443/settings"));
        Assert.Equal("https://example.com", ReportScrubber.Url("https://example.com/"));
        Assert.Equal("weird://[url]", ReportScrubber.Url("weird://"));
    }

    [Fact]
    public void A_report_drops_file_names_the_profile_folder_and_the_user_name()
    {
        var text = ReportScrubber.Text(
            "Could not read C:\\Users\\alice\\Documents\\Notes\\secret.txt\nat Ralviria.Load() for alice in D:/Data/.config",
            userName: "alice");

        // The profile folder becomes %USERPROFILE%, the file name [file] and the standalone user
        // name [user]; a path outside the profile keeps its folders.
        Assert.Equal("Could not read %USERPROFILE%\\Documents\\Notes\\[file]\nat Ralviria.Load() for [user] in D:/Data/.config", text);
        Assert.Equal("%USERPROFILE%\\.nuget\\Ralviria.Core.dll", ReportScrubber.ModulePath("C:\\Users\\alice\\.nuget\\Ralviria.Core.dll", "alice"));
        // With no user name, only the file name goes, and a bare folder path stays.
        Assert.Equal("Saving C:\\Temp\\[file] D:\\Backup", ReportScrubber.Text("Saving C:\\Temp\\draft.txt D:\\Backup"));
        // A two-letter user name is left in place here, even as a whole word.
        Assert.Equal("Ed wrote", ReportScrubber.Text("Ed wrote", "Ed"));
        // Null text gives null.
        Assert.Null(ReportScrubber.Text(null));
    }

    [Fact]
    public void A_list_answer_is_read_from_snake_case_json_with_numbers_as_strings()
    {
        const string json = """
            {"title": "Inbox", "new_note_url": "https://ralviria.com/notes/new", "sort": "recent", "page": "2", "has_more": true,
             "total": null, "csrf_token": "t", "unknown": [1],
             "banner": {"text": "Export ready", "state": "ready", "url": "https://ralviria.com/exports",
                        "download_url": "https://ralviria.com/exports/4/download"},
             "notes": [{"id": "12", "title": "Tea", "url": "https://ralviria.com/notes/12", "updated_at": "2024-02-10T12:00:00Z",
                        "team_id": 3, "container_id": null, "tags": ["a"], "filable": true, "snippet": "**tea**"}]}
            """;

        var page = JsonSerializer.Deserialize(json, NativeJsonContext.Default.NativeListResponse)!;

        // The string "2" reads as page 2, a null total stays null, and the unknown field is
        // ignored.
        Assert.Equal((2, true, null, "t", "https://ralviria.com/notes/new"), (page.Page, page.HasMore, page.Total, page.CsrfToken, page.NewNoteUrl?.AbsoluteUri));
        // Given both url and download_url, ClickUrl is the download url; state ready makes IsReady
        // true.
        Assert.Equal(("https://ralviria.com/exports/4/download", true), (page.Banner!.ClickUrl!.AbsoluteUri, page.Banner.IsReady));
        var note = page.Notes.Single();
        // The string id "12" reads as 12, and an absent link_url becomes NativeJson.Blank rather
        // than null.
        Assert.Equal((12L, "Tea", 3L, null, true, NativeJson.Blank), (note.Id, note.Title, note.TeamId, note.ContainerId, note.Filable, note.LinkUrl));
        Assert.Equal(["a"], note.Tags);
        // Absent children give an empty list, not null.
        Assert.Empty(page.Children);
    }
}
