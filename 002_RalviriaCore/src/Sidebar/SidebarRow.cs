namespace Ralviria.Core.Sidebar;

/// <summary>One row in the sidebar: a decision about what it shows, not how.</summary>
public sealed class SidebarRow
{
    /// <summary>
    /// Stable across rebuilds within a session, so an unchanged row keeps its view.
    /// </summary>
    public required string Key { get; init; }
    /// <summary>The row's text.</summary>
    public required string Title { get; init; }
    /// <summary>The navigation icon's name.</summary>
    public required string Icon { get; init; }
    /// <summary>The section this row belongs to — a team's folders are their own.</summary>
    public required SidebarSection Section { get; init; }
    /// <summary>Where selecting the row navigates.</summary>
    public required Uri Url { get; init; }
    /// <summary>The folder's own emoji, when it has one.</summary>
    public string? Emoji { get; init; }
    /// <summary>
    /// Extra line for assistive technology — the due text for a reminder
    /// folder, whose bell badge says <i>that</i> something is due but not when.
    /// </summary>
    public string? Detail { get; init; }
    /// <summary>The number shown with the row; null shows no count at all.</summary>
    public int? Count { get; init; }
    /// <summary>The singular the count reads as: "1 note", "2 notes".</summary>
    public string? CountNoun { get; init; }
    /// <summary>Due-reminder marker on the row (the bell beside the count).</summary>
    public bool Dot { get; init; }
    /// <summary>0 for a top-level folder, one more for each level of nesting.</summary>
    public int Level { get; init; }
    /// <summary>Whether a folder carrying subfolders shows them.</summary>
    public bool Expanded { get; set; }
    /// <summary>The folder's id on its own tree, when it is a folder and not a project row.</summary>
    public long? FolderId { get; init; }
    /// <summary>Which tree the folder lives under — personal or a team's own.</summary>
    public FolderTree Tree { get; init; }
    /// <summary>The folder this one nests inside, on its own tree; null for a root.</summary>
    public long? ParentId { get; init; }
    /// <summary>Whether the row can be deleted.</summary>
    public bool Deletable { get; init; }
    /// <summary>Whether the row can be dragged between neighbours.</summary>
    public bool Reorderable { get; init; }
    /// <summary>The subfolders the builder nested under this one — the view draws the disclosure chevron and renders them only when expanded.</summary>
    public IReadOnlyList<SidebarRow> Children { get; init; } = [];

    /// <summary>Whether the row carries subfolders to disclose.</summary>
    public bool HasChildren => Children.Count > 0;

    /// <summary>Whether the row is a folder.</summary>
    public bool IsFolder => FolderId is not null;
}

/// <summary>The sidebar's sections, top to bottom.</summary>
public enum SidebarSection { Places, Personal, Folders, Shared, Teams, More }
