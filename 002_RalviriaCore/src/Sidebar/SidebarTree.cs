using System.Globalization;
using Ralviria.Core.Json;
using Ralviria.Core.Routing;

namespace Ralviria.Core.Sidebar;

/// <summary>
/// The shell sidebar's content, built from a native browse response: the top-level places,
/// the personal, shared and team folder trees, and the More section. Each row has a stable
/// key, so rows can be found again by key or URL.
/// </summary>
public sealed class SidebarTree
{
    private readonly Dictionary<string, SidebarRow> _byKey = new();

    private SidebarTree(IReadOnlyList<SidebarRow> rows, string? csrfToken, int? inboxCount)
    {
        Rows = rows;
        CsrfToken = csrfToken;
        InboxCount = inboxCount;
        foreach (var row in Flatten(rows))
        {
            // TryAdd keeps the first row met in depth-first order, so a later duplicate key never
            // replaces it; Find returns that first row.
            _byKey.TryAdd(row.Key, row);
        }
    }

    public IReadOnlyList<SidebarRow> Rows { get; }
    public string? CsrfToken { get; }
    public int? InboxCount { get; }

    public static SidebarTree Placeholder(Server server) =>
        Build(new NativeBrowseResponse(), server);

    /// <param name="locallyExpanded">Folder keys the user expanded themselves; a reload keeps
    /// them open regardless of what the server's remembered state says.</param>
    public static SidebarTree Build(
        NativeBrowseResponse response,
        Server server,
        IReadOnlySet<string>? locallyExpanded = null,
        IReadOnlySet<string>? locallyCollapsed = null)
    {
        Uri Url(string path) => server.Resolve(path);
        var hidden = response.HiddenRows.ToHashSet();
        var rows = new List<SidebarRow>();

        rows.Add(Place("dashboard", "Dashboard", "house", Url("dashboard")));
        rows.Add(Place("inbox", "Inbox", "inbox", Url("notes/inbox"),
            response.InboxCount is > 0 ? response.InboxCount : null));
        rows.Add(Place("search", "Search", "search", Url("notes/search")));
        if (response.FinishSetupUrl is { } finishSetup)
        {
            rows.Add(Place("finish-setup", "Finish setup", "checklist",
                finishSetup, detail: response.FinishSetupDetail ?? "A step or two left"));
        }
        if (!hidden.Contains("favorites"))
        {
            rows.Add(Place("favorites", "Favorites", "star", Url("notes/favorited")));
        }

        // Global so that two folders can't share a key when their trees nest under each other.
        var used = new HashSet<string>();
        // A local collapse wins over both a local expand and the server's state; with neither set,
        // only a server value of true expands.
        bool Expanded(string key, bool? serverExpanded) =>
            !(locallyCollapsed?.Contains(key) ?? false)
            && ((locallyExpanded?.Contains(key) ?? false) || serverExpanded == true);

        bool canEdit = response.CsrfToken is not null;
        rows.AddRange(Folders(
            response.Personal, SidebarSection.Personal, 0, null,
            canEdit ? FolderTree.Personal : null, canReorder: canEdit));
        rows.Add(new SidebarRow
        {
            Key = "new-folder",
            Title = "New folder",
            Icon = "add",
            Section = SidebarSection.Folders,
            Url = Url("containers/new"),
        });
        rows.AddRange(Folders(
            response.Shared, SidebarSection.Shared, 0, null,
            null, canReorder: false, shared: true));
        foreach (var team in response.Teams)
        {
            // Without a CSRF token nothing is editable, so team folders get no tree and none is
            // deletable or reorderable.
            var tree = team.Id is { } id && canEdit ? new FolderTree(id) : null;
            // Teams without an id fall back to a name-based key, so two unnamed-id teams with the
            // same name share a key and only the first is found by key.
            var key = team.Id is { } teamId ? SidebarKeys.Team(teamId) : "team-name:" + team.Name;
            rows.Add(new SidebarRow
            {
                Key = key,
                Title = team.Name,
                Icon = "team",
                Section = SidebarSection.Teams,
                Url = team.Url,
                Expanded = Expanded(key, true),
                Children = Folders(
                    team.Folders, SidebarSection.Teams, 1, null,
                    tree, canReorder: team.CanReorder ?? false),
            });
        }

        // Folder sections: personal first (after the top-level places), then the New-folder
        // row, then shared folders, then the teams.
        IReadOnlyList<SidebarRow> Folders(
            IReadOnlyList<NativeBrowseFolder> folders,
            SidebarSection section,
            int level,
            long? parent,
            FolderTree? tree,
            bool canReorder,
            bool shared = false,
            string path = "") =>
            folders.Select(folder =>
            {
                // The ids from the top down to this folder; used to tell apart folders whose
                // plain key is already taken.
                var routePath = path.Length == 0
                    ? folder.Id.ToString(CultureInfo.InvariantCulture)
                    : path + "/" + folder.Id.ToString(CultureInfo.InvariantCulture);
                var key = SidebarKeys.Folder(folder.Id);
                // The first folder to claim a plain key keeps it, so a duplicate's key depends on
                // section order: personal, shared, then teams.
                if (!used.Add(key))
                {
                    // The same folder is reachable twice — never silently conflate them.
                    key = "folder:" + (path.Length == 0 ? "top/" : "") + routePath;
                    // The top-level path key can still collide with a nested one, so suffixes
                    // start at #2 and go up until a free key is found, e.g. folder:3/9#2.
                    for (var n = 2; !used.Add(key); n++)
                    {
                        key = "folder:" + routePath + '#' + n;
                    }
                }
                var count = folder.ShownCount;
                return new SidebarRow
                {
                    Key = key,
                    Title = folder.Name,
                    Icon = shared && level == 0 ? "folder-shared" : "folder",
                    Emoji = string.IsNullOrEmpty(folder.Emoji) ? null : folder.Emoji,
                    Section = section,
                    Url = folder.Url,
                    Detail = shared && level == 0 ? folder.Owner is { } owner ? "Shared by " + owner : null : null,
                    Count = count.Count,
                    CountNoun = count.Noun,
                    Level = level,
                    FolderId = folder.Id,
                    ParentId = parent,
                    Tree = shared ? null : tree,
                    Deletable = !shared && tree is not null && folder.Deletable is true,
                    Reorderable = !shared && tree is not null && canReorder && folders.Count > 1,
                    Expanded = Expanded(key, folder.Expanded),
                    Children = Folders(folder.Children, section, level + 1, folder.Id, tree, canReorder, shared, routePath),
                };
            }).ToList();

        // More section: its rows minus hidden ones, then the Settings place, which can't be hidden.
        var more = new List<SidebarRow>
        {
            new()
            {
                Key = "ai-instructions",
                Title = "AI instructions",
                Icon = "instructions",
                Section = SidebarSection.More,
                Url = Url("ai/instructions"),
                Detail = response.InstructionsCustomized is false ? "Not customized yet" : null,
                Dot = response.InstructionsCustomized is false,
            },
            new()
            {
                Key = "tags",
                Title = "Tags",
                Icon = "tag",
                Section = SidebarSection.More,
                Url = Url("tags"),
                Count = response.TagsCount <= 0 ? null : response.TagsCount,
            },
            new() { Key = "graph", Title = "Graph", Icon = "graph", Section = SidebarSection.More, Url = Url("graph") },
            new() { Key = "archived-notes", Title = "Archived notes", Icon = "archive", Section = SidebarSection.More, Url = Url("notes/archived") },
            new() { Key = "archived-folders", Title = "Archived folders", Icon = "archive", Section = SidebarSection.More, Url = Url("containers/archived") },
            new() { Key = "trash", Title = "Recycle Bin", Icon = "delete", Section = SidebarSection.More, Url = Url("notes/trash") },
        };
        // The New team row is offered only to users in no team.
        if (response.Teams.Count == 0)
        {
            more.Add(new()
            {
                Key = "new-team",
                Title = "New team",
                Icon = "team-add",
                Section = SidebarSection.More,
                Url = Url("teams/new?ref=sidebar_more"),
            });
        }
        if (response.Admin)
        {
            more.Add(new() { Key = "admin", Title = "Admin", Icon = "gauge", Section = SidebarSection.More, Url = Url("admin") });
        }
        // Filtering happens before Settings is added, so a hidden key of "settings" cannot remove
        // it.
        more.RemoveAll(row => hidden.Contains(row.Key));
        more.Add(new() { Key = "settings", Title = "Settings", Icon = "settings", Section = SidebarSection.More, Url = Url("settings") });
        rows.AddRange(more);

        return new SidebarTree(rows, response.CsrfToken, response.InboxCount);
    }

