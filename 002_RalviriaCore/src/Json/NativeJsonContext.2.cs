namespace Ralviria.Core.Json;

using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;
using Ralviria.Core.Restoration;

/// <summary>
/// Source-generated serializer metadata for the native client's wire shapes,
/// using snake_case property names throughout.
/// </summary>
[JsonSourceGenerationOptions(
    PropertyNamingPolicy = JsonKnownNamingPolicy.SnakeCaseLower,
    NumberHandling = JsonNumberHandling.AllowReadingFromString,
    DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
    UseStringEnumConverter = true)]
[JsonSerializable(typeof(WindowSet))]
// Response DTOs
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
// Collections
[JsonSerializable(typeof(NativeNote[]))]
[JsonSerializable(typeof(Dictionary<string, string>))]
public sealed partial class NativeJsonContext : JsonSerializerContext;
