using System;
using System.IO;

namespace Ralviria.App.Contracts;

/// <summary>The app's folder under the current user's local application data.</summary>
public sealed record AppPaths(string Root)
{
    public string SettingsFile => Path.Combine(Root, "settings.json");
    /// <summary>Where open windows are recorded.</summary>
    public string WindowsFile => Path.Combine(Root, "windows.json");
    /// <summary>
    /// Cached list answers live under a Cache subfolder, apart from settings and window records.
    /// </summary>
    public string ListCache => Path.Combine(Root, "Cache", "native-lists");
    /// <summary>The WebView2 user data folder.</summary>
    public string WebViewData => Path.Combine(Root, "WebView2");

    /// <summary>The current user's app folder.</summary>
    public static AppPaths ForCurrentUser() =>
        new(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Ralviria"));
}
