namespace ZensaLix.Application.Diagnostics;

/// <summary>
/// Result of support bundle generation operation.
/// </summary>
/// <param name="ZipFilePath">Full path to generated ZIP archive.</param>
/// <param name="FileSizeBytes">Size of ZIP file in bytes.</param>
/// <param name="IncludedLogFilesCount">Number of log files included in bundle.</param>
public sealed record SupportBundleResult(
    string ZipFilePath,
    long FileSizeBytes,
    int IncludedLogFilesCount
);
