namespace ZensaLix.Application.Contracts;

/// <summary>
/// Defines how to locate copies of the FlexNet Publisher lmutil executable across multiple scenarios:
/// app bundled, locally configured, common OS probe paths, and system PATH.
/// </summary>
public interface ILicenseBinaryLocator
{
    /// <summary>
    /// Resolves the executable file path:
    /// 1. explicit path passed in parameters
    /// 2. app bundled binaries subfolder
    /// 3. probe paths
    /// 4. system PATH
    /// </summary>
    /// <param name="explicitPath">Explicit path from user configuration (if any).</param>
    /// <returns>The resolved binary location result including resolved path and source type.</returns>
    BinaryResolutionResult LocateBinary(string? explicitPath = null);

    /// <summary>
    /// Gets all OS-specific default probe paths without performing checks.
    /// </summary>
    IReadOnlyList<string> GetDefaultProbePaths();

    /// <summary>
    /// Gets the file name of the executable for the current operating system:
    /// "lmutil.exe" on Windows, "lmutil" on Linux/macOS.
    /// </summary>
    string GetBinaryFileName();
}
