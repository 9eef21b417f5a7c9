using ZensaLix.Application.Contracts;
using ZensaLix.Domain.Common;

namespace ZensaLix.Application.UseCases.License;

/// <summary>
/// Performs the full license digital signature cryptographic validation, hardware ID check,
/// and expiration certification, persisting it to local encrypted storage.
/// </summary>
public interface IActivateLicenseUseCase
{
    /// <summary>
    /// Validates, activates, and persists a base64 encoded license.
    /// </summary>
    /// <param name="licenseText">The raw base64 license string.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>A Result containing the updated status DTO on success, or error message on failure.</returns>
    Task<Result<LicenseStatusDto>> ExecuteAsync(string licenseText, CancellationToken cancellationToken = default);
}
