using ZensaLix.Domain.Common;
using ZensaLix.Domain.Entities;

namespace ZensaLix.Application.UseCases.UpdateServer;

/// <summary>
/// Updates a registered server.
/// </summary>
public interface IUpdateServerUseCase
{
    /// <summary>
    /// Applies edits to an existing server record.
    /// </summary>
    /// <param name="command">Command payload.</param>
    /// <param name="cancellationToken">Abort.</param>
    /// <returns>Result containing the updated entity or error message.</returns>
    Task<Result<LicenseServer>> ExecuteAsync(UpdateServerCommand command, CancellationToken cancellationToken = default);
}
