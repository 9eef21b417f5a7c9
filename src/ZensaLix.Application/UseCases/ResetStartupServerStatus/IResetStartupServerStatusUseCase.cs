using ZensaLix.Domain.Common;

namespace ZensaLix.Application.UseCases.ResetStartupServerStatus;

/// <summary>
/// Resets the latest statuses of startup servers to Unknown so that fresh parallel checks
/// can be triggered upon app launch.
/// </summary>
public interface IResetStartupServerStatusUseCase
{
    /// <summary>
    /// Executes the routine to reset and persist the startup status configurations.
    /// </summary>
    /// <param name="cancellationToken">Cancellation token.</param>
    Task<Result<ResetStartupServerStatusResult>> ExecuteAsync(CancellationToken cancellationToken = default);
}
