/*
 * Runs NativeApi end to end against a local server built by StandInServer, which NativeApiServer
 * starts once for all tests of the class. The fixture binds to port 0 and reads back the real
 * address. For each test, ApiAsync signs in over the session form, puts the returned cookie into a
 * FixedCookieProvider and gives the api its own cache folder. Most writes use the CSRF token from
 * a read made just before. Because the server's data is shared, what one test writes stays in
 * place for the next.
 */
using System.Net;
using Microsoft.AspNetCore.Builder;
using Ralviria.Core;
using Ralviria.Core.Api;
using Ralviria.Core.Bridge;
using Ralviria.Core.Json;
using Ralviria.Core.Lists;
using Ralviria.Core.Routing;
using Ralviria.Core.Sidebar;
using Ralviria.StandIn;

namespace Ralviria.Core.Tests;

/// <summary>The stand-in server, started once for the NativeApi tests on a free port of 127.0.0.1.</summary>
public sealed class NativeApiServer : IAsyncLifetime
{
    /// <summary>
    /// Stays null until InitializeAsync runs. DisposeAsync assumes it has been set.
    /// </summary>
    private WebApplication? _app;

    /// <summary>
    /// Starts as the production server so the property is never null, then is replaced by the
    /// address actually bound.
    /// </summary>
    public Server Server { get; private set; } = Server.Production;

    public async Task InitializeAsync()
    {
        // Port 0 lets the system pick a free port. Urls only shows the real port once StartAsync
        // has run.
        _app = StandInServer.Build(["--urls", "http://127.0.0.1:0"]);
        await _app.StartAsync();
        Server = new Server(new Uri(_app.Urls.First()));
    }

    public async Task DisposeAsync() => await _app!.DisposeAsync();

    /// <summary>A NativeApi as the App builds it, signed in through the sign-in form unless told not to.</summary>
    public async Task<NativeApi> ApiAsync(bool signedIn = true, string? cacheFolder = null)
    {
        // Left empty when signedIn is false, so requests go out without a session cookie and the
        // server answers 401.
        var cookies = new FixedCookieProvider();
        if (signedIn)
        {
            // Redirects are not followed, so the sign-in answer and its Set-Cookie header are read
            // directly. The handler keeps no cookies, because the test hands the cookie to the
            // provider itself.
            using var http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false, UseCookies = false });
            var form = new FormUrlEncodedContent(new Dictionary<string, string> { ["email"] = Store.Email, ["password"] = Store.Password });
            var answer = await http.PostAsync(Server.Resolve("session"), form);
            // Takes the first Set-Cookie, drops the attributes after ';', and splits name=value
            // into name and value.
            var cookie = answer.Headers.GetValues("Set-Cookie").First().Split(';')[0].Split('=');
            cookies.Replace(new SessionCookie(cookie[0], cookie[1]));
        }
        // A new folder under the temp path for each api, unless one is given, so the caches of
        // different tests never share files.
        var folder = cacheFolder ?? Path.Combine(Path.GetTempPath(), "ralviria-tests", Guid.NewGuid().ToString("N"));
        return new NativeApi(Server, NativeApi.CreateHandler(), cookies, UserAgent.Prefix(BridgeComponents.Registered), new NativeListCache(folder));
    }

    public Task<NativeListResponse> ListAsync(NativeApi api, ListRoute route) =>
        api.GetAsync(route.RequestUrl(Server), NativeJsonContext.Default.NativeListResponse);
}

public sealed class NativeApiTests(NativeApiServer stand) : IClassFixture<NativeApiServer>
{
    /// <summary>
    /// Reads the note ids of any page answer, so list and search answers can be checked the same
    /// way.
    /// </summary>
    private static IEnumerable<long> Ids(NativeNotePage page) => page.Notes.Select(n => n.Id);

