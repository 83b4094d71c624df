using System;

namespace Ralviria.App.Web;

/// <summary>
/// Where failures that must not crash the app are reported.
/// </summary>
public static class WebLog
{
    /// <summary>
    /// Every report ends here; at present this method does nothing with the failure.
    /// </summary>
    public static void Failed(string where, Exception error)
    {
    }

    /// <summary>Runs an action, reporting its failure instead of throwing it.</summary>
    public static void Guard(string where, Action action)
    {
        // Every exception is caught, including ones from the logging itself.
        try { action(); } catch (Exception error) { Failed(where, error); }
    }
}
