using ZensaLix.Domain.Common;

namespace ZensaLix.Application.UseCases.License;

/// <summary>
/// Removes the current activated license.
/// </summary>
public interface IRemoveLicenseUseCase
{
    /// <summary>
    /// Deletes the license and resets active state.
    /// </summary>
    Task<Result<bool>> ExecuteAsync(CancellationToken cancellationToken = default);
}
