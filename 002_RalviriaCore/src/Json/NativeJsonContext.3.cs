#pragma warning disable CA1510

using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;
using Ralviria.Core.Restoration;

namespace Ralviria.Core.Json;

// Source-generated serializer context for every Ralviria read/write DTO. Trimming- and AOT-safe.
// The shared options use snake_case names, accept numbers written as strings, drop nulls on
// write and serialize enums as strings.
[JsonSourceGenerationOptions(
    PropertyNamingPolicy = JsonKnownNamingPolicy.SnakeCaseLower,
    NumberHandling = JsonNumberHandling.AllowReadingFromString,
    DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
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
[JsonSerializable(typeof(WindowSet))]
[JsonSerializable(typeof(NativeNote[]))]
[JsonSerializable(typeof(Dictionary<string, string>))]
public sealed partial class NativeJsonContext : JsonSerializerContext;
