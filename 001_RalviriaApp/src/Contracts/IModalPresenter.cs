using System;
using System.Threading.Tasks;
using Ralviria.Core.Routing;

namespace Ralviria.App.Contracts;

/// <summary>
/// Presents a modal surface in the window's content area.
/// </summary>
public interface IModalPresenter
{
    /// <summary>
    /// True while a modal surface is shown.
    /// </summary>
    bool IsPresenting { get; }

    /// <summary>Present the first page of a modal flow; completes when the flow finishes or is dismissed.</summary>
    Task PresentAsync(Uri url, ModalKind kind);

    /// <summary>Close the modal programmatically.</summary>
    void Dismiss();

    /// <summary>
    /// Settles whether the modal may be left for another modal or the main screen. Defaults to allowing.
    /// </summary>
    Task<bool> ConfirmLeavingAsync() => Task.FromResult(true);
}
