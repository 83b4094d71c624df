namespace Ralviria.Core.Sidebar;

/// <summary>
/// Which folder tree a folder lives under — the personal tree or a team's. The same
/// folder id can mean two different folders, so every identifier must travel with the
/// tree it belongs to.
/// </summary>
public sealed record FolderTree(long? TeamId)
{
    /// <summary>The personal tree, which has no team.</summary>
    public static FolderTree Personal { get; } = new((long?)null);

    /// <summary>Whether this is the personal tree rather than a team's.</summary>
    public bool IsPersonal => TeamId is null;
}
