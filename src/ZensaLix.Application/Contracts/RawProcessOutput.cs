namespace ZensaLix.Application.Contracts;

/// <summary>
/// Raw captured data from the lmutil execution process.
/// </summary>
public sealed record RawProcessOutput(
    int ExitCode,
    string StandardOutput,
    string StandardError,
    bool TimedOut,
    TimeSpan ExecutionDuration = default);
