using Microsoft.Data.Sqlite;
using ZensaLix.Application.Contracts;
using ZensaLix.Application.Services;
using ZensaLix.Domain.Entities;
using ZensaLix.Domain.Enums;
using ZensaLix.Domain.Services;
using ZensaLix.Domain.ValueObjects;
using ZensaLix.Infrastructure.Parsers;
using ZensaLix.Infrastructure.Persistence;
using ZensaLix.Infrastructure.Runners;

namespace ZensaLix.Tests;

/// <summary>The rules the checks rest on: the lmstat parser, the runner's timeout, and the quotas.</summary>
public sealed class CheckRulesTests
{
    /// <summary>
    /// Every status, including Offline and timed out, comes back as a successful parse.
    /// </summary>
    private static ParsedServerSnapshot Parse(string stdout, int exitCode = 0, bool timedOut = false)
    {
        var result = new FlexNetLmutilParser().Parse(new RawProcessOutput(exitCode, stdout, string.Empty, timedOut));
        Assert.True(result.IsSuccess);
        return result.Value!;
    }

    [Fact]
    public void Parser_ReadsTokenCountsLingerUncountedAndExpiry()
    {
        // This sample covers two 2-token sessions, the second lingering 86400 s (one day), which
        // makes 4 of 4 solver tokens in use. Viewer has 0 issued and 0 in the table, so it counts
        // as uncounted.
        var snapshot = Parse("""
                 lic01: license server UP (MASTER) v11.16.2
                   ansyslmd: UP v11.16.2
            Users of solver:  (Total of 4 licenses issued;  Total of 4 licenses in use)
                jdoe ws01 ws01:0 (v2024.1) (lic01/1055 301), start Mon 3/4 8:05, 2 licenses
                asmith laptop7 laptop7 (v2024.1) (lic01/1055 302), start Mon 3/4 9:00, 2 licenses (linger: 86400)
            Users of viewer:  (Total of 0 licenses issued;  Total of 0 licenses in use)
            Feature                         Version     #licenses    Vendor        Expires
            ________                        _________   _________    ______        _______
            solver                          2024.1      4            ansyslmd      5-mar-2026
            viewer                          2024.1      0            ansyslmd      permanent
            """);

        Assert.Equal(ServerHealthStatus.Online, snapshot.Status);
        Assert.Equal("11.16.2", snapshot.ServerVersion);
        var solver = snapshot.Features.Single(f => f.Name == "solver");
        Assert.Equal([2, 2], solver.ActiveSessions.Select(s => s.TokenCount));
        Assert.Equal([false, true], solver.ActiveSessions.Select(s => s.IsBorrowed));
        Assert.Equal(TimeSpan.FromDays(1), solver.ActiveSessions[1].BorrowDuration);
        // Only the lingering session's 2 tokens count as borrowed.
        Assert.Equal(2, solver.BorrowedLicenses);
        Assert.True(solver.IsExhausted);
        // A date-only expiry is read as midnight UTC.
        Assert.Equal(new DateTimeOffset(2026, 3, 5, 0, 0, 0, TimeSpan.Zero), solver.ExpirationDate);
        Assert.False(solver.IsPermanent);

        var viewer = snapshot.Features.Single(f => f.Name == "viewer");
        Assert.True(viewer.IsUncounted);
        // An uncounted feature reports int.MaxValue as available.
        Assert.Equal(int.MaxValue, viewer.AvailableLicenses);
        Assert.True(viewer.IsPermanent);
        Assert.Null(viewer.ExpirationDate);
    }

    [Fact]
    public void Parser_TellsWarningOfflineAndTimeoutApart()
    {
        var vendorDown = Parse("""
                 lic01: license server UP (MASTER) v11.16.2
                   MLM: DOWN
            """);
        // The server is UP but a vendor daemon is DOWN, which gives Warning rather than Offline.
        Assert.Equal(ServerHealthStatus.Warning, vendorDown.Status);
        Assert.Equal("Vendor daemon down", vendorDown.RawErrorDiagnosis);

        Assert.Equal(ServerHealthStatus.Offline, Parse("Error getting status: Cannot connect to license server system.", exitCode: 1).Status);
        // Empty output with a nonzero exit is Offline too.
        Assert.Equal(ServerHealthStatus.Offline, Parse(string.Empty, exitCode: 7).Status);

        // A timeout wins over an UP line in the output, and no features are kept.
        var timedOut = Parse("     lic01: license server UP (MASTER) v11.16.2", timedOut: true);
        Assert.Equal(ServerHealthStatus.Offline, timedOut.Status);
        Assert.Empty(timedOut.Features);
    }

