/*
 * Pairs one license check result with current quota usage.
 */
namespace ZensaLix.Application.UseCases.AdHocCheck;

public sealed record AdHocCheckResponseDto(
    CheckLicense.LicenseCheckResponseDto Check,
    Services.AdHocUsageDto Usage);
