using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;
using Ralviria.Core.Restoration;

namespace Ralviria.Core.Json;

// Source-generated Native DTO context.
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
[JsonSerializable(typeof(WindowSet))]
[JsonSerializable(typeof(NativeNote[]))]
[JsonSerializable(typeof(Dictionary<string, string>))]
[JsonSourceGenerationOptions(
    PropertyNamingPolicy = JsonKnownNamingPolicy.SnakeCaseLower,
    DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
    UseStringEnumConverter = true,
    NumberHandling = JsonNumberHandling.AllowReadingFromString)]
public sealed partial class NativeJsonContext : JsonSerializerContext;
