/*
 * Maps a URL on the server to the sidebar key that should be highlighted, using the fixed place
 * constants or the id-based Folder and Team keys. For splits the normalized path into non-empty
 * segments and matches them against list patterns. Id segments must parse as long; otherwise no
 * case matches and the result is null.
 */
namespace Ralviria.Core.Routing;

// The stable selected-item keys the sidebar highlights: one per place, per
// folder (by id) and per team (by id).
public static class SidebarKeys
{
    public const string Dashboard = "dashboard";
    public const string Inbox = "inbox";
    public const string Search = "search";
    public const string Favorites = "favorites";
    public const string Folders = "folders";
    public const string Instructions = "ai-instructions";
    public const string Tags = "tags";
    public const string Graph = "graph";
    public const string ArchivedNotes = "archived-notes";
    public const string ArchivedFolders = "archived-folders";
    public const string Trash = "trash";
    public const string NewTeam = "new-team";
    public const string Admin = "admin";
    public const string FinishSetup = "finish-setup";
    public const string Settings = "settings";

    /// <summary>
    /// The id is embedded in decimal, so Folder(42) gives "folder:42".
    /// </summary>
    public static string Folder(long id) => $"folder:{id}";
    public static string Team(long id) => $"team:{id}";

    // The key `url`'s own place is highlighted under — `null` for a URL with
    // no place at all, which leaves the sidebar with nothing selected.
    public static string? For(Uri url, Server server)
    {
        // URLs on any other host get no key, so nothing is selected for them.
        if (!server.IsOwn(url))
        {
            return null;
        }

        // With RemoveEmptyEntries, a leading slash or repeated slashes produce no empty segments.
        var segments = UrlQuery.NormalizedPath(url)
            .Split('/', StringSplitOptions.RemoveEmptyEntries);

        switch (segments)
        {
            case ["dashboard"]:
                return Dashboard;
            case ["notes", "inbox"]:
                return Inbox;
            case ["notes", "search"]:
                return Search;
            case ["notes", "favorited"]:
                return Favorites;
            case ["notes", "archived"]:
                return ArchivedNotes;
            case ["notes", "trash"]:
                return Trash;
            case ["containers"]:
                return Folders;
            case ["containers", "archived"]:
                return ArchivedFolders;
            // "/containers/42" gives "folder:42", while "/containers/abc" matches no case and
            // falls through to null.
            case ["containers", var id] when long.TryParse(id, out var folderId):
                return Folder(folderId);
            case ["teams", "new"]:
                return NewTeam;
            case ["teams", var id] when long.TryParse(id, out var teamId):
                return Team(teamId);
            // A team's folder is keyed by the folder id alone, so "/teams/7/containers/42"
            // highlights the same "folder:42" entry as "/containers/42".
            case ["teams", _, "containers", var id] when long.TryParse(id, out var folderId):
                return Folder(folderId);
            // The trailing ".." pattern covers "/admin" and every path below it, and it works the
            // same way for graph and settings.
            case ["admin", ..]:
                return Admin;
            case ["ai", "instructions"]:
                return Instructions;
            case ["tags"]:
            // Only "/tags" and one further segment match, so "/tags/a/b" gives null.
            case ["tags", _]:
                return Tags;
            case ["graph", ..]:
                return Graph;
            case ["settings", ..]:
                return Settings;
            default:
                return null;
        }
    }
}
