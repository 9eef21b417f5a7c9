/*
 * Writes log entries to per-day files, rolls over to numbered files once a file reaches the size
 * cap, and deletes files older than the retention window. Loggers forward each formatted message
 * to WriteLog. WriteLog shares one lock with pruning and Flush, masks sensitive key-value pairs,
 * and opens, appends to and closes the file for each entry. Write and prune failures are
 * swallowed.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using Microsoft.Extensions.Logging;

namespace ZensaLix.Infrastructure.Logging;

public sealed record LogFileOptions
{
    public string LogDirectory { get; init; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ZensaLix", "logs");
    public int RetentionDays { get; init; } = 30;
    public long MaxFileSizeBytes { get; init; } = 10 * 1024 * 1024; // 10 MB
}

public sealed partial class RollingFileLoggerProvider : ILoggerProvider
{
    private readonly LogFileOptions _options;
    private readonly TimeProvider _timeProvider;
    private readonly object _lock = new();
    private bool _disposed;

    /// <summary>
    /// A null TimeProvider falls back to the system clock. Pruning runs once here; WriteLog never
    /// prunes.
    /// </summary>
    public RollingFileLoggerProvider(LogFileOptions? options = null, TimeProvider? timeProvider = null)
    {
        _options = options ?? new LogFileOptions();
        _timeProvider = timeProvider ?? TimeProvider.System;

        try
        {
            if (!Directory.Exists(_options.LogDirectory))
            {
                Directory.CreateDirectory(_options.LogDirectory);
            }

            PruneOldLogs();
        }
        catch
        {
            // Failsafe: ignore if directory cannot be created at start
        }
    }

    public ILogger CreateLogger(string categoryName) => new RollingFileLogger(categoryName, this);

    public void Flush()
    {
        // Taking the lock makes Flush block until any write already in progress has finished.
        lock (_lock)
        {
            // No-op: single-threaded locking file appends are flushed immediately
        }
    }

    public void PruneOldLogs()
    {
        lock (_lock)
        {
            if (!Directory.Exists(_options.LogDirectory)) return;

            // Example with RetentionDays 30: a file last written 31 days ago is older than the
            // threshold and is deleted, while one written 29 days ago is kept.
            var thresholdDate = _timeProvider.GetUtcNow().AddDays(-_options.RetentionDays);
            // The pattern also matches the indexed rollover files, such as app-{date}-1.log.
            var files = Directory.GetFiles(_options.LogDirectory, "app-*.log");

            foreach (var file in files)
            {
                try
                {
                    var info = new FileInfo(file);
                    if (info.LastWriteTimeUtc < thresholdDate.UtcDateTime)
                    {
                        info.Delete();
                    }
                }
                catch
                {
                    // Ignore single file deletion errors (e.g. file in use)
                }
            }
        }
    }

    internal void WriteLog(string categoryName, LogLevel logLevel, string message, Exception? exception)
    {
        lock (_lock)
        {
            try
            {
                // The directory is checked again here because the constructor swallows creation
                // failures, and the directory may also have been removed since.
                if (!Directory.Exists(_options.LogDirectory))
                {
                    Directory.CreateDirectory(_options.LogDirectory);
                }

                // The file date and the line timestamp both come from UTC time, so the log
                // switches to a new file at UTC midnight.
                var now = _timeProvider.GetUtcNow();
                var dateStr = now.ToString("yyyyMMdd");
                var currentFile = ResolveCurrentLogFilePath(dateStr);

                var sanitizedMessage = Sanitize(message);
                var timestampStr = now.ToString("yyyy-MM-dd HH:mm:ss.fff");
                var logLine = $"[{timestampStr}] [{logLevel}] [{categoryName}] {sanitizedMessage}";

                // FileShare.ReadWrite lets others open the file while it is being written. The
                // stream is disposed after every entry, so no handle stays open.
                using var fs = new FileStream(currentFile, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
                using var writer = new StreamWriter(fs);
                writer.WriteLine(logLine);

                if (exception != null)
                {
                    writer.WriteLine($"Exception: {exception}");
                }

                writer.Flush();
            }
            catch
            {
                // Failsafe: never crash app due to logging write failures
            }
        }
    }

    /// <summary>
    /// Example with the 10 MB cap: if app-{date}.log and app-{date}-1.log are both at least 10 MB
    /// and app-{date}-2.log does not exist, the -2 path is returned. A file under the cap is
    /// reused, so the last line written can push it past the cap.
    /// </summary>
    private string ResolveCurrentLogFilePath(string dateStr)
    {
        var baseFileName = $"app-{dateStr}.log";
        var basePath = Path.Combine(_options.LogDirectory, baseFileName);

        if (!File.Exists(basePath))
        {
            return basePath;
        }

        var fileInfo = new FileInfo(basePath);
        if (fileInfo.Length < _options.MaxFileSizeBytes)
        {
            return basePath;
        }

        var index = 1;
        while (true)
        {
            var indexedFileName = $"app-{dateStr}-{index}.log";
            var indexedPath = Path.Combine(_options.LogDirectory, indexedFileName);

            if (!File.Exists(indexedPath))
            {
                return indexedPath;
            }

            var indexedInfo = new FileInfo(indexedPath);
            if (indexedInfo.Length < _options.MaxFileSizeBytes)
            {
                return indexedPath;
            }

            index++;
        }
    }

    /// <summary>
    /// Example: "token: abc123" becomes "token=***". The masked value runs until whitespace or a
    /// semicolon, and the key keeps its original casing because group 1 is reused.
    /// </summary>
    public static string Sanitize(string message)
    {
        if (string.IsNullOrEmpty(message)) return string.Empty;

        // Mask common sensitive keys and patterns in logs
        return SensitiveDataRegex().Replace(message, "$1=***");
    }

    [GeneratedRegex(@"(license[_-]?key|token|password|secret|apikey)\s*[:=]\s*([^\s;]+)", RegexOptions.IgnoreCase)]
    private static partial Regex SensitiveDataRegex();

    /// <summary>
    /// Dispose only waits on the lock through Flush, and later writes are not blocked.
    /// </summary>
    public void Dispose()
    {
        if (!_disposed)
        {
            Flush();
            _disposed = true;
        }
    }

    /// <summary>
    /// Holds only the category name and forwards each enabled entry to the provider. Scopes are not
    /// supported, so BeginScope returns null.
    /// </summary>
    private sealed class RollingFileLogger : ILogger
    {
        private readonly string _categoryName;
        private readonly RollingFileLoggerProvider _provider;

        public RollingFileLogger(string categoryName, RollingFileLoggerProvider provider)
        {
            _categoryName = categoryName;
            _provider = provider;
        }

        public IDisposable? BeginScope<TState>(TState state) where TState : notnull => null;

        /// <summary>
        /// Every level except None is enabled; no minimum-level filter is applied.
        /// </summary>
        public bool IsEnabled(LogLevel logLevel) => logLevel != LogLevel.None;

        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception? exception, Func<TState, Exception?, string> formatter)
        {
            if (!IsEnabled(logLevel)) return;

            var message = formatter(state, exception);
            // The exception is passed along separately, so WriteLog can append its full text after
            // the message line.
            _provider.WriteLog(_categoryName, logLevel, message, exception);
        }
    }
}
