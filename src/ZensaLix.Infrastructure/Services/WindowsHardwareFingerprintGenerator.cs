using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using ZensaLix.Application.Contracts;
using ZensaLix.Domain.ValueObjects;
using Microsoft.Win32;

namespace ZensaLix.Infrastructure.Services;

/// <summary>
/// Real Windows platform hardware fingerprint generator.
/// Uses Registry MachineGuid, MachineName, architecture and processor count to construct a unique fingerprint hash.
/// </summary>
public sealed class WindowsHardwareFingerprintGenerator : IHardwareFingerprintGenerator
{
    public HardwareFingerprint GenerateFingerprint()
    {
        var sb = new StringBuilder();

        // 1. Add real Windows MachineGuid if on Windows
        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
        {
            try
            {
                using var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Cryptography");
                var guid = key?.GetValue("MachineGuid")?.ToString();
                // Without a usable MachineGuid the fingerprint rests only on machine name,
                // processor count and architecture, so renaming the machine changes it.
                if (!string.IsNullOrWhiteSpace(guid))
                {
                    sb.Append(guid);
                }
            }
            catch
            {
                // Ignore registry exceptions
            }
        }

        // 2. Environment hardware info
        sb.Append(Environment.MachineName);
        // Values are appended with no separator between them.
        sb.Append(Environment.ProcessorCount);
        sb.Append(RuntimeInformation.OSArchitecture);

        // 3. Hash sum and map to standard LL-XXXX-XXXX-XXXX-XXXX format
        var rawHash = SHA256.HashData(Encoding.UTF8.GetBytes(sb.ToString()));
        var hexString = Convert.ToHexString(rawHash);

        // 4. Take the first 16 hex characters in four groups
        var p1 = hexString[..4];
        // SHA-256 yields 32 bytes, so the hex string is always 64 characters and these offsets
        // stay in range; only the first 16 are kept, e.g. LL-1A2B-3C4D-5E6F-7081.
        var p2 = hexString.Substring(4, 4);
        var p3 = hexString.Substring(8, 4);
        var p4 = hexString.Substring(12, 4);

        var finalValue = $"LL-{p1}-{p2}-{p3}-{p4}".ToUpperInvariant();
        return HardwareFingerprint.Create(finalValue).Value;
    }
}
