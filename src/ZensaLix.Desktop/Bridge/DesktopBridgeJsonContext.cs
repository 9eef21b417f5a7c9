/*
 * Declares a System.Text.Json source-generated serializer context that builds compile-time
 * metadata for the request and response envelopes, payloads and DTOs listed on it, so serializing
 * them through this context avoids runtime reflection. Every registered type shares the compact,
 * camelCase, null-omitting settings set on the class.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;
using ZensaLix.Application.Contracts;
using ZensaLix.Application.Configuration;
using ZensaLix.Application.DTOs;
using ZensaLix.Application.Services;
using ZensaLix.Application.UseCases.AdHocCheck;
using ZensaLix.Application.UseCases.CheckLicense;

namespace ZensaLix.Desktop.Bridge;

// Each type the context handles needs its own JsonSerializable entry, and a payload or DTO left
// out gets no generated metadata here. The generator treats IReadOnlyList of a DTO as a separate
// type from the DTO, so both are listed. String is listed for bare string values. With
// WhenWritingNull, a property holding null is left out of the output rather than written as null,
// so readers see it as absent. CamelCase turns a property named ServerId into serverId.
[JsonSourceGenerationOptions(
    WriteIndented = false,
    DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
    PropertyNamingPolicy = JsonKnownNamingPolicy.CamelCase)]
[JsonSerializable(typeof(BridgeRequest))]
[JsonSerializable(typeof(BridgeResponse))]
[JsonSerializable(typeof(LicenseCheckResponseDto))]
[JsonSerializable(typeof(IReadOnlyList<LicenseCheckResponseDto>))]
[JsonSerializable(typeof(DesktopServerItemDto))]
[JsonSerializable(typeof(IReadOnlyList<DesktopServerItemDto>))]
[JsonSerializable(typeof(ServerTagDto))]
[JsonSerializable(typeof(IReadOnlyList<ServerTagDto>))]
[JsonSerializable(typeof(BinaryValidationResult))]
[JsonSerializable(typeof(BinaryResolutionResult))]
[JsonSerializable(typeof(RunnerOptions))]
[JsonSerializable(typeof(ConfigImportReport))]
[JsonSerializable(typeof(CheckServerPayload))]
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
[JsonSerializable(typeof(LicenseStatusDto))]
[JsonSerializable(typeof(ActivateLicensePayload))]
[JsonSerializable(typeof(ExportTerminalLogPayload))]
[JsonSerializable(typeof(TagCatalogItemDto))]
[JsonSerializable(typeof(IReadOnlyList<TagCatalogItemDto>))]
[JsonSerializable(typeof(UpsertTagPayload))]
[JsonSerializable(typeof(RenameTagPayload))]
[JsonSerializable(typeof(UpdateTagColorPayload))]
[JsonSerializable(typeof(DeleteTagPayload))]
[JsonSerializable(typeof(string))]
public sealed partial class DesktopBridgeJsonContext : JsonSerializerContext;
