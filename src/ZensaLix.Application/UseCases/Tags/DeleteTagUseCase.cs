using ZensaLix.Domain.Common;
using ZensaLix.Domain.Repositories;
using ZensaLix.Application.Services;
using ZensaLix.Domain.Enums;

namespace ZensaLix.Application.UseCases.Tags;

/// <summary>
/// Handles deleting a tag from the catalog and removing it from all servers.
/// </summary>
public sealed class DeleteTagUseCase : IDeleteTagUseCase
{
    private readonly ITagCatalogRepository _repository;
    private readonly IActivityAuditService _auditService;

    /// <summary>
    /// Initializes a new instance of the <see cref="DeleteTagUseCase"/> class.
    /// </summary>
    /// <param name="repository">The tag catalog repository.</param>
    /// <param name="auditService">The activity audit service.</param>
    public DeleteTagUseCase(ITagCatalogRepository repository, IActivityAuditService auditService)
    {
        _repository = repository;
        _auditService = auditService;
    }

    /// <summary>
    /// Executes the delete tag operation, removing it from the catalog and clearing it from all servers.
    /// </summary>
    public async Task<Result<bool>> ExecuteAsync(
        DeleteTagCommand command,
        CancellationToken cancellationToken = default)
    {
        // Null, empty and whitespace-only names are rejected here, which also keeps the Trim call
        // below from running on null.
        if (string.IsNullOrWhiteSpace(command.Name))
        {
            return Result<bool>.Failure(Error.Failure("Tag.InvalidName", "Tag name cannot be empty."));
        }

        // The trimmed name is used for both the delete and the audit entry, so " a " and "a" refer
        // to the same tag.
        var name = command.Name.Trim();
        var repoResult = await _repository.DeleteAsync(name, cancellationToken);
        if (repoResult.IsFailure)
        {
            return repoResult;
        }

        // Only a successful repository result reaches this point. Whatever its Value, it is
        // audited and reported as true.
        await _auditService.LogActionAsync(
            ActivityActionKind.TagDeleted,
            $"Tag '{name}' deleted from catalog and removed from all servers.",
            name,
            cancellationToken: cancellationToken);

        return Result<bool>.Success(true);
    }
}
