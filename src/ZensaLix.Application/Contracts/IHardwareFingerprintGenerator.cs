using ZensaLix.Domain.ValueObjects;

namespace ZensaLix.Application.Contracts;

/// <summary>
/// Generates the unique Hardware ID (HWID) for the current operating system environment.
/// </summary>
public interface IHardwareFingerprintGenerator
{
    /// <summary>
    /// Computes and returns the hardware fingerprint of this machine.
    /// </summary>
    HardwareFingerprint GenerateFingerprint();
}
