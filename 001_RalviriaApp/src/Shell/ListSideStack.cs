using Ralviria.App.Contracts;
using Ralviria.Core.Routing;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml.Controls;

namespace Ralviria.App.Shell;

/// <summary>
/// The list side's stack of lists, one visible at a time, with the target
/// presentation deciding what lands on top, and Escape walking one level back.
/// </summary>
public sealed class ListSideStack : IListSide
{
    private readonly List<IListSideScreen> _screens = new();

    public ListSideStack()
    {
        View = new Grid();
    }

    public Grid View { get; }

    /// <summary>The screen showing now.</summary>
    public IListSideScreen? Top => _screens.LastOrDefault();

    public IReadOnlyList<IListSideScreen> Screens => _screens;

    /// <summary>Raised after the top screen changes, for the heading to catch up.</summary>
    public event EventHandler? TopChanged;

    /// <summary>
    /// Show a screen, disposed as the presentation says: replace the screen
    /// beneath it, clear the stack, go back one level instead, or stack on it.
    /// </summary>
    public void Show(IListSideScreen screen, WebPresentation presentation, bool animated = true)
    {
        // The leaving screen hears Disappeared before the stack changes; Pop tells it itself, and
        // only when there is a screen beneath to go back to.
        if (presentation != WebPresentation.Pop)
        {
            Top?.Disappeared();
        }
        switch (presentation)
        {
            case WebPresentation.Replace:
                // On an empty stack Replace acts like a plain push.
                if (_screens.Count > 0)
                {
                    DisposeAt(_screens.Count - 1);
                }
                break;
            case WebPresentation.Root:
                while (_screens.Count > 0)
                {
                    DisposeAt(_screens.Count - 1);
                }
                break;
            // Pop ignores the screen passed in; with one screen or none, Pop returns false and
            // nothing changes.
            case WebPresentation.Pop:
                Pop();
                return;
        }
        _screens.Add(screen);
        ShowTop();
    }

    /// <summary>Back one level. False with nothing beneath, so Escape can cascade on.</summary>
    public bool Pop()
    {
        // The last screen is never popped, so Escape falls through to the next handler.
        if (_screens.Count <= 1)
        {
            return false;
        }
        Top?.Disappeared();
        DisposeAt(_screens.Count - 1);
        ShowTop();
        return true;
    }

    /// <summary>Back to a lower screen.</summary>
    public void PopTo(IListSideScreen screen)
    {
        var index = _screens.IndexOf(screen);
        // An unknown screen, or one already on top, leaves the stack as it is.
        if (index < 0 || index == _screens.Count - 1)
        {
            return;
        }
        Top?.Disappeared();
        while (_screens.Count - 1 > index)
        {
            DisposeAt(_screens.Count - 1);
        }
        ShowTop();
    }

    /// <summary>Drop a screen that closed itself.</summary>
    public void Remove(IListSideScreen screen)
    {
        var index = _screens.IndexOf(screen);
        if (index < 0)
        {
            return;
        }
        // Removing a lower screen leaves the visible one in place, so only losing the top redraws.
        var wasTop = index == _screens.Count - 1;
        DisposeAt(index);
        if (wasTop)
        {
            ShowTop();
        }
    }

    private void ShowTop()
    {
        // The grid holds only the top screen's view; ones beneath stay in the list but out of the
        // tree.
        View.Children.Clear();
        if (Top is { } screen)
        {
            View.Children.Add(screen.View);
            screen.Appeared();
        }
        // Raised even when the stack is empty, so the heading can clear.
        TopChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Take the screen off the stack and the view, and dispose it at low priority
    /// on the dispatcher, or at once when that is not possible.
    /// </summary>
    private void DisposeAt(int index)
    {
        var screen = _screens[index];
        _screens.RemoveAt(index);
        // Only the top screen's view is ever in the grid, so lower screens may not be there.
        if (View.Children.Contains(screen.View))
        {
            View.Children.Remove(screen.View);
        }
        var queue = DispatcherQueue.GetForCurrentThread();
        // Disposal waits for the dispatcher so the screen finishes its current work first; with no
        // queue on this thread, or if queueing fails, it is disposed at once.
        if (queue is null || !queue.TryEnqueue(DispatcherQueuePriority.Low, screen.Dispose))
        {
            screen.Dispose();
        }
    }
}
