using System.Diagnostics;
using System.Text.RegularExpressions;
using ZensaLix.Application.Contracts;

namespace ZensaLix.Infrastructure.Runners;

/// <summary>
/// Checks that a file is a genuine FlexNet lmutil: it must answer <c>-v</c> with an "lmutil vX.Y.Z" banner
/// naming FlexNet or Flexera, and its Windows version resources, where it has them, must name them too.
/// </summary>
public sealed partial class FlexNetBinaryValidator : IBinaryIntegrityValidator
{
    private static readonly TimeSpan DefaultTimeout = TimeSpan.FromSeconds(5);

    [GeneratedRegex(@"lmutil\s+v(?<version>\d+(?:\.\d+)*)", RegexOptions.IgnoreCase, 1000)]
    private static partial Regex BannerRegex();

    [GeneratedRegex(@"FlexNet|Flexera", RegexOptions.IgnoreCase, 1000)]
    private static partial Regex VendorRegex();

    /// <inheritdoc />
    public async Task<BinaryValidationResult> ValidateIntegrityAsync(string executablePath, TimeSpan? timeout = null, CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrWhiteSpace(executablePath) || !File.Exists(executablePath))
        {
            return new BinaryValidationResult(false, executablePath ?? string.Empty, string.Empty, TimeSpan.Zero, "The lmutil executable was not found at the given path.");
        }

        var output = await FlexNetLmutilRunner.ExecuteAsync(executablePath, ["-v"], timeout ?? DefaultTimeout, cancellationToken);
        var banner = output.StandardOutput + "\n" + output.StandardError;
        var match = BannerRegex().Match(banner);
        var resources = FileVersionInfo.GetVersionInfo(executablePath);
        var resourceNames = $"{resources.ProductName} {resources.CompanyName}";

        string? error = null;
        if (output.TimedOut)
        {
            error = "The executable did not answer '-v' in time.";
        }
        else if (!match.Success || !VendorRegex().IsMatch(banner))
        {
            error = "The executable did not identify itself as FlexNet lmutil.";
        }
        else if (!string.IsNullOrWhiteSpace(resourceNames) && !VendorRegex().IsMatch(resourceNames))
        {
            error = "The executable's version resources do not name FlexNet or Flexera.";
        }

        return new BinaryValidationResult(error is null, executablePath, match.Success ? match.Groups["version"].Value : string.Empty, output.ExecutionDuration, error);
    }
}
