namespace Ralviria.App.Contracts;

/// <summary>
/// Opens a URL outside the app.
/// </summary>
public interface IExternalLauncher
{
    /// <summary>
    /// The bool reports whether the launch went through, so callers can react to a refusal.
    /// </summary>
    Task<bool> OpenAsync(Uri url);
}
