using ZensaLix.Domain.Common;
using ZensaLix.Domain.Repositories;
using ZensaLix.Domain.ValueObjects;
using ZensaLix.Application.Services;
using ZensaLix.Domain.Enums;

namespace ZensaLix.Application.UseCases.Tags;

/// <summary>
/// Handles updating the color of an existing tag in the catalog.
/// </summary>
public sealed class UpdateTagColorUseCase : IUpdateTagColorUseCase
{
    private readonly ITagCatalogRepository _repository;
    private readonly IActivityAuditService _auditService;

    /// <summary>
    /// Initializes a new instance of the <see cref="UpdateTagColorUseCase"/> class.
    /// </summary>
    /// <param name="repository">The tag catalog repository.</param>
    /// <param name="auditService">The activity audit service.</param>
    public UpdateTagColorUseCase(ITagCatalogRepository repository, IActivityAuditService auditService)
    {
        _repository = repository;
        _auditService = auditService;
    }

    /// <summary>
    /// Executes the color update, verifying that the color is present in the allowed palette.
    /// </summary>
    public async Task<Result<bool>> ExecuteAsync(
        UpdateTagColorCommand command,
        CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrWhiteSpace(command.Name))
        {
            return Result<bool>.Failure(Error.Failure("Tag.InvalidName", "Tag name cannot be empty."));
        }

        var name = command.Name.Trim();
        // A null color becomes an empty string. The value is trimmed and lowercased, so " Red " is
        // checked, stored and logged as "red".
        var color = command.Color?.Trim().ToLowerInvariant() ?? string.Empty;

        // The palette check runs before any repository call, so an unsupported color never reaches
        // storage.
        if (!ServerTag.AllowedColors.Contains(color))
        {
            return Result<bool>.Failure(Error.Failure("Tag.InvalidColor", "Color must be one of the supported palette colors."));
        }

        // The repository decides whether the tag exists. Its failure is returned unchanged and
        // nothing is audited.
        var repoResult = await _repository.UpdateColorAsync(name, color, cancellationToken);
        if (repoResult.IsFailure)
        {
            return repoResult;
        }

        // Any successful repository result is audited and reported as true, whatever its Value.
        await _auditService.LogActionAsync(
            ActivityActionKind.TagUpdated,
            $"Tag '{name}' color changed to '{color}'.",
            name,
            cancellationToken: cancellationToken);

        return Result<bool>.Success(true);
    }
}
