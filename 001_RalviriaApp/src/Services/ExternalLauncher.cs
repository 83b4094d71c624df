using System.Runtime.InteropServices;
using Ralviria.App.Contracts;
using Windows.System;

namespace Ralviria.App.Services;

/// <summary>
/// Opens a URL in the default browser, or in the app that owns its scheme.
/// </summary>
public sealed class ExternalLauncher : IExternalLauncher
{
    /// <summary>
    /// False when Windows did not launch anything, including when it refused the URL.
    /// </summary>
    public async Task<bool> OpenAsync(Uri url)
    {
        try
        {
            return await Launcher.LaunchUriAsync(url);
        }
        catch (Exception error) when (error is COMException or ArgumentException or UnauthorizedAccessException)
        {
            return false;
        }
    }
}
