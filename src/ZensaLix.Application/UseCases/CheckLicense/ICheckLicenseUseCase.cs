using ZensaLix.Domain.Common;

namespace ZensaLix.Application.UseCases.CheckLicense;

/// <summary>
/// Persisted check license execution contract for a known license server.
/// </summary>
public interface ICheckLicenseUseCase
{
    /// <summary>
    /// Checks if the server exists, runs the vendor check, factory parse, and returns for UI/UX.
    /// </summary>
    /// <param name="command">Data for the operation.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>Result containing success or detailed failure message.</returns>
    Task<Result<LicenseCheckResponseDto>> ExecuteAsync(CheckLicenseCommand command, CancellationToken cancellationToken = default);
}
