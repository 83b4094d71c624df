namespace Ralviria.App.Contracts;

/// <summary>
/// Shares a link to a note or list.
/// </summary>
public interface IShareService
{
    /// <summary>
    /// Takes the window because the system share sheet is tied to a window handle.
    /// </summary>
    void ShareLink(Uri url, string title, IAppWindow window);
}
