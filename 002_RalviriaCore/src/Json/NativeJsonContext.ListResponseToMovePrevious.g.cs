namespace Ralviria.Core.Json
{
    using global::System;
    using global::System.Collections;
    using global::System.Collections.Generic;
    using global::System.Diagnostics;
    using global::System.Diagnostics.CodeAnalysis;
    using global::System.Text.Json;
    using global::System.Text.Json.Serialization;
    using global::System.Text.Json.Serialization.Metadata;

    public sealed partial class NativeJsonContext : global::System.Text.Json.Serialization.JsonSerializerContext, global::System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver
    {
        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] NativeListResponsePropInit(JsonSerializerOptions options)
        {
            var properties = new JsonPropertyInfo[18];
            var info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::Ralviria.Core.Json.NativeFolderHeader>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Ralviria.Core.Json.NativeListResponse),
                Converter = null,
                Getter = static obj => ((global::Ralviria.Core.Json.NativeListResponse)obj).Folder,
                Setter = static (obj, value) => ((global::Ralviria.Core.Json.NativeListResponse)obj).Folder = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Folder",
                JsonPropertyName = null
            };

            properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::Ralviria.Core.Json.NativeFolderHeader>(options, info0);
            var info1 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Collections.Generic.IReadOnlyList<global::Ralviria.Core.Json.NativeFolderRow>>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Ralviria.Core.Json.NativeListResponse),
                Converter = null,
                Getter = static obj => ((global::Ralviria.Core.Json.NativeListResponse)obj).Children,
                Setter = static (obj, value) => ((global::Ralviria.Core.Json.NativeListResponse)obj).Children = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Children",
                JsonPropertyName = null
            };

            properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.Collections.Generic.IReadOnlyList<global::Ralviria.Core.Json.NativeFolderRow>>(options, info1);
            var info2 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Collections.Generic.IReadOnlyList<global::Ralviria.Core.Json.NativeFolderRow>>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Ralviria.Core.Json.NativeListResponse),
                Converter = null,
                Getter = static obj => ((global::Ralviria.Core.Json.NativeListResponse)obj).Shared,
                Setter = static (obj, value) => ((global::Ralviria.Core.Json.NativeListResponse)obj).Shared = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Shared",
                JsonPropertyName = null
            };

            properties[2] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.Collections.Generic.IReadOnlyList<global::Ralviria.Core.Json.NativeFolderRow>>(options, info2);
            var info3 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.String>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Ralviria.Core.Json.NativeListResponse),
                Converter = null,
                Getter = static obj => ((global::Ralviria.Core.Json.NativeListResponse)obj).CaptureAddress,
                Setter = static (obj, value) => ((global::Ralviria.Core.Json.NativeListResponse)obj).CaptureAddress = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "CaptureAddress",
                JsonPropertyName = null
            };

            properties[3] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.String>(options, info3);
            var info4 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Collections.Generic.IReadOnlyList<global::System.String>>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Ralviria.Core.Json.NativeListResponse),
                Converter = null,
                Getter = static obj => ((global::Ralviria.Core.Json.NativeListResponse)obj).Details,
                Setter = static (obj, value) => ((global::Ralviria.Core.Json.NativeListResponse)obj).Details = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Details",
                JsonPropertyName = null
            };

            properties[4] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.Collections.Generic.IReadOnlyList<global::System.String>>(options, info4);
            var info5 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Collections.Generic.IReadOnlyList<global::Ralviria.Core.Json.NativeSetupChip>>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Ralviria.Core.Json.NativeListResponse),
                Converter = null,
                Getter = static obj => ((global::Ralviria.Core.Json.NativeListResponse)obj).Setup,
                Setter = static (obj, value) => ((global::Ralviria.Core.Json.NativeListResponse)obj).Setup = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Setup",
                JsonPropertyName = null
            };

            properties[5] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.Collections.Generic.IReadOnlyList<global::Ralviria.Core.Json.NativeSetupChip>>(options, info5);
            var info6 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::Ralviria.Core.Json.NativeInstructions>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Ralviria.Core.Json.NativeListResponse),
                Converter = null,
                Getter = static obj => ((global::Ralviria.Core.Json.NativeListResponse)obj).Instructions,
                Setter = static (obj, value) => ((global::Ralviria.Core.Json.NativeListResponse)obj).Instructions = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Instructions",
                JsonPropertyName = null
            };

            properties[6] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::Ralviria.Core.Json.NativeInstructions>(options, info6);
            var info7 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Uri>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Ralviria.Core.Json.NativeListResponse),
                Converter = null,
                Getter = static obj => ((global::Ralviria.Core.Json.NativeListResponse)obj).ImportUrl,
                Setter = static (obj, value) => ((global::Ralviria.Core.Json.NativeListResponse)obj).ImportUrl = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "ImportUrl",
                JsonPropertyName = null
            };

            properties[7] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.Uri>(options, info7);
            var info8 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::Ralviria.Core.Json.NativeBanner>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Ralviria.Core.Json.NativeListResponse),
                Converter = null,
                Getter = static obj => ((global::Ralviria.Core.Json.NativeListResponse)obj).Export,
                Setter = static (obj, value) => ((global::Ralviria.Core.Json.NativeListResponse)obj).Export = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Export",
                JsonPropertyName = null
            };

            properties[8] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::Ralviria.Core.Json.NativeBanner>(options, info8);
            var info9 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.String>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Ralviria.Core.Json.NativeNotePage),
                Converter = null,
                Getter = static obj => ((global::Ralviria.Core.Json.NativeNotePage)obj).Title,
                Setter = static (obj, value) => ((global::Ralviria.Core.Json.NativeNotePage)obj).Title = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Title",
                JsonPropertyName = null
            };

            properties[9] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.String>(options, info9);
            var info10 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Uri>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Ralviria.Core.Json.NativeNotePage),
                Converter = null,
                Getter = static obj => ((global::Ralviria.Core.Json.NativeNotePage)obj).NewNoteUrl,
                Setter = static (obj, value) => ((global::Ralviria.Core.Json.NativeNotePage)obj).NewNoteUrl = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "NewNoteUrl",
                JsonPropertyName = null
            };

            properties[10] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.Uri>(options, info10);
            var info11 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.String>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Ralviria.Core.Json.NativeNotePage),
                Converter = null,
                Getter = static obj => ((global::Ralviria.Core.Json.NativeNotePage)obj).Sort,
                Setter = static (obj, value) => ((global::Ralviria.Core.Json.NativeNotePage)obj).Sort = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Sort",
                JsonPropertyName = null
            };

            properties[11] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.String>(options, info11);
            var info12 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Int32>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Ralviria.Core.Json.NativeNotePage),
                Converter = null,
                Getter = static obj => ((global::Ralviria.Core.Json.NativeNotePage)obj).Page,
                Setter = static (obj, value) => ((global::Ralviria.Core.Json.NativeNotePage)obj).Page = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Page",
                JsonPropertyName = null
            };

            properties[12] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.Int32>(options, info12);
            var info13 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Boolean>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Ralviria.Core.Json.NativeNotePage),
                Converter = null,
                Getter = static obj => ((global::Ralviria.Core.Json.NativeNotePage)obj).HasMore,
                Setter = static (obj, value) => ((global::Ralviria.Core.Json.NativeNotePage)obj).HasMore = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "HasMore",
                JsonPropertyName = null
            };

            properties[13] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.Boolean>(options, info13);
            var info14 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Nullable<global::System.Int32>>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Ralviria.Core.Json.NativeNotePage),
                Converter = null,
                Getter = static obj => ((global::Ralviria.Core.Json.NativeNotePage)obj).Total,
                Setter = static (obj, value) => ((global::Ralviria.Core.Json.NativeNotePage)obj).Total = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Total",
                JsonPropertyName = null
            };

            properties[14] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.Nullable<global::System.Int32>>(options, info14);
            var info15 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.String>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Ralviria.Core.Json.NativeNotePage),
                Converter = null,
                Getter = static obj => ((global::Ralviria.Core.Json.NativeNotePage)obj).CsrfToken,
                Setter = static (obj, value) => ((global::Ralviria.Core.Json.NativeNotePage)obj).CsrfToken = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "CsrfToken",
                JsonPropertyName = null
            };

            properties[15] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.String>(options, info15);
            var info16 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Collections.Generic.IReadOnlyList<global::Ralviria.Core.Json.NativeNote>>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Ralviria.Core.Json.NativeNotePage),
                Converter = null,
                Getter = static obj => ((global::Ralviria.Core.Json.NativeNotePage)obj).Notes,
                Setter = static (obj, value) => ((global::Ralviria.Core.Json.NativeNotePage)obj).Notes = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Notes",
                JsonPropertyName = null
            };

            properties[16] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.Collections.Generic.IReadOnlyList<global::Ralviria.Core.Json.NativeNote>>(options, info16);
            var info17 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::Ralviria.Core.Json.NativeBanner>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Ralviria.Core.Json.NativeNotePage),
                Converter = null,
                Getter = static obj => ((global::Ralviria.Core.Json.NativeNotePage)obj).Banner,
                Setter = static (obj, value) => ((global::Ralviria.Core.Json.NativeNotePage)obj).Banner = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Banner",
                JsonPropertyName = null
            };

            properties[17] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::Ralviria.Core.Json.NativeBanner>(options, info17);
            return properties;
        }

        private void NativeListResponseSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::Ralviria.Core.Json.NativeListResponse? value)
        {
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();
            {
                var __value = value.Folder;
                if (__value is not null)
                {
                    writer.WritePropertyName(PropName_folder);
                    NativeFolderHeaderSerializeHandler(writer, __value);
                }
            }

            {
                var __value = value.Children;
                if (__value is not null)
                {
                    writer.WritePropertyName(PropName_children);
                    IReadOnlyListNativeFolderRowSerializeHandler(writer, __value);
                }
            }

            {
                var __value = value.Shared;
                if (__value is not null)
                {
                    writer.WritePropertyName(PropName_shared);
                    IReadOnlyListNativeFolderRowSerializeHandler(writer, __value);
                }
            }

            {
                var __value = value.CaptureAddress;
                if (__value is not null)
                {
                    writer.WriteString(PropName_capture_address, __value);
                }
            }

            {
                var __value = value.Details;
                if (__value is not null)
                {
                    writer.WritePropertyName(PropName_details);
                    IReadOnlyListStringSerializeHandler(writer, __value);
                }
            }

            {
                var __value = value.Setup;
                if (__value is not null)
                {
                    writer.WritePropertyName(PropName_setup);
                    IReadOnlyListNativeSetupChipSerializeHandler(writer, __value);
                }
            }

            {
                var __value = value.Instructions;
                if (__value is not null)
                {
                    writer.WritePropertyName(PropName_instructions);
                    NativeInstructionsSerializeHandler(writer, __value);
                }
            }

            {
                var __value = value.ImportUrl;
                if (__value != null)
                {
                    writer.WritePropertyName(PropName_import_url);
                    global::System.Text.Json.JsonSerializer.Serialize(writer, __value, Uri);
                }
            }

            {
                var __value = value.Export;
                if (__value is not null)
                {
                    writer.WritePropertyName(PropName_export);
                    NativeBannerSerializeHandler(writer, __value);
                }
            }

            {
                var __value = value.Title;
                if (__value is not null)
                {
                    writer.WriteString(PropName_title, __value);
                }
            }

            {
                var __value = value.NewNoteUrl;
                if (__value != null)
                {
                    writer.WritePropertyName(PropName_new_note_url);
                    global::System.Text.Json.JsonSerializer.Serialize(writer, __value, Uri);
                }
            }

            {
                var __value = value.Sort;
                if (__value is not null)
                {
                    writer.WriteString(PropName_sort, __value);
                }
            }

            writer.WriteNumber(PropName_page, value.Page);
            writer.WriteBoolean(PropName_has_more, value.HasMore);
            {
                var __value = value.Total;
                if (__value.HasValue)
                {
                    writer.WritePropertyName(PropName_total);
                    global::System.Text.Json.JsonSerializer.Serialize(writer, __value, NullableInt32);
                }
            }

            {
                var __value = value.CsrfToken;
                if (__value is not null)
                {
                    writer.WriteString(PropName_csrf_token, __value);
                }
            }

            {
                var __value = value.Notes;
                if (__value is not null)
                {
                    writer.WritePropertyName(PropName_notes);
                    IReadOnlyListNativeNoteSerializeHandler(writer, __value);
                }
            }

            {
                var __value = value.Banner;
                if (__value is not null)
                {
                    writer.WritePropertyName(PropName_banner);
                    NativeBannerSerializeHandler(writer, __value);
                }
            }

            writer.WriteEndObject();
        }

        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Ralviria.Core.Json.NativeMovePrevious> NativeMovePrevious
        {
            get => _NativeMovePrevious ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Ralviria.Core.Json.NativeMovePrevious>)Options.GetTypeInfo(typeof(global::Ralviria.Core.Json.NativeMovePrevious));
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Ralviria.Core.Json.NativeMovePrevious> Create_NativeMovePrevious(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::Ralviria.Core.Json.NativeMovePrevious>(options, out JsonTypeInfo<global::Ralviria.Core.Json.NativeMovePrevious> jsonTypeInfo))
            {
                var objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::Ralviria.Core.Json.NativeMovePrevious>
                {
                    ObjectCreator = static () => new global::Ralviria.Core.Json.NativeMovePrevious(),
                    ObjectWithParameterizedConstructorCreator = null,
                    PropertyMetadataInitializer = _ => NativeMovePreviousPropInit(options),
                    ConstructorParameterMetadataInitializer = null,
                    SerializeHandler = NativeMovePreviousSerializeHandler
                };
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
    }
}
