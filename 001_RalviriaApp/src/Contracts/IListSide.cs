using Ralviria.Core.Routing;

namespace Ralviria.App.Contracts;

/// <summary>
/// Stacks the screens of the list side; this contract is how the window asks for a push.
/// </summary>
public interface IListSide
{
    /// <summary>
    /// Null only while the stack is empty.
    /// </summary>
    IListSideScreen? Top { get; }
    /// <summary>
    /// Ordered bottom to top; Top is the last entry.
    /// </summary>
    IReadOnlyList<IListSideScreen> Screens { get; }

    /// <summary>Push <paramref name="screen"/> with the given presentation, animating when the
    /// navigator decided it should.</summary>
    void Show(IListSideScreen screen, WebPresentation presentation, bool animated = true);

    /// <summary>Remove the top screen if there's another beneath it. Returns whether it did.</summary>
    bool Pop();

    /// <summary>Remove every screen above <paramref name="screen"/>.</summary>
    void PopTo(IListSideScreen screen);

    /// <summary>Remove <paramref name="screen"/> wherever it is.</summary>
    void Remove(IListSideScreen screen);

    /// <summary>
    /// Raised after any push, pop or removal that changes which screen is in front.
    /// </summary>
    event EventHandler TopChanged;
}
