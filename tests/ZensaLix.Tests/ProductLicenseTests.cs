/*
 * Exercises the product licence from outside its check, with the program running as Community
 * Edition. Activation is refused at each stage: empty text, bad format, then a well-formed text
 * refused for a missing public key. The licence file is stored encrypted, and a file written by
 * hand never takes effect. The status and server limits that follow are checked too. The last test
 * calls LicenseCertificate.Validate directly to pin its hardware, clock and expiry rules.
 */
using System.Text;
using System.Text.RegularExpressions;
using ZensaLix.Application.Contracts;
using ZensaLix.Domain.Entities;
using ZensaLix.Domain.Enums;
using ZensaLix.Domain.ValueObjects;

namespace ZensaLix.Tests;

/// <summary>The product licence, tried from behind its check: the program runs as Community Edition.</summary>
public sealed class ProductLicenseTests
{
    [Fact]
    public async Task GetLicenseStatus_IsCommunityEditionWithThisMachinesFingerprint()
    {
        using var app = new ComposedApp();
        await app.AddServerAsync("Main", "lic01");

        var status = await app.OkAsync("getLicenseStatus");

        Assert.Equal("Community Edition", status.GetProperty("tierName").GetString());
        Assert.False(status.GetProperty("isCommercial").GetBoolean());
        // Community Edition permits one server, and the one just added already fills that count.
        Assert.Equal(1, status.GetProperty("maxServersAllowed").GetInt32());
        Assert.Equal(1, status.GetProperty("currentServersCount").GetInt32());
        Assert.Matches(new Regex("^LL-[0-9A-F]{4}-[0-9A-F]{4}-[0-9A-F]{4}-[0-9A-F]{4}$"), status.GetProperty("currentHwid").GetString());
    }

    [Fact]
    public async Task ActivateLicense_RefusesEmptyMalformedAndUnverifiableTexts()
    {
        using var app = new ComposedApp();
        var payload = Convert.ToBase64String(Encoding.UTF8.GetBytes(
            $$"""{"licenseId":"{{Guid.NewGuid()}}","customerName":"ACME","customerEmail":"it@acme.test","hardwareFingerprint":"LL-0000-0000-0000-0000","tier":2,"maxServers":-1,"issuedAt":"2026-01-01T00:00:00Z"}"""));
        // The text has the expected shape of base64 payload, a dot and a base64 signature. It gets
        // past the format check and is expected to be refused for the missing public key instead.
        var wellFormed = payload + "." + Convert.ToBase64String(new byte[256]);

        // A text of only whitespace counts as empty and is refused before any format check.
        Assert.Equal("License.EmptyKey", await app.FailAsync("activateLicense", new { licenseText = " " }));
        Assert.Equal("License.InvalidFormat", await app.FailAsync("activateLicense", new { licenseText = "not-a-license" }));
        Assert.Equal("License.PublicKeyMissing", await app.FailAsync("activateLicense", new { licenseText = wellFormed }));

        // None of the three refusals may leave a license.dat behind, and the tier stays Community
        // Edition.
        Assert.False(File.Exists(Path.Combine(app.DataDirectory, "license.dat")));
        Assert.Equal("Community Edition", (await app.OkAsync("getLicenseStatus")).GetProperty("tierName").GetString());
    }

    [Fact]
    public async Task RemoveLicense_AnswersTheCommunityStatusAndIsAudited()
    {
        using var app = new ComposedApp();

        // Removing when no licence was ever activated still succeeds, answers the Community status
        // and writes one AppLicenseRemoved audit entry.
        var status = await app.OkAsync("removeLicense");

        Assert.Equal("Community Edition", status.GetProperty("tierName").GetString());
        var audit = await app.OkAsync("getAuditLogs", new { pageNumber = 1, pageSize = 10, actionFilter = (int)ActivityActionKind.AppLicenseRemoved });
        Assert.Equal(1, audit.GetProperty("totalCount").GetInt32());
    }

    [Fact]
    public async Task StoredLicense_IsEncrypted_AndAHandWrittenFileNeverPasses()
    {
        using var app = new ComposedApp();
        var storage = app.Get<ILicenseStorageService>();

        Assert.True((await storage.SaveLicenseAsync("PLAIN-LICENSE-TEXT.c2ln")).IsSuccess);

        var stored = File.ReadAllBytes(Path.Combine(app.DataDirectory, "license.dat"));
        Assert.DoesNotContain("PLAIN-LICENSE-TEXT", Encoding.UTF8.GetString(stored));
        // The saved text is not a valid certificate, so loading it back is expected to fail with
        // InvalidFormat.
        Assert.Equal("License.InvalidFormat", (await storage.LoadActiveLicenseAsync()).Error.Code);

        File.WriteAllText(Path.Combine(app.DataDirectory, "license.dat"), "hand written");
        // Text written straight into license.dat must fail to load, and the status falls back to
        // Community Edition.
        Assert.True((await storage.LoadActiveLicenseAsync()).IsFailure);
        Assert.Equal("Community Edition", (await app.OkAsync("getLicenseStatus")).GetProperty("tierName").GetString());
    }

    [Fact]
    public void LicenseCertificate_Validate_ChecksHardwareDatesAndClock()
    {
        var machine = HardwareFingerprint.Create("LL-AAAA-BBBB-CCCC-DDDD").Value;
        var other = HardwareFingerprint.Create("LL-1111-2222-3333-4444").Value;
        var issued = new DateTimeOffset(2026, 1, 1, 0, 0, 0, TimeSpan.Zero);
        var dated = LicenseCertificate.Create(Guid.NewGuid(), "ACME", "it@acme.test", machine, LicenseTier.Professional, 20, issued, issued.AddYears(1), "sig").Value!;
        var perpetual = LicenseCertificate.Create(Guid.NewGuid(), "ACME", "it@acme.test", machine, LicenseTier.Enterprise, -1, issued, null, "sig").Value!;

        Assert.True(dated.Validate(machine, issued.AddMonths(6)).IsSuccess);
        Assert.Equal("License.HardwareMismatch", dated.Validate(other, issued.AddMonths(6)).Error.Code);
        // A clock earlier than the issue date, or earlier than the last verified time, counts as
        // tampering.
        Assert.Equal("License.ClockTampered", dated.Validate(machine, issued.AddDays(-1)).Error.Code);
        Assert.Equal("License.ClockTampered", dated.Validate(machine, issued.AddMonths(1), lastVerifiedUtc: issued.AddMonths(2)).Error.Code);
        // The expiry instant itself already counts as expired, so validity runs up to but not
        // including it. A certificate with no expiry date still passes fifty years after issue.
        Assert.Equal("License.Expired", dated.Validate(machine, issued.AddYears(1)).Error.Code);
        Assert.True(perpetual.Validate(machine, issued.AddYears(50)).IsSuccess);
    }
}
