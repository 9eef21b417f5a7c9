/*
 * Records user activity entries and exports the stored audit log to a semicolon-separated CSV
 * file. LogActionAsync stamps each entry with the OS user name, builds it through
 * UserActivityLog.Create and stores it in the injected repository. Any exception there is logged
 * and swallowed, so the caller never sees an auditing failure. ExportToCsvFileAsync reads that
 * same repository in pages of 500 and writes one line per entry through SanitizeCsvCell. It
 * returns the number of lines written, or a failure Result.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ZensaLix.Application.Services;
using ZensaLix.Domain.Common;
using ZensaLix.Domain.Entities;
using ZensaLix.Domain.Enums;
using ZensaLix.Domain.Repositories;
using Microsoft.Extensions.Logging;

namespace ZensaLix.Infrastructure.Services;

public sealed class ActivityAuditService : IActivityAuditService
{
    private readonly IUserActivityLogRepository _repository;
    private readonly ILogger<ActivityAuditService>? _logger;

    public ActivityAuditService(IUserActivityLogRepository repository, ILogger<ActivityAuditService>? logger = null)
    {
        _repository = repository;
        _logger = logger;
    }

    public async Task LogActionAsync(ActivityActionKind action, string description, string? target = null, bool succeeded = true, string? detailsJson = null, CancellationToken cancellationToken = default)
    {
        try
        {
            string currentUser;
            // If reading the OS user name throws, the entry is still written, with a fixed
            // fallback operator.
            try { currentUser = Environment.UserName; } catch { currentUser = "local-user"; }

            var logResult = UserActivityLog.Create(
                action: action,
                description: description,
                @operator: currentUser,
                succeeded: succeeded,
                target: target,
                detailsJson: detailsJson
            );

            // If Create returns a failure, nothing is stored and nothing is logged.
            if (logResult.IsSuccess)
            {
                await _repository.AddAsync(logResult.Value, cancellationToken);
            }
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Non-fatal error logging activity for action {Action}: {Description}", action, description);
        }
    }

    private static readonly char[] FormulaInjectionStarters = { '=', '+', '-', '@', '\t', '\r' };

    public async Task<Result<int>> ExportToCsvFileAsync(string destinationFilePath, CancellationToken cancellationToken = default)
    {
        try
        {
            var dir = Path.GetDirectoryName(Path.GetFullPath(destinationFilePath));
            if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }

            // FileMode.Create overwrites an existing file, and FileShare.Read lets other readers
            // open it during the export.
            using var fileStream = new FileStream(destinationFilePath, FileMode.Create, FileAccess.Write, FileShare.Read);
            // Passing false writes UTF-8 with no byte-order mark.
            using var writer = new StreamWriter(fileStream, new UTF8Encoding(false));

            await writer.WriteLineAsync("Timestamp;Action;Operator;Succeeded;Target;Description;Details".AsMemory(), cancellationToken);

            // The total is read once, before any paging. For example, with 1200 rows, pages 1, 2
            // and 3 return 500, 500 and 200 rows. An empty page ends the loop early.
            int total = await _repository.GetTotalCountAsync(cancellationToken: cancellationToken);
            int page = 1;
            int exportedCount = 0;

            while (exportedCount < total)
            {
                var logs = await _repository.GetPagedAsync(page, 500, cancellationToken: cancellationToken);
                if (logs.Count == 0) break;

                foreach (var log in logs)
                {
                    // Timestamps use the round-trip "O" format. Action and Succeeded are written
                    // as they are, without SanitizeCsvCell.
                    var line = $"{log.Timestamp:O};{log.Action};{SanitizeCsvCell(log.Operator)};{log.Succeeded};{SanitizeCsvCell(log.Target)};{SanitizeCsvCell(log.Description)};{SanitizeCsvCell(log.DetailsJson)}";
                    await writer.WriteLineAsync(line.AsMemory(), cancellationToken);
                    exportedCount++;
                }
                page++;
            }

            await writer.FlushAsync(cancellationToken);
            return Result<int>.Success(exportedCount);
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Error exporting audit logs to CSV at {FilePath}", destinationFilePath);
            // The exception message becomes the error description under the code
            // "Audit.ExportError".
            return Result<int>.Failure(Error.Failure("Audit.ExportError", ex.Message));
        }
    }

    private static string SanitizeCsvCell(string? value)
    {
        if (string.IsNullOrEmpty(value)) return string.Empty;

        var sanitized = value;
        // A cell starting with one of those characters gets a leading apostrophe, so "=SUM"
        // becomes "'=SUM".
        if (FormulaInjectionStarters.Contains(sanitized[0]))
        {
            sanitized = "'" + sanitized;
        }

        // Cells containing a separator, quote or line break are wrapped in quotes with inner
        // quotes doubled, so a"b becomes "a""b".
        return sanitized.Contains(';') || sanitized.Contains('"') || sanitized.Contains('\n') || sanitized.Contains('\r')
            ? $"\"{sanitized.Replace("\"", "\"\"")}\""
            : sanitized;
    }
}
