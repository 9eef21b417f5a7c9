using ZensaLix.Domain.Common;
using ZensaLix.Domain.Entities;
using ZensaLix.Domain.ValueObjects;

namespace ZensaLix.Domain.Repositories;

/// <summary>
/// Shared persistence contract for <see cref="LicenseServer"/> entities.
/// </summary>
public interface ILicenseServerRepository
{
    /// <summary>Returns all server records ordered by name, favorites first.</summary>
    Task<IReadOnlyList<LicenseServer>> GetAllAsync(CancellationToken cancellationToken = default);

    /// <summary>Returns a single record by its primary key, or <c>null</c> if not found.</summary>
    Task<LicenseServer?> GetByIdAsync(Guid id, CancellationToken cancellationToken = default);

    /// <summary>Returns a server by its target identity (alias-aware), or <c>null</c> for a new target.</summary>
    Task<LicenseServer?> GetByTargetAsync(ServerTarget target, CancellationToken cancellationToken = default);

    /// <summary>Inserts or updates a server record atomically.</summary>
    Task<Result<bool>> UpsertAsync(LicenseServer server, CancellationToken cancellationToken = default);

    /// <summary>Deletes a server record by its primary key.</summary>
    Task<Result<bool>> DeleteAsync(Guid id, CancellationToken cancellationToken = default);

    /// <summary>Toggles the favorite flag for the given server.</summary>
    Task<Result<bool>> ToggleFavoriteAsync(Guid id, CancellationToken cancellationToken = default);

    /// <summary>Returns <c>true</c> if a server with the given target identity exists.</summary>
    Task<bool> ExistsAsync(ServerTarget target, CancellationToken cancellationToken = default);

    /// <summary>
    /// Returns <c>true</c> when another server row (excluding <paramref name="excludeServerId"/>)
    /// already uses the given host or alias on this port — used to enforce alias/host uniqueness
    /// when adding or editing a server.
    /// </summary>
    Task<bool> IsHostOrAliasInUseAsync(string hostOrAlias, int port, Guid? excludeServerId = null, CancellationToken cancellationToken = default);

    /// <summary>Resets all rows to connection status Unknown — used on application startup.</summary>
    Task<Result<int>> ResetAllStatusesToUnknownAsync(CancellationToken cancellationToken = default);
}
