using ZensaLix.Domain.Common;

namespace ZensaLix.Application.UseCases.Tags;

/// <summary>
/// Updates the background color associated with an existing tag in the central registry.
/// </summary>
public interface IUpdateTagColorUseCase
{
    /// <summary>
    /// Executes the tag color update.
    /// </summary>
    /// <param name="command">Command payload containing tag name and new hex code.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>A Result indicating success or failure.</returns>
    Task<Result<bool>> ExecuteAsync(UpdateTagColorCommand command, CancellationToken cancellationToken = default);
}
