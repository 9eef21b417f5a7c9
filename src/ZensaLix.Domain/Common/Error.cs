using System.Collections.Generic;

namespace ZensaLix.Domain.Common;

/// <summary>
/// Represents a standardized error payload returned by domain operations.
/// Prevents exception leakage in the Core layer and provides rich contextual codes.
/// </summary>
/// <param name="Code">Machine-readable error identifier (e.g. "Server.NotFound").</param>
/// <param name="Message">User-friendly description of the failure.</param>
/// <param name="Details">Optional collection of specific validation or rule violations.</param>
public readonly record struct Error(string Code, string Message, IReadOnlyList<string>? Details = null)
{
    /// <summary>
    /// Represents the absence of an error.
    /// </summary>
    public static readonly Error None = new(string.Empty, string.Empty, null);

    /// <summary>
    /// Represents an error caused by a null value.
    /// </summary>
    public static readonly Error NullValue = new("Error.NullValue", "Provided value cannot be null.", null);

    /// <summary>
    /// Represents an error caused by validation rule violations.
    /// </summary>
    public static readonly Error Validation = new("Error.Validation", "Validation failure.", null);

    /// <summary>
    /// Creates a standard not found domain error.
    /// </summary>
    public static Error NotFound(string code, string message) => new(code, message);

    /// <summary>
    /// Creates a standard concurrency/conflict domain error.
    /// </summary>
    public static Error Conflict(string code, string message) => new(code, message);

    /// <summary>
    /// Creates a standard business rule violation / failure error.
    /// </summary>
    public static Error Failure(string code, string message, IReadOnlyList<string>? details = null) => new(code, message, details);
}
