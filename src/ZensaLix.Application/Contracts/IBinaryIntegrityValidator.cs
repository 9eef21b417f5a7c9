namespace ZensaLix.Application.Contracts;

/// <summary>
/// Defines a service contract for validating that a target executable binary is a genuine, trusted
/// FlexNet Publisher lmutil tool by inspecting its PE metadata (Original Filename, Product Name, 
/// Company Name).
/// </summary>
public interface IBinaryIntegrityValidator
{
    /// <summary>
    /// Asynchronously validates whether the given executable path contains a genuine FlexNet Publisher lmutil executable.
    /// </summary>
    /// <param name="executablePath">The absolute path to the target executable file.</param>
    /// <param name="timeout">Optional maximum wait timeout.</param>
    /// <param name="cancellationToken">Optional cancellation token.</param>
    /// <returns>A <see cref="BinaryValidationResult"/> containing the validation outcome and parsed PE version details.</returns>
    Task<BinaryValidationResult> ValidateIntegrityAsync(
        string executablePath,
        TimeSpan? timeout = null,
        CancellationToken cancellationToken = default);
}
