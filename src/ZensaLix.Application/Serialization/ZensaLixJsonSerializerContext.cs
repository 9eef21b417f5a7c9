using System.Text.Json.Serialization;
using ZensaLix.Application.Contracts;

namespace ZensaLix.Application.Serialization;

/// <summary>
/// Uses the built-in System.Text.Json source generator — no runtime reflection needed.
/// Configured with camelCase naming and null-omission to match the wire contract.
/// </summary>
[JsonSourceGenerationOptions(
    WriteIndented = false,
    DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
    PropertyNamingPolicy = JsonKnownNamingPolicy.CamelCase)]
[JsonSerializable(typeof(ZensaLix.Application.UseCases.CheckLicense.LicenseCheckResponseDto))]
[JsonSerializable(typeof(ZensaLix.Application.UseCases.CheckLicense.LicenseFeatureDto))]
[JsonSerializable(typeof(ZensaLix.Application.UseCases.CheckLicense.ActiveSessionDto))]
[JsonSerializable(typeof(bool))]
[JsonSerializable(typeof(RemoteVersionInfo))]
[JsonSerializable(typeof(LicensePayloadDto))]
public partial class ZensaLixJsonSerializerContext : JsonSerializerContext
{
}