    [Fact]
    public async Task A_list_opens_and_pages_on_to_its_end()
    {
        var api = await stand.ApiAsync();
        var state = new NoteListState(stand.Server, new ListRoute.Inbox(), "title");
        // The inbox is sorted by title. The first page is full, at Store.PageSize notes, and
        // reports more to come.
        var first = await api.GetAsync(state.FirstPageUrl, NativeJsonContext.Default.NativeListResponse, pageView: true);
        state.ApplyFirstPage(first);
        Assert.Equal(Store.PageSize, first.Notes.Count);
        Assert.True(state.HasMore);

        // One further page reaches the end, so the notes loaded match the total the first page
        // reported.
        state.ApplyNextPage(await api.GetAsync(state.NextPageUrl!, NativeJsonContext.Default.NativeListResponse));

        Assert.False(state.HasMore);
        Assert.Equal(first.Total, state.Notes.Count);
        // The titles come back in case-insensitive order, which matches the title sort asked for.
        Assert.Equal(state.Notes.Select(n => n.Title).Order(StringComparer.OrdinalIgnoreCase), state.Notes.Select(n => n.Title));
        // A refresh re-reads both pages in one request.
        Assert.Equal(state.Notes.Count, (await api.GetAsync(state.RefreshUrl, NativeJsonContext.Default.NativeListResponse)).Notes.Count);
    }

    [Fact]
    public async Task Search_finds_text_in_its_scope_and_marks_it()
    {
        var api = await stand.ApiAsync();
        // Each search sends the X-Search-Preview header and differs only in scope.
        Task<NativeSearchResponse> Search(string scope) => api.GetAsync(
            new ListRoute.Search(new SearchQuery("loom", scope)).RequestUrl(stand.Server),
            NativeJsonContext.Default.NativeSearchResponse, headers: new Dictionary<string, string> { ["X-Search-Preview"] = "1" });

        var everything = await Search("all");
        var titles = await Search("titles");

        // The "all" scope finds two notes and marks the matched word with double stars in the
        // snippet. The "titles" scope finds only the note whose title holds it.
        Assert.Equal(2, everything.Notes.Count);
        Assert.Contains(everything.Notes, n => n.Snippet!.Contains("**loom**"));
        Assert.Equal("Loom cards", Assert.Single(titles.Notes).Title);
        Assert.Equal("titles", titles.Scope);
    }

    [Fact]
    public async Task Every_list_screen_reads_its_answer_through_the_api()
    {
        var api = await stand.ApiAsync();
        var server = stand.Server;
        // The dashboard and the tags each have their own answer type. Every other route reads a
        // NativeListResponse.
        Assert.NotEmpty((await api.GetAsync(new ListRoute.Dashboard().RequestUrl(server), NativeJsonContext.Default.NativeDashboardResponse)).Recent);
        Assert.NotEmpty((await api.GetAsync(new ListRoute.Tags().RequestUrl(server), NativeJsonContext.Default.NativeTagsResponse)).Tags);
        Assert.NotEmpty((await stand.ListAsync(api, new ListRoute.Inbox())).Notes);
        Assert.NotEmpty((await stand.ListAsync(api, new ListRoute.Folders())).Children);
        Assert.NotEmpty((await stand.ListAsync(api, new ListRoute.Folder(2))).Notes);
        Assert.NotEmpty((await stand.ListAsync(api, new ListRoute.Favorites())).Notes);
        Assert.NotEmpty((await stand.ListAsync(api, new ListRoute.Tag(3))).Notes);
    }

    [Fact]
    public async Task The_dashboards_nudge_is_dismissed_at_the_path_its_card_names()
    {
        var api = await stand.ApiAsync();
        var url = new ListRoute.Dashboard().RequestUrl(stand.Server);
        var dashboard = await api.GetAsync(url, NativeJsonContext.Default.NativeDashboardResponse);

        // The card's own DismissPath and the dashboard's token are used together. The card then
        // stays gone on later reads, including in later tests.
        await api.DismissNudgeAsync(dashboard.Card!.DismissPath!, dashboard.CsrfToken!);

        Assert.Null((await api.GetAsync(url, NativeJsonContext.Default.NativeDashboardResponse)).Card);
    }

