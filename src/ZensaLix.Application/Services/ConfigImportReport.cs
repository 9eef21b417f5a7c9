/*
 * Records describing a config import run: line counts, ignored duplicates, and per-line errors
 * with raw text.
 */
namespace ZensaLix.Application.Services;

public sealed record ConfigLineError(
    int LineNumber,
    string RawLine,
    string ErrorMessage
);

public sealed record ConfigImportReport(
    int TotalLinesRead,
    int SuccessfullyImported,
    int DuplicatesIgnored,
    IReadOnlyList<ConfigLineError> Errors
);