    [Fact]
    public async Task Runner_KillsOnTimeout_ThrowsOnCancel_AndReportsAMissingTool()
    {
        // SetUnixFileMode below makes this test run on Unix only.
        var script = Path.Combine(Directory.CreateTempSubdirectory("zensalix-runner-").FullName, "lmutil");
        File.WriteAllText(script, "#!/bin/sh\nsleep 30\n");
        File.SetUnixFileMode(script, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
        var target = ServerTarget.Create("lic01", 27000).Value;
        var runner = new FlexNetLmutilRunner(script);

        // With a 300 ms timeout, the lower bound allows timer slack. The upper bound shows the
        // process was killed long before its 30 s sleep ended.
        var output = await runner.RunAsync(target, TimeSpan.FromMilliseconds(300));
        Assert.True(output.TimedOut);
        Assert.InRange(output.ExecutionDuration, TimeSpan.FromMilliseconds(250), TimeSpan.FromSeconds(10));

        using var cts = new CancellationTokenSource(TimeSpan.FromMilliseconds(300));
        // An infinite timeout leaves cancellation as the only way out, and it throws instead of
        // returning TimedOut.
        await Assert.ThrowsAnyAsync<OperationCanceledException>(() => runner.RunAsync(target, Timeout.InfiniteTimeSpan, cts.Token));

        // A missing binary comes back as output with exit code -1, not as an exception.
        var missing = await new FlexNetLmutilRunner(script + ".gone").RunAsync(target, TimeSpan.FromSeconds(5));
        Assert.Equal(-1, missing.ExitCode);
        Assert.Contains("not found", missing.StandardError);
    }

    [Fact]
    public void AdHocQuotaPolicy_FollowsTheTierAndOneCheckPerTenServers()
    {
        // A non-active commercial licence or the Trial tier gets 0. Enterprise, or a negative
        // server limit, gets null (unlimited). Otherwise one check per started ten servers: 10
        // gives 1, 11 gives 2.
        Assert.Equal(0, AdHocQuotaPolicy.CalculateDailyLimit(LicenseTier.Professional, isActiveCommercial: false, 50));
        Assert.Equal(0, AdHocQuotaPolicy.CalculateDailyLimit(LicenseTier.Trial, isActiveCommercial: true, 50));
        Assert.Null(AdHocQuotaPolicy.CalculateDailyLimit(LicenseTier.Enterprise, isActiveCommercial: true, 50));
        Assert.Null(AdHocQuotaPolicy.CalculateDailyLimit(LicenseTier.Professional, isActiveCommercial: true, -1));
        Assert.Equal(1, AdHocQuotaPolicy.CalculateDailyLimit(LicenseTier.Professional, isActiveCommercial: true, 10));
        Assert.Equal(2, AdHocQuotaPolicy.CalculateDailyLimit(LicenseTier.Professional, isActiveCommercial: true, 11));
    }

    [Fact]
    public async Task ServerQuotaService_PausesTheNewestServersBeyondTheLimit()
    {
        // Each run gets its own database file in a new temp folder.
        var connectionString = $"Data Source={Path.Combine(Directory.CreateTempSubdirectory("zensalix-quota-").FullName, "q.db")}";
        await new SqliteDatabaseInitializer(connectionString).InitializeAsync();
        var repository = new SqliteLicenseServerRepository(connectionString);
        var ids = new List<Guid>();
        for (var i = 0; i < 3; i++)
        {
            // Creation times lie i days ahead, so list order is age order and server 2 is the
            // newest.
            var server = LicenseServer.Create(Guid.NewGuid(), ServerTarget.Create($"lic0{i}", 27000).Value, $"Server {i}", createdAtUtc: DateTimeOffset.UtcNow.AddDays(i)).Value!;
            Assert.True((await repository.UpsertAsync(server)).IsSuccess);
            ids.Add(server.Id);
        }

        // A limit of 2 over 3 servers pauses only the newest.
        var quota = new ServerQuotaService(repository, new FixedLicenseState(2));
        var evaluation = await quota.EvaluateQuotaAsync();

        Assert.True(evaluation.IsQuotaExceeded);
        Assert.Equal(ids.Take(2).ToHashSet(), evaluation.ActiveServerIds);
        Assert.Equal(ids[2], Assert.Single(evaluation.PausedServerIds));
        Assert.True((await quota.ValidateServerCheckAllowedAsync(ids[0], null)).IsSuccess);
        Assert.Equal("Server.PausedByQuota", (await quota.ValidateServerCheckAllowedAsync(ids[2], null)).Error.Code);
        // A check by target alone still finds the paused server. An unknown target is refused
        // because the limit is already full.
        Assert.Equal("Server.PausedByQuota", (await quota.ValidateServerCheckAllowedAsync(null, ServerTarget.Create("lic02", 27000).Value)).Error.Code);
        Assert.Equal("Quota.Exceeded", (await quota.ValidateServerCheckAllowedAsync(null, ServerTarget.Create("lic09", 27000).Value)).Error.Code);
        // A negative limit never exceeds the quota.
        Assert.False((await new ServerQuotaService(repository, new FixedLicenseState(-1)).EvaluateQuotaAsync()).IsQuotaExceeded);
        // Releases pooled connections so the database file is not held open.
        SqliteConnection.ClearAllPools();
    }

    /// <summary>A licence state that allows a fixed number of servers (negative: unlimited).</summary>
    private sealed class FixedLicenseState(int maxServers) : ILicenseStateProvider
    {
        public Task<LicenseStatusDto> GetCurrentStatusAsync(CancellationToken cancellationToken = default) =>
            Task.FromResult(new LicenseStatusDto("LL-0000-0000-0000-0000", "Professional", 1, true, true, "Test", null, null, null, maxServers, 0));

        public Task<int> GetMaxServersAllowedAsync(CancellationToken cancellationToken = default) => Task.FromResult(maxServers);
    }
}
