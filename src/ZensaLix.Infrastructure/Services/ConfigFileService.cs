/*
 * Parses semicolon-separated lines into license server records and stores them through the
 * repository, and writes all stored servers back out in the same format. Import skips blank lines,
 * comment lines and targets that are already stored, and it collects per-line errors without
 * stopping. It stops reading once the license's server limit is reached. When a license state
 * provider is present, both import and auto-migration require a valid commercial license; without
 * a provider, no license check or limit applies. The file methods wrap the stream and string
 * methods with file handling and logging.
 */
using System.Linq;
using System.Text;
using ZensaLix.Application.Services;
using ZensaLix.Domain.Common;
using ZensaLix.Domain.Entities;
using ZensaLix.Domain.Enums;
using ZensaLix.Domain.Repositories;
using ZensaLix.Domain.ValueObjects;
using Microsoft.Extensions.Logging;

namespace ZensaLix.Infrastructure.Services;

/// <summary>
/// Imports and exports license server configuration files (DisplayName;[Scopes];Target),
/// skipping duplicates and respecting the commercial license server limit.
/// </summary>
public sealed class ConfigFileService : IConfigFileService
{
    private readonly ILicenseServerRepository _repository;
    /// <summary>
    /// Optional. When null, both the commercial-license gate and the server limit are skipped.
    /// </summary>
    private readonly Application.Contracts.ILicenseStateProvider? _licenseStateProvider;
    private readonly ILogger<ConfigFileService>? _logger;

    public ConfigFileService(
        ILicenseServerRepository repository,
        Application.Contracts.ILicenseStateProvider? licenseStateProvider = null,
        ILogger<ConfigFileService>? logger = null)
    {
        _repository = repository;
        _licenseStateProvider = licenseStateProvider;
        _logger = logger;
    }

    public async Task<Result<ConfigImportReport>> ImportFromStreamAsync(
        Stream stream,
        CancellationToken cancellationToken = default)
    {
        if (stream is null)
        {
            return Result<ConfigImportReport>.Failure(Error.NullValue);
        }

        // -1 means no limit. Any status value of zero or less also disables the check further
        // down, which requires a value above zero.
        var maxServersAllowed = -1;
        var currentServerCount = 0;

        if (_licenseStateProvider != null)
        {
            var status = await _licenseStateProvider.GetCurrentStatusAsync(cancellationToken);
            if (!status.IsCommercial || !status.IsValid)
            {
                return Result<ConfigImportReport>.Failure(Error.Failure(
                    "Config.CommercialLicenseRequired",
                    "Importing server configurations requires an active commercial license (Professional or Enterprise). On Community Edition, please add up to 3 servers manually."));
            }

            maxServersAllowed = status.MaxServersAllowed;
            // Existing servers seed the count, so the limit covers stored servers plus newly
            // imported ones.
            var existingServers = await _repository.GetAllAsync(cancellationToken);
            currentServerCount = existingServers.Count;
        }

        var errors = new List<ConfigLineError>();
        var totalLinesRead = 0;
        var successfullyImported = 0;
        var duplicatesIgnored = 0;

        // leaveOpen keeps the caller's stream open after the reader is disposed;
        // ImportFromFileAsync disposes its own stream. A bufferSize of -1 selects the default
        // size, and a byte order mark overrides UTF-8.
        var reader = new StreamReader(stream, Encoding.UTF8, detectEncodingFromByteOrderMarks: true, bufferSize: -1, leaveOpen: true);
        using (reader)
        {
            var lineNumber = 0;
            // lineNumber counts every physical line, blanks and comments included, so reported
            // error numbers match the file.
            while (!reader.EndOfStream)
            {
                cancellationToken.ThrowIfCancellationRequested();
                lineNumber++;

                var line = await reader.ReadLineAsync(cancellationToken);
                if (line is null) break;

                var trimmedLine = line.Trim();

                // Skip empty lines and comment lines
                if (string.IsNullOrWhiteSpace(trimmedLine) || trimmedLine.StartsWith('#') || trimmedLine.StartsWith("//"))
                {
                    continue;
                }

                // Counts every non-blank, non-comment line, including ones that later fail or turn
                // out to be duplicates.
                totalLinesRead++;

                // Split by semicolon. Format: DisplayName;[Scopes];Target
                var parts = line.Split(';');
                // A line with no semicolon splits into a single part and is recorded as an error.
                if (parts.Length < 2)
                {
                    errors.Add(new ConfigLineError(lineNumber, line, "The line must contain at least DisplayName and Target separated by semicolons."));
                    continue;
                }

                // The first field is the name and the last is the target, whatever sits between
                // them. For example, "A; b ;c;d" gives name "A", scope "b;c" and target "d".
                var displayName = parts[0].Trim();
                var targetStr = parts[^1].Trim();

                string? scope = null;
                if (parts.Length > 2)
                {
                    var scopes = parts.Skip(1).Take(parts.Length - 2).Select(t => t.Trim());
                    scope = string.Join(";", scopes);
                    // "A;;d" and "A; ;d" produce a null scope, the same as "A;d".
                    if (string.IsNullOrWhiteSpace(scope))
                    {
                        scope = null;
                    }
                }

                var targetResult = ServerTarget.Parse(targetStr);
                if (targetResult.IsFailure)
                {
                    errors.Add(new ConfigLineError(lineNumber, line, targetResult.Error.Message));
                    continue;
                }

                var target = targetResult.Value;

                // Check duplicate entries
                if (await _repository.ExistsAsync(target, cancellationToken))
                {
                    duplicatesIgnored++;
                    continue;
                }

                // With a limit of 3 and 2 stored servers, the first new server is imported and
                // raises the count to 3. The next new one records this error and ends the loop,
                // leaving the rest of the file unread.
                if (maxServersAllowed > 0 && currentServerCount >= maxServersAllowed)
                {
                    errors.Add(new ConfigLineError(lineNumber, line, $"License server limit reached ({maxServersAllowed} servers max). Remaining servers in configuration file were skipped."));
                    break;
                }

                // Each imported server gets a fresh id and the same fixed vendor; the file format
                // has no field for either.
                var createResult = LicenseServer.Create(
                    id: Guid.NewGuid(),
                    target: target,
                    displayName: displayName,
                    vendor: LicenseVendor.FlexNet,
                    scope: scope);

                if (createResult.IsFailure)
                {
                    errors.Add(new ConfigLineError(lineNumber, line, createResult.Error.Message));
                    continue;
                }

                var upsertResult = await _repository.UpsertAsync(createResult.Value, cancellationToken);
                if (upsertResult.IsFailure)
                {
                    errors.Add(new ConfigLineError(lineNumber, line, upsertResult.Error.Message));
                    continue;
                }

                successfullyImported++;
                // The count rises only after a successful upsert, so failed lines never count
                // toward the limit.
                currentServerCount++;
            }
        }

        var report = new ConfigImportReport(
            totalLinesRead,
            successfullyImported,
            duplicatesIgnored,
            errors);

        // Succeeds even when every line failed; the per-line problems are in the report's error
        // list.
        return Result<ConfigImportReport>.Success(report);
    }

