using Ralviria.Core.Auth;
using Ralviria.Core.Commands;
using Ralviria.Core.Lists;
using Ralviria.Core.Restoration;

namespace Ralviria.App.Contracts;

/// <summary>
/// Everything a window's content hangs off — one per top-level window, main and note alike.
/// </summary>
public interface IAppWindow
{
    /// <summary>Stable across restarts.</summary>
    string Id { get; }

    IAppServices Services { get; }
    Microsoft.UI.Xaml.Window Window { get; }
    Microsoft.UI.Xaml.XamlRoot XamlRoot { get; }

    /// <summary>Whether this window was opened on a note.</summary>
    bool IsNoteWindow { get; }

    /// <summary>
    /// Per window, but sign-in itself is observed across windows through IWebSession.SignedIn.
    /// </summary>
    bool IsSignedIn { get; }
    INavigator Navigator { get; }
    IListSide ListSide { get; }
    /// <summary>Each window has its own — the main window and a note window each show their own note.</summary>
    INotePane Pane { get; }
    /// <summary>The note the pane is open against, kept per window.</summary>
    NotePaneState PaneState { get; }
    /// <summary>
    /// Created per window by IWebPageFactory.CreateModalPresenter and owned by the window.
    /// </summary>
    IModalPresenter Modals { get; }
    ISidebar Sidebar { get; }
    IToastPresenter Toasts { get; }
    IAppCommands Commands { get; }

    /// <summary>
    /// Touches only this window's title.
    /// </summary>
    void SetTitle(string title);
    /// <summary>
    /// The placement snapshot IWindowManager.SaveState writes and OpenMainWindow accepts back.
    /// </summary>
    WindowState CaptureState();
    void Activate();
    void Close();
    /// <summary>True once <see cref="Close"/> has run. A query.</summary>
    bool IsClosed { get; }
    /// <summary>Raised when the window closes.</summary>
    event EventHandler? Closed;
}
