using ZensaLix.Domain.ValueObjects;

namespace ZensaLix.Application.Contracts;

/// <summary>
/// Performs secure non-blocking execution of an active license server checking tool.
/// </summary>
public interface ILicenseProcessRunner
{
    /// <summary>
    /// Executes the command async with a maximum time.
    /// Implements a principle: zero stdout deadlocks and immediate kill operations upon cancellation.
    /// </summary>
    /// <param name="target">The target server host and port.</param>
    /// <param name="timeout">Manual provided waiting time.</param>
    /// <param name="cancellationToken">To kill when the user moves away from the screen.</param>
    /// <returns>Raw data capture.</returns>
    Task<RawProcessOutput> RunAsync(ServerTarget target, TimeSpan timeout, CancellationToken cancellationToken = default);
}
