using ZensaLix.Domain.Common;

namespace ZensaLix.Application.UseCases.ToggleServerFavorite;

/// <summary>
/// Toggles the favorite flag on a server.
/// </summary>
public interface IToggleServerFavoriteUseCase
{
    /// <summary>
    /// Updates favorite state.
    /// </summary>
    Task<Result<bool>> ExecuteAsync(ToggleServerFavoriteCommand command, CancellationToken cancellationToken = default);
}
