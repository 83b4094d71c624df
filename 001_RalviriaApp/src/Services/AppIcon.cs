using Microsoft.UI.Windowing;

namespace Ralviria.App.Services;

/// <summary>
/// The app's icon on a window's title bar and taskbar button.
/// </summary>
public static class AppIcon
{
    /// <summary>Shipped beside the executable (Assets\Ralviria.ico).</summary>
    private static readonly string IconPath = Path.Combine(AppContext.BaseDirectory, "Assets", "Ralviria.ico");

    /// <summary>
    /// Called before the window is activated, since the icon is read when it first shows.
    /// </summary>
    public static void Apply(AppWindow window) => window.SetIcon(IconPath);
}
