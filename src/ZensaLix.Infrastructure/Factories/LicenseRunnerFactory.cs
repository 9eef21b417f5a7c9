/*
 * Builds a process runner for a license vendor and resolves the lmutil executable path on every
 * call. FlexNet is the only vendor handled, and any other value throws NotSupportedException.
 */
using System;
using ZensaLix.Application.Configuration;
using ZensaLix.Application.Contracts;
using ZensaLix.Domain.Enums;
using ZensaLix.Infrastructure.Runners;

namespace ZensaLix.Infrastructure.Factories;

public sealed class LicenseRunnerFactory : ILicenseRunnerFactory
{
    private readonly ILicenseBinaryLocator _binaryLocator;
    private readonly RunnerOptions _options;

    public LicenseRunnerFactory(ILicenseBinaryLocator binaryLocator, RunnerOptions options)
    {
        _binaryLocator = binaryLocator;
        _options = options;
    }

    public ILicenseProcessRunner GetRunner(LicenseVendor vendor)
    {
        // The path is chosen in this order: the configured path, then the locator's result, then
        // the bare name lmutil.exe. Because ?? short-circuits, the locator runs only when no path
        // is configured.
        return vendor switch
        {
            LicenseVendor.FlexNet => new FlexNetLmutilRunner(
                _options.ConfiguredLmutilPath ?? _binaryLocator.LocateBinary(null).ExecutablePath ?? "lmutil.exe"),
            _ => throw new NotSupportedException($"Vendor '{vendor}' is not supported.")
        };
    }
}
