using ZensaLix.Domain.Common;
using ZensaLix.Domain.Entities;
using ZensaLix.Domain.Repositories;
using ZensaLix.Domain.ValueObjects;
using ZensaLix.Application.Services;
using ZensaLix.Domain.Enums;

namespace ZensaLix.Application.UseCases.Tags;

/// <summary>
/// Handles renaming an existing tag and propagating changes to all referencing servers.
/// </summary>
public sealed class RenameTagUseCase : IRenameTagUseCase
{
    private readonly ITagCatalogRepository _repository;
    private readonly IActivityAuditService _auditService;

    /// <summary>
    /// Initializes a new instance of the <see cref="RenameTagUseCase"/> class.
    /// </summary>
    /// <param name="repository">The tag catalog repository.</param>
    /// <param name="auditService">The activity audit service.</param>
    public RenameTagUseCase(ITagCatalogRepository repository, IActivityAuditService auditService)
    {
        _repository = repository;
        _auditService = auditService;
    }

    /// <summary>
    /// Executes the rename tag operation, verifying length constraints and propagating rename updates.
    /// </summary>
    public async Task<Result<bool>> ExecuteAsync(
        RenameTagCommand command,
        CancellationToken cancellationToken = default)
    {
        // Both names are checked before trimming, so whitespace-only input is rejected here
        // instead of becoming an empty name after Trim.
        if (string.IsNullOrWhiteSpace(command.OldName) || string.IsNullOrWhiteSpace(command.NewName))
        {
            return Result<bool>.Failure(Error.Failure("Tag.InvalidName", "Tag names cannot be empty."));
        }

        var oldName = command.OldName.Trim();
        var newName = command.NewName.Trim();

        // Only the new name is length-checked. The old name only has to identify a tag the
        // repository already holds.
        if (newName.Length > TagCatalogItem.MaxNameLength)
        {
            return Result<bool>.Failure(Error.Failure("Tag.NameTooLong", "Tag name cannot exceed 30 characters."));
        }

        // The comparison is ordinal, so a case-only change such as "Prod" to "prod" still goes to
        // the repository. An identical name succeeds without touching the repository or the audit
        // log.
        if (string.Equals(oldName, newName, StringComparison.Ordinal))
        {
            return Result<bool>.Success(true);
        }

        // A repository failure is returned unchanged, so the caller sees the repository's own
        // error code. The audit entry is written only after a successful rename.
        var repoResult = await _repository.RenameAsync(oldName, newName, cancellationToken);
        if (repoResult.IsFailure)
        {
            return repoResult;
        }

        // The audit target is the new name, so the entry points at the tag as it is now called.
        await _auditService.LogActionAsync(
            ActivityActionKind.TagUpdated,
            $"Tag '{oldName}' renamed to '{newName}'.",
            newName,
            cancellationToken: cancellationToken);

        return Result<bool>.Success(true);
    }
}
