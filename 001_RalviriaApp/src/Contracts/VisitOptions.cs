namespace Ralviria.App.Contracts;

/// <summary>
/// Options carried by a visit.
/// </summary>
public sealed record VisitOptions
{
    /// <summary>
    /// How the navigator should treat the visit in history.
    /// </summary>
    public Ralviria.Core.Routing.VisitAction Action { get; init; }

    /// <summary>The page served for the visit when it carries its own — a form POST's reply, which
    /// the web part is navigated to with the POST's real URL kept.</summary>
    public string? ResponseHtml { get; init; }

    /// <summary>The POST's reply status.</summary>
    public int? ResponseStatus { get; init; }

    /// <summary>The POST's reply headers, carried like <see cref="ResponseHtml"/>.</summary>
    public IReadOnlyDictionary<string, string>? ResponseHeaders { get; init; }

    /// <summary>
    /// Derived, not stored: any visit carrying a reply body counts as a form response, whatever
    /// ResponseStatus says.
    /// </summary>
    public bool IsFormResponse => ResponseHtml is not null;

    /// <summary>
    /// Whether the visit animates.
    /// </summary>
    public bool Animated { get; init; } = true;
}
