/*
 * Checks SidebarTree, which Build makes from a NativeBrowseResponse of personal, shared and team
 * folders, counts, flags, hidden rows and a form token. Rows carry string keys such as folder:id
 * or team:id, and Find and RowFor look them up. Answer supplies one fixed response that each test
 * rebuilds, then reads through the tree's views and through the drop, reorder and delete helpers.
 * The cases show how nesting, local expand and collapse sets, hidden rows and a missing form token
 * shape the tree and what it allows. Placeholder builds a tree without any server answer.
 */
using Ralviria.Core.Json;
using Ralviria.Core.Sidebar;

namespace Ralviria.Core.Tests;

public class SidebarTests
{
    private static readonly Server Server = Server.Production;

    /// <summary>
    /// Each folder gets the URL /containers/{id} and a notes count of 2; it is deletable unless
    /// stated otherwise.
    /// </summary>
    private static NativeBrowseFolder Folder(long id, string name, bool deletable = true, params NativeBrowseFolder[] children) => new()
    {
        Id = id,
        Name = name,
        Url = new Uri($"https://ralviria.com/containers/{id}"),
        NotesCount = 2,
        Deletable = deletable,
        Children = children,
    };

    /// <summary>
    /// In this fixture, folder 1 appears both as personal and as shared, folder 12 cannot be
    /// deleted, team 3 may reorder and the tags count is 0. Passing null for csrf builds the
    /// tokenless variant.
    /// </summary>
    private static NativeBrowseResponse Answer(string? csrf = "csrf") => new()
    {
        Personal = [Folder(1, "Books", true, Folder(11, "Novels"), Folder(12, "Poems", false)), Folder(2, "Work")],
        Shared = [new NativeBrowseFolder { Id = 5, Name = "Club", Owner = "Ada", ItemsCount = 4, Url = new Uri("https://ralviria.com/containers/5") }, Folder(1, "Books again")],
        Teams =
        [
            new NativeBrowseTeam
            {
                Id = 3, Name = "Crew", Url = new Uri("https://ralviria.com/teams/3"), CanReorder = true,
                Folders = [Folder(9, "Plans"), Folder(10, "Minutes")],
            },
        ],
        InboxCount = 3,
        TagsCount = 0,
        Admin = true,
        InstructionsCustomized = false,
        HiddenRows = ["favorites", "graph", "settings"],
        CsrfToken = csrf,
    };

    [Fact]
    public void The_tree_is_built_from_a_browse_answer_with_teams_and_shared_folders()
    {
        var tree = SidebarTree.Build(Answer(), Server);

        // Children of Books and the team's folders are absent from Rows, yet Find reaches them.
        // The duplicate shared folder 1 gets the key folder:top/1. Favorites and graph are hidden,
        // while settings still appears last.
        Assert.Equal(
            ["dashboard", "inbox", "search", "folder:1", "folder:2", "new-folder", "folder:5", "folder:top/1", "team:3",
             "ai-instructions", "tags", "archived-notes", "archived-folders", "trash", "admin", "settings"],
            tree.Rows.Select(row => row.Key));
        // The inbox count comes through, while a tags count of 0 becomes no count at all.
        Assert.Equal(3, tree.Find("inbox")!.Count);
        Assert.Null(tree.Find("tags")!.Count);
        // The dot shows because the instructions are not customized.
        Assert.True(tree.Find("ai-instructions")!.Dot);
        var club = tree.Find("folder:5")!;
        // A shared folder counts items instead of notes, and its detail line names the owner.
        Assert.Equal(("folder-shared", "Shared by Ada", 4, "item", SidebarSection.Shared), (club.Icon, club.Detail, club.Count, club.CountNoun, club.Section));
        var poems = tree.Find("folder:12")!;
        // A child sits at level 1 under its parent's id within the personal tree.
        Assert.Equal((1, 1L, FolderTree.Personal), (poems.Level, poems.ParentId, poems.Tree));
        var plans = tree.Find("folder:9")!;
        // A team folder sits at level 1 beneath the team row, in a tree keyed by team id 3.
        Assert.Equal((SidebarSection.Teams, 1, new FolderTree(3)), (plans.Section, plans.Level, plans.Tree));
        Assert.Equal("csrf", tree.CsrfToken);
    }

    [Fact]
    public void A_row_is_found_by_key_or_by_the_url_of_its_place()
    {
        var tree = SidebarTree.Build(Answer(), Server);

        // The team-scoped URL and its query still resolve to folder 9's row.
        Assert.Equal("Plans", tree.RowFor(new Uri("https://ralviria.com/teams/3/containers/9?sort=title"), Server)?.Title);
        // A trailing slash does not stop the inbox from matching.
        Assert.Equal("inbox", tree.RowFor(new Uri("https://ralviria.com/notes/inbox/"), Server)?.Key);
        Assert.Equal("team:3", tree.RowFor(new Uri("https://ralviria.com/teams/3"), Server)?.Key);
        // Graph is a hidden row, so its URL finds nothing, and a foreign host finds nothing
        // either.
        Assert.Null(tree.RowFor(new Uri("https://ralviria.com/graph"), Server));
        Assert.Null(tree.RowFor(new Uri("https://example.com/notes/inbox"), Server));
        Assert.Null(tree.Find("folder:404"));
    }

