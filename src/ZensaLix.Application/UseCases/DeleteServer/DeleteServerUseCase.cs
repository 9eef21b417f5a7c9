using ZensaLix.Domain.Common;
using ZensaLix.Domain.Entities;
using ZensaLix.Domain.Repositories;
using ZensaLix.Application.Services;
using ZensaLix.Domain.Enums;

namespace ZensaLix.Application.UseCases.DeleteServer;

/// <summary>
/// Handles the deletion of an existing license server.
/// </summary>
public sealed class DeleteServerUseCase : IDeleteServerUseCase
{
    private readonly ILicenseServerRepository _repository;
    private readonly IActivityAuditService _auditService;

    /// <summary>
    /// Initializes a new instance of the <see cref="DeleteServerUseCase"/> class.
    /// </summary>
    /// <param name="repository">The license server repository to use.</param>
    /// <param name="auditService">The activity audit service for logging.</param>
    public DeleteServerUseCase(ILicenseServerRepository repository, IActivityAuditService auditService)
    {
        _repository = repository;
        _auditService = auditService;
    }

    /// <summary>
    /// Executes the delete server operation.
    /// </summary>
    /// <param name="command">The delete server command containing the server identifier.</param>
    /// <param name="cancellationToken">A cancellation token.</param>
    /// <returns>A <see cref="Result{T}"/> indicating whether the deletion was successful.</returns>
    public async Task<Result<bool>> ExecuteAsync(
        DeleteServerCommand command,
        CancellationToken cancellationToken = default)
    {
        // An empty id is rejected before any repository call, so no lookup or delete runs for it.
        if (command.ServerId == Guid.Empty)
        {
            return Result<bool>.Failure(Error.Validation);
        }

        // The server is loaded before deletion so its DisplayName and Target are still available
        // for the audit entry afterwards.
        var existing = await _repository.GetByIdAsync(command.ServerId, cancellationToken);
        if (existing is null)
        {
            return Result<bool>.Failure(Error.NotFound("Server.NotFound", "The license server was not found."));
        }

        var deleteResult = await _repository.DeleteAsync(command.ServerId, cancellationToken);
        // Only a successful result carrying true is audited. A failure, or a success carrying
        // false, is returned without an audit entry.
        if (deleteResult.IsSuccess && deleteResult.Value)
        {
            await _auditService.LogActionAsync(
                ActivityActionKind.ServerDeleted,
                $"Server '{existing.DisplayName}' deleted.",
                existing.Target.ToString(),
                cancellationToken: cancellationToken);
        }

        // The repository's result is passed through unchanged, failures included.
        return deleteResult;
    }
}
