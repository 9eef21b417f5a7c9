/*
 * Toggles a server's favorite flag through the repository and records an audit entry for it. An
 * empty Guid is rejected with a validation failure before the repository is called. The
 * repository's result is returned unchanged, so callers see its success flag and value as they
 * came back.
 */
using ZensaLix.Domain.Common;
using ZensaLix.Domain.Repositories;
using ZensaLix.Application.Services;
using ZensaLix.Domain.Enums;

namespace ZensaLix.Application.UseCases.ToggleServerFavorite;

public sealed class ToggleServerFavoriteUseCase : IToggleServerFavoriteUseCase
{
    private readonly ILicenseServerRepository _repository;
    private readonly IActivityAuditService _auditService;

    public ToggleServerFavoriteUseCase(ILicenseServerRepository repository, IActivityAuditService auditService)
    {
        _repository = repository;
        _auditService = auditService;
    }

    public async Task<Result<bool>> ExecuteAsync(ToggleServerFavoriteCommand command, CancellationToken cancellationToken = default)
    {
        // Guid.Empty counts as a missing id, so it fails fast here rather than in the repository.
        if (command.ServerId == Guid.Empty)
        {
            return Result<bool>.Failure(Error.Validation);
        }

        var result = await _repository.ToggleFavoriteAsync(command.ServerId, cancellationToken);
        // The audit entry is written only when the call succeeded and its value is true; a
        // successful false result passes through with no log entry.
        if (result.IsSuccess && result.Value)
        {
            await _auditService.LogActionAsync(
                ActivityActionKind.ServerUpdated, 
                $"Toggled favorite for server '{command.ServerId}'.", 
                command.ServerId.ToString(), 
                true, 
                null, 
                cancellationToken);
        }

        return result;
    }
}
