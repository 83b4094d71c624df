/*
 * Tests the list-side logic with no server: paging and refresh of NoteListState, the token that
 * turns away late answers, the rules of NoteSelection, UndoRule, ListText wording and dates, the
 * dashboard sections, glyph lookup and row stepping. The Note and Page helpers build every
 * fixture. Page always makes note 3 unfilable, and the select-all tests count on that. Each
 * NoteListState is built on Server.Production, so every expected URL uses the production host.
 */
using System.Globalization;
using Ralviria.Core.Json;
using Ralviria.Core.Lists;
using Ralviria.Core.Routing;

namespace Ralviria.Core.Tests;

public class ListTests
{
    private static readonly Server Server = Server.Production;

    /// <summary>
    /// Builds a note whose title and URL come from its id. It is filable by default and has no team
    /// or folder. Its update time is fixed unless one is given. The team argument sets the note's
    /// scope for the NoteSelection tests, and updated drives the month headings.
    /// </summary>
    internal static NativeNote Note(long id, bool filable = true, long? team = null, long? folder = null, string? updated = null) => new()
    {
        Id = id,
        Title = "Note " + id,
        Url = new Uri($"https://ralviria.com/notes/{id}"),
        Filable = filable,
        TeamId = team,
        ContainerId = folder,
        UpdatedAt = DateTimeOffset.Parse(updated ?? "2024-02-10T12:00:00Z", CultureInfo.InvariantCulture),
    };

    /// <summary>
    /// Wraps the ids in a list answer that always reports Total 50 and the token "token-{page}".
    /// Duplicate ids are kept as given, so removing duplicates is left to NoteListState.
    /// </summary>
    private static NativeListResponse Page(int page, bool hasMore, params long[] ids) => new()
    {
        Page = page,
        HasMore = hasMore,
        Total = 50,
        CsrfToken = "token-" + page,
        Notes = ids.Select(id => Note(id, filable: id != 3)).ToList(),
    };

    [Fact]
    public void A_list_pages_on_refreshes_what_it_loaded_and_select_all_reads_ten_pages_ahead()
    {
        // Before any answer arrives, the first-page URL already carries the sort and page=1, and
        // there is no next page yet.
        var state = new NoteListState(Server, new ListRoute.Inbox(), "oldest");
        Assert.Equal("https://ralviria.com/native/inbox?sort=oldest&page=1", state.FirstPageUrl.AbsoluteUri);
        Assert.Null(state.NextPageUrl);

        // The first page repeats id 2 and the second page repeats id 3. The state ends up with 1,
        // 2, 3, 4, so it drops repeats within a page and across pages and keeps the order in which
        // ids were first seen.
        Assert.True(state.ApplyFirstPage(Page(1, true, 1, 2, 2, 3)));
        Assert.Equal("https://ralviria.com/native/inbox?sort=oldest&page=2", state.NextPageUrl!.AbsoluteUri);
        Assert.True(state.ApplyNextPage(Page(2, true, 3, 4)));

        Assert.Equal([1L, 2, 3, 4], state.Notes.Select(note => note.Id));
        // The CSRF token and the total follow the page applied last, here page 2.
        Assert.Equal(("token-2", 50), (state.CsrfToken, state.Total));
        // After two pages, a refresh reads again from page 1 with pages=2. Select-all reads on
        // from page 3 with pages=10.
        Assert.Equal("https://ralviria.com/native/inbox?sort=oldest&page=1&pages=2", state.RefreshUrl.AbsoluteUri);
        Assert.Equal("https://ralviria.com/native/inbox?sort=oldest&page=3&pages=10", state.SelectAllNextUrl!.AbsoluteUri);
    }

    [Fact]
    public void A_refresh_reads_at_most_ten_pages_and_the_last_page_ends_paging()
    {
        var state = new NoteListState(Server, new ListRoute.Tag(5), "recent");
        // The answer says it is page 12. The refresh still asks for pages=10, so the page count it
        // uses is capped at ten.
        state.ApplyFirstPage(Page(12, true, 1));
        Assert.Equal("https://ralviria.com/native/tags/5?sort=recent&page=1&pages=10", state.RefreshUrl.AbsoluteUri);

        // A page with hasMore false ends both the next-page URL and the select-all URL.
        state.ApplyNextPage(Page(13, false, 2));

        Assert.Null(state.NextPageUrl);
        Assert.Null(state.SelectAllNextUrl);
    }

