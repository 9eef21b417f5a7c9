/*
 * Finds the license utility executable on the current machine. The file name depends on the
 * operating system. LocateBinary tries an explicit path first, then the list from
 * GetDefaultProbePaths (fixed vendor install folders followed by the directories on PATH), and
 * stops at the first file that exists. The result carries every path tried up to that point, plus
 * a label inferred from the text of the path that was found.
 */
using ZensaLix.Application.Contracts;

namespace ZensaLix.Infrastructure.Runners;

/// <summary>
/// Resolves the proprietary license runtime binary (for example FlexNet lmutil) across
/// Windows and Linux.
/// </summary>
public sealed class LicenseBinaryLocator : ILicenseBinaryLocator
{
    public string GetBinaryFileName()
    {
        if (OperatingSystem.IsWindows())
        {
            return "lmutil.exe";
        }
        else
        {
            return "lmutil";
        }
    }

    /// <summary>
    /// Order matters: LocateBinary checks these front to back, so fixed vendor folders win over
    /// PATH entries.
    /// </summary>
    public IReadOnlyList<string> GetDefaultProbePaths()
    {
        string binaryName = GetBinaryFileName();
        List<string> paths = new List<string>();

        if (OperatingSystem.IsWindows())
        {
            // GetFolderPath yields an empty string when the folder is unavailable, hence the empty
            // checks below.
            string programFiles = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
            string programFilesX86 = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);
            // Falls back to C:\ when no root can be taken from the system directory.
            string systemDrive = Path.GetPathRoot(Environment.SystemDirectory) ?? "C:\\";

            // Common Windows vendor paths
            if (!string.IsNullOrWhiteSpace(programFiles))
            {
                paths.Add(Path.Combine(programFiles, "Autodesk", "Network License Manager", binaryName));
                paths.Add(Path.Combine(programFiles, "SIMULIA", "Commands", binaryName));
                paths.Add(Path.Combine(programFiles, "Dassault Systemes", "B426", "win_b64", "code", "bin", binaryName));
                paths.Add(Path.Combine(programFiles, "ANSYS Inc", "Shared Files", "Licensing", "winx64", binaryName));
                paths.Add(Path.Combine(programFiles, "MATLAB", "R2024b", "etc", "win64", binaryName));
            }

            if (!string.IsNullOrWhiteSpace(programFilesX86))
            {
                paths.Add(Path.Combine(programFilesX86, "Autodesk", "Network License Manager", binaryName));
            }

            paths.Add(Path.Combine(systemDrive, "FlexNet", binaryName));
        }
        else
        {
            // Common Linux vendor/service paths
            paths.Add(Path.Combine("/opt", "flexnet", binaryName));
            paths.Add(Path.Combine("/usr", "local", "bin", binaryName));
            paths.Add(Path.Combine("/usr", "bin", binaryName));
            paths.Add(Path.Combine("/opt", "ansys_inc", "shared_files", "licensing", "linx64", binaryName));
            paths.Add(Path.Combine("/opt", "SIMULIA", "Commands", binaryName));
        }

        // System path lookup loop
        string? systemPath = Environment.GetEnvironmentVariable("PATH");
        if (!string.IsNullOrWhiteSpace(systemPath))
        {
            // Entries are split on the platform separator (';' on Windows, ':' elsewhere),
            // trimmed, and stripped of empties; only folders that exist are added, and the file
            // itself is not checked here.
            string[] splitPaths = systemPath.Split(Path.PathSeparator, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            foreach (string dir in splitPaths)
            {
                if (Directory.Exists(dir))
                {
                    paths.Add(Path.Combine(dir, binaryName));
                }
            }
        }

        // Drops paths repeated in any letter case, so /usr/bin listed both above and on PATH
        // appears once.
        return paths.Distinct(StringComparer.OrdinalIgnoreCase).ToList();
    }

    public BinaryResolutionResult LocateBinary(string? explicitPath = null)
    {
        List<string> candidates = new List<string>();

        // 1. Check explicit path
        if (!string.IsNullOrWhiteSpace(explicitPath))
        {
            // A supplied path is recorded as a candidate even when the file is missing, and the
            // search then moves on to the defaults.
            candidates.Add(explicitPath);
            if (File.Exists(explicitPath))
            {
                return new BinaryResolutionResult(true, explicitPath, candidates, "ExplicitPath");
            }
        }

        // 2. Check default probe locations
        IReadOnlyList<string> defaultPaths = GetDefaultProbePaths();
        foreach (string path in defaultPaths)
        {
            // The case-insensitive check keeps the explicit path from being listed twice when it
            // matches a default.
            if (!candidates.Contains(path, StringComparer.OrdinalIgnoreCase))
            {
                candidates.Add(path);
            }
            if (File.Exists(path))
            {
                string source = IdentifySource(path);
                return new BinaryResolutionResult(true, path, candidates, source);
            }
        }

        // When nothing is found, the full list of probed paths is still returned alongside the
        // "None" label.
        return new BinaryResolutionResult(false, null, candidates, "None");
    }

    /// <summary>
    /// Labels a path by the first keyword found in it, in the order below, whichever list the path
    /// came from; for example /opt/flexnet/lmutil gives FlexNetDefault and /usr/local/bin/lmutil
    /// gives SystemPath.
    /// </summary>
    private static string IdentifySource(string path)
    {
        if (path.Contains("Autodesk", StringComparison.OrdinalIgnoreCase))
        {
            return "AutodeskNLM";
        }

        if (path.Contains("FlexNet", StringComparison.OrdinalIgnoreCase))
        {
            return "FlexNetDefault";
        }

        if (path.Contains("SIMULIA", StringComparison.OrdinalIgnoreCase))
        {
            return "SimuliaAbaqus";
        }

        if (path.Contains("ANSYS", StringComparison.OrdinalIgnoreCase))
        {
            return "AnsysLicensing";
        }

        if (path.Contains("MATLAB", StringComparison.OrdinalIgnoreCase))
        {
            return "Matlab";
        }

        if (path.Contains("Dassault", StringComparison.OrdinalIgnoreCase))
        {
            return "DassaultSystemes";
        }

        return "SystemPath";
    }
}
