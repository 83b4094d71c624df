using Ralviria.Core.Routing;

namespace Ralviria.App.Contracts;

/// <summary>
/// Builds the native list screen for a list route — or nothing, for a route there's no screen for,
/// which stays a web page. The list side and the pane are each per window.
/// </summary>
public interface IListScreenFactory
{
    /// <summary>
    /// Null is a normal answer, meaning the route stays a web page rather than an error.
    /// </summary>
    INativeListScreen? Create(ListRoute route, Uri url, IAppWindow window);
}
