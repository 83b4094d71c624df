namespace Ralviria.App.Shell;

/// <summary>The regions of a window.</summary>
public enum WindowRegion
{
    /// <summary>
    /// None means a point outside every region.
    /// </summary>
    None,
    Sidebar,
    ListSide,
    Pane,
}
