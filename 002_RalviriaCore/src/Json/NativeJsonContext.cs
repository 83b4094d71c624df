using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;
using Ralviria.Core.Restoration;

namespace Ralviria.Core.Json;

// Source-generated serializer context for every Ralviria read/write DTO. Trimming- and AOT-safe.
// The shared options use snake_case names, accept numbers written as strings, drop nulls on
// write and serialize enums as strings.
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
[JsonSerializable(typeof(NativeWriteRequest))]
[JsonSerializable(typeof(WindowSet))]
[JsonSerializable(typeof(NativeNote[]))]
[JsonSerializable(typeof(Dictionary<string, string>))]
[JsonSourceGenerationOptions(
    PropertyNamingPolicy = JsonKnownNamingPolicy.SnakeCaseLower,
    DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
    UseStringEnumConverter = true,
    NumberHandling = JsonNumberHandling.AllowReadingFromString)]
public sealed partial class NativeJsonContext : JsonSerializerContext;
