using System.Text.Json.Serialization;
using ZensaLix.Application.DTOs;
using ZensaLix.Application.UseCases.CheckLicense;
using ZensaLix.Application.Contracts;

namespace ZensaLix.Desktop.Bridge;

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
[JsonSerializable(typeof(ZensaLix.Application.Configuration.RunnerOptions))]
[JsonSerializable(typeof(ZensaLix.Application.Services.ConfigImportReport))]
[JsonSerializable(typeof(CheckServerPayload))]
[JsonSerializable(typeof(AdHocCheckPayload))]
[JsonSerializable(typeof(ZensaLix.Application.UseCases.AdHocCheck.AdHocCheckResponseDto))]
[JsonSerializable(typeof(ZensaLix.Application.Services.AdHocUsageDto))]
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
[JsonSerializable(typeof(ZensaLix.Application.DTOs.TagCatalogItemDto))]
[JsonSerializable(typeof(IReadOnlyList<ZensaLix.Application.DTOs.TagCatalogItemDto>))]
[JsonSerializable(typeof(UpsertTagPayload))]
[JsonSerializable(typeof(RenameTagPayload))]
[JsonSerializable(typeof(UpdateTagColorPayload))]
[JsonSerializable(typeof(DeleteTagPayload))]
[JsonSerializable(typeof(string))]
[JsonSourceGenerationOptions(
    WriteIndented = false,
    PropertyNamingPolicy = JsonKnownNamingPolicy.CamelCase,
    DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull)]
public sealed partial class DesktopBridgeJsonContext : JsonSerializerContext;
