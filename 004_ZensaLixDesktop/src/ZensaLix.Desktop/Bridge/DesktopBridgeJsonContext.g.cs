namespace ZensaLix.Desktop.Bridge
{
    /// <summary>
    /// Auto-generated JSON serializer context for all bridge payload types.
    /// Replaces reflection-based serialization with compile-time source generation.
    /// </summary>
    public sealed partial class DesktopBridgeJsonContext : global::System.Text.Json.Serialization.JsonSerializerContext
    {

        private static global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[] AddServerPayloadCtorParamInit() => new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[]
        {
            new()
            {
                Name = "DisplayName",
                ParameterType = typeof(string),
                Position = 0,
                HasDefaultValue = false,
                DefaultValue = null,
                IsNullable = false,
            },
            new()
            {
                Name = "Host",
                ParameterType = typeof(string),
                Position = 1,
                HasDefaultValue = false,
                DefaultValue = null,
                IsNullable = false,
            },
            new()
            {
                Name = "Port",
                ParameterType = typeof(int),
                Position = 2,
                HasDefaultValue = false,
                DefaultValue = null,
                IsNullable = false,
            },
            new()
            {
                Name = "Scope",
                ParameterType = typeof(string),
                Position = 3,
                HasDefaultValue = true,
                DefaultValue = null,
                IsNullable = true,
            },
            new()
            {
                Name = "CustomTimeoutSeconds",
                ParameterType = typeof(int?),
                Position = 4,
                HasDefaultValue = true,
                DefaultValue = null,
                IsNullable = true,
            },
            new()
            {
                Name = "IsFavorite",
                ParameterType = typeof(bool),
                Position = 5,
                HasDefaultValue = true,
                DefaultValue = false,
                IsNullable = false,
            },
            new()
            {
                Name = "Aliases",
                ParameterType = typeof(global::System.Collections.Generic.IReadOnlyList<string>),
                Position = 6,
                HasDefaultValue = true,
                DefaultValue = null,
                IsNullable = true,
            },
            new()
            {
                Name = "Tags",
                ParameterType = typeof(global::System.Collections.Generic.IReadOnlyList<global::ZensaLix.Application.DTOs.ServerTagDto>),
                Position = 7,
                HasDefaultValue = true,
                DefaultValue = null,
                IsNullable = true,
            },
        };

        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ZensaLix.Desktop.Bridge.AdHocCheckPayload> AdHocCheckPayload
        {
            get => _AdHocCheckPayload ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ZensaLix.Desktop.Bridge.AdHocCheckPayload>)Options.GetTypeInfo(typeof(global::ZensaLix.Desktop.Bridge.AdHocCheckPayload));
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ZensaLix.Desktop.Bridge.AdHocCheckPayload> Create_AdHocCheckPayload(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::ZensaLix.Desktop.Bridge.AdHocCheckPayload>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ZensaLix.Desktop.Bridge.AdHocCheckPayload> jsonTypeInfo))
            {
                global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::ZensaLix.Desktop.Bridge.AdHocCheckPayload> objectInfo = new()
                {
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static args => new global::ZensaLix.Desktop.Bridge.AdHocCheckPayload((string)args[0], (int)args[1]),
                    PropertyMetadataInitializer = _ => AdHocCheckPayloadPropInit(options),
                    ConstructorParameterMetadataInitializer = AdHocCheckPayloadCtorParamInit,
                    ConstructorAttributeProviderFactory = static () => typeof(global::ZensaLix.Desktop.Bridge.AdHocCheckPayload).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, [typeof(string), typeof(int)], modifiers: null),
                    SerializeHandler = AdHocCheckPayloadSerializeHandler,
                };
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::ZensaLix.Desktop.Bridge.AdHocCheckPayload>(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] AdHocCheckPayloadPropInit(global::System.Text.Json.JsonSerializerOptions options)
        {
            var properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[2];
            var info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::ZensaLix.Desktop.Bridge.AdHocCheckPayload),
                Converter = null,
                Getter = static obj => ((global::ZensaLix.Desktop.Bridge.AdHocCheckPayload)obj).Host,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Host",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::ZensaLix.Desktop.Bridge.AdHocCheckPayload).GetProperty("Host", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(string), types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };
            properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info0);
            properties[0].IsGetNullable = false;
            properties[0].IsSetNullable = false;
            var info1 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<int>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::ZensaLix.Desktop.Bridge.AdHocCheckPayload),
                Converter = null,
                Getter = static obj => ((global::ZensaLix.Desktop.Bridge.AdHocCheckPayload)obj).Port,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Port",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::ZensaLix.Desktop.Bridge.AdHocCheckPayload).GetProperty("Port", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(int), types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };
            properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info1);
            return properties;
        }

        private void AdHocCheckPayloadSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::ZensaLix.Desktop.Bridge.AdHocCheckPayload value)
        {
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();
            string hostValue = value.Host;
            if (hostValue is not null)
            {
                writer.WriteString(PropName_host, hostValue);
            }
            writer.WriteNumber(PropName_port, value.Port);
            writer.WriteEndObject();
        }

        private static global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[] AdHocCheckPayloadCtorParamInit() => new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[]
        {
            new()
            {
                Name = "Host",
                ParameterType = typeof(string),
                Position = 0,
                HasDefaultValue = false,
                DefaultValue = null,
                IsNullable = false,
            },
            new()
            {
                Name = "Port",
                ParameterType = typeof(int),
                Position = 1,
                HasDefaultValue = false,
                DefaultValue = null,
                IsNullable = false,
            },
        };

        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ZensaLix.Desktop.Bridge.AppInfoDto> AppInfoDto
        {
            get => _AppInfoDto ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ZensaLix.Desktop.Bridge.AppInfoDto>)Options.GetTypeInfo(typeof(global::ZensaLix.Desktop.Bridge.AppInfoDto));
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ZensaLix.Desktop.Bridge.AppInfoDto> Create_AppInfoDto(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::ZensaLix.Desktop.Bridge.AppInfoDto>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ZensaLix.Desktop.Bridge.AppInfoDto> jsonTypeInfo))
            {
                global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::ZensaLix.Desktop.Bridge.AppInfoDto> objectInfo = new()
                {
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static args => new global::ZensaLix.Desktop.Bridge.AppInfoDto((string)args[0], (string)args[1], (string)args[2], (string)args[3], (string)args[4]),
                    PropertyMetadataInitializer = _ => AppInfoDtoPropInit(options),
                    ConstructorParameterMetadataInitializer = AppInfoDtoCtorParamInit,
                    ConstructorAttributeProviderFactory = static () => typeof(global::ZensaLix.Desktop.Bridge.AppInfoDto).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, [typeof(string), typeof(string), typeof(string), typeof(string), typeof(string)], modifiers: null),
                    SerializeHandler = AppInfoDtoSerializeHandler,
                };
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::ZensaLix.Desktop.Bridge.AppInfoDto>(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] AppInfoDtoPropInit(global::System.Text.Json.JsonSerializerOptions options)
        {
            var properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[5];
            var info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::ZensaLix.Desktop.Bridge.AppInfoDto),
                Converter = null,
                Getter = static obj => ((global::ZensaLix.Desktop.Bridge.AppInfoDto)obj).AppVersion,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "AppVersion",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::ZensaLix.Desktop.Bridge.AppInfoDto).GetProperty("AppVersion", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(string), types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };
            properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info0);
            properties[0].IsGetNullable = false;
            properties[0].IsSetNullable = false;
            var info1 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::ZensaLix.Desktop.Bridge.AppInfoDto),
                Converter = null,
                Getter = static obj => ((global::ZensaLix.Desktop.Bridge.AppInfoDto)obj).DotNetVersion,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "DotNetVersion",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::ZensaLix.Desktop.Bridge.AppInfoDto).GetProperty("DotNetVersion", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(string), types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };
            properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info1);
            properties[1].IsGetNullable = false;
            properties[1].IsSetNullable = false;
            var info2 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::ZensaLix.Desktop.Bridge.AppInfoDto),
                Converter = null,
                Getter = static obj => ((global::ZensaLix.Desktop.Bridge.AppInfoDto)obj).OsVersion,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "OsVersion",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::ZensaLix.Desktop.Bridge.AppInfoDto).GetProperty("OsVersion", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(string), types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };
            properties[2] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info2);
            properties[2].IsGetNullable = false;
            properties[2].IsSetNullable = false;
            var info3 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::ZensaLix.Desktop.Bridge.AppInfoDto),
                Converter = null,
                Getter = static obj => ((global::ZensaLix.Desktop.Bridge.AppInfoDto)obj).Architecture,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Architecture",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::ZensaLix.Desktop.Bridge.AppInfoDto).GetProperty("Architecture", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(string), types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };
            properties[3] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info3);
            properties[3].IsGetNullable = false;
            properties[3].IsSetNullable = false;
            var info4 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::ZensaLix.Desktop.Bridge.AppInfoDto),
                Converter = null,
                Getter = static obj => ((global::ZensaLix.Desktop.Bridge.AppInfoDto)obj).DatabasePath,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "DatabasePath",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::ZensaLix.Desktop.Bridge.AppInfoDto).GetProperty("DatabasePath", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(string), types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };
            properties[4] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info4);
            properties[4].IsGetNullable = false;
            properties[4].IsSetNullable = false;
            return properties;
        }

        private void AppInfoDtoSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::ZensaLix.Desktop.Bridge.AppInfoDto value)
        {
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();
            string appVersionValue = value.AppVersion;
            if (appVersionValue is not null)
            {
                writer.WriteString(PropName_appVersion, appVersionValue);
            }
            string dotNetVersionValue = value.DotNetVersion;
            if (dotNetVersionValue is not null)
            {
                writer.WriteString(PropName_dotNetVersion, dotNetVersionValue);
            }
            string osVersionValue = value.OsVersion;
            if (osVersionValue is not null)
            {
                writer.WriteString(PropName_osVersion, osVersionValue);
            }
            string architectureValue = value.Architecture;
            if (architectureValue is not null)
            {
                writer.WriteString(PropName_architecture, architectureValue);
            }
            string databasePathValue = value.DatabasePath;
            if (databasePathValue is not null)
            {
                writer.WriteString(PropName_databasePath, databasePathValue);
            }
            writer.WriteEndObject();
        }

        private static global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[] AppInfoDtoCtorParamInit() => new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[]
        {
            new()
            {
                Name = "AppVersion",
                ParameterType = typeof(string),
                Position = 0,
                HasDefaultValue = false,
                DefaultValue = null,
                IsNullable = false,
            },
            new()
            {
                Name = "DotNetVersion",
                ParameterType = typeof(string),
                Position = 1,
                HasDefaultValue = false,
                DefaultValue = null,
                IsNullable = false,
            },
            new()
            {
                Name = "OsVersion",
                ParameterType = typeof(string),
                Position = 2,
                HasDefaultValue = false,
                DefaultValue = null,
                IsNullable = false,
            },
            new()
            {
                Name = "Architecture",
                ParameterType = typeof(string),
                Position = 3,
                HasDefaultValue = false,
                DefaultValue = null,
                IsNullable = false,
            },
            new()
            {
                Name = "DatabasePath",
                ParameterType = typeof(string),
                Position = 4,
                HasDefaultValue = false,
                DefaultValue = null,
                IsNullable = false,
            },
        };

        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ZensaLix.Desktop.Bridge.ApplyUpdatePayload> ApplyUpdatePayload
        {
            get => _ApplyUpdatePayload ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ZensaLix.Desktop.Bridge.ApplyUpdatePayload>)Options.GetTypeInfo(typeof(global::ZensaLix.Desktop.Bridge.ApplyUpdatePayload));
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ZensaLix.Desktop.Bridge.ApplyUpdatePayload> Create_ApplyUpdatePayload(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::ZensaLix.Desktop.Bridge.ApplyUpdatePayload>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ZensaLix.Desktop.Bridge.ApplyUpdatePayload> jsonTypeInfo))
            {
                global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::ZensaLix.Desktop.Bridge.ApplyUpdatePayload> objectInfo = new()
                {
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static args => new global::ZensaLix.Desktop.Bridge.ApplyUpdatePayload((string)args[0], (string)args[1]),
                    PropertyMetadataInitializer = _ => ApplyUpdatePayloadPropInit(options),
                    ConstructorParameterMetadataInitializer = ApplyUpdatePayloadCtorParamInit,
                    ConstructorAttributeProviderFactory = static () => typeof(global::ZensaLix.Desktop.Bridge.ApplyUpdatePayload).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, [typeof(string), typeof(string)], modifiers: null),
                    SerializeHandler = ApplyUpdatePayloadSerializeHandler,
                };
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::ZensaLix.Desktop.Bridge.ApplyUpdatePayload>(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
    }
}
