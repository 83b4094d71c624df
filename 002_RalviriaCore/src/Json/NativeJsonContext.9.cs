namespace Ralviria.Core.Json;

using System.Text.Json.Serialization;

/// <summary>
///     Source-generated JSON context for the native wire shapes.
/// </summary>
[JsonSourceGenerationOptions(
    PropertyNamingPolicy = JsonKnownNamingPolicy.SnakeCaseLower,
    DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
    NumberHandling = JsonNumberHandling.AllowReadingFromString,
    UseStringEnumConverter = true)]
[JsonSerializable(typeof(NativeListResponse))]
[JsonSerializable(typeof(NativeSearchResponse))]
[JsonSerializable(typeof(NativeDashboardResponse))]
[JsonSerializable(typeof(NativeBrowseResponse))]
[JsonSerializable(typeof(NativeTagsResponse))]
[JsonSerializable(typeof(NativeFolderOptionsResponse))]
[JsonSerializable(typeof(NativeBulkAnswer))]
[JsonSerializable(typeof(NativeFolderDeleteAnswer))]
[JsonSerializable(typeof(NativeWriteReply))]
[JsonSerializable(typeof(NativeCreatedTag))]
[JsonSerializable(typeof(NativeErrorBody))]
[JsonSerializable(typeof(Restoration.WindowSet))]
[JsonSerializable(typeof(NativeNote[]))]
[JsonSerializable(typeof(Dictionary<string, string>))]
public sealed partial class NativeJsonContext : JsonSerializerContext;
