using ZensaLix.Domain.Common;
using ZensaLix.Domain.Repositories;
using ZensaLix.Application.DTOs;

namespace ZensaLix.Application.UseCases.Tags;

/// <summary>
/// Handles retrieving and aggregating tag catalog items alongside their dynamic usage metrics.
/// </summary>
public sealed class GetTagCatalogUseCase : IGetTagCatalogUseCase
{
    private readonly ITagCatalogRepository _repository;

    /// <summary>
    /// Initializes a new instance of the <see cref="GetTagCatalogUseCase"/> class.
    /// </summary>
    /// <param name="repository">The tag catalog repository.</param>
    public GetTagCatalogUseCase(ITagCatalogRepository repository)
    {
        _repository = repository;
    }

    /// <summary>
    /// Executes the use case to fetch all tags and compute current real-time usage counts across servers.
    /// </summary>
    public async Task<Result<IReadOnlyList<TagCatalogItemDto>>> ExecuteAsync(
        CancellationToken cancellationToken = default)
    {
        var items = await _repository.GetAllAsync(cancellationToken);
        // Counts are keyed by tag name, and a tag missing from this map is reported with a usage
        // count of 0.
        var usageCounts = await _repository.GetUsageCountsAsync(cancellationToken);

        // Ordering ignores case, so "alpha", "Beta" and "gamma" sort in that order regardless of
        // capitalisation.
        var dtos = items
            .Select(i => new TagCatalogItemDto(
                i.Name,
                i.Color,
                usageCounts.TryGetValue(i.Name, out var count) ? count : 0,
                i.CreatedAt,
                i.UpdatedAt))
            .OrderBy(i => i.Name, StringComparer.OrdinalIgnoreCase)
            .ToList();

        // This method has no failure path and always returns Success, even for an empty catalog.
        return Result<IReadOnlyList<TagCatalogItemDto>>.Success(dtos);
    }
}
