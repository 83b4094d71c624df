using Ralviria.Core.Lists;

namespace Ralviria.App.Services;

/// <summary>
/// The folder glyphs of the move picker, in the icon font the lists draw with
/// (<c>Ui.IconFont</c>).
/// </summary>
public static class FolderIcon
{
    /// <summary>A folder inside another.</summary>
    public const string Sub = SymbolGlyphs.Folder;
    /// <summary>The root of a team's folders.</summary>
    public const string Team = SymbolGlyphs.People;
    /// <summary>The root that stands for no folder: the Inbox.</summary>
    public const string Inbox = SymbolGlyphs.Inbox;
    /// <summary>Any other root.</summary>
    public const string Regular = SymbolGlyphs.Folder;
    /// <summary>The tick beside the notes' current folder.</summary>
    public const string Check = SymbolGlyphs.CheckMark;
}
