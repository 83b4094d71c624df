using Ralviria.App.Theme;

namespace Ralviria.App.Contracts;

/// <summary>
/// The app's theme. Exposes <see cref="Brush"/> so any native piece can draw from the palette.
/// </summary>
public interface IThemeService
{
    /// <summary>
    /// The effective theme; subscribe to Changed to repaint native pieces.
    /// </summary>
    Microsoft.UI.Xaml.ElementTheme Current { get; }
    event EventHandler? Changed;

    /// <summary>System → High Contrast on — colors retire in favor of the system's.</summary>
    bool IsHighContrast { get; }

    /// <summary>
    /// Under high contrast the returned brush follows system colors, not the palette.
    /// </summary>
    Microsoft.UI.Xaml.Media.Brush Brush(PaletteColor color);
}
