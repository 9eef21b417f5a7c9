using ZensaLix.Domain.Common;

namespace ZensaLix.Application.UseCases.DeleteServer;

/// <summary>
/// Performs server removal from the register.
/// </summary>
public interface IDeleteServerUseCase
{
    /// <summary>
    /// Removes the server.
    /// </summary>
    /// <param name="command">Command request.</param>
    /// <param name="cancellationToken">Abort.</param>
    /// <returns>Encapsulated boolean result.</returns>
    Task<Result<bool>> ExecuteAsync(DeleteServerCommand command, CancellationToken cancellationToken = default);
}