    public SidebarRow? Find(string key) => _byKey.TryGetValue(key, out var row) ? row : null;

    public SidebarRow? RowFor(Uri url, Server server) =>
        SidebarKeys.For(url, server) is { } key ? Find(key) : null;

    public IEnumerable<SidebarRow> AllRows => Flatten(Rows);

    /// The rows currently on screen, top to bottom: collapsed folder subtrees are skipped.
    public IEnumerable<SidebarRow> VisibleRows => Visible(Rows);

    /// The rows a drag-reorder may move among: folders of the same tree, with the same parent
    /// and the same depth, regardless of expansion.
    public IReadOnlyList<SidebarRow> ReorderLevel(SidebarRow row)
    {
        // Rows without a tree are shared, team rows without an id, or read without a CSRF token;
        // none take part in reordering.
        if (!row.Reorderable || row.Tree is null)
        {
            return Array.Empty<SidebarRow>();
        }
        // Expansion is ignored here, so hidden siblings under a collapsed parent still count as
        // part of the level.
        return AllRows
            .Where(other => other.IsFolder
                && other.Tree == row.Tree
                && other.ParentId == row.ParentId
                && other.Level == row.Level)
            .ToList();
    }

    /// Whether a drag of these notes can land on this row: only the Inbox and personal-folder
    /// rows take drops, and only notes that are filable and belong to no team.
    public DropTarget? DropTargetFor(SidebarRow row, IReadOnlyCollection<NativeNote> notes)
    {
        // An empty drag or any team-owned or unfilable note rejects the whole drop.
        if (notes.Count == 0 || !notes.All(note => note.Filable && note.TeamId is null))
        {
            return null;
        }
        long? folder;
        if (row.Key == "inbox")
        {
            // The Inbox files notes into no folder, so its target id is null.
            folder = null;
        }
        else if (row is { IsFolder: true, Tree.IsPersonal: true })
        {
            folder = row.FolderId;
        }
        else
        {
            // Teams and shared folders need the server's list access rules; no client guess.
            return null;
        }
        // Dropping a whole selection onto a folder its members already live in is a no-op; a
        // mixed selection still moves the notes that can change.
        if (!notes.Any(note => note.ContainerId != folder))
        {
            // Null container ids compare equal, so dropping only Inbox notes on the Inbox is
            // rejected too.
            return null;
        }
        return new DropTarget(folder, row.Title, row.Key);
    }

