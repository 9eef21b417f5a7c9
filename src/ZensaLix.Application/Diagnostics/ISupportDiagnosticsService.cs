using ZensaLix.Domain.Common;

namespace ZensaLix.Application.Diagnostics;

/// <summary>
/// Service contract orchestrating full support diagnostics bundle generation.
/// </summary>
public interface ISupportDiagnosticsService
{
    /// <summary>
    /// Generates a full system diagnostics bundle ZIP file containing logs, database, activity logs, and system metrics.
    /// </summary>
    Task<Result<SupportBundleResult>> GenerateSupportBundleZipAsync(
        string destinationZipPath,
        CancellationToken cancellationToken = default);
}
