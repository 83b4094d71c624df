using Ralviria.Core.Commands;

namespace Ralviria.App.Contracts;

/// <summary>The app commands of one window, and the keyboard shortcuts that reach them.</summary>
public interface IAppCommands
{
    /// <summary>
    /// Paired with CanExecuteChanged so menu items can re-query after state moves.
    /// </summary>
    bool CanExecute(AppCommand command);
    void Execute(AppCommand command);
    /// <summary>
    /// Returns whether the key was consumed, so an unhandled shortcut can fall through to the
    /// focused control or web page.
    /// </summary>
    bool TryHandleKey(KeyModifiers modifiers, int virtualKey);
    event EventHandler? CanExecuteChanged;
}
