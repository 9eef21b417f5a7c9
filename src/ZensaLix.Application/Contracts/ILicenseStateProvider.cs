namespace ZensaLix.Application.Contracts;

/// <summary>
/// Defines the read-only interface for accessing current license system state without tightly coupling to UI.
/// </summary>
public interface ILicenseStateProvider
{
    /// <summary>
    /// Asynchronously retrieves the current active license status DTO.
    /// </summary>
    Task<LicenseStatusDto> GetCurrentStatusAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets the cached license max servers allowed quota.
    /// </summary>
    Task<int> GetMaxServersAllowedAsync(CancellationToken cancellationToken = default);
}
