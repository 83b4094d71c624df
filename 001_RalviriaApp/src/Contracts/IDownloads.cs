namespace Ralviria.App.Contracts;

/// <summary>Saving a file the site served, end to end, in one place; every download control and every
/// web view's context menu goes through it.</summary>
public interface IDownloads
{
    /// <summary>
    /// Takes the window so any save prompt or failure toast lands on the window that asked.
    /// </summary>
    Task DownloadAsync(Uri url, IAppWindow window);
}
