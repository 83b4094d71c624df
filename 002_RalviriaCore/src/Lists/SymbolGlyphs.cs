namespace Ralviria.Core.Lists;

/// <summary>
/// The icon that stands for each symbol the server names, by name: the server
/// sends a symbol name (<c>symbol_name</c>, <c>kind_symbol</c>) and a few action
/// tokens ("new-folder", "edit"), and the client maps the name to a glyph of
/// its icon font.
/// </summary>
public static class SymbolGlyphs
{
    public const string Folder = "\uE8B7";
    public const string NewFolder = "\uE8F4";
    public const string Edit = "\uE70F";
    public const string Link = "\uE71B";
    public const string Share = "\uE72D";
    public const string Mail = "\uE715";
    public const string Download = "\uE896";
    public const string Archive = "\uE7B8";
    public const string Undo = "\uE7A7";
    public const string Delete = "\uE74D";
    public const string CheckMark = "\uE73E";
    public const string Add = "\uE710";
    public const string Close = "\uE711";
    public const string More = "\uE712";
    public const string ChevronRight = "\uE76C";
    public const string ChevronDown = "\uE70D";
    public const string PaymentCard = "\uE8C7";
    public const string People = "\uE716";
    public const string AddFriend = "\uE8FA";
    public const string Message = "\uE8BD";
    public const string Phone = "\uE8EA";
    public const string OpenInNewWindow = "\uE8A7";
    public const string Tag = "\uE8EC";
    public const string Sparkle = "\uE945";
    public const string Contact = "\uE77B";
    public const string Document = "\uE8A5";
    public const string Library = "\uE8F1";
    public const string SelectAll = "\uE8B3";
    /// <summary>
    /// Sort and Reorder share one glyph.
    /// </summary>
    public const string Sort = "\uE8CB";
    public const string Reorder = "\uE8CB";
    public const string Inbox = "\uE8B5";
    public const string Globe = "\uE774";

    /// <summary>
    /// The glyph a symbol name renders as; <see cref="Sparkle"/> for a name
    /// the map does not know, so an unknown symbol is still visibly there.
    /// </summary>
    public static string ForSymbol(string? symbol)
    {
        // Lookups are ordinal and case-sensitive; null and unknown names both get Sparkle.
        return symbol is not null && BySymbol.TryGetValue(symbol, out string? glyph)
            ? glyph
            : Sparkle;
    }

    /// <summary>
    /// The glyph an action token renders as, or <c>null</c> for a token the
    /// map does not know.
    /// </summary>
    public static string? ForToken(string? token)
    {
        // Unlike symbols, an unknown token yields null so the caller can show no icon.
        return token is not null && ByToken.TryGetValue(token, out string? glyph)
            ? glyph
            : null;
    }

    private static readonly Dictionary<string, string> BySymbol = new(StringComparer.Ordinal)
    {
        ["creditcard"] = PaymentCard,
        ["tray.full"] = Library,
        ["tray"] = Inbox,
        ["link"] = Link,
        ["person.2"] = People,
        ["person.badge.plus"] = AddFriend,
        ["text.bubble"] = Message,
        ["iphone"] = Phone,
        ["sparkles"] = Sparkle,
        ["folder"] = Folder,
        ["doc.text"] = Document,
        ["tag"] = Tag,
        ["person"] = Contact,
    };

    private static readonly Dictionary<string, string> ByToken = new(StringComparer.Ordinal)
    {
        ["new-folder"] = NewFolder,
        ["edit"] = Edit,
        ["link"] = Link,
        ["share"] = Share,
        ["ai"] = Sparkle,
        ["email"] = Mail,
        ["export"] = Download,
        ["archive"] = Archive,
        ["restore"] = Undo,
    };
}
