/*
 * Drives the license server checks end to end through the composed program, with an lmutil found
 * on PATH that reads whatever file LM_LICENSE_FILE points to. Each test writes its license file
 * into the app's home and then points LM_LICENSE_FILE at it, after ComposedApp has cleared that
 * variable. Because the process environment is shared, these tests depend on tests running one at
 * a time. Beyond single checks, the tests also cover timeouts, finding and saving the lmutil path,
 * and the Community Edition refusal of ad-hoc checks.
 */
using System.Text.Json;
using ZensaLix.Domain.Enums;

namespace ZensaLix.Tests;

/// <summary>License server checks through lmutil (the stand-in in stubs/ reading a license file the test writes).</summary>
public sealed class LicenseCheckTests
{
    /// <summary>
    /// The expected counts below follow from these lines: the first feature has two INCREMENT lines
    /// with 10 and 2 seats, giving 12 in total. Its two CHECKOUT lines, the second carrying a count
    /// of 2, give 3 in use. Its expected expiry is the earlier of its two INCREMENT dates. The
    /// second feature's single INCREMENT line is marked permanent and has no CHECKOUT line.
    /// </summary>
    private const string LicenseFile = """
        SERVER lic01 0123456789ab 27000
        VENDOR MLM
        INCREMENT MATLAB MLM 41 31-dec-2027 10 SIGN=0
        INCREMENT MATLAB MLM 41 31-dec-2028 2 SIGN=0
        INCREMENT SIMULINK MLM 41 permanent 5 SIGN=0
        CHECKOUT MATLAB jdoe ws01 ws01
        CHECKOUT MATLAB asmith ws02 ws02 2
        """;

    private static void WriteLicenseFile(ComposedApp app)
    {
        var path = Path.Combine(app.Home, "server.lic");
        File.WriteAllText(path, LicenseFile);
        // This must run after the ComposedApp constructor, which resets LM_LICENSE_FILE to null;
        // set earlier, the path would be wiped.
        Environment.SetEnvironmentVariable("LM_LICENSE_FILE", path);
    }

    [Fact]
    public async Task CheckServer_ReportsTheServersFeaturesAndStoresItsStatus()
    {
        using var app = new ComposedApp();
        WriteLicenseFile(app);

        var adHoc = await app.OkAsync("checkServer", new { target = "27000@lic01" });
        Assert.Equal((int)ServerHealthStatus.Online, adHoc.GetProperty("status").GetInt32());
        // The SERVER line names port 27000, so the same host on 27001 is expected to come back
        // Offline rather than fail.
        var unknown = await app.OkAsync("checkServer", new { target = "27001@lic01" });
        Assert.Equal((int)ServerHealthStatus.Offline, unknown.GetProperty("status").GetInt32());

        // The host is registered in upper case while the license file names it in lower case, and
        // the check by id is still expected to be Online.
        var id = (await app.AddServerAsync("Main", "LIC01")).GetProperty("id").GetString();
        var check = await app.OkAsync("checkServer", new { serverId = id });

        Assert.Equal((int)ServerHealthStatus.Online, check.GetProperty("status").GetInt32());
        Assert.Equal("11.19.0", check.GetProperty("serverVersion").GetString());
        var features = check.GetProperty("features").EnumerateArray().ToDictionary(f => f.GetProperty("name").GetString()!);
        var matlab = features["MATLAB"];
        Assert.Equal(12, matlab.GetProperty("totalLicenses").GetInt32());
        Assert.Equal(3, matlab.GetProperty("usedLicenses").GetInt32());
        Assert.Equal(0, matlab.GetProperty("borrowedLicenses").GetInt32());
        Assert.Equal("MLM", matlab.GetProperty("vendorDaemon").GetString());
        Assert.Equal(new DateTimeOffset(2027, 12, 31, 0, 0, 0, TimeSpan.Zero), matlab.GetProperty("expirationDate").GetDateTimeOffset());
        Assert.Equal(["jdoe@ws01:1", "asmith@ws02:2"], matlab.GetProperty("sessions").EnumerateArray()
            .Select(s => $"{s.GetProperty("username").GetString()}@{s.GetProperty("workstation").GetString()}:{s.GetProperty("tokenCount").GetInt32()}"));
        Assert.True(features["SIMULINK"].GetProperty("isPermanent").GetBoolean());
        Assert.Equal(0, features["SIMULINK"].GetProperty("usedLicenses").GetInt32());
        // The ad-hoc target and the stored server must report the same used counts, feature by
        // feature and in the same order.
        Assert.Equal(
            adHoc.GetProperty("features").EnumerateArray().Select(f => f.GetProperty("usedLicenses").GetInt32()),
            check.GetProperty("features").EnumerateArray().Select(f => f.GetProperty("usedLicenses").GetInt32()));

        var server = Assert.Single((await app.OkAsync("getServers")).EnumerateArray());
        Assert.Equal((int)ServerHealthStatus.Online, server.GetProperty("status").GetInt32());
        Assert.NotEqual(JsonValueKind.Null, server.GetProperty("lastCheckedAt").ValueKind);
        var audit = await app.OkAsync("getAuditLogs", new { pageNumber = 1, pageSize = 10, actionFilter = (int)ActivityActionKind.ManualCheckExecuted });
        // Three audit entries: two checks by target (one Online, one Offline) and one by server
        // id. Each is logged as ManualCheckExecuted, whether or not the server answered.
        Assert.Equal(3, audit.GetProperty("totalCount").GetInt32());
    }

