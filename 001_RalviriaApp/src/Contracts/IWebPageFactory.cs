using Ralviria.App.Contracts;

namespace Ralviria.App.Contracts;

/// <summary>The edit-menu commands a web page can be asked to carry out itself.</summary>
public enum PageCommand { Undo, Redo, Cut, Copy, Paste, SelectAll, Save }

/// <summary>
/// Every web surface is built here, each bound to one window so its screens never cross windows.
/// </summary>
public interface IWebPageFactory
{
    /// <summary>
    /// A WebView2 screen for <paramref name="url"/> in the given role and window: list side, modal
    /// dialog, sign-in surface, or a screen of a note window.
    /// </summary>
    IWebPageScreen CreatePage(Uri url, WebPageRole role, IAppWindow window, VisitOptions? options = null);

    /// <summary>Create the note surface for this window. Owned by the caller. Each window creates its own.</summary>
    INotePane CreateNotePane(IAppWindow window);

    /// <summary>Create this window's dialog presenter; the caller owns it.</summary>
    IModalPresenter CreateModalPresenter(IAppWindow window);
}

/// <summary>The screens a WebView2 can be playing.</summary>
public enum WebPageRole { ListSide, NotePane, Modal, SignIn, NoteWindow }
