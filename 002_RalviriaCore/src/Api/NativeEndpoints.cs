using System.Globalization;
using Ralviria.Core.Json;

namespace Ralviria.Core.Api;

/// <summary>
/// The native paths no list route names, in one place. Lists come from
/// <see cref="Routing.ListRoute.RequestUrl"/>; server-chosen URLs (folder actions, nudge dismissals)
/// come in the answers.
/// </summary>
public static class NativeEndpoints
{
    /// <summary>The folders a note can be moved into: the personal tree, or a team's.</summary>
    public static Uri FolderOptions(Server server, long? teamId) =>
        server.Resolve(teamId is { } team
            ? $"native/folder_options?team_id={team.ToString(CultureInfo.InvariantCulture)}"
            : "native/folder_options");

    /// <summary>The sidebar's folder trees, places and counts (<see cref="NativeBrowseResponse"/>).</summary>
    public static Uri Browse(Server server) => server.Resolve("native/browse");

    /// <summary>Who the session is (GET) and its end (DELETE).</summary>
    public static Uri Session(Server server) => server.Resolve("native/session");

    /// <summary>One note, or one of its actions (archive, restore).</summary>
    public static Uri Note(Server server, long noteId, string? action = null) =>
        server.Resolve($"native/notes/{noteId.ToString(CultureInfo.InvariantCulture)}{(action is null ? "" : "/" + action)}");

    public static Uri Bulk(Server server) => server.Resolve("native/notes/bulk");

    public static Uri ReorderFolders(Server server) => server.Resolve("native/folders/reorder");

    public static Uri DeleteFolders(Server server) => server.Resolve("native/folders/delete");

    /// <summary>Where a new tag is created (POST).</summary>
    public static Uri Tags(Server server) => server.Resolve("native/tags");
}

/// <summary>A bulk write: what it does to the notes it is given.</summary>
public sealed class BulkAction
{
    private BulkAction(string name, long? folderId = null, IReadOnlyList<NativeMovePrevious>? previous = null)
    {
        Name = name;
        FolderId = folderId;
        Previous = previous;
    }

    public static BulkAction Archive { get; } = new("archive");
    public static BulkAction Unarchive { get; } = new("unarchive");
    /// <summary>Into the Recycle Bin.</summary>
    public static BulkAction Destroy { get; } = new("destroy");
    /// <summary>Out of the Recycle Bin.</summary>
    public static BulkAction Restore { get; } = new("restore");

    /// <summary>Into a folder; null files into the Inbox.</summary>
    public static BulkAction Move(long? folderId) => new("move", folderId);

    /// <summary>Undoes a move: each note goes back to the folder it was in.</summary>
    public static BulkAction RevertMove(IReadOnlyList<NativeMovePrevious> previous) => new("revert_move", previous: previous);

    /// <summary>The wire word.</summary>
    public string Name { get; }
    public long? FolderId { get; }
    public IReadOnlyList<NativeMovePrevious>? Previous { get; }
}
