using ZensaLix.Domain.Common;
using ZensaLix.Domain.Entities;

namespace ZensaLix.Domain.Repositories;

/// <summary>
/// Shared persistence contract for <see cref="TagCatalogItem"/> entities.
/// </summary>
public interface ITagCatalogRepository
{
    /// <summary>Returns all tag catalog entries ordered alphabetically.</summary>
    Task<IReadOnlyList<TagCatalogItem>> GetAllAsync(CancellationToken cancellationToken = default);

    /// <summary>Returns a tag by its name (case-sensitive), or <c>null</c> if not found.</summary>
    Task<TagCatalogItem?> GetByNameAsync(string name, CancellationToken cancellationToken = default);

    /// <summary>Inserts or updates a tag catalog entry.</summary>
    Task<Result<bool>> UpsertAsync(TagCatalogItem item, CancellationToken cancellationToken = default);

    /// <summary>Renames a tag in both the catalog and any servers that reference it.</summary>
    Task<Result<bool>> RenameAsync(string oldName, string newName, CancellationToken cancellationToken = default);

    /// <summary>Updates the display color for a tag.</summary>
    Task<Result<bool>> UpdateColorAsync(string name, string color, CancellationToken cancellationToken = default);

    /// <summary>Deletes a tag from the catalog and removes it from all server tag assignments.</summary>
    Task<Result<bool>> DeleteAsync(string name, CancellationToken cancellationToken = default);

    /// <summary>Returns a mapping of tag name → number of servers using it.</summary>
    Task<Dictionary<string, int>> GetUsageCountsAsync(CancellationToken cancellationToken = default);
}
