using System.Collections.Generic;

namespace Ralviria.Core.Json
{
    /// <summary>
    /// The body of a native write. Each write fills only the fields it needs; the others stay null
    /// and are left off the wire.
    /// </summary>
    public sealed class NativeWriteRequest
    {
        /// <summary>The bulk action: archive, unarchive, destroy, restore, move or revert_move.</summary>
        public string? Action { get; set; }
        public IReadOnlyList<long>? Ids { get; set; }
        public long? TeamId { get; set; }
        /// <summary>Where a move files the notes; null for the Inbox.</summary>
        public long? FolderId { get; set; }
        /// <summary>The folder whose children a reorder puts in order; null for the top level.</summary>
        public long? ParentId { get; set; }
        /// <summary>Where a reverted move puts each note back.</summary>
        public IReadOnlyList<NativeMovePrevious>? Prev { get; set; }
        /// <summary>A new tag's name.</summary>
        public string? Name { get; set; }
    }
}