    [Fact]
    public void A_page_asked_for_before_a_new_sort_is_refused()
    {
        var state = new NoteListState(Server, new ListRoute.Folder(4), "recent");
        // This token is taken before the sort changes, so it belongs to the old request.
        var token = state.RequestToken;

        // ChangeSort returns true only for a known sort that differs from the current one. Sending
        // the same sort again returns false, and so does the unknown "sideways".
        Assert.True(state.ChangeSort(Sorts.Title));
        Assert.False(state.ChangeSort(Sorts.Title));
        Assert.False(state.ChangeSort("sideways"));
        // An answer applied with the old token is refused. One applied with the current token is
        // accepted, and the first-page URL then carries the new sort.
        Assert.False(state.ApplyFirstPage(Page(1, false, 1), token));
        Assert.True(state.ApplyFirstPage(Page(1, false, 1), state.RequestToken));
        Assert.Contains("sort=title", state.FirstPageUrl.Query);
    }

    [Fact]
    public void A_search_keeps_its_sort_in_its_query_and_a_new_query_keeps_the_page_sort()
    {
        var state = new NoteListState(Server, new ListRoute.Search(new SearchQuery("tea")), "recent");

        state.ChangeSort(Sorts.Oldest);
        // The new query asks for the title sort, but the route keeps oldest, which was set through
        // ChangeSort. The list's own sort wins over the query's.
        state.ChangeQuery(new SearchQuery("green tea", "titles", Sorts.Title));

        Assert.Equal(new ListRoute.Search(new SearchQuery("green tea", "titles", Sorts.Oldest)), state.Route);
        // The space is encoded as %20, and the parameters come in the order q, scope, sort, page.
        Assert.Equal("https://ralviria.com/native/search?q=green%20tea&scope=titles&sort=oldest&page=1", state.FirstPageUrl.AbsoluteUri);
        // ChangeQuery works only on a search route. The Tags route is not accepted as a note list
        // at all and fails in the constructor.
        Assert.Throws<InvalidOperationException>(() => new NoteListState(Server, new ListRoute.Inbox(), "recent").ChangeQuery(new SearchQuery("x")));
        Assert.Throws<ArgumentException>(() => new NoteListState(Server, new ListRoute.Tags(), "recent"));
    }

    [Fact]
    public void Removing_rows_stops_paging_until_the_loaded_pages_are_read_again()
    {
        var state = new NoteListState(Server, new ListRoute.Inbox(), "recent");
        state.ApplyFirstPage(Page(1, true, 1, 2, 4));
        // The token is taken before Remove so the test can check that Remove replaces it.
        var token = state.RequestToken;

        // The repeated 2 and the unknown 99 are ignored. Only one row is removed, so the total
        // drops from 50 to 49.
        state.Remove([2, 2, 99]);

        Assert.Equal([1L, 4], state.Notes.Select(note => note.Id));
        Assert.Equal(49, state.Total);
        // After a removal, paging stops: the next-page URL is gone and an incoming next page is
        // refused.
        Assert.Null(state.NextPageUrl);
        Assert.False(state.ApplyNextPage(Page(2, true, 5)));
        // A first page sent with the token from before Remove is refused. The same page applied
        // without a token is accepted and starts paging again.
        Assert.False(state.ApplyFirstPage(Page(1, true, 1, 4, 5), token));
        Assert.True(state.ApplyFirstPage(Page(1, true, 1, 4, 5)));
        Assert.NotNull(state.NextPageUrl);
    }

    [Fact]
    public void Select_all_ticks_the_filable_rows_of_later_pages_until_the_last()
    {
        var state = new NoteListState(Server, new ListRoute.Favorites(), "recent");
        // Note 3 on this page is unfilable, so select-all ticks only 1 and 2 here.
        state.ApplyFirstPage(Page(1, true, 1, 2, 3));

        state.SelectAll();
        // A later page that still has more keeps select-all running and ticks its filable notes.
        state.ApplyNextPage(Page(2, true, 4));
        Assert.True(state.SelectingAll);
        // The last page (hasMore false) ends select-all after ticking note 5.
        state.ApplyNextPage(Page(3, false, 5));

        Assert.False(state.SelectingAll);
        Assert.Equal([1L, 2, 4, 5], state.Selection.Ids);

        state.Untick(4);
        // EndSelection clears the whole selection, not only the running select-all.
        state.EndSelection();
        Assert.Equal((false, 0), (state.Selection.IsActive, state.Selection.Count));
    }

