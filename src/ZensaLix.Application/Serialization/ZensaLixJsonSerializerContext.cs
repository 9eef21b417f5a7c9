using System.Text.Json.Serialization;
using ZensaLix.Application.Contracts;
using ZensaLix.Application.UseCases.CheckLicense;

namespace ZensaLix.Application.Serialization;

/// <summary>
/// Uses the built-in System.Text.Json source generator — no runtime reflection needed.
/// Configured with camelCase naming and null-omission to match the wire contract.
/// </summary>
[JsonSourceGenerationOptions(
    WriteIndented = false,
    DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
    PropertyNamingPolicy = JsonKnownNamingPolicy.CamelCase)]
[JsonSerializable(typeof(LicenseCheckResponseDto))]
[JsonSerializable(typeof(LicenseFeatureDto))]
[JsonSerializable(typeof(ActiveSessionDto))]
[JsonSerializable(typeof(bool))]
[JsonSerializable(typeof(RemoteVersionInfo))]
[JsonSerializable(typeof(LicensePayloadDto))]
public partial class ZensaLixJsonSerializerContext : JsonSerializerContext
{
}
