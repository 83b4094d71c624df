/*
 * Settable data classes model reply bodies for banners, folder listings, search, the dashboard,
 * the browse tree, tags, folder options and bulk or write results. Lists default to empty arrays,
 * strings to empty text or a fixed literal, and required links to NativeJson.Blank, so a freshly
 * built object has no null in those members. The few computed members derive only from stored
 * fields: string flags are compared by exact, case-sensitive equality with literals, and counts
 * choose between a nullable field and a plain one. NativeListResponse and NativeSearchResponse
 * extend NativeNotePage.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Ralviria.Core.Json
{
    public sealed class NativeBanner
    {
        public string Text { get; set; } = "";
        public string Tone { get; set; } = "info";
        public System.Uri? Url { get; set; }

        public string? State { get; set; }
        public System.Uri? DownloadUrl { get; set; }

        /// <summary>
        /// This is an exact, case-sensitive match, so a Tone of "Alert" or "ALERT" leaves IsAlert
        /// false; IsPending and IsReady work the same way on State, so a null State makes both
        /// false.
        /// </summary>
        public bool IsAlert => Tone == "alert";
        public bool IsPending => State == "pending";
        public bool IsReady => State == "ready";

        /// <summary>
        /// Prefers DownloadUrl over Url: with both set the download link wins, with only Url set
        /// that is used, and with neither the result is null.
        /// </summary>
        public System.Uri? ClickUrl => DownloadUrl ?? Url;
    }

    public sealed class NativeListResponse : NativeNotePage
    {
        public NativeFolderHeader? Folder { get; set; }

        /// <summary>
        /// Starts as an empty array rather than null, so code that never receives the list can
        /// still read Count as zero; Shared below follows the same rule.
        /// </summary>
        public IReadOnlyList<NativeFolderRow> Children { get; set; }
            = System.Array.Empty<NativeFolderRow>();

        public IReadOnlyList<NativeFolderRow> Shared { get; set; }
            = System.Array.Empty<NativeFolderRow>();

        public IReadOnlyList<string> Details { get; set; } = System.Array.Empty<string>();
        public string? CaptureAddress { get; set; }
        public NativeInstructions? Instructions { get; set; }
        public System.Uri? ImportUrl { get; set; }
        public NativeBanner? Export { get; set; }
        public IReadOnlyList<NativeSetupChip> Setup { get; set; } = System.Array.Empty<NativeSetupChip>();
    }

    public sealed class NativeFolderRow
    {
        /// <summary>
        /// Nullable here, while NativeBrowseFolder.Id is a plain long that defaults to zero.
        /// </summary>
        public long? Id { get; set; }
        public string Name { get; set; } = "";
        public System.Uri Url { get; set; } = NativeJson.Blank;
        public string? Emoji { get; set; }
        public string? Description { get; set; }
        public int NotesCount { get; set; }
        public int? ItemsCount { get; set; }
        public string? Owner { get; set; }

        /// <summary>
        /// Prefers ItemsCount when it is present: ItemsCount 3 with NotesCount 5 gives (3, "item"),
        /// and ItemsCount null gives (5, "note"); the noun is always singular.
        /// </summary>
        public (int Count, string Noun) ShownCount =>
            ItemsCount is {} items ? (items, "item") : (NotesCount, "note");
    }

    public sealed class NativeFolderHeader
    {
        public string? Description { get; set; }

        public IReadOnlyList<NativeCrumb> Crumbs { get; set; } = System.Array.Empty<NativeCrumb>();

        public string? NegativeSpace { get; set; }
        public bool Shared { get; set; }
        /// <summary>
        /// Nullable, so an unset value stays distinct from an explicit false, unlike Shared above,
        /// which defaults to false.
        /// </summary>
        public bool? CanShare { get; set; }
        public System.Uri? LinkUrl { get; set; }
        public NativeInstructions? Instructions { get; set; }
        /// <summary>
        /// Unlike the other lists, this one has no empty default, so it is null until set.
        /// </summary>
        public IReadOnlyList<NativeFolderAction>? Actions { get; set; }
    }

    public sealed class NativeCrumb
    {
        public string Name { get; set; } = "";
        public System.Uri Url { get; set; } = NativeJson.Blank;
    }

    public sealed class NativeFolderAction
    {
        public string Title { get; set; } = "";
        /// <summary>
        /// Defaults to "open", so a fresh action reports IsOpen true; any Kind other than the three
        /// literals makes IsOpen, IsCopy and IsWrite all false, and at most one of them can be
        /// true.
        /// </summary>
        public string Kind { get; set; } = "open";
        public System.Uri Url { get; set; } = NativeJson.Blank;

        public string? Icon { get; set; }
        public string? Method { get; set; }
        public string? Confirm { get; set; }
        public string? After { get; set; }

        public bool IsOpen => Kind == "open";
        public bool IsCopy => Kind == "copy";
        public bool IsWrite => Kind == "write";
    }

    public sealed class NativeInstructions
    {
        public IReadOnlyList<NativeInstructionLayer> Layers { get; set; } = System.Array.Empty<NativeInstructionLayer>();
        public System.Uri? AddUrl { get; set; }
        public System.Uri? EditUrl { get; set; }
    }

    public sealed class NativeInstructionLayer
    {
        public string Label { get; set; } = "";
        public string Body { get; set; } = "";
        public bool Current { get; set; }
        /// <summary>
        /// Each layer carries its own optional edit link alongside the container-level EditUrl in
        /// NativeInstructions.
        /// </summary>
        public System.Uri? EditUrl { get; set; }
    }

    public sealed class NativeSetupChip
    {
        public string Label { get; set; } = "";
        public System.Uri Url { get; set; } = NativeJson.Blank;
        /// <summary>
        /// Defaults to "field"; no member here interprets it.
        /// </summary>
        public string Kind { get; set; } = "field";
    }

    public sealed class NativeSearchResponse : NativeNotePage
    {
        public string Query { get; set; } = "";
        /// <summary>
        /// Defaults to "all" while Scopes starts empty, so the default value need not match any
        /// listed NativeSearchScope.Value.
        /// </summary>
        public string Scope { get; set; } = "all";
        public IReadOnlyList<NativeSearchScope> Scopes { get; set; } = System.Array.Empty<NativeSearchScope>();
    }

    public sealed class NativeSearchScope
    {
        public string Label { get; set; } = "";
        public string Value { get; set; } = "";
    }

    public sealed class NativeDashboardResponse
    {
        public bool WebOnly { get; set; }
        public string? CsrfToken { get; set; }
        public NativeNudgeCard? Card { get; set; }
        public NativeBanner? Banner { get; set; }
        public NativePlanMeter? PlanMeter { get; set; }
        public int? InboxCount { get; set; }
        public bool Admin { get; set; }

        /// <summary>
        /// True only when there is no Card and all four lists are empty; Banner, PlanMeter,
        /// InboxCount and Admin do not count, so a dashboard that shows only a banner still reports
        /// empty.
        /// </summary>
        public bool IsEmpty => Card == null && Folders.Count == 0 && Teams.Count == 0
            && Favorites.Count == 0 && Recent.Count == 0;

        public IReadOnlyList<NativeFolderRow> Folders { get; set; }
            = System.Array.Empty<NativeFolderRow>();

        public IReadOnlyList<NativeDashboardTeam> Teams { get; set; }
            = System.Array.Empty<NativeDashboardTeam>();

        public IReadOnlyList<NativeNote> Favorites { get; set; } = System.Array.Empty<NativeNote>();
        public IReadOnlyList<NativeNote> Recent { get; set; } = System.Array.Empty<NativeNote>();
    }

    public sealed class NativeNudgeCard
    {
        public string Key { get; set; } = "";
        public string Title { get; set; } = "";
        public string Body { get; set; } = "";

        public string? CtaVariant { get; set; }
        public string? Symbol { get; set; }
        public string? CtaLabel { get; set; }
        public System.Uri? CtaUrl { get; set; }
        public string? DismissPath { get; set; }

        /// <summary>
        /// True only for the exact literal "soft"; a null CtaVariant gives false.
        /// </summary>
        public bool IsSoft => CtaVariant == "soft";
    }

    public sealed class NativePlanMeter
    {
        public int Used { get; set; }
        /// <summary>
        /// Nothing here ties Used to Limit, so a Used above Limit or a zero Limit is held as given.
        /// </summary>
        public int Limit { get; set; }
        public string Label { get; set; } = "";
        public System.Uri Url { get; set; } = NativeJson.Blank;
    }

    public sealed class NativeDashboardTeam
    {
        public string Name { get; set; } = "";
        public System.Uri Url { get; set; } = NativeJson.Blank;

        public System.Uri? NewNoteUrl { get; set; }
        public System.Uri? InviteUrl { get; set; }
        public IReadOnlyList<NativeFolderRow> Folders { get; set; }
            = System.Array.Empty<NativeFolderRow>();

        public IReadOnlyList<NativeNote> Notes { get; set; } = System.Array.Empty<NativeNote>();
    }

    public sealed class NativeBrowseResponse
    {
        public IReadOnlyList<NativeBrowseFolder> Personal { get; set; } = System.Array.Empty<NativeBrowseFolder>();
        public IReadOnlyList<NativeBrowseFolder> Shared { get; set; } = System.Array.Empty<NativeBrowseFolder>();
        public int TagsCount { get; set; }
        public bool Admin { get; set; }
        public bool? InstructionsCustomized { get; set; }
        public System.Uri? FinishSetupUrl { get; set; }
        public string? FinishSetupDetail { get; set; }
        public int? InboxCount { get; set; }
        public IReadOnlyList<NativeBrowseTeam> Teams { get; set; } = System.Array.Empty<NativeBrowseTeam>();
        public IReadOnlyList<string> HiddenRows { get; set; } = System.Array.Empty<string>();
        public string? CsrfToken { get; set; }
    }

    public sealed class NativeBrowseFolder
    {
        public long Id { get; set; }
        public string Name { get; set; } = "";
        public System.Uri Url { get; set; } = NativeJson.Blank;
        public string? Emoji { get; set; }
        public int NotesCount { get; set; }
        public int? ItemsCount { get; set; }
        public string? Owner { get; set; }
        public bool? Deletable { get; set; }
        public bool? Expanded { get; set; }
        /// <summary>
        /// Each folder holds its own children, forming a tree of any depth; the empty default ends
        /// each branch.
        /// </summary>
        public IReadOnlyList<NativeBrowseFolder> Children { get; set; } = System.Array.Empty<NativeBrowseFolder>();

        /// <summary>
        /// Follows the same rule as NativeFolderRow.ShownCount: a present ItemsCount wins and sets
        /// the noun to "item", and otherwise NotesCount is paired with "note".
        /// </summary>
        public (int Count, string Noun) ShownCount =>
            ItemsCount is {} items ? (items, "item") : (NotesCount, "note");
    }

    public sealed class NativeBrowseTeam
    {
        public long? Id { get; set; }
        public string Name { get; set; } = "";
        public System.Uri Url { get; set; } = NativeJson.Blank;
        public IReadOnlyList<NativeBrowseFolder> Folders { get; set; } = System.Array.Empty<NativeBrowseFolder>();
        public bool? CanReorder { get; set; }
    }

    public sealed class NativeTagsResponse
    {
        /// <summary>
        /// Defaults to "Tags" rather than an empty string.
        /// </summary>
        public string Title { get; set; } = "Tags";
        public IReadOnlyList<NativeTag> Tags { get; set; } = System.Array.Empty<NativeTag>();
        public string? CsrfToken { get; set; }
    }

    public sealed class NativeTag
    {
        public long Id { get; set; }
        public string Name { get; set; } = "";
        public System.Uri Url { get; set; } = NativeJson.Blank;
        public int NotesCount { get; set; }
    }

    public sealed class NativeFolderOptionsResponse
    {
        public IReadOnlyList<NativeFolderOption> Folders { get; set; } = System.Array.Empty<NativeFolderOption>();
    }

    public sealed class NativeFolderOption
    {
        public long? Id { get; set; }
        public string Name { get; set; } = "";
        /// <summary>
        /// With no children list, nesting is carried only by Depth in a flat sequence of options.
        /// </summary>
        public int Depth { get; set; }
        public string? Emoji { get; set; }
    }

    public sealed class NativeBulkAnswer
    {
        /// <summary>
        /// Each entry pairs a note with a container id; ContainerId is nullable, so a null there is
        /// kept as a value of its own.
        /// </summary>
        public IReadOnlyList<NativeMovePrevious> Prev { get; set; } = System.Array.Empty<NativeMovePrevious>();
        /// <summary>
        /// Has no empty default, so an unset Ids stays null, which is distinct from an empty list.
        /// </summary>
        public IReadOnlyList<long>? Ids { get; set; }
        public IReadOnlyList<NativeReferrer> Referrers { get; set; } = System.Array.Empty<NativeReferrer>();
        public string? Error { get; set; }
    }

    public sealed class NativeMovePrevious
    {
        public long NoteId { get; set; }
        public long? ContainerId { get; set; }
    }

    public sealed class NativeReferrer
    {
        public long Id { get; set; }
        public string Title { get; set; } = "";
        public System.Uri Url { get; set; } = NativeJson.Blank;
        public IReadOnlyList<string> References { get; set; } = System.Array.Empty<string>();
        public bool Index { get; set; }
    }

    public sealed class NativeFolderDeleteAnswer
    {
        /// <summary>
        /// A plain count that defaults to zero, held alongside optional Notice and Error texts that
        /// may both be set.
        /// </summary>
        public int Deleted { get; set; }
        public string? Notice { get; set; }
        public string? Error { get; set; }
    }

    public sealed class NativeWriteReply
    {
        public string? Notice { get; set; }
        public string? Error { get; set; }
    }

    public sealed class NativeCreatedTag
    {
        public long Id { get; set; }
        public string Name { get; set; } = "";
        public System.Uri Url { get; set; } = NativeJson.Blank;
    }

    public sealed class NativeErrorBody
    {
        public string? Error { get; set; }
    }
}
