namespace ZensaLix.Domain.Common;

/// <summary>
/// Represents the functional outcome of an operation without using exceptions.
/// </summary>
/// <typeparam name="T">The type of value returned on success.</typeparam>
public readonly record struct Result<T>
{
    /// <summary>
    /// Indicates whether the operation succeeded.
    /// </summary>
    public bool IsSuccess { get; }

    /// <summary>
    /// Indicates whether the operation failed.
    /// </summary>
    public bool IsFailure => !IsSuccess;

    /// <summary>
    /// The returned value. Only valid if IsSuccess is true.
    /// </summary>
    public T? Value { get; }

    /// <summary>
    /// The error details. Only valid if IsFailure is true.
    /// </summary>
    public Error Error { get; }

    /// <summary>
    /// A successful result always carries Error.None. A default(Result&lt;T&gt;) never runs either
    /// constructor, so it reads as a failure whose Error is the default struct rather than
    /// Error.None.
    /// </summary>
    private Result(T value)
    {
        IsSuccess = true;
        Value = value;
        Error = Error.None;
    }

    private Result(Error error)
    {
        IsSuccess = false;
        // On failure Value is default(T), which is null for reference types and zero for numbers.
        // Check IsSuccess before reading it.
        Value = default;
        Error = error;
    }

    /// <summary>
    /// Constructs a successful result.
    /// </summary>
    public static Result<T> Success(T value) => new(value);

    /// <summary>
    /// Constructs a failed result with a standard error object.
    /// </summary>
    public static Result<T> Failure(Error error) => new(error);

    /// <summary>
    /// Implicit cast to Result<T> from the value T.
    /// </summary>
    public static implicit operator Result<T>(T value) => Success(value);

    /// <summary>
    /// Implicit cast to Result<T> from an Error.
    /// </summary>
    public static implicit operator Result<T>(Error error) => Failure(error);
}
