using System.Collections.Generic;
using Color = Windows.UI.Color;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media;
using Ralviria.Core.Lists;

namespace Ralviria.App.Theme;

/// <summary>
/// The warm palette. Every value is light|dark; `Get` resolves the pair for the
/// current <see cref="ElementTheme"/>. Never hardcode a colour at a call site —
/// add a case here instead.
/// </summary>
public static class Palette
{
    /// <summary>
    /// Pairs whose light and dark values match, such as AccentFill and Star, stay the same in both
    /// themes. Order matters: All enumerates these keys in insertion order.
    /// </summary>
    private static readonly Dictionary<PaletteColor, (uint Light, uint Dark)> Values = new()
    {
        [PaletteColor.Background] = (0xFAFAF9, 0x1A1716),
        [PaletteColor.Subtle] = (0xF5F5F4, 0x2C2826),
        [PaletteColor.Card] = (0xFFFFFF, 0x23201E),
        [PaletteColor.CardBorder] = (0xE7E5E4, 0x3A3532),
        [PaletteColor.RowBorder] = (0xEDEBE9, 0x2D2927),
        [PaletteColor.Faint] = (0xD6D3D1, 0x57514C),
        [PaletteColor.FaintText] = (0xA8A29E, 0x857E78),
        [PaletteColor.Muted] = (0x78716C, 0xA8A29E),
        [PaletteColor.Secondary] = (0x57534E, 0xC4BEB9),
        [PaletteColor.Ink] = (0x292524, 0xE7E5E4),
        [PaletteColor.Heading] = (0x1C1917, 0xF5F5F4),
        [PaletteColor.OnInkFill] = (0xFFFFFF, 0x1A1716),
        [PaletteColor.Accent] = (0xB45309, 0xF0975A),
        [PaletteColor.AccentFill] = (0xB45309, 0xB45309),
        [PaletteColor.ChosenFill] = (0xFBF3E6, 0x2B2013),
        [PaletteColor.ChosenBorder] = (0xE8C9A2, 0x5A3D1A),
        [PaletteColor.Team] = (0x4F46E5, 0xA5B4FC),
        [PaletteColor.TeamFill] = (0xEEF2FF, 0x1F1D3D),
        [PaletteColor.TeamSolid] = (0x4F46E5, 0x4F46E5),
        [PaletteColor.Stale] = (0x92400E, 0xF0975A),
        [PaletteColor.Bar] = (0x292524, 0x2E2925),
        [PaletteColor.BarEdge] = (0x292524, 0x4A433E),
        [PaletteColor.OnInk] = (0xFAD7B5, 0xFAD7B5),
        [PaletteColor.DestructiveOnInk] = (0xFA9A8C, 0xFA9A8C),
        [PaletteColor.Star] = (0xF59E0B, 0xF59E0B),
        [PaletteColor.Alert] = (0x991B1B, 0xFCA5A5),
        [PaletteColor.AlertSolid] = (0x991B1B, 0x991B1B),
        [PaletteColor.AlertFill] = (0xFEF2F2, 0x351716),
        [PaletteColor.AlertBorder] = (0xFECACA, 0x6B2A26),
        [PaletteColor.Menu] = (0xFBF9F5, 0x2C2826),
    };

    public static Color Get(PaletteColor color, ElementTheme theme)
    {
        // Throws KeyNotFoundException for a PaletteColor with no entry in Values, so every enum
        // member used at runtime needs a pair here.
        var (light, dark) = Values[color];
        // Only ElementTheme.Dark picks the dark value; Light and Default both resolve to light, so
        // callers must pass the already-resolved theme rather than Default.
        return FromRgb(theme == ElementTheme.Dark ? dark : light);
    }

    /// <summary>
    /// Each call builds a new brush, so a brush captured earlier keeps its old colour after a theme
    /// change and has to be fetched again.
    /// </summary>
    public static SolidColorBrush Brush(PaletteColor color, ElementTheme theme)
        => new(Get(color, theme));

    /// <summary>
    /// The key each colour is published under as a theme resource, e.g.
    /// `RalviriaAccentBrush`.
    /// </summary>
    public static string ResourceKey(PaletteColor color) => $"Ralviria{color}Brush";

    /// <summary>Every colour the app uses, in declaration order.</summary>
    public static IEnumerable<PaletteColor> All => Values.Keys;

    /// <summary>
    /// The input is 0xRRGGBB with no alpha byte, so alpha is forced to 255; a value like 0xB45309
    /// becomes R=0xB4, G=0x53, B=0x09. Anything above 24 bits is masked away rather than read as
    /// alpha.
    /// </summary>
    public static Color FromRgb(uint rgb) => Color.FromArgb(
        255,
        (byte)((rgb >> 16) & 0xFF),
        (byte)((rgb >> 8) & 0xFF),
        (byte)(rgb & 0xFF));
}

