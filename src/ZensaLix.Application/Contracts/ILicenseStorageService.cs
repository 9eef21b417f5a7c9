using ZensaLix.Domain.Common;
using ZensaLix.Domain.Entities;

namespace ZensaLix.Application.Contracts;

/// <summary>
/// Service for managing local license persistence (encrypted files and settings).
/// </summary>
public interface ILicenseStorageService
{
    /// <summary>
    /// Loads and decrypts the active license certificate from storage.
    /// </summary>
    Task<Result<LicenseCertificate?>> LoadActiveLicenseAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Stores and encrypts the provided license text.
    /// </summary>
    Task<Result<bool>> SaveLicenseAsync(string rawLicenseText, CancellationToken cancellationToken = default);

    /// <summary>
    /// Removes the currently stored license certificate.
    /// </summary>
    Task<Result<bool>> RemoveLicenseAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Returns the last verified UTC timestamp from settings. Returns null if never verified.
    /// </summary>
    Task<DateTimeOffset?> GetLastVerifiedUtcAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Records the current time as the last verified date/time.
    /// </summary>
    Task RecordVerificationTimestampAsync(DateTimeOffset utcNow, CancellationToken cancellationToken = default);
}
