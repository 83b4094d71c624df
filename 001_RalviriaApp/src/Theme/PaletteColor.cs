namespace Ralviria.App.Theme;

/// <summary>
/// Canonical logical colors for WinUI native UI. Keep in sync with app/assets/stylesheets/_base.css
/// var(--color-×) and <c>Ralviria.App/Theme/Resources.xaml</c>.
/// </summary>
public enum PaletteColor
{
    /// <summary>
    /// Adding or renaming a member means matching the stylesheet and Resources.xaml entries named
    /// above.
    /// </summary>
    Background,
    Subtle,
    Card,
    CardBorder,
    RowBorder,
    Faint,
    FaintText,
    Muted,
    Secondary,
    Ink,
    Heading,
    OnInkFill,
    Accent,
    AccentFill,
    ChosenFill,
    ChosenBorder,
    Team,
    TeamFill,
    TeamSolid,
    Stale,
    Bar,
    BarEdge,
    OnInk,
    DestructiveOnInk,
    Star,
    Alert,
    AlertSolid,
    AlertFill,
    AlertBorder,
    /// <summary>The floating-menu surface, deliberately not <see cref="Card"/>.</summary>
    Menu,
}
