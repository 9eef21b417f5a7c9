using ZensaLix.Application.Contracts;

namespace ZensaLix.Application.UseCases.License;

/// <summary>
/// Retrieves the current license activation status.
/// </summary>
public interface IGetLicenseStatusUseCase
{
    /// <summary>
    /// Retrieves the status.
    /// </summary>
    Task<LicenseStatusDto> ExecuteAsync(CancellationToken cancellationToken = default);
}
