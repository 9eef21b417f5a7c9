using System.Text.Json.Serialization;

namespace ZensaLix.Desktop.Bridge;

[JsonSerializable(typeof(BridgeRequest))]
[JsonSerializable(typeof(BridgeResponse))]
[JsonSerializable(typeof(ZensaLix.Application.Configuration.RunnerOptions))]
[JsonSerializable(typeof(ZensaLix.Domain.Repositories.ServerRecord))]
[JsonSerializable(typeof(ZensaLix.Domain.Repositories.ServerRecord[]))]
[JsonSerializable(typeof(ZensaLix.Domain.Entities.ServerTag))]
[JsonSerializable(typeof(ZensaLix.Domain.Entities.ServerTag[]))]
[JsonSerializable(typeof(ZensaLix.Application.UseCases.License.LicenseStatusDto))]
[JsonSerializable(typeof(ZensaLix.Application.UseCases.License.ActivateLicenseDto))]
[JsonSerializable(typeof(ZensaLix.Application.UseCases.License.ActivationResultDto))]
[JsonSerializable(typeof(string))]
[JsonSerializable(typeof(bool))]
[JsonSerializable(typeof(System.Collections.Generic.Dictionary<string, string>))]
[JsonSourceGenerationOptions(PropertyNamingPolicy = JsonKnownNamingPolicy.CamelCase)]
public partial class DesktopBridgeJsonContext : JsonSerializerContext;

public sealed record BridgeRequest(string Id, string Action, string? PayloadJson = null);
