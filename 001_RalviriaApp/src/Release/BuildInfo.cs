using System.Reflection;
using Velopack.Locators;

namespace Ralviria.App.Release;

/// <summary>
/// What this build is, as shown to the user.
/// </summary>
public static class BuildInfo
{
    /// <summary>
    /// The version shown in About and in the "newest version" toast: the installed version when
    /// the setup package laid this copy down, otherwise the version the assembly was built with.
    /// </summary>
    public static string Version { get; } = Installed() ?? Built();

    private static string? Installed()
    {
        try
        {
            return VelopackLocator.IsCurrentSet ? VelopackLocator.Current.CurrentlyInstalledVersion?.ToString() : null;
        }
        catch (Exception)
        {
            // Any failure falls back to the built version rather than leaving About blank.
            return null;
        }
    }

    private static string Built()
    {
        var assembly = typeof(BuildInfo).Assembly;
        var version = assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion
                      ?? assembly.GetName().Version?.ToString()
                      ?? "";
        // The build metadata after '+' is the source revision, which means nothing to the reader.
        var plus = version.IndexOf('+');
        return plus < 0 ? version : version[..plus];
    }
}
