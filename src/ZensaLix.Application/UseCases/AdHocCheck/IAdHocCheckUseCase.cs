using ZensaLix.Domain.Common;

namespace ZensaLix.Application.UseCases.AdHocCheck;

/// <summary>
/// Execute a check license to an ad-hoc license server.
/// </summary>
public interface IAdHocCheckUseCase
{
    /// <summary>
    /// Executes a check on the reported target and port, parses the snapshot, and returns the result.
    /// </summary>
    /// <param name="command">Operation data.</param>
    /// <param name="cancellationToken">Abort routine.</param>
    /// <returns>Encapsulated result containing success or error message.</returns>
    Task<Result<AdHocCheckResponseDto>> ExecuteAsync(AdHocCheckCommand command, CancellationToken cancellationToken = default);
}
