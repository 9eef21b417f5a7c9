using ZensaLix.Domain.Common;

namespace ZensaLix.Application.UseCases.Tags;

/// <summary>
/// Performs the deletion of a tag globally from the central registry and detaches it from all linked servers.
/// </summary>
public interface IDeleteTagUseCase
{
    /// <summary>
    /// Executes the tag deletion.
    /// </summary>
    /// <param name="command">Command payload containing normalized tag name.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>A Result indicating success or failure.</returns>
    Task<Result<bool>> ExecuteAsync(DeleteTagCommand command, CancellationToken cancellationToken = default);
}
