using System.Threading.Tasks;
using ZensaLix.Application.Contracts;

namespace ZensaLix.Application.UseCases.License;

/// <summary>
/// Application-layer provider that resolves the current license status using <see cref="IGetLicenseStatusUseCase"/>.
/// </summary>
public sealed class LicenseStateProvider : ILicenseStateProvider
{
    private readonly IGetLicenseStatusUseCase _getStatusUseCase;

    /// <summary>
    /// Initializes a new instance of the <see cref="LicenseStateProvider"/> class.
    /// </summary>
    /// <param name="getStatusUseCase">The use case to calculate the license status.</param>
    public LicenseStateProvider(IGetLicenseStatusUseCase getStatusUseCase)
    {
        _getStatusUseCase = getStatusUseCase;
    }

    /// <inheritdoc />
    public Task<LicenseStatusDto> GetCurrentStatusAsync(CancellationToken cancellationToken = default)
    {
        // The use case runs anew on every call, and this class keeps no cached status.
        return _getStatusUseCase.ExecuteAsync(cancellationToken);
    }

    /// <inheritdoc />
    public async Task<int> GetMaxServersAllowedAsync(CancellationToken cancellationToken = default)
    {
        // The full status is evaluated just to read one field, so two calls may return different
        // limits.
        var status = await _getStatusUseCase.ExecuteAsync(cancellationToken);
        return status.MaxServersAllowed;
    }
}
