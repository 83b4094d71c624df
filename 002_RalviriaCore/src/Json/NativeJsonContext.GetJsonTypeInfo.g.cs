#nullable disable annotations // Specify nullability context for compatibility with older STJ versions
#nullable disable warnings

namespace Ralviria.Core.Json
{
    public sealed partial class NativeJsonContext : global::System.Text.Json.Serialization.JsonSerializerContext, global::System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver
    {
        global::System.Text.Json.Serialization.Metadata.JsonTypeInfo? global::System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver.GetTypeInfo(global::System.Type type, global::System.Text.Json.JsonSerializerOptions options)
        {
            if (type == typeof((int, string)))
            {
                return Create_ValueTupleInt32String(options);
            }

            if (type == typeof(bool))
            {
                return Create_Boolean(options);
            }

            if (type == typeof(bool?))
            {
                return Create_NullableBoolean(options);
            }

            if (type == typeof(global::Ralviria.Core.Json.NativeBanner))
            {
                return Create_NativeBanner(options);
            }

            if (type == typeof(global::Ralviria.Core.Json.NativeBrowseFolder))
            {
                return Create_NativeBrowseFolder(options);
            }

            if (type == typeof(global::Ralviria.Core.Json.NativeBrowseResponse))
            {
                return Create_NativeBrowseResponse(options);
            }

            if (type == typeof(global::Ralviria.Core.Json.NativeBrowseTeam))
            {
                return Create_NativeBrowseTeam(options);
            }

            if (type == typeof(global::Ralviria.Core.Json.NativeBulkAnswer))
            {
                return Create_NativeBulkAnswer(options);
            }

            if (type == typeof(global::Ralviria.Core.Json.NativeCreatedTag))
            {
                return Create_NativeCreatedTag(options);
            }

            if (type == typeof(global::Ralviria.Core.Json.NativeCrumb))
            {
                return Create_NativeCrumb(options);
            }

            if (type == typeof(global::Ralviria.Core.Json.NativeDashboardResponse))
            {
                return Create_NativeDashboardResponse(options);
            }

            if (type == typeof(global::Ralviria.Core.Json.NativeDashboardTeam))
            {
                return Create_NativeDashboardTeam(options);
            }

            if (type == typeof(global::Ralviria.Core.Json.NativeErrorBody))
            {
                return Create_NativeErrorBody(options);
            }

            if (type == typeof(global::Ralviria.Core.Json.NativeFolderAction))
            {
                return Create_NativeFolderAction(options);
            }

            if (type == typeof(global::Ralviria.Core.Json.NativeFolderDeleteAnswer))
            {
                return Create_NativeFolderDeleteAnswer(options);
            }

            if (type == typeof(global::Ralviria.Core.Json.NativeFolderHeader))
            {
                return Create_NativeFolderHeader(options);
            }

            if (type == typeof(global::Ralviria.Core.Json.NativeFolderOption))
            {
                return Create_NativeFolderOption(options);
            }

            if (type == typeof(global::Ralviria.Core.Json.NativeFolderOptionsResponse))
            {
                return Create_NativeFolderOptionsResponse(options);
            }

            if (type == typeof(global::Ralviria.Core.Json.NativeFolderRow))
            {
                return Create_NativeFolderRow(options);
            }

            if (type == typeof(global::Ralviria.Core.Json.NativeInstructionLayer))
            {
                return Create_NativeInstructionLayer(options);
            }

            if (type == typeof(global::Ralviria.Core.Json.NativeInstructions))
            {
                return Create_NativeInstructions(options);
            }

            if (type == typeof(global::Ralviria.Core.Json.NativeListResponse))
            {
                return Create_NativeListResponse(options);
            }

            if (type == typeof(global::Ralviria.Core.Json.NativeMovePrevious))
            {
                return Create_NativeMovePrevious(options);
            }

            if (type == typeof(global::Ralviria.Core.Json.NativeNote))
            {
                return Create_NativeNote(options);
            }

            if (type == typeof(global::Ralviria.Core.Json.NativeNote[]))
            {
                return Create_NativeNoteArray(options);
            }

            if (type == typeof(global::Ralviria.Core.Json.NativeNudgeCard))
            {
                return Create_NativeNudgeCard(options);
            }

            if (type == typeof(global::Ralviria.Core.Json.NativePlanMeter))
            {
                return Create_NativePlanMeter(options);
            }

            if (type == typeof(global::Ralviria.Core.Json.NativeReferrer))
            {
                return Create_NativeReferrer(options);
            }

            if (type == typeof(global::Ralviria.Core.Json.NativeSearchResponse))
            {
                return Create_NativeSearchResponse(options);
            }

            if (type == typeof(global::Ralviria.Core.Json.NativeSearchScope))
            {
                return Create_NativeSearchScope(options);
            }

            if (type == typeof(global::Ralviria.Core.Json.NativeSetupChip))
            {
                return Create_NativeSetupChip(options);
            }

            if (type == typeof(global::Ralviria.Core.Json.NativeTag))
            {
                return Create_NativeTag(options);
            }

            if (type == typeof(global::Ralviria.Core.Json.NativeTagsResponse))
            {
                return Create_NativeTagsResponse(options);
            }

            if (type == typeof(global::Ralviria.Core.Json.NativeWriteReply))
            {
                return Create_NativeWriteReply(options);
            }

            if (type == typeof(global::Ralviria.Core.Restoration.WindowBounds))
            {
                return Create_WindowBounds(options);
            }

            if (type == typeof(global::Ralviria.Core.Restoration.WindowSet))
            {
                return Create_WindowSet(options);
            }

            if (type == typeof(global::Ralviria.Core.Restoration.WindowState))
            {
                return Create_WindowState(options);
            }

            if (type == typeof(global::System.Collections.Generic.Dictionary<string, string>))
            {
                return Create_DictionaryStringString(options);
            }

            if (type == typeof(global::System.Collections.Generic.IReadOnlyList<global::Ralviria.Core.Json.NativeBrowseFolder>))
            {
                return Create_IReadOnlyListNativeBrowseFolder(options);
            }

            if (type == typeof(global::System.Collections.Generic.IReadOnlyList<global::Ralviria.Core.Json.NativeBrowseTeam>))
            {
                return Create_IReadOnlyListNativeBrowseTeam(options);
            }

            if (type == typeof(global::System.Collections.Generic.IReadOnlyList<global::Ralviria.Core.Json.NativeCrumb>))
            {
                return Create_IReadOnlyListNativeCrumb(options);
            }

            if (type == typeof(global::System.Collections.Generic.IReadOnlyList<global::Ralviria.Core.Json.NativeDashboardTeam>))
            {
                return Create_IReadOnlyListNativeDashboardTeam(options);
            }

            if (type == typeof(global::System.Collections.Generic.IReadOnlyList<global::Ralviria.Core.Json.NativeFolderAction>))
            {
                return Create_IReadOnlyListNativeFolderAction(options);
            }

            if (type == typeof(global::System.Collections.Generic.IReadOnlyList<global::Ralviria.Core.Json.NativeFolderOption>))
            {
                return Create_IReadOnlyListNativeFolderOption(options);
            }

            if (type == typeof(global::System.Collections.Generic.IReadOnlyList<global::Ralviria.Core.Json.NativeFolderRow>))
            {
                return Create_IReadOnlyListNativeFolderRow(options);
            }

            if (type == typeof(global::System.Collections.Generic.IReadOnlyList<global::Ralviria.Core.Json.NativeInstructionLayer>))
            {
                return Create_IReadOnlyListNativeInstructionLayer(options);
            }

            if (type == typeof(global::System.Collections.Generic.IReadOnlyList<global::Ralviria.Core.Json.NativeMovePrevious>))
            {
                return Create_IReadOnlyListNativeMovePrevious(options);
            }

            if (type == typeof(global::System.Collections.Generic.IReadOnlyList<global::Ralviria.Core.Json.NativeNote>))
            {
                return Create_IReadOnlyListNativeNote(options);
            }

            if (type == typeof(global::System.Collections.Generic.IReadOnlyList<global::Ralviria.Core.Json.NativeReferrer>))
            {
                return Create_IReadOnlyListNativeReferrer(options);
            }

            if (type == typeof(global::System.Collections.Generic.IReadOnlyList<global::Ralviria.Core.Json.NativeSearchScope>))
            {
                return Create_IReadOnlyListNativeSearchScope(options);
            }

            if (type == typeof(global::System.Collections.Generic.IReadOnlyList<global::Ralviria.Core.Json.NativeSetupChip>))
            {
                return Create_IReadOnlyListNativeSetupChip(options);
            }

            if (type == typeof(global::System.Collections.Generic.IReadOnlyList<global::Ralviria.Core.Json.NativeTag>))
            {
                return Create_IReadOnlyListNativeTag(options);
            }

            if (type == typeof(global::System.Collections.Generic.IReadOnlyList<global::Ralviria.Core.Restoration.WindowState>))
            {
                return Create_IReadOnlyListWindowState(options);
            }

            if (type == typeof(global::System.Collections.Generic.IReadOnlyList<long>))
            {
                return Create_IReadOnlyListInt64(options);
            }

            if (type == typeof(global::System.Collections.Generic.IReadOnlyList<string>))
            {
                return Create_IReadOnlyListString(options);
            }

            if (type == typeof(global::System.DateTimeOffset))
            {
                return Create_DateTimeOffset(options);
            }

            if (type == typeof(global::System.DateTimeOffset?))
            {
                return Create_NullableDateTimeOffset(options);
            }

            if (type == typeof(global::System.Uri))
            {
                return Create_Uri(options);
            }

            if (type == typeof(int))
            {
                return Create_Int32(options);
            }

            if (type == typeof(int?))
            {
                return Create_NullableInt32(options);
            }

            if (type == typeof(long))
            {
                return Create_Int64(options);
            }

            if (type == typeof(long?))
            {
                return Create_NullableInt64(options);
            }

            if (type == typeof(string))
            {
                return Create_String(options);
            }

            return null;
        }
    }
}