    [Fact]
    public async Task CheckServer_WithNoLmutilAnywhere_AnswersBinaryNotFound()
    {
        using var app = new ComposedApp();
        // PATH is narrowed after construction, so the stubs folder is out of the search by the
        // time the check looks for lmutil.
        Environment.SetEnvironmentVariable("PATH", "/usr/bin:/bin");

        Assert.Equal("Runner.BinaryNotFound", await app.FailAsync("checkServer", new { target = "27000@lic01" }));

        var status = await app.OkAsync("getBinaryStatus");
        Assert.False(status.GetProperty("found").GetBoolean());
        Assert.Contains("/usr/bin/lmutil", status.GetProperty("probedPaths").EnumerateArray().Select(p => p.GetString()));
    }

    [Fact]
    public async Task CheckServer_TimesOutUnderTheGlobalTimeout_AndNotWhenItIsDisabled()
    {
        using var app = new ComposedApp();
        WriteLicenseFile(app);

        // With timeouts enabled, zero seconds leaves no time at all, so the check reports timedOut
        // and Offline. With timeouts disabled, the same zero is not applied and the check
        // completes Online.
        await app.OkAsync("saveGlobalSettings", new { defaultTimeoutSeconds = 0, enableTimeout = true });
        var timedOut = await app.OkAsync("checkServer", new { target = "27000@lic01" });
        Assert.True(timedOut.GetProperty("timedOut").GetBoolean());
        Assert.Equal((int)ServerHealthStatus.Offline, timedOut.GetProperty("status").GetInt32());

        await app.OkAsync("saveGlobalSettings", new { defaultTimeoutSeconds = 0, enableTimeout = false });
        Assert.Equal((int)ServerHealthStatus.Online, (await app.OkAsync("checkServer", new { target = "27000@lic01" })).GetProperty("status").GetInt32());
    }

    [Fact]
    public async Task CheckAllServers_AnswersOncePerActiveServer()
    {
        using var app = new ComposedApp();
        WriteLicenseFile(app);
        await app.AddServerAsync("Main", "lic01");

        var answer = Assert.Single((await app.OkAsync("checkAllServers")).EnumerateArray());
        // Here the target comes back as an object with host and port, not as the "port@host"
        // string that getServers returns.
        Assert.Equal("27000@lic01", $"{answer.GetProperty("target").GetProperty("port").GetInt32()}@{answer.GetProperty("target").GetProperty("host").GetString()}");
        Assert.Equal((int)ServerHealthStatus.Online, answer.GetProperty("status").GetInt32());
    }

    [Fact]
    public async Task BinaryJobs_FindValidateAndSaveTheLmutilPath()
    {
        var lmutil = Path.Combine(ComposedApp.StubsDirectory, "lmutil");
        string home;
        using (var app = new ComposedApp())
        {
            home = app.Home;
            var status = await app.OkAsync("getBinaryStatus");
            Assert.True(status.GetProperty("found").GetBoolean());
            Assert.Equal(lmutil, status.GetProperty("executablePath").GetString());
            // ComposedApp puts the stubs folder first on PATH, which is why the lookup reports
            // SystemPath and the stub's full path.
            Assert.Equal("SystemPath", status.GetProperty("detectionSource").GetString());

            var valid = await app.OkAsync("validateBinaryPath", new { path = lmutil });
            Assert.True(valid.GetProperty("isValid").GetBoolean());
            Assert.Equal("11.19.0", valid.GetProperty("flexNetVersion").GetString());
            var other = await app.OkAsync("validateBinaryPath", new { path = Path.Combine(ComposedApp.StubsDirectory, "explorer.exe") });
            Assert.False(other.GetProperty("isValid").GetBoolean());
            // An unusable file or an empty path still answers with success; the refusal is carried
            // in isValid = false, not as an error code.
            Assert.False((await app.OkAsync("validateBinaryPath", new { path = "" })).GetProperty("isValid").GetBoolean());

            // The copy lives under the home folder so that the next ComposedApp, built on the same
            // home, can still find it.
            var copy = Path.Combine(home, "flexnet", "lmutil");
            Directory.CreateDirectory(Path.GetDirectoryName(copy)!);
            File.Copy(lmutil, copy);
            await app.OkAsync("saveBinaryPath", new { path = copy });
        }

        using var next = new ComposedApp(home);
        Environment.SetEnvironmentVariable("PATH", "/usr/bin:/bin");
        var saved = await next.OkAsync("getBinaryStatus");
        Assert.Equal("ExplicitPath", saved.GetProperty("detectionSource").GetString());
        Assert.Equal(Path.Combine(home, "flexnet", "lmutil"), saved.GetProperty("executablePath").GetString());
        // The restarted app cleared LM_LICENSE_FILE again and no file was written for it, so the
        // saved binary is expected to report Offline.
        Assert.Equal((int)ServerHealthStatus.Offline, (await next.OkAsync("checkServer", new { target = "27000@lic01" })).GetProperty("status").GetInt32());
    }

    [Fact]
    public async Task AdHocCheck_InCommunityEdition_IsNotAvailable()
    {
        using var app = new ComposedApp();

        Assert.Equal("AdHoc.NotAvailable", await app.FailAsync("adHocCheck", new { host = "lic01", port = 27000 }));

        var usage = await app.OkAsync("getAdHocUsage");
        Assert.Equal(0, usage.GetProperty("checksUsed").GetInt32());
        // Community Edition allows zero ad-hoc checks, so the refused attempt above must not have
        // been counted as used.
        Assert.Equal(0, usage.GetProperty("maxChecksAllowed").GetInt32());
        Assert.False(usage.GetProperty("canExecuteAdHoc").GetBoolean());
        Assert.Equal("Community Edition", usage.GetProperty("tierName").GetString());
    }
}
