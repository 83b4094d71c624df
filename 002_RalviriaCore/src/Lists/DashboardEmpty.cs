namespace Ralviria.Core.Lists;

// The empty state a dashboard list shows, with up to two actions.
public sealed record DashboardEmpty(
    string Symbol,
    string Title,
    string Description,
    string? ActionLabel = null,
    Uri? ActionUrl = null,
    string? SecondaryLabel = null,
    Uri? SecondaryUrl = null
);
