using ZensaLix.Domain.Enums;

namespace ZensaLix.Application.Contracts;

/// <summary>
/// Factory to get the corresponding parser based on the software vendor.
/// </summary>
public interface ILicenseParserFactory
{
    /// <summary>
    /// Gets the specific parser implementation for this vendor.
    /// </summary>
    ILicenseOutputParser GetParser(LicenseVendor vendor);
}
