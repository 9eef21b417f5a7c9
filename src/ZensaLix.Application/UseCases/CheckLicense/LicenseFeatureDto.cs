/*
 * Immutable per-feature license snapshot holding counts, utilization, exhaustion flags and active
 * sessions. The trailing expiry, permanence and vendor daemon members default to null or false
 * when omitted.
 */
namespace ZensaLix.Application.UseCases.CheckLicense;

public sealed record LicenseFeatureDto(
    string Name,
    string Version,
    int TotalLicenses,
    int UsedLicenses,
    int AvailableLicenses,
    double UtilizationPercentage,
    int BorrowedLicenses,
    bool IsExhausted,
    bool IsNearExhaustion,
    bool IsUncounted,
    IReadOnlyList<ActiveSessionDto> Sessions,
    DateTimeOffset? ExpirationDate = null,
    bool IsPermanent = false,
    bool IsExpired = false,
    string? VendorDaemon = null
);
