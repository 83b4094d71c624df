using Ralviria.App.Contracts;

namespace Ralviria.App.Web;

/// <summary>
/// Lives on the Web side so the Windows page's XAML need not name the
/// implementations.
/// </summary>
public sealed class WebPageFactory : IWebPageFactory
{
    /// <summary>
    /// Every page, pane and presenter built here shares the same services; only the window differs.
    /// </summary>
    private readonly IAppServices _services;

    public WebPageFactory(IAppServices services)
    {
        _services = services;
    }

    public IWebPageScreen CreatePage(Uri url, WebPageRole role, IAppWindow window, VisitOptions? options = null)
    {
        return new WebPageScreen(_services, window, url, role, options);
    }

    public INotePane CreateNotePane(IAppWindow window)
    {
        return new NotePane(_services, window);
    }

    public IModalPresenter CreateModalPresenter(IAppWindow window)
    {
        return new ModalPresenter(_services, window);
    }
}
