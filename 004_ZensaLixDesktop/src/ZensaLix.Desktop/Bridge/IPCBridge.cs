using ZensaLix.Application.Configuration;
using ZensaLix.Application.Contracts;
using ZensaLix.Application.DTOs;
using ZensaLix.Application.Services;
using ZensaLix.Application.UseCases.CheckLicense;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

namespace ZensaLix.Desktop.Bridge;

// Типизированный запрос из веб-слоя: { "id": …, "action": "…", "payload": … }.
// id — коррелирует ответ Angular Promise; при отправке события (push) = "" и ответ не шлётся.
internal sealed class BridgeRequest
{
    public string? Id { get; set; }
    public string? Action { get; set; }
    public JsonElement Payload { get; set; }
}

// Конверт ответа: ok либо сообщение в error.
internal sealed class BridgeResponse
{
    public string Id { get; set; } = "";
    public bool Ok { get; set; }
    public string? Error { get; set; }

    public static BridgeResponse Success(string id) => new() { Id = id, Ok = true };
    public static BridgeResponse Fail(string id, string error) => new() { Id = id, Ok = false, Error = error };
}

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
[JsonSerializable(typeof(TagCatalogItemDto))]
[JsonSerializable(typeof(IReadOnlyList<TagCatalogItemDto>))]
[JsonSerializable(typeof(UpsertTagPayload))]
[JsonSerializable(typeof(RenameTagPayload))]
[JsonSerializable(typeof(UpdateTagColorPayload))]
[JsonSerializable(typeof(DeleteTagPayload))]
[JsonSerializable(typeof(string))]
public sealed partial class DesktopBridgeJsonContext : JsonSerializerContext;
