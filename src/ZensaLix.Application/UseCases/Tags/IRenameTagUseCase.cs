using ZensaLix.Domain.Common;

namespace ZensaLix.Application.UseCases.Tags;

/// <summary>
/// Renames an existing tag globally, reflecting updates in the tag entity registry and all linked server lists.
/// </summary>
public interface IRenameTagUseCase
{
    /// <summary>
    /// Executes the tag renaming.
    /// </summary>
    /// <param name="command">Command payload containing old name, new name, and optional color.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>A Result indicating success or failure.</returns>
    Task<Result<bool>> ExecuteAsync(RenameTagCommand command, CancellationToken cancellationToken = default);
}