    [Fact]
    public void A_failed_page_or_an_untick_stops_select_all()
    {
        var state = new NoteListState(Server, new ListRoute.Favorites(), "recent");
        state.ApplyFirstPage(Page(1, true, 1, 2));
        state.SelectAll();
        // Unticking any row while select-all runs stops it.
        state.Untick(1);
        Assert.False(state.SelectingAll);

        state.SelectAll();
        // A failed page stops select-all, so note 4 on the next page is not ticked. The selection
        // reads [2, 1] because note 2 stayed ticked and note 1 was added again after it.
        state.NextPageFailed();
        state.ApplyNextPage(Page(2, false, 4));

        Assert.Equal([2L, 1], state.Selection.Ids);
    }

    [Fact]
    public void An_empty_page_is_empty_only_without_folders_beside_it()
    {
        var state = new NoteListState(Server, new ListRoute.Folder(1), "recent");
        // Before any answer has arrived, the list does not count as empty.
        Assert.False(state.IsEmpty);

        // A page with child folders but no notes is not empty. A page with neither is empty, and
        // select-all is then offered no more.
        state.ApplyFirstPage(new NativeListResponse { Page = 1, Children = [new NativeFolderRow { Id = 2 }] });
        Assert.False(state.IsEmpty);
        state.ApplyFirstPage(new NativeListResponse { Page = 1 });
        Assert.True(state.IsEmpty);
        Assert.False(state.CanSelectAll);
    }

    [Fact]
    public void A_selection_of_one_scope_refuses_other_scopes()
    {
        // Under SelectionRule.None the first note added fixes the scope, here team 7.
        var selection = new NoteSelection(SelectionRule.None);

        Assert.True(selection.Add(Note(1, team: 7)));
        // Adding the same id again returns false. A note with no team is outside team 7 and is
        // refused.
        Assert.False(selection.Add(Note(1, team: 7)));
        Assert.False(selection.Add(Note(2)));
        // Note 3 is refused for its scope, since it has no team. Note 4 is unfilable but in team 7
        // and is taken, so this rule never checks filability.
        Assert.False(selection.Add(Note(3, filable: false)));
        Assert.True(selection.Add(Note(4, filable: false, team: 7)));

        // KeepOnly keeps only the ids found in the given notes and keeps the selection's own
        // order, so 1 stays before 4.
        selection.KeepOnly([Note(4, team: 7), Note(1, team: 7)]);
        Assert.Equal([1L, 4], selection.Ids);
        selection.KeepOnly([Note(4, team: 7)]);
        Assert.Equal([4L], selection.Notes.Select(note => note.Id));
    }

    [Fact]
    public void A_filable_selection_takes_filable_notes_of_any_scope()
    {
        // FilableOnly takes notes from any scope but refuses unfilable ones.
        var selection = new NoteSelection(SelectionRule.FilableOnly);

        Assert.True(selection.Add(Note(1, team: 7)));
        Assert.True(selection.Add(Note(2)));
        Assert.False(selection.Add(Note(3, filable: false)));
        Assert.True(selection.IsActive);
    }

    [Fact]
    public void Undo_claims_only_what_the_answer_says_changed()
    {
        var answer = new NativeBulkAnswer
        {
            Ids = [2],
            Prev = [new NativeMovePrevious { NoteId = 1, ContainerId = 5 }, new NativeMovePrevious { NoteId = 2 }],
        };

        // Note 1 was asked for but is missing from answer.Ids, so it counts as unchanged. Its
        // previous folder is dropped as well, and only note 2's entry remains.
        Assert.Equal([2L], UndoRule.ChangedIds(answer, [1, 2]));
        Assert.Equal([2L], UndoRule.PreviousFolders(answer, [1, 2]).Select(entry => entry.NoteId));
        // An answer that does not set Ids treats every asked id as changed. An empty Ids list
        // means nothing changed.
        Assert.Equal([1L, 2], UndoRule.ChangedIds(new NativeBulkAnswer(), [1, 2]));
        Assert.Empty(UndoRule.ChangedIds(new NativeBulkAnswer { Ids = [] }, [1, 2]));
    }

