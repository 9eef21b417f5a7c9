namespace ZensaLix.Application.Contracts;

/// <summary>
/// Represents the result of a FlexNet binary validation attempt.
/// </summary>
public sealed record BinaryValidationResult(
    bool IsValid,
    string ExecutablePath,
    string FlexNetVersion,
    TimeSpan Latency,
    string? ErrorMessage
);
