using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;
namespace Ralviria.Core.Json;
public sealed partial class NativeJsonContext : JsonSerializerContext, IJsonTypeInfoResolver
{
        private JsonTypeInfo<NativeBrowseFolder> Create_NativeBrowseFolder(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::Ralviria.Core.Json.NativeBrowseFolder>(options, out JsonTypeInfo<global::Ralviria.Core.Json.NativeBrowseFolder> jsonTypeInfo))
            {
                JsonObjectInfoValues<global::Ralviria.Core.Json.NativeBrowseFolder> objectInfo = new JsonObjectInfoValues<global::Ralviria.Core.Json.NativeBrowseFolder>
                {
                    ObjectCreator = static () => new global::Ralviria.Core.Json.NativeBrowseFolder(),
                    PropertyMetadataInitializer = _ => NativeBrowseFolderPropInit(options),
                    SerializeHandler = NativeBrowseFolderSerializeHandler,
                    NumberHandling = default,
                };
                jsonTypeInfo = JsonMetadataServices.CreateObjectInfo(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        private static JsonPropertyInfo[] NativeBrowseFolderPropInit(JsonSerializerOptions options)
        {
            JsonPropertyInfo[] properties = new JsonPropertyInfo[11];
            var info0 = new JsonPropertyInfoValues<global::System.Int64>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Ralviria.Core.Json.NativeBrowseFolder),
                Converter = null,
                Getter = static obj => ((global::Ralviria.Core.Json.NativeBrowseFolder)obj).Id,
                Setter = static (obj, value) => ((global::Ralviria.Core.Json.NativeBrowseFolder)obj).Id = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Id",
                JsonPropertyName = null,
            };
            properties[0] = JsonMetadataServices.CreatePropertyInfo(options, info0);
            var info1 = new JsonPropertyInfoValues<global::System.String>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Ralviria.Core.Json.NativeBrowseFolder),
                Converter = null,
                Getter = static obj => ((global::Ralviria.Core.Json.NativeBrowseFolder)obj).Name,
                Setter = static (obj, value) => ((global::Ralviria.Core.Json.NativeBrowseFolder)obj).Name = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Name",
                JsonPropertyName = null,
            };
            properties[1] = JsonMetadataServices.CreatePropertyInfo(options, info1);
            var info2 = new JsonPropertyInfoValues<global::System.String?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Ralviria.Core.Json.NativeBrowseFolder),
                Converter = null,
                Getter = static obj => ((global::Ralviria.Core.Json.NativeBrowseFolder)obj).Emoji,
                Setter = static (obj, value) => ((global::Ralviria.Core.Json.NativeBrowseFolder)obj).Emoji = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Emoji",
                JsonPropertyName = null,
            };
            properties[2] = JsonMetadataServices.CreatePropertyInfo(options, info2);
            var info3 = new JsonPropertyInfoValues<global::System.Int32>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Ralviria.Core.Json.NativeBrowseFolder),
                Converter = null,
                Getter = static obj => ((global::Ralviria.Core.Json.NativeBrowseFolder)obj).NotesCount,
                Setter = static (obj, value) => ((global::Ralviria.Core.Json.NativeBrowseFolder)obj).NotesCount = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "NotesCount",
                JsonPropertyName = null,
            };
            properties[3] = JsonMetadataServices.CreatePropertyInfo(options, info3);
            var info4 = new JsonPropertyInfoValues<int?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Ralviria.Core.Json.NativeBrowseFolder),
                Converter = null,
                Getter = static obj => ((global::Ralviria.Core.Json.NativeBrowseFolder)obj).ItemsCount,
                Setter = static (obj, value) => ((global::Ralviria.Core.Json.NativeBrowseFolder)obj).ItemsCount = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "ItemsCount",
                JsonPropertyName = null,
            };
            properties[4] = JsonMetadataServices.CreatePropertyInfo(options, info4);
            var info5 = new JsonPropertyInfoValues<global::System.String?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Ralviria.Core.Json.NativeBrowseFolder),
                Converter = null,
                Getter = static obj => ((global::Ralviria.Core.Json.NativeBrowseFolder)obj).Owner,
                Setter = static (obj, value) => ((global::Ralviria.Core.Json.NativeBrowseFolder)obj).Owner = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Owner",
                JsonPropertyName = null,
            };
            properties[5] = JsonMetadataServices.CreatePropertyInfo(options, info5);
            var info6 = new JsonPropertyInfoValues<global::System.Uri?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Ralviria.Core.Json.NativeBrowseFolder),
                Converter = null,
                Getter = static obj => ((global::Ralviria.Core.Json.NativeBrowseFolder)obj).Url,
                Setter = static (obj, value) => ((global::Ralviria.Core.Json.NativeBrowseFolder)obj).Url = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Url",
                JsonPropertyName = null,
            };
            properties[6] = JsonMetadataServices.CreatePropertyInfo(options, info6);
            var info7 = new JsonPropertyInfoValues<global::System.Collections.Generic.IReadOnlyList<global::Ralviria.Core.Json.NativeBrowseFolder>?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Ralviria.Core.Json.NativeBrowseFolder),
                Converter = null,
                Getter = static obj => ((global::Ralviria.Core.Json.NativeBrowseFolder)obj).Children,
                Setter = static (obj, value) => ((global::Ralviria.Core.Json.NativeBrowseFolder)obj).Children = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Children",
                JsonPropertyName = null,
            };
            properties[7] = JsonMetadataServices.CreatePropertyInfo(options, info7);
            var info8 = new JsonPropertyInfoValues<bool?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Ralviria.Core.Json.NativeBrowseFolder),
                Converter = null,
                Getter = static obj => ((global::Ralviria.Core.Json.NativeBrowseFolder)obj).Deletable,
                Setter = static (obj, value) => ((global::Ralviria.Core.Json.NativeBrowseFolder)obj).Deletable = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Deletable",
                JsonPropertyName = null,
            };
            properties[8] = JsonMetadataServices.CreatePropertyInfo(options, info8);
            var info9 = new JsonPropertyInfoValues<bool?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Ralviria.Core.Json.NativeBrowseFolder),
                Converter = null,
                Getter = static obj => ((global::Ralviria.Core.Json.NativeBrowseFolder)obj).Expanded,
                Setter = static (obj, value) => ((global::Ralviria.Core.Json.NativeBrowseFolder)obj).Expanded = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Expanded",
                JsonPropertyName = null,
            };
            properties[9] = JsonMetadataServices.CreatePropertyInfo(options, info9);
            var info10 = new JsonPropertyInfoValues<(global::System.Int32, global::System.String?)>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Ralviria.Core.Json.NativeBrowseFolder),
                Converter = null,
                Getter = static obj => ((global::Ralviria.Core.Json.NativeBrowseFolder)obj).ShownCount,
                Setter = null,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "ShownCount",
                JsonPropertyName = null,
            };
            properties[10] = JsonMetadataServices.CreatePropertyInfo(options, info10);
            return properties;
        }
        private void NativeBrowseFolderSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::Ralviria.Core.Json.NativeBrowseFolder? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }
            writer.WriteStartObject();
            writer.WriteNumber(PropName_id, value.Id);

            string? valueName = value.Name;
            if (valueName != null)
            {
                writer.WriteString(PropName_name, valueName);
            }

            string? valueEmoji = value.Emoji;
            if (valueEmoji != null)
            {
                writer.WriteString(PropName_emoji, valueEmoji);
            }

            writer.WriteNumber(PropName_notes_count, value.NotesCount);

            int? valueItemsCount = value.ItemsCount;
            if (valueItemsCount != null)
            {
                writer.WritePropertyName(PropName_items_count);
                JsonSerializer.Serialize(writer, valueItemsCount, NullableInt32);
            }

            string? valueOwner = value.Owner;
            if (valueOwner != null)
            {
                writer.WriteString(PropName_owner, valueOwner);
            }

            global::System.Uri? valueUrl = value.Url;
            if (valueUrl != null)
            {
                writer.WritePropertyName(PropName_url);
                JsonSerializer.Serialize(writer, valueUrl, Uri);
            }

            global::System.Collections.Generic.IReadOnlyList<global::Ralviria.Core.Json.NativeBrowseFolder>? valueChildren = value.Children;
            if (valueChildren != null)
            {
                writer.WritePropertyName(PropName_children);
                IReadOnlyListNativeBrowseFolderSerializeHandler(writer, valueChildren);
            }

            bool? valueDeletable = value.Deletable;
            if (valueDeletable.HasValue)
            {
                writer.WritePropertyName(PropName_deletable);
                JsonSerializer.Serialize(writer, valueDeletable, NullableBoolean);
            }

            bool? valueExpanded = value.Expanded;
            if (valueExpanded.HasValue)
            {
                writer.WritePropertyName(PropName_expanded);
                JsonSerializer.Serialize(writer, valueExpanded, NullableBoolean);
            }

            writer.WritePropertyName(PropName_shown_count);
            ValueTupleInt32StringSerializeHandler(writer, value.ShownCount);
            writer.WriteEndObject();
        }
    /// <summary>Defines the source generated JSON serialization contract metadata for a given type.</summary>
    public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Ralviria.Core.Json.NativeBrowseResponse> NativeBrowseResponse => _NativeBrowseResponse ?? (_NativeBrowseResponse = (JsonTypeInfo<global::Ralviria.Core.Json.NativeBrowseResponse>)Options.GetTypeInfo(typeof(global::Ralviria.Core.Json.NativeBrowseResponse)));
    private JsonTypeInfo<global::Ralviria.Core.Json.NativeBrowseResponse> Create_NativeBrowseResponse(JsonSerializerOptions options)
    {
        if (!TryGetTypeInfoForRuntimeCustomConverter<global::Ralviria.Core.Json.NativeBrowseResponse>(options, out JsonTypeInfo<global::Ralviria.Core.Json.NativeBrowseResponse> jsonTypeInfo))
        {
            JsonObjectInfoValues<global::Ralviria.Core.Json.NativeBrowseResponse> objectInfo = new JsonObjectInfoValues<global::Ralviria.Core.Json.NativeBrowseResponse>
            {
                ObjectCreator = static () => new global::Ralviria.Core.Json.NativeBrowseResponse(),
                PropertyMetadataInitializer = _ => NativeBrowseResponsePropInit(options),
                SerializeHandler = NativeBrowseResponseSerializeHandler,
                NumberHandling = default,
            };
            jsonTypeInfo = JsonMetadataServices.CreateObjectInfo(options, objectInfo);
            jsonTypeInfo.NumberHandling = null;
        }

        jsonTypeInfo.OriginatingResolver = this;
        return jsonTypeInfo;
    }
}
