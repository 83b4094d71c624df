using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media;
using Ralviria.App.Contracts;
using Ralviria.App.Theme;
using Windows.UI.ViewManagement;

namespace Ralviria.App.Services;

/// <summary>
/// Follows the system: light or dark as Windows is set, and its colours under high contrast.
/// </summary>
public sealed class ThemeService : IThemeService
{
    private readonly IAppServices _services;
    // Kept in fields: a settings object that is collected raises no more events.
    private readonly UISettings _settings = new();
    private readonly AccessibilitySettings _accessibility = new();

    public ThemeService(IAppServices services)
    {
        _services = services;
        (Current, IsHighContrast) = Read();
        _settings.ColorValuesChanged += (_, _) => Recheck();
        _accessibility.HighContrastChanged += (_, _) => Recheck();
    }

    public ElementTheme Current { get; private set; }
    public bool IsHighContrast { get; private set; }

    /// <summary>Raised on the UI thread when the light/dark theme or high contrast flips.</summary>
    public event EventHandler? Changed;

    public Brush Brush(PaletteColor color) => IsHighContrast
        ? SystemBrush(color switch
        {
            PaletteColor.Background or PaletteColor.Subtle or PaletteColor.Card or PaletteColor.Menu
                or PaletteColor.ChosenFill or PaletteColor.TeamFill or PaletteColor.AlertFill => "SystemControlBackgroundAltHighBrush",
            PaletteColor.AccentFill or PaletteColor.TeamSolid or PaletteColor.AlertSolid or PaletteColor.Bar => "SystemControlHighlightAccentBrush",
            PaletteColor.OnInkFill or PaletteColor.OnInk or PaletteColor.DestructiveOnInk => "SystemControlHighlightAltBaseHighBrush",
            PaletteColor.Accent or PaletteColor.Team or PaletteColor.Stale or PaletteColor.Star => "SystemControlHyperlinkTextBrush",
            // Text and borders.
            _ => "SystemControlForegroundBaseHighBrush",
        })
        : Palette.Brush(color, Current);

    /// <summary>
    /// Caption buttons drawn for the app's theme; under high contrast the system's own.
    /// </summary>
    public void ApplyToTitleBar(AppWindow window)
    {
        window.TitleBar.PreferredTheme = IsHighContrast
            ? TitleBarTheme.UseDefaultAppMode
            : Current == ElementTheme.Dark ? TitleBarTheme.Dark : TitleBarTheme.Light;
    }

    /// <summary>
    /// A brush of the running theme's resources, such as <c>SystemControlBackgroundAltHighBrush</c>;
    /// under high contrast these carry the system's colours.
    /// </summary>
    public static Brush SystemBrush(string key) => (Brush)Application.Current.Resources[key];

    /// <summary>
    /// The settings raise their events off the UI thread, so the comparison and Changed run on it.
    /// </summary>
    private void Recheck() => _services.Scheduler.Schedule(TimeSpan.Zero, () =>
    {
        var (theme, highContrast) = Read();
        if (theme == Current && highContrast == IsHighContrast)
        {
            return;
        }
        (Current, IsHighContrast) = (theme, highContrast);
        Changed?.Invoke(this, EventArgs.Empty);
    });

    private (ElementTheme Theme, bool HighContrast) Read()
    {
        // Windows draws light text on a dark background, so a light foreground means dark mode.
        var text = _settings.GetColorValue(UIColorType.Foreground);
        var dark = 5 * text.G + 2 * text.R + text.B > 8 * 128;
        return (dark ? ElementTheme.Dark : ElementTheme.Light, _accessibility.HighContrast);
    }
}
