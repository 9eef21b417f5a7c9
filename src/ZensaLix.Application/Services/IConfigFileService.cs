using System.IO;
using ZensaLix.Domain.Common;

namespace ZensaLix.Application.Services;

/// <summary>
/// Service contract for importing and exporting servers configurations to and from local JSON files (.json).
/// </summary>
public interface IConfigFileService
{
    /// <summary>
    /// Reads server configurations from JSON in the given stream and returns an import report, or a
    /// failed Result.
    /// </summary>
    Task<Result<ConfigImportReport>> ImportFromStreamAsync(
        Stream stream,
        CancellationToken cancellationToken = default);

    Task<Result<ConfigImportReport>> ImportFromFileAsync(
        string filePath,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Produces the server configurations as JSON text, while the file variant writes to a path.
    /// </summary>
    Task<Result<string>> ExportToStringAsync(
        CancellationToken cancellationToken = default);

    Task<Result<bool>> ExportToFileAsync(
        string filePath,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Determines whether a legacy servers migration should run automatically
    /// for the given configuration file path.
    /// </summary>
    Task<bool> ShouldAutoMigrateAsync(
        string configFilePath,
        CancellationToken cancellationToken = default);
}
