using System.Collections.Generic;
using System.Text.Json.Serialization;
using ZensaLix.Application.Configuration;
using ZensaLix.Application.Contracts;
using ZensaLix.Application.DTOs;
using ZensaLix.Application.Services;
using ZensaLix.Application.UseCases.AdHocCheck;
using ZensaLix.Application.UseCases.CheckLicense;

namespace ZensaLix.Desktop.Bridge;

/// <summary>
/// Contexto AOT-compatible de serialización para el bridge. Source-gen genera
/// metadatos en compile-time, evitando reflexión en runtime — necesario para
/// PublishAot=true.
/// </summary>
[JsonSourceGenerationOptions(
    WriteIndented = false,
    DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
    PropertyNamingPolicy = JsonKnownNamingPolicy.CamelCase)]

[JsonSerializable(typeof(BridgeRequest))]              // AOT REQUIERE que el tipo requestEnvelope también se registre,
                                                       // y no se debe usar dynamic o reflexio para deserializar, por eso al crear los resolvers asegurarse de registrar los tipos que se van a serializar/deserializar
[JsonSerializable(typeof(BridgeResponse))]

// Application DTOs que van al frontend.
[JsonSerializable(typeof(LicenseCheckResponseDto))]
[JsonSerializable(typeof(IReadOnlyList<LicenseCheckResponseDto>))]

// Desktop DTOs propios.
[JsonSerializable(typeof(DesktopServerItemDto))]
[JsonSerializable(typeof(IReadOnlyList<DesktopServerItemDto>))]
[JsonSerializable(typeof(ServerTagDto))]
[JsonSerializable(typeof(IReadOnlyList<ServerTagDto>))]
[JsonSerializable(typeof(BinaryValidationResult))]
[JsonSerializable(typeof(BinaryResolutionResult))]
[JsonSerializable(typeof(RunnerOptions))]
[JsonSerializable(typeof(ConfigImportReport))]

// Payloads de entrada — si el frontend manda body no-null, deserializamos
// directo a estos tipos.
[JsonSerializable(typeof(CheckServerPayload))]

// Ad-hoc check — payload entrante + tipos de respuesta.
[JsonSerializable(typeof(AdHocCheckPayload))]
[JsonSerializable(typeof(AdHocCheckResponseDto))]
[JsonSerializable(typeof(AdHocUsageDto))]

[JsonSerializable(typeof(ToggleFavoritePayload))]
[JsonSerializable(typeof(ImportConfigPayload))]
[JsonSerializable(typeof(ValidateBinaryPathPayload))]
[JsonSerializable(typeof(SaveBinaryPathPayload))]
[JsonSerializable(typeof(SetTimeoutPayload))]
[JsonSerializable(typeof(SaveSettingsPayload))]
[JsonSerializable(typeof(AddServerPayload))]
[JsonSerializable(typeof(DeleteServerPayload))]
[JsonSerializable(typeof(UpdateServerPayload))]
[JsonSerializable(typeof(AppInfoDto))]
[JsonSerializable(typeof(GetAuditLogsPayload))]
[JsonSerializable(typeof(AuditLogItemDto))]
[JsonSerializable(typeof(PagedAuditLogsDto))]
[JsonSerializable(typeof(IReadOnlyList<AuditLogItemDto>))]
[JsonSerializable(typeof(OpenFolderPayload))]
[JsonSerializable(typeof(UpdateStatusDto))]
[JsonSerializable(typeof(ApplyUpdatePayload))]

// Licensing.
[JsonSerializable(typeof(LicenseStatusDto))]
[JsonSerializable(typeof(ActivateLicensePayload))]

// Sesión de consola / exportación de log.
[JsonSerializable(typeof(ExportTerminalLogPayload))]

// Catálogo de etiquetas.
[JsonSerializable(typeof(TagCatalogItemDto))]
[JsonSerializable(typeof(IReadOnlyList<TagCatalogItemDto>))]

// Payloads de etiquetas.
[JsonSerializable(typeof(UpsertTagPayload))]
[JsonSerializable(typeof(RenameTagPayload))]
[JsonSerializable(typeof(UpdateTagColorPayload))]
[JsonSerializable(typeof(DeleteTagPayload))]

[JsonSerializable(typeof(string))]
public sealed partial class DesktopBridgeJsonContext : JsonSerializerContext
{
}
