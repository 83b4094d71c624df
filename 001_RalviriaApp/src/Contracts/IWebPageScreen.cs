using System;
using System.Threading.Tasks;
using Microsoft.UI.Xaml;
using Ralviria.Core.Auth;
using Ralviria.Core.Routing;

namespace Ralviria.App.Contracts;

/// <summary>
/// A screen that is a WebView: a settings area, a dashboard, a public page, a form, an error page.
/// <para>
/// Contrast <see cref="INativeListScreen"/>, a screen written in code.
/// </para>
/// </summary>
public interface IWebPageScreen : IListSideScreen, IDisposable
{
    WebPageRole Role { get; }

    /// <summary>Load an arbitrary URL.</summary>
    void Visit(Uri url, VisitOptions? options = null);
    bool GoBack();
    /// <summary>Run a shared edit or data command inside a page.</summary>
    void ExecutePageCommand(PageCommand command);

    /// <summary>
    /// Settles whether this screen may be left for another form. Defaults to allowing.
    /// </summary>
    Task<bool> ConfirmLeavingAsync() => Task.FromResult(true);
}

/// <summary>
/// A note surface shown beside a list.
/// </summary>
public interface INotePane
{
    FrameworkElement View { get; }
    void Show(Uri url);
    /// <summary>Return the pane to its empty state, showing the placeholder.</summary>
    void Clear(string placeholder);
    void Reload();
    bool GoBack();
    Uri? CurrentUrl { get; }
    /// <summary>
    /// The argument may be null when the pane has no current page.
    /// </summary>
    event EventHandler<Uri?> Navigated;

    /// <summary>
    /// The web page screen the pane wraps.
    /// </summary>
    IWebPageScreen Page { get; }

    /// <summary>The note's own title; null until loaded.</summary>
    string? Title { get; }
    event EventHandler TitleChanged;

    /// <summary>
    /// Empty accessors: subscribing and unsubscribing do nothing, so implementers that never raise
    /// this event need not declare it.
    /// </summary>
    public event EventHandler KeptEditing { add { } remove { } }
}
