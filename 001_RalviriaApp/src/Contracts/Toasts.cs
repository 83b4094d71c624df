using System;
using System.Threading.Tasks;

namespace Ralviria.App.Contracts;

/// <summary>One toast action. <paramref name="Run"/> performs it.</summary>
public sealed record ToastAction(string Title, Func<Task> Run);

/// <summary>
/// Event data carrying the window involved and a location.
/// </summary>
public sealed class AuthEventArgs(IAppWindow window, string location) : EventArgs
{
    /// <summary>
    /// Both values are fixed at construction; handlers read them and cannot replace them.
    /// </summary>
    public IAppWindow Window { get; } = window;
    public string Location { get; } = location;
}