    /// Deletable folder ids of the rows with these keys, grouped by tree.
    public IReadOnlyDictionary<FolderTree, IReadOnlyList<long>> DeletionsByTree(IEnumerable<string> keys) =>
        keys.Select(Find)
            .Where(row => row is { Deletable: true, Tree: not null, FolderId: not null })
            .GroupBy(row => row!.Tree!)
            .ToDictionary(
                group => group.Key,
                group => (IReadOnlyList<long>)group.Select(row => row!.FolderId!.Value).ToList());

    private static SidebarRow Place(string key, string title, string icon, Uri url, int? count = null, string? detail = null) => new()
    {
        Key = key,
        Title = title,
        Icon = icon,
        Section = SidebarSection.Places,
        Url = url,
        Count = count,
        Detail = detail,
    };

    private static IEnumerable<SidebarRow> Flatten(IEnumerable<SidebarRow> rows)
    {
        foreach (var row in rows)
        {
            yield return row;
            foreach (var child in Flatten(row.Children))
            {
                yield return child;
            }
        }
    }

    private static IEnumerable<SidebarRow> Visible(IEnumerable<SidebarRow> rows)
    {
        foreach (var row in rows)
        {
            yield return row;
            // Collapsed rows are still returned; only their descendants are skipped.
            if (row.Expanded)
            {
                foreach (var child in Visible(row.Children))
                {
                    yield return child;
                }
            }
        }
    }
}

/// <summary>Where a note drop would file its notes.</summary>
public sealed record DropTarget(long? FolderId, string Title, string RowKey);