    [Fact]
    public void List_words_count_age_and_mark_matches()
    {
        var now = DateTimeOffset.Parse("2024-06-30T12:00:00Z", CultureInfo.InvariantCulture);

        // Ages are rounded down. 47 hours gives 1 day, 6 days 23 hours gives 6 days, 34 days gives
        // 4 weeks (34 / 7 = 4.86), 35 days gives 1 month, and 729 days gives 1 year.
        Assert.Equal(["just now", "5 min. ago", "3 hr. ago", "1 day ago", "6 days ago", "4 wk. ago", "1 mo. ago", "1 yr. ago"],
            new[] { TimeSpan.FromSeconds(30), TimeSpan.FromMinutes(5), TimeSpan.FromHours(3), TimeSpan.FromHours(47), TimeSpan.FromHours(6 * 24 + 23),
                TimeSpan.FromDays(34), TimeSpan.FromDays(35), TimeSpan.FromDays(729) }.Select(age => ListText.RelativeAge(now - age, now)));
        // A time in the future also reads "just now".
        Assert.Equal("just now", ListText.RelativeAge(now.AddMinutes(5), now));
        Assert.Equal(("1 folder", "3 folders"), (ListText.Counted(1, "folder"), ListText.Counted(3, "folder")));
        // The double stars split the snippet. Marked parts come back flagged true, and the spaces
        // around the plain part are kept.
        Assert.Equal([("a", true), (" b ", false), ("c", true)], ListText.SnippetParts("**a** b **c"));
        // The referrer sentence follows the count: "notes … link to them" for 2, and "note … links
        // to it" for 1.
        Assert.Equal("Deleted. 2 notes still link to them.", ListText.WithReferrers("Deleted", 2));
        Assert.Equal("Archived. 1 note still links to it.", ListText.WithReferrers("Archived", 1));
        // A single move leaves out the count. Filed puts the note's title in curly quotes.
        Assert.Equal(("Moved to Books", "Moved 3 notes to Books"), (ListText.Moved(1, "Books"), ListText.Moved(3, "Books")));
        Assert.Equal("Filed \u201cNote 1\u201d", ListText.Filed("Filed", [Note(1)]));
        Assert.Equal(("Select notes", "2 selected"), (ListText.Selected(0), ListText.Selected(2)));
        // The query is trimmed. A blank query gives the general no-notes text instead of naming
        // the query.
        Assert.Equal(("No notes yet.", "No notes match \u201ctea\u201d."), (ListText.NoSearchResults("  "), ListText.NoSearchResults(" tea ")));
        Assert.Equal("1 layer applies here", ListText.LayersApply(1));
    }

    [Fact]
    public void List_dates_and_month_headings_are_in_the_viewer_offset()
    {
        var culture = CultureInfo.InvariantCulture;
        // The viewer is at +01:00, which pushes some UTC times into the next day and month.
        var now = DateTimeOffset.Parse("2024-03-01T12:00:00+01:00", culture);
        var notes = new[]
        {
            Note(1, updated: "2024-02-29T23:30:00Z"), Note(2, updated: "2024-02-03T00:00:00Z"),
            Note(3, updated: "2024-01-31T23:30:00Z"), Note(4, updated: "2024-02-01T00:00:00Z"),
        };

        // Note 1, at 23:30 UTC on 29 Feb, is 00:30 on 1 Mar in local time. Note 3, at 23:30 UTC on
        // 31 Jan, falls in February.
        var headings = ListText.MonthHeadings(notes, now.Offset, culture);

        // Every row gets a heading here. The number counts that row and the later rows in the same
        // month: notes 2, 3 and 4 give 3, 2 and 1.
        Assert.Equal([("MARCH 2024", 1), ("FEBRUARY 2024", 3), ("FEBRUARY 2024", 2), ("FEBRUARY 2024", 1)], headings.Select(h => h!.Value));
        Assert.Equal("1 Mar", ListText.ListDate(notes[0].UpdatedAt, now, culture));
        Assert.Equal("31 Dec 2023", ListText.ListDate(DateTimeOffset.Parse("2023-12-31T12:00:00Z", culture), now, culture));
        // The address passed in fills the inbox text's second line. The second argument does not
        // show in the text.
        Assert.Equal("Inbox is empty.\nEmail a note to in@ralviria.com and it lands here.", ListText.EmptyInbox("in@ralviria.com", "x"));
    }