    public async Task<Result<ConfigImportReport>> ImportFromFileAsync(
        string filePath,
        CancellationToken cancellationToken = default)
    {
        // A file removed between this check and the open below is caught as a read error.
        if (string.IsNullOrWhiteSpace(filePath) || !File.Exists(filePath))
        {
            return Result<ConfigImportReport>.Failure(
                Error.Failure("Config.FileNotFound", $"Configuration file '{filePath}' was not found."));
        }

        try
        {
            // FileShare.ReadWrite lets the file be read while another process still has it open
            // for writing.
            await using var fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            return await ImportFromStreamAsync(fileStream, cancellationToken);
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Failed to read configuration file at {FilePath}", filePath);
            return Result<ConfigImportReport>.Failure(
                Error.Failure("Config.FileReadError", ex.Message));
        }
    }

    public async Task<Result<string>> ExportToStringAsync(CancellationToken cancellationToken = default)
    {
        var allServers = await _repository.GetAllAsync(cancellationToken);

        // Sorts by name, then scope, ignoring case; string comparers place null scopes first.
        var orderedServers = allServers
            .OrderBy(s => s.DisplayName, StringComparer.OrdinalIgnoreCase)
            .ThenBy(s => s.Scope, StringComparer.OrdinalIgnoreCase);

        var sb = new StringBuilder();
        foreach (var server in orderedServers)
        {
            // An empty scope omits the middle field, so the line re-imports as the two-part form.
            // A scope containing semicolons is written as it is and reads back as the same joined
            // scope.
            if (string.IsNullOrEmpty(server.Scope))
            {
                sb.AppendLine($"{server.DisplayName};{server.Target}");
            }
            else
            {
                sb.AppendLine($"{server.DisplayName};{server.Scope};{server.Target}");
            }
        }

        return Result<string>.Success(sb.ToString());
    }

    public async Task<Result<bool>> ExportToFileAsync(
        string filePath,
        CancellationToken cancellationToken = default)
    {
        var exportResult = await ExportToStringAsync(cancellationToken);
        if (exportResult.IsFailure)
        {
            return Result<bool>.Failure(exportResult.Error);
        }

        try
        {
            // GetFullPath resolves a relative path against the current directory, so a bare file
            // name targets that directory.
            var directoryPath = Path.GetDirectoryName(Path.GetFullPath(filePath));
            if (!string.IsNullOrEmpty(directoryPath) && !Directory.Exists(directoryPath))
            {
                Directory.CreateDirectory(directoryPath);
            }

            // UTF8Encoding(false) writes no byte order mark. Any existing file is overwritten.
            await File.WriteAllTextAsync(filePath, exportResult.Value, new UTF8Encoding(false), cancellationToken);
            return Result<bool>.Success(true);
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Error exporting configuration file to {FilePath}", filePath);
            return Result<bool>.Failure(Error.Failure("Config.ExportError", ex.Message));
        }
    }

    public async Task<bool> ShouldAutoMigrateAsync(
        string configFilePath,
        CancellationToken cancellationToken = default)
    {
        // Migration is suggested only when the file exists, the license check passes (if there is
        // a provider), and the repository holds no servers at all.
        if (string.IsNullOrWhiteSpace(configFilePath) || !File.Exists(configFilePath))
        {
            return false;
        }

        if (_licenseStateProvider != null)
        {
            var status = await _licenseStateProvider.GetCurrentStatusAsync(cancellationToken);
            if (!status.IsCommercial || !status.IsValid)
            {
                return false;
            }
        }

        var allServers = await _repository.GetAllAsync(cancellationToken);
        return allServers.Count == 0;
    }
}
