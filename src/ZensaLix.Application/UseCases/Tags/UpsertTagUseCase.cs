/*
 * Creates a catalog tag or changes the color of an existing one, returning the tag as a DTO. The
 * name is trimmed and length-checked; an explicit color is lowercased and must be in
 * ServerTag.AllowedColors, otherwise a color is computed from the name. A tag not found by its
 * trimmed name is created, saved, audited and returned with a usage count of zero. An existing tag
 * is changed only when an explicit, different color was given, and is returned with its usage
 * count read from the repository. Any failing step returns its error at once.
 */
using ZensaLix.Domain.Common;
using ZensaLix.Domain.Entities;
using ZensaLix.Domain.Repositories;
using ZensaLix.Domain.Services;
using ZensaLix.Domain.ValueObjects;
using ZensaLix.Application.Services;
using ZensaLix.Domain.Enums;
using ZensaLix.Application.DTOs;

namespace ZensaLix.Application.UseCases.Tags;

/// <summary>
/// Handles creating a new tag or overriding the color configuration of an existing tag.
/// </summary>
public sealed class UpsertTagUseCase : IUpsertTagUseCase
{
    private readonly ITagCatalogRepository _repository;
    private readonly IActivityAuditService _auditService;

    /// <summary>
    /// Initializes a new instance of the <see cref="UpsertTagUseCase"/> class.
    /// </summary>
    /// <param name="repository">The tag catalog repository.</param>
    /// <param name="auditService">The activity audit service.</param>
    public UpsertTagUseCase(ITagCatalogRepository repository, IActivityAuditService auditService)
    {
        _repository = repository;
        _auditService = auditService;
    }

    /// <summary>
    /// Executes the upsert tag operation, validating lengths and colors before persisting.
    /// </summary>
    public async Task<Result<TagCatalogItemDto>> ExecuteAsync(
        UpsertTagCommand command,
        CancellationToken cancellationToken = default)
    {
        // Checked before trimming, so null, empty and whitespace-only names all fail here.
        if (string.IsNullOrWhiteSpace(command.Name))
        {
            return Result<TagCatalogItemDto>.Failure(Error.Failure("Tag.InvalidName", "Tag name cannot be empty."));
        }

        var trimmedName = command.Name.Trim();
        // Length is measured after trimming, so surrounding spaces do not count against the limit.
        if (trimmedName.Length > TagCatalogItem.MaxNameLength)
        {
            return Result<TagCatalogItemDto>.Failure(Error.Failure("Tag.NameTooLong", "Tag name cannot exceed 30 characters."));
        }

        // Validate or calculate color:
        string color;
        if (!string.IsNullOrWhiteSpace(command.Color))
        {
            // Normalizing first lets " Red " match a lowercase palette entry.
            var normalizedColor = command.Color.Trim().ToLowerInvariant();
            if (!ServerTag.AllowedColors.Contains(normalizedColor))
            {
                return Result<TagCatalogItemDto>.Failure(Error.Failure("Tag.InvalidColor", "Color must be one of the supported palette colors."));
            }
            color = normalizedColor;
        }
        else
        {
            // The computed color is used only when creating; an existing tag keeps its stored
            // color when no color is given, since the update branch tests command.Color again.
            color = TagColorCalculator.ComputeDeterministicColor(trimmedName);
        }

        // One timestamp serves as both creation and update time, so a new tag has equal CreatedAt
        // and UpdatedAt.
        var now = DateTimeOffset.UtcNow;
        var existing = await _repository.GetByNameAsync(trimmedName, cancellationToken);

        if (existing is null)
        {
            // Creation can still fail in the entity's own checks, and that error is returned
            // unchanged.
            var createResult = TagCatalogItem.Create(trimmedName, color, now);
            if (createResult.IsFailure)
            {
                return Result<TagCatalogItemDto>.Failure(createResult.Error);
            }

            var upsertResult = await _repository.UpsertAsync(createResult.Value, cancellationToken);
            if (upsertResult.IsFailure)
            {
                return Result<TagCatalogItemDto>.Failure(upsertResult.Error);
            }

            // The audit entry is written only after the upsert succeeds.
            await _auditService.LogActionAsync(
                ActivityActionKind.TagCreated,
                $"Tag '{trimmedName}' created with color '{color}'.",
                trimmedName,
                cancellationToken: cancellationToken);

            // A new tag is returned with usage count 0 without reading usage counts.
            return Result<TagCatalogItemDto>.Success(new TagCatalogItemDto(
                trimmedName, color, 0, now, now));
        }
        else
        {
            // Check if color needs updating
            if (!string.IsNullOrWhiteSpace(command.Color) && !string.Equals(existing.Color, color, StringComparison.OrdinalIgnoreCase))
            {
                // The color change is applied to the loaded entity, which is then saved; an equal
                // color in different case skips both the save and the audit entry.
                var updateResult = existing.UpdateColor(color, now);
                if (updateResult.IsFailure)
                {
                    return Result<TagCatalogItemDto>.Failure(updateResult.Error);
                }

                var upsertResult = await _repository.UpsertAsync(existing, cancellationToken);
                if (upsertResult.IsFailure)
                {
                    return Result<TagCatalogItemDto>.Failure(upsertResult.Error);
                }

                await _auditService.LogActionAsync(
                    ActivityActionKind.TagUpdated,
                    $"Tag '{trimmedName}' color updated to '{color}'.",
                    trimmedName,
                    cancellationToken: cancellationToken);
            }

            var usageCounts = await _repository.GetUsageCountsAsync(cancellationToken);
            // A tag with no usage entry reports 0, and the returned fields come from the entity,
            // so they include any color just applied.
            var count = usageCounts.TryGetValue(existing.Name, out int c) ? c : 0;

            return Result<TagCatalogItemDto>.Success(new TagCatalogItemDto(
                existing.Name, existing.Color, count, existing.CreatedAt, existing.UpdatedAt));
        }
    }
}
