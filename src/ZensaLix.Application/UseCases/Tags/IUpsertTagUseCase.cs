using ZensaLix.Application.DTOs;
using ZensaLix.Domain.Common;

namespace ZensaLix.Application.UseCases.Tags;

/// <summary>
/// Performs the insertion (or retrieval if existing) of a tag in the global Tag Catalog,
/// along with association with a specific server.
/// </summary>
public interface IUpsertTagUseCase
{
    /// <summary>
    /// Executes the tag insertion or update.
    /// </summary>
    /// <param name="command">Contains the input tag name.</param>
    /// <param name="cancellationToken">Cancellation.</param>
    /// <returns>A Result containing the catalog tag entry DTO or error message.</returns>
    Task<Result<TagCatalogItemDto>> ExecuteAsync(UpsertTagCommand command, CancellationToken cancellationToken = default);
}
