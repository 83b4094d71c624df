using Ralviria.Core.Api;

namespace Ralviria.App.Contracts;

/// <summary>One row in the move-note picker.</summary>
/// <param name="FolderId">The collection the note goes to; <c>null</c> is "No collection".</param>
/// <param name="Title">The collection's name.</param>
public sealed record MoveChoice(long? FolderId, string Title);
