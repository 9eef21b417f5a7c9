using ZensaLix.Application.DTOs;
using ZensaLix.Domain.Common;

namespace ZensaLix.Application.UseCases.Tags;

/// <summary>
/// Retrieves the central registry of tags with color configurations and server supervision counts.
/// </summary>
public interface IGetTagCatalogUseCase
{
    /// <summary>
    /// Executes and returns the tags catalog.
    /// </summary>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>A Result containing read-only list of tag catalog item DTOs.</returns>
    Task<Result<IReadOnlyList<TagCatalogItemDto>>> ExecuteAsync(CancellationToken cancellationToken = default);
}
