using System;
using ZensaLix.Domain.Common;
using ZensaLix.Domain.Enums;
using ZensaLix.Domain.ValueObjects;

namespace ZensaLix.Domain.Entities;

/// <summary>
/// Immutable license record; instances come only from Create, so every instance has a non-empty id,
/// customer name and signature.
/// </summary>
public sealed class LicenseCertificate
{
    /// <summary>
    /// Slack for both clock-tampering checks. Issued at 12:00, a clock reading 11:50 still passes
    /// and 11:40 fails; the same 15 minutes applies against lastVerifiedUtc.
    /// </summary>
    private static readonly TimeSpan ClockSkewTolerance = TimeSpan.FromMinutes(15);

    public Guid LicenseId { get; }
    public string CustomerName { get; }
    public string CustomerEmail { get; }
    public HardwareFingerprint Fingerprint { get; }
    public LicenseTier Tier { get; }
    public int MaxServers { get; }
    public DateTimeOffset IssuedAt { get; }
    public DateTimeOffset? ExpiresAt { get; }
    public string Signature { get; }

    private LicenseCertificate(Guid licenseId, string customerName, string customerEmail, HardwareFingerprint fingerprint, LicenseTier tier, int maxServers, DateTimeOffset issuedAt, DateTimeOffset? expiresAt, string signature)
    {
        LicenseId = licenseId;
        CustomerName = customerName;
        CustomerEmail = customerEmail;
        Fingerprint = fingerprint;
        Tier = tier;
        MaxServers = maxServers;
        IssuedAt = issuedAt;
        ExpiresAt = expiresAt;
        Signature = signature;
    }

    /// <summary>
    /// Gets a value indicating whether this license is perpetual (does not expire).
    /// </summary>
    public bool IsPerpetual => ExpiresAt == null;

    /// <summary>
    /// A null customerEmail is stored as an empty string. Names and signature are trimmed only
    /// after the blank checks, so stored values are never empty.
    /// </summary>
    public static Result<LicenseCertificate> Create(Guid licenseId, string customerName, string customerEmail, HardwareFingerprint fingerprint, LicenseTier tier, int maxServers, DateTimeOffset issuedAt, DateTimeOffset? expiresAt, string signature)
    {
        if (licenseId == Guid.Empty)
        {
            return Result<LicenseCertificate>.Failure(Error.Failure("License.InvalidId", "LicenseId cannot be empty."));
        }

        if (string.IsNullOrWhiteSpace(customerName))
        {
            return Result<LicenseCertificate>.Failure(Error.Failure("License.InvalidCustomerName", "CustomerName cannot be empty."));
        }

        if (string.IsNullOrWhiteSpace(signature))
        {
            return Result<LicenseCertificate>.Failure(Error.Failure("License.InvalidSignature", "Signature cannot be empty."));
        }

        // Business rule: If there is an expiration date, it must be in the future relative to when it was issued
        if (expiresAt.HasValue && expiresAt.Value <= issuedAt)
        {
            return Result<LicenseCertificate>.Failure(Error.Failure("License.InvalidDates", "ExpiresAt must be after IssuedAt."));
        }

        return Result<LicenseCertificate>.Success(new LicenseCertificate(licenseId, customerName.Trim(), customerEmail?.Trim() ?? string.Empty, fingerprint, tier, maxServers, issuedAt, expiresAt, signature.Trim()));
    }

    /// <summary>
    /// Validates if this license is bound to the provided hardware fingerprint.
    /// </summary>
    public bool IsValidForHardware(HardwareFingerprint currentHwid) => Fingerprint == currentHwid;

    /// <summary>
    /// Determines if the license has expired relative to the given time.
    /// </summary>
    public bool IsExpired(DateTimeOffset utcNow)
    {
        if (IsPerpetual)
        {
            return false;
        }

        // Expiry is inclusive: at exactly ExpiresAt the license counts as expired. The
        // null-forgiving access is covered by the IsPerpetual check above.
        return utcNow >= ExpiresAt!.Value;
    }

    /// <summary>
    /// Comprehensive runtime validation of hardware binding, expiration, and clock tampering.
    /// </summary>
    public Result<bool> Validate(HardwareFingerprint currentHwid, DateTimeOffset utcNow, DateTimeOffset? lastVerifiedUtc = default)
    {
        // Order matters: the clock-rollback checks run before expiry, so setting the clock back
        // reports tampering instead of passing the expiry test. Hardware mismatch wins over all
        // other failures.
        if (!IsValidForHardware(currentHwid))
        {
            return Result<bool>.Failure(Error.Failure("License.HardwareMismatch", $"License is issued for HWID '{Fingerprint}' but running on '{currentHwid}'."));
        }

        // Tampering detection 1: If current time is significantly earlier than the issued date
        if (utcNow < (IssuedAt - ClockSkewTolerance))
        {
            return Result<bool>.Failure(Error.Failure("License.ClockTampered", "System clock is set earlier than license issue date."));
        }

        // Tampering detection 2: If clock has rolled back compared to last verified run
        if (lastVerifiedUtc.HasValue && utcNow < (lastVerifiedUtc.Value - ClockSkewTolerance))
        {
            return Result<bool>.Failure(Error.Failure("License.ClockTampered", "System clock rollback detected."));
        }

        if (IsExpired(utcNow))
        {
            return Result<bool>.Failure(Error.Failure("License.Expired", $"License expired on {ExpiresAt:yyyy-MM-dd HH:mm:ss} UTC."));
        }

        return Result<bool>.Success(true);
    }
}
