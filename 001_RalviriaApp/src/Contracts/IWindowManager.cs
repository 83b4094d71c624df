using Ralviria.Core.Restoration;

namespace Ralviria.App.Contracts;

/// <summary>
/// The top-level windows, of which there's one main window plus any number of single-note ones.
/// </summary>
public interface IWindowManager
{
    /// <summary>
    /// Includes the main window and every note window still open.
    /// </summary>
    IReadOnlyList<IAppWindow> All { get; }

    /// <summary>The window that last had focus; the main window while none ever has.</summary>
    IAppWindow Active { get; }

    /// <summary>
    /// A null state opens with default placement.
    /// </summary>
    IAppWindow OpenMainWindow(WindowState? state = null);

    /// <summary>A window opened on one note.</summary>
    IAppWindow OpenNoteWindow(Uri note);

    /// <summary>Launch: restore the windows the saved state lists, or the main one alone when there's
    /// nothing saved or the file can't be read.</summary>
    void RestoreOrOpen();

    /// <summary>Write the windows' current placement.</summary>
    void SaveState();

    /// <summary>Activate the main window routed to <paramref name="url"/>.</summary>
    void Activate(Uri url);

    /// <summary>Quit: ask every window whether it may close yet.</summary>
    Task<bool> PrepareToQuitAsync();

    /// <summary>The asked-for quit.</summary>
    Task QuitAsync(bool alreadyConfirmed = false);
}