    [Fact]
    public async Task A_folders_own_write_action_runs_at_its_url_with_its_method()
    {
        var api = await stand.ApiAsync();
        var organized = 0;
        // Counts FoldersOrganized so the test can check that the event fires once per folder
        // write.
        api.FoldersOrganized += (_, _) => organized++;
        var recipes = await stand.ListAsync(api, new ListRoute.Folder(5));

        // Uses the folder's one write action and the token from the same answer.
        var reply = await api.RunFolderActionAsync(recipes.Folder!.Actions!.Single(a => a.IsWrite), recipes.CsrfToken);

        Assert.Contains("Recipes", reply.Notice);
        Assert.Equal(1, organized);
        // Afterwards folder 5 answers 404 and its first note shows in the Inbox. The change is not
        // undone.
        Assert.Equal(404, (await Assert.ThrowsAsync<NativeApiException>(() => stand.ListAsync(api, new ListRoute.Folder(5)))).Status);
        Assert.Contains(recipes.Notes[0].Id, Ids(await stand.ListAsync(api, new ListRoute.Inbox())));
    }

    [Fact]
    public async Task A_new_tag_is_made_with_the_tags_token_and_opens_as_its_list()
    {
        var api = await stand.ApiAsync();
        var tags = await api.GetAsync(new ListRoute.Tags().RequestUrl(stand.Server), NativeJsonContext.Default.NativeTagsResponse);

        // The token comes from the tags answer. The new tag's URL must parse back to a Tag route
        // with the same id.
        var created = await api.CreateTagAsync("letters", tags.CsrfToken!);

        var route = Assert.IsType<ListRoute.Tag>(ListRoute.FromUrl(created.Url));
        Assert.Equal(created.Id, route.Id);
        Assert.Equal("#letters", (await stand.ListAsync(api, route)).Title);
    }

    [Fact]
    public async Task Archive_then_undo_brings_the_note_back()
    {
        var api = await stand.ApiAsync();
        var inbox = await stand.ListAsync(api, new ListRoute.Inbox());
        var id = inbox.Notes[0].Id;

        // The token from one Inbox read serves both the archive and the unarchive.
        await api.ArchiveAsync(id, inbox.CsrfToken);
        Assert.DoesNotContain(id, Ids(await stand.ListAsync(api, new ListRoute.Inbox())));

        await api.UnarchiveAsync(id, inbox.CsrfToken);
        Assert.Contains(id, Ids(await stand.ListAsync(api, new ListRoute.Inbox())));
    }

    [Fact]
    public async Task Delete_then_restore_undoes_only_what_changed()
    {
        var api = await stand.ApiAsync();
        var inbox = await stand.ListAsync(api, new ListRoute.Inbox());
        var id = inbox.Notes[1].Id;
        // Deleting the second Inbox note first means the bulk destroy below changes only the other
        // one.
        await api.DeleteAsync(id, inbox.CsrfToken);

        // The note already in the bin is not changed again, so the undo leaves it there.
        long[] asked = [id, inbox.Notes[2].Id];
        var answer = await api.BulkAsync(BulkAction.Destroy, asked, inbox.CsrfToken, null);
        // ChangedIds keeps only the asked ids the answer names, so the bulk restore leaves the
        // note deleted on its own.
        var changed = UndoRule.ChangedIds(answer, asked);
        Assert.Equal([asked[1]], changed);
        await api.BulkAsync(BulkAction.Restore, changed, inbox.CsrfToken, null);
        Assert.Contains(asked[1], Ids(await stand.ListAsync(api, new ListRoute.Inbox())));

        // The note deleted on its own is brought back last, which leaves the Inbox as it was.
        await api.RestoreAsync(id, inbox.CsrfToken);
        Assert.Contains(id, Ids(await stand.ListAsync(api, new ListRoute.Inbox())));
    }

