using ZensaLix.Domain.Common;
using ZensaLix.Domain.Entities;

namespace ZensaLix.Application.UseCases.AddServer;

/// <summary>
/// Performs the use case of adding a new license server to the control database/memory list.
/// </summary>
public interface IAddServerUseCase
{
    /// <summary>
    /// Registers a server, performing validations.
    /// </summary>
    /// <param name="command">Command request data.</param>
    /// <param name="cancellationToken">Abort.</param>
    /// <returns>Encapsulated result with server.</returns>
    Task<Result<LicenseServer>> ExecuteAsync(AddServerCommand command, CancellationToken cancellationToken = default);
}
