using System.Collections.Generic;

namespace Ralviria.Core.Json
{
    public static class NativeJson
    {
        /// <summary>The placeholder for a link the server did not send.</summary>
        public static System.Uri Blank { get; } = new("about:blank");
    }

    /// <summary>One note as a list shows it.</summary>
    public sealed class NativeNote
    {
        public long Id { get; set; }
        public string Title { get; set; } = "";
        public System.Uri Url { get; set; } = NativeJson.Blank;
        public System.Uri LinkUrl { get; set; } = NativeJson.Blank;
        public System.DateTimeOffset UpdatedAt { get; set; }
        public System.DateTimeOffset? CreatedAt { get; set; }
        public bool? Favorited { get; set; }
        public string? Summary { get; set; }
        /// <summary>Search matches are marked with <c>**…**</c>.</summary>
        public string? Snippet { get; set; }
        public bool Stale { get; set; }
        public long? TeamId { get; set; }
        public string? TeamName { get; set; }
        /// <summary>The folder the note is in; null for the Inbox.</summary>
        public long? ContainerId { get; set; }
        public string? Location { get; set; }
        public string? Author { get; set; }
        public string? Assistant { get; set; }
        public IReadOnlyList<string> Tags { get; set; } = System.Array.Empty<string>();
        public bool Filable { get; set; }
    }

    /// <summary>One page of notes, as the lists and search answer.</summary>
    public abstract class NativeNotePage
    {
        public string? Title { get; set; }
        public System.Uri? NewNoteUrl { get; set; }
        public string? Sort { get; set; }
        public int Page { get; set; }
        public bool HasMore { get; set; }
        public int? Total { get; set; }
        public string CsrfToken { get; set; } = "";
        public IReadOnlyList<NativeNote> Notes { get; set; } = System.Array.Empty<NativeNote>();
        public NativeBanner? Banner { get; set; }
    }
}