    [Fact]
    public async Task Move_then_revert_puts_notes_back_and_names_their_referrers()
    {
        var api = await stand.ApiAsync();
        var engine = await stand.ListAsync(api, new ListRoute.Folder(2));
        var overview = engine.Notes.Single(n => n.Title == "Engine overview").Id;
        long[] ids = [overview];

        // The folder is chosen from the options the move picker shows.
        var options = await api.GetAsync(NativeEndpoints.FolderOptions(stand.Server, null), NativeJsonContext.Default.NativeFolderOptionsResponse);
        // The folder named "Reading" is folder 4, as the check below shows. The answer also lists
        // the notes that refer to the moved note.
        var answer = await api.BulkAsync(BulkAction.Move(options.Folders.Single(f => f.Name == "Reading").Id), ids, engine.CsrfToken, null);
        Assert.Contains(overview, Ids(await stand.ListAsync(api, new ListRoute.Folder(4))));
        Assert.Equal(["Letter to Babbage", "Mill and store"], answer.Referrers.Select(r => r.Title).Order());

        // PreviousFolders gives one entry, which points back to folder 2, where the note came
        // from.
        var previous = UndoRule.PreviousFolders(answer, ids);
        Assert.Equal(2, Assert.Single(previous).ContainerId);
        // RevertMove sends each changed note back to its previous folder.
        await api.BulkAsync(BulkAction.RevertMove(previous), UndoRule.ChangedIds(answer, ids), engine.CsrfToken, null);
        Assert.Contains(overview, Ids(await stand.ListAsync(api, new ListRoute.Folder(2))));
    }

    [Fact]
    public async Task The_sidebar_is_built_from_the_browse_answer()
    {
        var api = await stand.ApiAsync();
        var browse = await api.GetAsync(NativeEndpoints.Browse(stand.Server), NativeJsonContext.Default.NativeBrowseResponse);

        // Builds the sidebar from one browse answer. The lookups below use SidebarKeys for
        // folders.
        var tree = SidebarTree.Build(browse, stand.Server);

        Assert.Equal("Engine", tree.Find(SidebarKeys.Folder(2))!.Title);
        // Folder 6 sits in the team's folder tree, and folder 8 sits in the Shared section.
        Assert.Equal(new FolderTree(Store.TeamId), tree.Find(SidebarKeys.Folder(6))!.Tree);
        Assert.Equal(SidebarSection.Shared, tree.Find(SidebarKeys.Folder(8))!.Section);
    }

    [Fact]
    public async Task Reordering_folders_keeps_the_new_order_and_says_so()
    {
        var api = await stand.ApiAsync();
        var organized = 0;
        api.FoldersOrganized += (_, _) => organized++;
        // Reads the first team's folder ids in order from a new browse answer each time.
        async Task<IEnumerable<long>> Order() =>
            (await api.GetAsync(NativeEndpoints.Browse(stand.Server), NativeJsonContext.Default.NativeBrowseResponse)).Teams[0].Folders.Select(f => f.Id);
        var csrf = (await stand.ListAsync(api, new ListRoute.Folders())).CsrfToken;
        var order = (await Order()).Reverse().ToList();

        // The reversed order is sent with the Folders list's token, and the event fires once. The
        // order stays in place for later tests.
        await api.ReorderFoldersAsync(order, null, csrf, Store.TeamId);

        Assert.Equal(order, await Order());
        Assert.Equal(1, organized);
    }

    [Fact]
    public async Task A_cached_first_page_is_read_back_until_sign_out()
    {
        var api = await stand.ApiAsync();
        var url = new ListRoute.Favorites().RequestUrl(stand.Server);
        // Nothing is cached before the first read with cacheAnswer set.
        Assert.Null(await api.CachedAsync(url, NativeJsonContext.Default.NativeListResponse));

        // Only a read with cacheAnswer true stores the answer. CachedAsync then gives back the
        // same note ids.
        var fresh = await api.GetAsync(url, NativeJsonContext.Default.NativeListResponse, cacheAnswer: true);
        var cached = await api.CachedAsync(url, NativeJsonContext.Default.NativeListResponse);
        Assert.Equal(Ids(fresh), Ids(cached!));

        // SignedOutAsync removes what was cached.
        await api.SignedOutAsync();
        Assert.Null(await api.CachedAsync(url, NativeJsonContext.Default.NativeListResponse));
    }

