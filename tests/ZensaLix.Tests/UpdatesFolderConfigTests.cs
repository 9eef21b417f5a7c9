/*
 * Exercises the update check, update apply, the auto-updater, folder opening and config
 * export/import, mostly by sending named commands to a composed app and reading either the result
 * value or the error code. Update tests run a small HTTP server on the loopback address that
 * serves version manifests and installer bytes. Before each update command the test points
 * ZENSALIX_UPDATE_URL at a different manifest, so each call reads the manifest chosen just before
 * it. The auto-updater test builds the service directly and passes callbacks that record the
 * installer launch and the exit request.
 */
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using ZensaLix.Infrastructure.Services;

namespace ZensaLix.Tests;

/// <summary>Updates (served from 127.0.0.1), opening folders in Explorer (the stand-in), and config files.</summary>
public sealed class UpdatesFolderConfigTests
{
    /// <summary>
    /// Served as the installer download; a manifest counts as matching when it carries the SHA-256
    /// hex of these bytes.
    /// </summary>
    private static readonly byte[] Installer = Encoding.UTF8.GetBytes("installer bytes");

    /// <summary>Serves path → (status, body) on 127.0.0.1 until disposed.</summary>
    private sealed class UpdateServer : IDisposable
    {
        private readonly HttpListener _listener = new();

        public string BaseUrl { get; }

        public UpdateServer(Dictionary<string, (int Status, byte[] Body)> routes)
        {
            // Binding to port 0 lets the OS choose a free port, which is read and released so that
            // the HttpListener can listen on it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            BaseUrl = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
            probe.Stop();
            _listener.Prefixes.Add(BaseUrl);
            _listener.Start();
            // The background loop looks up each request's path in the routes dictionary at request
            // time, so entries added after construction are still served.
            _ = Task.Run(async () =>
            {
                while (_listener.IsListening)
                {
                    var context = await _listener.GetContextAsync();
                    // Paths with no route get status 404 and an empty body.
                    var (status, body) = routes.GetValueOrDefault(context.Request.Url!.AbsolutePath, (404, []));
                    context.Response.StatusCode = status;
                    await context.Response.OutputStream.WriteAsync(body);
                    context.Response.Close();
                }
            });
        }

        public void Dispose() => _listener.Close();
    }

    /// <summary>
    /// With the $$ raw string, single braces stay literal JSON and {{...}} interpolates, so version
    /// "99.0.0" yields the title "ZensaLix 99.0.0".
    /// </summary>
    private static byte[] Manifest(string version, string downloadUrl, string sha256) =>
        Encoding.UTF8.GetBytes($$"""{"version":"{{version}}","downloadUrl":"{{downloadUrl}}","sha256":"{{sha256}}","title":"ZensaLix {{version}}"}""");

    [Fact]
    public async Task CheckForUpdates_ComparesTheRemoteVersion_AndReportsServerErrors()
    {
        using var app = new ComposedApp();
        // Convert.ToHexString yields uppercase hex, and the test expects that exact string to be
        // echoed back.
        var sha = Convert.ToHexString(SHA256.HashData(Installer));
        using var server = new UpdateServer(new()
        {
            ["/newer.json"] = (200, Manifest("99.0.0", "http://127.0.0.1/setup.exe", sha)),
            ["/older.json"] = (200, Manifest("0.0.1", "http://127.0.0.1/setup.exe", sha)),
            ["/broken.json"] = (200, Encoding.UTF8.GetBytes("{ not json")),
        });

        // A remote version of 99.0.0 is expected to count as newer than the running app, and 0.0.1
        // as older.
        Environment.SetEnvironmentVariable("ZENSALIX_UPDATE_URL", server.BaseUrl + "newer.json");
        var newer = await app.OkAsync("checkForUpdates");
        Assert.True(newer.GetProperty("isUpdateAvailable").GetBoolean());
        Assert.Equal("99.0.0", newer.GetProperty("latestVersion").GetString());
        Assert.Equal(sha, newer.GetProperty("sha256").GetString());
        Assert.Equal("ZensaLix 99.0.0", newer.GetProperty("title").GetString());

        Environment.SetEnvironmentVariable("ZENSALIX_UPDATE_URL", server.BaseUrl + "older.json");
        Assert.False((await app.OkAsync("checkForUpdates")).GetProperty("isUpdateAvailable").GetBoolean());

        // missing.json has no route, so the 404 surfaces as a network error; broken.json returns
        // 200 with unparsable JSON, which surfaces as invalid metadata.
        Environment.SetEnvironmentVariable("ZENSALIX_UPDATE_URL", server.BaseUrl + "missing.json");
        Assert.Equal("Updater.NetworkError", await app.FailAsync("checkForUpdates"));
        Environment.SetEnvironmentVariable("ZENSALIX_UPDATE_URL", server.BaseUrl + "broken.json");
        Assert.Equal("Updater.InvalidMetadata", await app.FailAsync("checkForUpdates"));
    }

