/*
 * Maps a license vendor to a new output parser instance; FlexNet is the only vendor handled, and
 * any other value throws NotSupportedException.
 */
using System;
using ZensaLix.Application.Contracts;
using ZensaLix.Domain.Enums;
using ZensaLix.Infrastructure.Parsers;

namespace ZensaLix.Infrastructure.Factories;

public sealed class LicenseParserFactory : ILicenseParserFactory
{
    public ILicenseOutputParser GetParser(LicenseVendor vendor)
    {
        return vendor switch
        {
            LicenseVendor.FlexNet => new FlexNetLmutilParser(),
            _ => throw new NotSupportedException($"Vendor '{vendor}' is not supported.")
        };
    }
}