    [Fact]
    public async Task An_answer_of_401_signs_out()
    {
        var api = await stand.ApiAsync(signedIn: false);
        var signedOut = 0;
        // Counts SignedOut, which a 401 answer raises once.
        api.SignedOut += (_, _) => signedOut++;

        var error = await Assert.ThrowsAsync<NativeApiException>(() => stand.ListAsync(api, new ListRoute.Inbox()));

        Assert.Equal(401, error.Status);
        Assert.Equal(1, signedOut);
        // A 401 is classed as AccessChanged.
        Assert.Equal(FailureKind.AccessChanged, Failures.Classify(error));
    }

    [Fact]
    public async Task A_refused_write_brings_the_servers_message_to_the_caller()
    {
        var api = await stand.ApiAsync();
        var csrf = (await api.GetAsync(new ListRoute.Tags().RequestUrl(stand.Server), NativeJsonContext.Default.NativeTagsResponse)).CsrfToken!;

        // The tag "idea" already exists on the server, so creating it again is refused with 422.
        // WriteMessage passes the server's sentence to the caller as it is.
        var taken = await Assert.ThrowsAsync<NativeApiException>(() => api.CreateTagAsync("idea", csrf));

        Assert.Equal(422, taken.Status);
        Assert.Equal("There is a tag called “idea” already.", Failures.WriteMessage(taken));
    }

    [Fact]
    public async Task A_cancelled_request_is_aborted_and_an_unreachable_server_is_told_apart()
    {
        var api = await stand.ApiAsync();
        var url = new ListRoute.Inbox().RequestUrl(stand.Server);
        // A token already cancelled throws OperationCanceledException, which is classed as
        // Aborted.
        var cancelled = await Assert.ThrowsAnyAsync<OperationCanceledException>(() =>
            api.GetAsync(url, NativeJsonContext.Default.NativeListResponse, cancellationToken: new CancellationToken(true)));
        Assert.Equal(FailureKind.Aborted, Failures.Classify(cancelled));

        // Opens a listener to learn a free port and then stops it, so nothing is listening there
        // when the api connects.
        var port = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
        port.Start();
        var closed = new Server(new Uri($"http://127.0.0.1:{((IPEndPoint)port.LocalEndpoint).Port}/"));
        port.Stop();
        // This api has no cookie, no user agent, and the temp folder itself as its cache, since
        // none of these matter when the connection fails.
        var nowhere = new NativeApi(closed, NativeApi.CreateHandler(), new FixedCookieProvider(), "", new NativeListCache(Path.GetTempPath()));
        var unreachable = await Assert.ThrowsAnyAsync<Exception>(() =>
            nowhere.GetAsync(new ListRoute.Inbox().RequestUrl(closed), NativeJsonContext.Default.NativeListResponse));
        // A refused connection is classed as Unreachable.
        Assert.Equal(FailureKind.Unreachable, Failures.Classify(unreachable));
    }

    [Fact]
    public void Failures_are_told_apart_for_lists_and_writes()
    {
        // A TaskCanceledException that wraps a TimeoutException is a timeout, so it counts as
        // Unreachable, not Aborted.
        Assert.Equal(FailureKind.Unreachable, Failures.Classify(new TaskCanceledException("timeout", new TimeoutException())));
        Assert.Equal(FailureKind.Failed, Failures.Classify(new NativeApiException(500, "boom")));
        // A 404 counts as lost access, and a 500 does not.
        Assert.True(Failures.IsAccessLost(new NativeApiException(404, null)));
        Assert.False(Failures.IsAccessLost(new NativeApiException(500, null)));

        // With showing false, an unreachable list's text has no F5 hint. A 500 does get the hint,
        // and a 403 says access was lost.
        var (text, kind) = Failures.ListMessage(new HttpRequestException("down"), "The Inbox", showing: false);
        Assert.Equal(FailureKind.Unreachable, kind);
        Assert.DoesNotContain("F5", text);
        Assert.Contains("F5", Failures.ListMessage(new NativeApiException(500, null), "The Inbox").Text);
        Assert.Contains("no longer have access", Failures.ListMessage(new NativeApiException(403, null), "This folder").Text);

        // Only a 403 or 422 shows the server's own words; a 500's stay out of sight.
        Assert.DoesNotContain("boom", Failures.WriteMessage(new NativeApiException(500, "boom")));
    }
}