    [Fact]
    public void The_dashboard_lays_out_card_meter_folders_teams_favorites_and_recent_notes()
    {
        var response = new NativeDashboardResponse
        {
            Card = new NativeNudgeCard { Key = "k" },
            PlanMeter = new NativePlanMeter { Used = 1, Limit = 3 },
            Folders = [new NativeFolderRow { Id = 1 }],
            Teams =
            [
                new NativeDashboardTeam { Name = "Crew", Url = new Uri("https://ralviria.com/teams/2"), InviteUrl = new Uri("https://ralviria.com/teams/2/invite") },
                new NativeDashboardTeam { Name = "Band", Folders = [new NativeFolderRow { Id = 3 }], Notes = [Note(8)] },
            ],
            Recent = [Note(9), Note(10)],
        };

        // With sidebarShowsFolders false, the dashboard gets its own Folders section.
        var sections = DashboardSections.Build(response, Server, sidebarShowsFolders: false);

        // The card and the meter get untitled sections. Each team is titled by its name and comes
        // in the response's order.
        Assert.Equal([null, null, "Folders", "Crew", "Band", "Recent notes"], sections.Select(section => section.Title));
        Assert.IsType<DashboardRow.Card>(sections[0].Rows.Single());
        Assert.IsType<DashboardRow.Meter>(sections[1].Rows.Single());
        // Crew has no folders or notes, so it shows one empty row. That row has no main action,
        // but it offers an invite because the team has an InviteUrl.
        var crewEmpty = Assert.IsType<DashboardRow.Empty>(sections[3].Rows.Single()).State;
        Assert.Equal((null, "Invite a teammate"), (crewEmpty.ActionLabel, crewEmpty.SecondaryLabel));
        // Band shows one folder row and one note row.
        Assert.Equal(2, sections[4].Rows.Count);
        Assert.Equal("https://ralviria.com/notes/search", sections[5].ViewAll!.AbsoluteUri);
        // When the sidebar already shows folders, the dashboard leaves its Folders section out.
        Assert.DoesNotContain("Folders", DashboardSections.Build(response, Server, sidebarShowsFolders: true).Select(section => section.Title));
    }

    [Fact]
    public void An_empty_dashboard_still_offers_the_first_folder_and_the_first_note_with_their_glyphs()
    {
        // Even with no data, the dashboard returns two empty sections that point to the pages for
        // making a first folder and a first note.
        var sections = DashboardSections.Build(new NativeDashboardResponse(), Server, sidebarShowsFolders: true);

        Assert.Equal(2, sections.Count);
        var folder = Assert.IsType<DashboardRow.Empty>(sections[0].Rows.Single()).State;
        var note = Assert.IsType<DashboardRow.Empty>(sections[1].Rows.Single()).State;
        Assert.Equal("https://ralviria.com/containers/new", folder.ActionUrl!.AbsoluteUri);
        Assert.Equal((null, "https://ralviria.com/notes/new"), (sections[1].Title, note.ActionUrl!.AbsoluteUri));
        Assert.Equal((SymbolGlyphs.Folder, SymbolGlyphs.Document), (SymbolGlyphs.ForSymbol(folder.Symbol), SymbolGlyphs.ForSymbol(note.Symbol)));
        // Lookup matches exactly, so "Folder" is not the folder row's symbol. An unknown symbol
        // falls back to Sparkle, while an unknown token gives null.
        Assert.Equal((SymbolGlyphs.Sparkle, null, SymbolGlyphs.NewFolder), (SymbolGlyphs.ForSymbol("Folder"), SymbolGlyphs.ForToken("folder"), SymbolGlyphs.ForToken("new-folder")));
    }

    [Fact]
    public void Stepping_through_rows_stops_at_either_end()
    {
        Uri[] rows = [new("https://ralviria.com/notes/1"), new("https://ralviria.com/notes/2"), new("https://ralviria.com/notes/3")];

        // The current row is found by its URL without the query: notes/2?auto_open=1 matches index
        // 1, and a step of 1 moves to index 2.
        Assert.Equal(2, RowStepping.Next(rows, new Uri("https://ralviria.com/notes/2?auto_open=1"), 1));
        // The new index is clamped to the list: 2 - 5 = -3 becomes 0. A step that ends on the same
        // index returns null, as with 2 + 1 clamped back to 2, or a step of 0.
        Assert.Equal(0, RowStepping.Next(rows, rows[2], -5));
        Assert.Null(RowStepping.Next(rows, rows[2], 1));
        Assert.Null(RowStepping.Next(rows, rows[0], 0));
        // With no current row, or one not in the list, a forward step starts at the first row and
        // a backward step at the last.
        Assert.Equal((0, 2), (RowStepping.Next(rows, null, 1), RowStepping.Next(rows, new Uri("https://ralviria.com/notes/9"), -1)));
        Assert.Null(RowStepping.Next([], null, 1));
    }
}
