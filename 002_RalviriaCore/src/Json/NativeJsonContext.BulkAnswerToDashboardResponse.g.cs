#nullable enable

namespace Ralviria.Core.Json
{
    public sealed partial class NativeJsonContext : global::System.Text.Json.Serialization.JsonSerializerContext, global::System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver
    {
        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] NativeBulkAnswerPropInit(global::System.Text.Json.JsonSerializerOptions options)
        {
            var properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[4];

            var info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Collections.Generic.IReadOnlyList<global::System.Int64>>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Ralviria.Core.Json.NativeBulkAnswer),
                Converter = null,
                Getter = static obj => ((global::Ralviria.Core.Json.NativeBulkAnswer)obj).Ids,
                Setter = static (obj, value) => ((global::Ralviria.Core.Json.NativeBulkAnswer)obj).Ids = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Ids",
                JsonPropertyName = null,
            };

            properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.Collections.Generic.IReadOnlyList<global::System.Int64>>(options, info0);

            var info1 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Collections.Generic.IReadOnlyList<global::Ralviria.Core.Json.NativeMovePrevious>>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Ralviria.Core.Json.NativeBulkAnswer),
                Converter = null,
                Getter = static obj => ((global::Ralviria.Core.Json.NativeBulkAnswer)obj).Prev,
                Setter = static (obj, value) => ((global::Ralviria.Core.Json.NativeBulkAnswer)obj).Prev = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Prev",
                JsonPropertyName = null,
            };

            properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.Collections.Generic.IReadOnlyList<global::Ralviria.Core.Json.NativeMovePrevious>>(options, info1);

            var info2 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Collections.Generic.IReadOnlyList<global::Ralviria.Core.Json.NativeReferrer>>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Ralviria.Core.Json.NativeBulkAnswer),
                Converter = null,
                Getter = static obj => ((global::Ralviria.Core.Json.NativeBulkAnswer)obj).Referrers,
                Setter = static (obj, value) => ((global::Ralviria.Core.Json.NativeBulkAnswer)obj).Referrers = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Referrers",
                JsonPropertyName = null,
            };

            properties[2] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.Collections.Generic.IReadOnlyList<global::Ralviria.Core.Json.NativeReferrer>>(options, info2);

            var info3 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.String?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Ralviria.Core.Json.NativeBulkAnswer),
                Converter = null,
                Getter = static obj => ((global::Ralviria.Core.Json.NativeBulkAnswer)obj).Error,
                Setter = static (obj, value) => ((global::Ralviria.Core.Json.NativeBulkAnswer)obj).Error = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Error",
                JsonPropertyName = null,
            };

            properties[3] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.String?>(options, info3);

            return properties;
        }

        private void NativeBulkAnswerSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::Ralviria.Core.Json.NativeBulkAnswer? value)
        {
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();

            global::System.Collections.Generic.IReadOnlyList<global::System.Int64> valueIds = value.Ids;
            if(valueIds != null)
            {
                writer.WritePropertyName(PropName_ids);
                IReadOnlyListInt64SerializeHandler(writer, valueIds);
            }

            global::System.Collections.Generic.IReadOnlyList<global::Ralviria.Core.Json.NativeMovePrevious> valuePrev = value.Prev;
            if(valuePrev != null)
            {
                writer.WritePropertyName(PropName_prev);
                IReadOnlyListNativeMovePreviousSerializeHandler(writer, valuePrev);
            }

            global::System.Collections.Generic.IReadOnlyList<global::Ralviria.Core.Json.NativeReferrer> valueReferrers = value.Referrers;
            if(valueReferrers != null)
            {
                writer.WritePropertyName(PropName_referrers);
                IReadOnlyListNativeReferrerSerializeHandler(writer, valueReferrers);
            }

            string? valueError = value.Error;
            if(valueError != null)
            {
                writer.WriteString(PropName_error, valueError);
            }

            writer.WriteEndObject();
        }

        /// <summary>
        /// The JsonTypeInfo for global::Ralviria.Core.Json.NativeCreatedTag.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Ralviria.Core.Json.NativeCreatedTag> NativeCreatedTag
        {
            get => _NativeCreatedTag ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Ralviria.Core.Json.NativeCreatedTag>)Options.GetTypeInfo(typeof(global::Ralviria.Core.Json.NativeCreatedTag));
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Ralviria.Core.Json.NativeCreatedTag> Create_NativeCreatedTag(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::Ralviria.Core.Json.NativeCreatedTag>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Ralviria.Core.Json.NativeCreatedTag> jsonTypeInfo))
            {
                var objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::Ralviria.Core.Json.NativeCreatedTag>
                {
                    ObjectCreator = static () => new global::Ralviria.Core.Json.NativeCreatedTag(),
                    ObjectWithParameterizedConstructorCreator = null,
                    PropertyMetadataInitializer = _ => NativeCreatedTagPropInit(options),
                    ConstructorParameterMetadataInitializer = null,
                    SerializeHandler = NativeCreatedTagSerializeHandler
                };

                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::Ralviria.Core.Json.NativeCreatedTag>(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] NativeCreatedTagPropInit(global::System.Text.Json.JsonSerializerOptions options)
        {
            var properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[3];

            var info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Int64>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Ralviria.Core.Json.NativeCreatedTag),
                Converter = null,
                Getter = static obj => ((global::Ralviria.Core.Json.NativeCreatedTag)obj).Id,
                Setter = static (obj, value) => ((global::Ralviria.Core.Json.NativeCreatedTag)obj).Id = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Id",
                JsonPropertyName = null,
            };

            properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.Int64>(options, info0);

            var info1 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.String?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Ralviria.Core.Json.NativeCreatedTag),
                Converter = null,
                Getter = static obj => ((global::Ralviria.Core.Json.NativeCreatedTag)obj).Name,
                Setter = static (obj, value) => ((global::Ralviria.Core.Json.NativeCreatedTag)obj).Name = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Name",
                JsonPropertyName = null,
            };

            properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.String?>(options, info1);

            var info2 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Uri?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Ralviria.Core.Json.NativeCreatedTag),
                Converter = null,
                Getter = static obj => ((global::Ralviria.Core.Json.NativeCreatedTag)obj).Url,
                Setter = static (obj, value) => ((global::Ralviria.Core.Json.NativeCreatedTag)obj).Url = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Url",
                JsonPropertyName = null,
            };

            properties[2] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.Uri?>(options, info2);

            return properties;
        }

        private void NativeCreatedTagSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::Ralviria.Core.Json.NativeCreatedTag? value)
        {
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();

            writer.WriteNumber(PropName_id, value.Id);

            string? valueName = value.Name;
            if(valueName != null)
            {
                writer.WriteString(PropName_name, valueName);
            }

            global::System.Uri? valueUrl = value.Url;
            if(valueUrl != null)
            {
                writer.WritePropertyName(PropName_url);
                global::System.Text.Json.JsonSerializer.Serialize(writer, valueUrl, Uri);
            }

            writer.WriteEndObject();
        }

        /// <summary>
        /// The JsonTypeInfo for global::Ralviria.Core.Json.NativeCrumb.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Ralviria.Core.Json.NativeCrumb> NativeCrumb
        {
            get => _NativeCrumb ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Ralviria.Core.Json.NativeCrumb>)Options.GetTypeInfo(typeof(global::Ralviria.Core.Json.NativeCrumb));
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Ralviria.Core.Json.NativeCrumb> Create_NativeCrumb(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::Ralviria.Core.Json.NativeCrumb>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Ralviria.Core.Json.NativeCrumb> jsonTypeInfo))
            {
                var objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::Ralviria.Core.Json.NativeCrumb>
                {
                    ObjectCreator = static () => new global::Ralviria.Core.Json.NativeCrumb(),
                    ObjectWithParameterizedConstructorCreator = null,
                    PropertyMetadataInitializer = _ => NativeCrumbPropInit(options),
                    ConstructorParameterMetadataInitializer = null,
                    SerializeHandler = NativeCrumbSerializeHandler
                };

                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::Ralviria.Core.Json.NativeCrumb>(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] NativeCrumbPropInit(global::System.Text.Json.JsonSerializerOptions options)
        {
            var properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[2];

            var info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.String?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Ralviria.Core.Json.NativeCrumb),
                Converter = null,
                Getter = static obj => ((global::Ralviria.Core.Json.NativeCrumb)obj).Name,
                Setter = static (obj, value) => ((global::Ralviria.Core.Json.NativeCrumb)obj).Name = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Name",
                JsonPropertyName = null,
            };

            properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.String?>(options, info0);

            var info1 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Uri?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Ralviria.Core.Json.NativeCrumb),
                Converter = null,
                Getter = static obj => ((global::Ralviria.Core.Json.NativeCrumb)obj).Url,
                Setter = static (obj, value) => ((global::Ralviria.Core.Json.NativeCrumb)obj).Url = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Url",
                JsonPropertyName = null,
            };

            properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.Uri?>(options, info1);

            return properties;
        }

        private void NativeCrumbSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::Ralviria.Core.Json.NativeCrumb? value)
        {
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();

            string? valueName = value.Name;
            if(valueName != null)
            {
                writer.WriteString(PropName_name, valueName);
            }

            global::System.Uri? valueUrl = value.Url;
            if(valueUrl != null)
            {
                writer.WritePropertyName(PropName_url);
                global::System.Text.Json.JsonSerializer.Serialize(writer, valueUrl, Uri);
            }

            writer.WriteEndObject();
        }

        /// <summary>
        /// The JsonTypeInfo for global::Ralviria.Core.Json.NativeDashboardResponse.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Ralviria.Core.Json.NativeDashboardResponse> NativeDashboardResponse
        {
            get => _NativeDashboardResponse ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Ralviria.Core.Json.NativeDashboardResponse>)Options.GetTypeInfo(typeof(global::Ralviria.Core.Json.NativeDashboardResponse));
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Ralviria.Core.Json.NativeDashboardResponse> Create_NativeDashboardResponse(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::Ralviria.Core.Json.NativeDashboardResponse>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Ralviria.Core.Json.NativeDashboardResponse> jsonTypeInfo))
            {
                var objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::Ralviria.Core.Json.NativeDashboardResponse>
                {
                    ObjectCreator = static () => new global::Ralviria.Core.Json.NativeDashboardResponse(),
                    ObjectWithParameterizedConstructorCreator = null,
                    PropertyMetadataInitializer = _ => NativeDashboardResponsePropInit(options),
                    ConstructorParameterMetadataInitializer = null,
                    SerializeHandler = NativeDashboardResponseSerializeHandler
                };

                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::Ralviria.Core.Json.NativeDashboardResponse>(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
    }
}
