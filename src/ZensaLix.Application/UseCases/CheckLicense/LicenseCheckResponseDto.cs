/*
 * Immutable outcome of one license server check: target, health status, latency, timestamp and
 * per-feature details, plus optional diagnosis, timeout flag and raw output.
 */
using ZensaLix.Domain.Enums;
using ZensaLix.Domain.ValueObjects;

namespace ZensaLix.Application.UseCases.CheckLicense;

public sealed record LicenseCheckResponseDto(
    ServerTarget Target,
    ServerHealthStatus Status,
    string? ServerVersion,
    TimeSpan Latency,
    DateTimeOffset CheckedAt,
    IReadOnlyList<LicenseFeatureDto> Features,
    string? ErrorDiagnosis = null,
    bool TimedOut = false,
    string? RawOutput = null
);