    [Fact]
    public async Task ApplyUpdate_RefusesWithoutANewerVersion_AndDiscardsAnInstallerWithTheWrongHash()
    {
        using var app = new ComposedApp();
        // Routes are filled in after the server starts because the download URLs embed BaseUrl,
        // whose port is known only then.
        var routes = new Dictionary<string, (int Status, byte[] Body)>();
        using var server = new UpdateServer(routes);
        // The hash of "other" can never match the Installer bytes, which forces the integrity
        // check to fail.
        var wrongSha = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes("other")));
        routes["/older.json"] = (200, Manifest("0.0.1", server.BaseUrl + "tampered-setup.exe", wrongSha));
        routes["/newer.json"] = (200, Manifest("99.0.0", server.BaseUrl + "tampered-setup.exe", wrongSha));
        routes["/tampered-setup.exe"] = (200, Installer);

        Environment.SetEnvironmentVariable("ZENSALIX_UPDATE_URL", server.BaseUrl + "older.json");
        // The older manifest is expected to stop the command with NoUpdateAvailable.
        Assert.Equal("Updater.NoUpdateAvailable", await app.FailAsync("applyUpdate", new { downloadUrl = "", sha256 = "" }));

        Environment.SetEnvironmentVariable("ZENSALIX_UPDATE_URL", server.BaseUrl + "newer.json");
        Assert.Equal("Updater.IntegrityValidationFailed", await app.FailAsync("applyUpdate", new { downloadUrl = "", sha256 = "" }));
        // After a failed hash check, the downloaded installer must not be left in the temp update
        // folder.
        Assert.False(File.Exists(Path.Combine(Path.GetTempPath(), "ZensaLix_Updates", "tampered-setup.exe")));
    }

    [Fact]
    public async Task AutoUpdater_DownloadsChecksLaunchesSilentlyAndAsksToExit()
    {
        var routes = new Dictionary<string, (int Status, byte[] Body)>();
        using var server = new UpdateServer(routes);
        routes["/version.json"] = (200, Manifest("2.0.0", server.BaseUrl + "ZensaLix-2.0.0.exe", Convert.ToHexString(SHA256.HashData(Installer))));
        routes["/ZensaLix-2.0.0.exe"] = (200, Installer);
        (string Path, string Arguments)? launched = null;
        var exitRequested = false;
        using var http = new HttpClient();
        // The current version "1.1.0" makes the served "2.0.0" newer; each run gets a fresh temp
        // directory, and the launcher callback reports success while recording the path and
        // arguments.
        var updater = new AutoUpdaterService(
            http,
            "1.1.0",
            Directory.CreateTempSubdirectory("zensalix-updates-").FullName,
            (path, arguments) => { launched = (path, arguments); return true; },
            () => exitRequested = true);

        var check = await updater.CheckForUpdatesAsync(server.BaseUrl + "version.json");
        var download = await updater.DownloadUpdateAsync(check.Value!.DownloadUrl, check.Value.Sha256);
        var launch = updater.LaunchInstallerAndTriggerExit(download.Value!);

        Assert.True(check.Value.IsUpdateAvailable);
        Assert.Equal(Installer, File.ReadAllBytes(download.Value!));
        Assert.True(launch.IsSuccess);
        Assert.Equal(download.Value, launched!.Value.Path);
        // The installer must be started with the /VERYSILENT switch.
        Assert.Contains("/VERYSILENT", launched.Value.Arguments);
        Assert.True(exitRequested);
    }

    [Fact]
    public async Task OpenFolder_OpensFilesAndFolders_AndRefusesEmptyOrMissingPaths()
    {
        using var app = new ComposedApp();
        var file = Path.Combine(app.Home, "report.txt");
        File.WriteAllText(file, "x");

        // An existing file and an existing directory both succeed, while a whitespace-only path
        // and a nonexistent path fail with different codes.
        Assert.True((await app.OkAsync("openFolder", new { path = file })).GetBoolean());
        Assert.True((await app.OkAsync("openFolder", new { path = app.Home })).GetBoolean());
        Assert.Equal("Desktop.InvalidPath", await app.FailAsync("openFolder", new { path = " " }));
        Assert.Equal("Desktop.PathNotFound", await app.FailAsync("openFolder", new { path = Path.Combine(app.Home, "gone") }));
    }

    [Fact]
    public async Task ExportConfig_WritesOneLinePerServer_AndImportNeedsACommercialLicense()
    {
        using var app = new ComposedApp();
        await app.OkAsync("addServer", new { displayName = "Main", host = "lic01", port = 27000, scope = "CAE" });

        var path = (await app.OkAsync("exportConfig")).GetString()!;

        Assert.Equal(app.DocumentsDirectory, Path.GetDirectoryName(path));
        // The file name must be a timestamp of eight digits, a dash and six digits between the
        // fixed prefix and ".txt".
        Assert.Matches("^zensalix-config-\\d{8}-\\d{6}\\.txt$", Path.GetFileName(path));
        // Each server is written as displayName;scope;port@host, so Main on lic01:27000 with scope
        // CAE becomes "Main;CAE;27000@lic01".
        Assert.Equal(["Main;CAE;27000@lic01"], File.ReadAllLines(path));

        Assert.Equal("Config.CommercialLicenseRequired", await app.FailAsync("importConfig", new { content = "Other;27001@lic02" }));
        // The refused import must leave the single existing server untouched.
        Assert.Equal(1, (await app.OkAsync("getServers")).GetArrayLength());
    }
}
