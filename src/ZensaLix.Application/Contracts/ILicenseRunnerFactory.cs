using ZensaLix.Domain.Enums;

namespace ZensaLix.Application.Contracts;

/// <summary>
/// This factory abstracts the choice of the external process runner based on the manufacturer's vendor.
/// This enables a scalable architecture for the various manufacturers that may emerge in the future.
/// </summary>
public interface ILicenseRunnerFactory
{
    /// <summary>
    /// Gets the strict implementation of the process runner for that particular manufacturer.
    /// </summary>
    /// <param name="vendor">License provider.</param>
    /// <returns>The appropriate process runner.</returns>
    ILicenseProcessRunner GetRunner(LicenseVendor vendor);
}