    [Fact]
    public void Collapsed_folders_hide_their_children_and_a_local_collapse_wins()
    {
        var answer = Answer();
        // The server reports Books as expanded.
        answer.Personal[0].Expanded = true;

        var open = SidebarTree.Build(answer, Server);
        // The local collapse of folder 1 beats the server's expanded flag, and the local expand
        // opens folder 2.
        var closed = SidebarTree.Build(answer, Server, locallyExpanded: new HashSet<string> { "folder:2" }, locallyCollapsed: new HashSet<string> { "folder:1" });

        Assert.Contains(open.VisibleRows, row => row.Key == "folder:11");
        Assert.DoesNotContain(closed.VisibleRows, row => row.Key == "folder:11");
        Assert.True(closed.Find("folder:2")!.Expanded);
        // Collapsed children leave VisibleRows but stay in AllRows.
        Assert.Contains(closed.AllRows, row => row.Key == "folder:11");
    }

    [Fact]
    public void Notes_drop_only_on_the_inbox_or_a_personal_folder_they_are_not_all_in()
    {
        var tree = SidebarTree.Build(Answer(), Server);
        // Note 1 is given no folder, and note 2 is in folder 2.
        NativeNote[] inInbox = [ListTests.Note(1), ListTests.Note(2, folder: 2)];

        // The inbox target has no folder id and is offered because not every note is already
        // there; a personal child folder is also a target.
        Assert.Equal(new DropTarget(null, "Inbox", "inbox"), tree.DropTargetFor(tree.Find("inbox")!, inInbox));
        Assert.Equal(new DropTarget(11, "Novels", "folder:11"), tree.DropTargetFor(tree.Find("folder:11")!, inInbox));
        // All notes are already in folder 2, and all already in the inbox, so neither is a target.
        Assert.Null(tree.DropTargetFor(tree.Find("folder:2")!, [ListTests.Note(2, folder: 2)]));
        Assert.Null(tree.DropTargetFor(tree.Find("inbox")!, [ListTests.Note(1)]));
        // Team and shared folders are never offered here.
        Assert.Null(tree.DropTargetFor(tree.Find("folder:9")!, inInbox));
        Assert.Null(tree.DropTargetFor(tree.Find("folder:5")!, inInbox));
        // One note from team 3 or one that cannot be filed blocks the whole drop, and an empty
        // selection has no target.
        Assert.Null(tree.DropTargetFor(tree.Find("folder:2")!, [ListTests.Note(1), ListTests.Note(3, team: 3)]));
        Assert.Null(tree.DropTargetFor(tree.Find("folder:2")!, [ListTests.Note(1, filable: false)]));
        Assert.Null(tree.DropTargetFor(tree.Find("folder:2")!, []));
    }

    [Fact]
    public void A_reorder_moves_among_the_folders_of_one_level_of_one_tree()
    {
        var tree = SidebarTree.Build(Answer(), Server);

        // Only siblings of one level and one tree are returned, and folder 12 counts even though
        // it cannot be deleted; the shared folder has no level to reorder.
        Assert.Equal(["folder:1", "folder:2"], tree.ReorderLevel(tree.Find("folder:2")!).Select(row => row.Key));
        Assert.Equal(["folder:11", "folder:12"], tree.ReorderLevel(tree.Find("folder:12")!).Select(row => row.Key));
        Assert.Equal(["folder:9", "folder:10"], tree.ReorderLevel(tree.Find("folder:10")!).Select(row => row.Key));
        Assert.Empty(tree.ReorderLevel(tree.Find("folder:5")!));
    }

    [Fact]
    public void Deletions_are_grouped_by_tree_and_skip_what_cannot_be_deleted()
    {
        var tree = SidebarTree.Build(Answer(), Server);

        // Folder 12 cannot be deleted, 5 is shared, dashboard is not a folder and gone is unknown,
        // so all four are skipped; what remains is grouped into two trees.
        var deletions = tree.DeletionsByTree(["folder:1", "folder:12", "folder:9", "folder:5", "folder:11", "dashboard", "gone"]);

        Assert.Equal([1L, 11], deletions[FolderTree.Personal]);
        Assert.Equal([9L], deletions[new FolderTree(3)]);
        Assert.Equal(2, deletions.Count);
    }

    [Fact]
    public void Without_a_form_token_nothing_is_deleted_reordered_or_dropped_on_a_folder()
    {
        // With no token, all three actions give nothing.
        var tree = SidebarTree.Build(Answer(csrf: null), Server);

        Assert.Empty(tree.DeletionsByTree(["folder:1", "folder:9"]));
        Assert.Empty(tree.ReorderLevel(tree.Find("folder:2")!));
        Assert.Null(tree.DropTargetFor(tree.Find("folder:2")!, [ListTests.Note(1)]));
    }

    [Fact]
    public void A_placeholder_tree_holds_the_places_and_a_new_team_offer()
    {
        // The placeholder starts with fixed places, offers a new team, has no admin row and ends
        // with settings.
        var keys = SidebarTree.Placeholder(Server).Rows.Select(row => row.Key).ToList();

        Assert.Equal(["dashboard", "inbox", "search", "favorites", "new-folder"], keys.Take(5));
        Assert.Contains("new-team", keys);
        Assert.DoesNotContain("admin", keys);
        Assert.Equal("settings", keys[^1]);
    }
}
