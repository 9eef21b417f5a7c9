/*
 * Immutable snapshot of one date's ad-hoc check usage against its tier limit.
 */
namespace ZensaLix.Application.Services;

public sealed record AdHocUsageDto(
    string Date,
    int ChecksUsed,
    int MaxChecksAllowed,
    bool IsUnlimited,
    bool CanExecuteAdHoc,
    string TierName
);