/// <summary>
/// The app's type faces. DM Sans is bundled with the app (Assets/Fonts); the
/// heading face is a system serif.
/// </summary>
public static class Fonts
{
    // Each source names the family the font file declares after the '#'.
    private const string Family = "DM Sans";
    /// <summary>
    /// The text after '#' must match the family name inside the font file, or WinUI falls back to a
    /// system font without reporting an error.
    /// </summary>
    private static readonly FontFamily Regular = new("ms-appx:///Assets/Fonts/DMSans-Regular.ttf#" + Family);
    private static readonly FontFamily Medium = new("ms-appx:///Assets/Fonts/DMSans-Medium.ttf#" + Family);
    private static readonly FontFamily SemiBold = new("ms-appx:///Assets/Fonts/DMSans-SemiBold.ttf#" + Family);

    public static FontFamily Title { get; } = new("Georgia");

    /// <summary>DM Sans at the nearest bundled weight.</summary>
    public static FontFamily Sans(Windows.UI.Text.FontWeight weight)
        => weight.Weight >= Microsoft.UI.Text.FontWeights.SemiBold.Weight
            ? SemiBold
            : weight.Weight >= Microsoft.UI.Text.FontWeights.Medium.Weight
                ? Medium
                : Regular;

    /// <summary>Applies a <see cref="TextStyle"/> to a text block.</summary>
    public static void Apply(Microsoft.UI.Xaml.Controls.TextBlock element, TextStyle style)
    {
        // Title styles skip the weight mapping and use the serif face at whatever weight the style
        // carries.
        element.FontFamily = style.IsTitle ? Title : Sans(style.Weight);
        element.FontSize = style.Size;
        // Weight is still set on the bundled face, so a weight between the bundled files, such as
        // Bold on SemiBold, is left to the renderer to synthesise.
        element.FontWeight = style.Weight;
    }
}

/// <summary>A type style from the design spec.</summary>
public sealed record TextStyle(double Size, Windows.UI.Text.FontWeight Weight, bool IsTitle = false)
{
    /// <summary>
    /// Sizes are in device-independent pixels, as WinUI's FontSize expects.
    /// </summary>
    public static TextStyle PageTitle { get; } = new(30, Microsoft.UI.Text.FontWeights.Normal, IsTitle: true);
    public static TextStyle RowTitle { get; } = new(16, Microsoft.UI.Text.FontWeights.Medium);
    public static TextStyle RowSummary { get; } = new(14, Microsoft.UI.Text.FontWeights.Normal);
    public static TextStyle RowMeta { get; } = new(12, Microsoft.UI.Text.FontWeights.Normal);
    public static TextStyle Badge { get; } = new(10, Microsoft.UI.Text.FontWeights.SemiBold);
    public static TextStyle SectionLabel { get; } = new(11, Microsoft.UI.Text.FontWeights.SemiBold);
    public static TextStyle SidebarRow { get; } = new(14, Microsoft.UI.Text.FontWeights.Normal);
    public static TextStyle Body { get; } = new(14, Microsoft.UI.Text.FontWeights.Normal);
}

/// <summary>The card layout every table view follows.</summary>
public static class Metrics
{
    public const double RowCornerRadius = 10;
    public const double RowBorder = 1;
    /// <summary>
    /// Vertical padding of 14 plus a 4 margin on each side gives 18 between the content of
    /// neighbouring rows, excluding the 1-pixel border.
    /// </summary>
    public static Thickness RowPadding { get; } = new(16, 14, 16, 14);
    public static Thickness RowMargin { get; } = new(0, 4, 0, 4);
    public const double BadgeSpacing = 6;

    /// <summary>The gutter the list keeps clear of the pane.</summary>
    public const double ListGutter = 20;
    /// <summary>How wide the list is laid out while the window is wide.</summary>
    public const double ReadableListWidth = 720;

    // Layout sizes.
    public const double SidebarWidth = 300;
    /// <summary>
    /// Kept at or above SidebarWidth so the default sidebar fits within the cap.
    /// </summary>
    public const double SidebarMaxWidth = 320;
    /// <summary>The list's width beside an open pane.</summary>
    public const double ListWidthBesidePane = NotePaneState.ListWidth;
    /// <summary>The narrowest the page may be with the pane shown.</summary>
    public const double PaneMinimumWidth = NotePaneState.MinimumWidth;
    /// <summary>
    /// Equal to ReadableListWidth, so the smallest window can still hold the readable list width.
    /// </summary>
    public const double WindowMinWidth = ReadableListWidth;
    public const double WindowMinHeight = 520;
    public const double NewWindowWidth = 1400;
    public const double NewWindowHeight = 900;
    public const double NoteWindowWidth = 900;
}
