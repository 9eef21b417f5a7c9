using ZensaLix.Domain.Common;
using ZensaLix.Domain.Entities;
using ZensaLix.Domain.ValueObjects;

namespace ZensaLix.Application.Contracts;

/// <summary>
/// Service for cryptographic and environmental validation of license certificates.
/// </summary>
public interface ILicenseVerificationService
{
    /// <summary>
    /// Parses and cryptographically validates a license text against current hardware fingerprint and environment.
    /// </summary>
    Result<LicenseCertificate> VerifyLicenseText(
        string licenseText,
        HardwareFingerprint currentHwid,
        DateTimeOffset utcNow,
        DateTimeOffset? lastVerifiedUtc = null);
}
