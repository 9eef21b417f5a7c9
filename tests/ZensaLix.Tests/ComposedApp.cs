using System.Text.Json;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.DependencyInjection;
using ZensaLix.Application.UseCases.ResetStartupServerStatus;
using ZensaLix.Desktop;
using ZensaLix.Desktop.Bridge;
using ZensaLix.Infrastructure.Persistence;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZensaLix.Tests;

/// <summary>
/// The program as Main composes it, in a fresh home folder: Program.ConfigureServices, the start's work
/// (database initializer, status reset), and the dispatcher fed with BridgeRequest JSON as the web UI posts it.
/// </summary>
internal sealed class ComposedApp : IDisposable
{
    private readonly ServiceProvider _provider;

    public string Home { get; }

    public static string StubsDirectory { get; } = FindStubs();

    /// <param name="home">An earlier app's home folder, to start the program again on its data.</param>
    public ComposedApp(string? home = null)
    {
        // A new temp home is used unless an earlier one is given.
        Home = home ?? Directory.CreateTempSubdirectory("zensalix-").FullName;
        Directory.CreateDirectory(Path.Combine(Home, ".config"));
        Directory.CreateDirectory(DocumentsDirectory);
        // Environment variables are process-wide, so the assembly attribute runs tests one at a
        // time. On Unix, ApplicationData follows XDG_CONFIG_HOME, which puts the data under
        // Home/.config.
        Environment.SetEnvironmentVariable("HOME", Home);
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Home, ".config"));
        // The stubs folder comes first on PATH, so lmutil is found there and not in any installed
        // copy.
        Environment.SetEnvironmentVariable("PATH", $"{StubsDirectory}{Path.PathSeparator}/usr/bin{Path.PathSeparator}/bin");
        // Cleared so that a licence file or update URL set by an earlier test doesn't carry over.
        Environment.SetEnvironmentVariable("LM_LICENSE_FILE", null);
        Environment.SetEnvironmentVariable("ZENSALIX_UPDATE_URL", null);

        var services = new ServiceCollection();
        Program.ConfigureServices(services);
        _provider = services.BuildServiceProvider();
        // Blocking waits are used because a constructor can't await. This runs the same start-up
        // work as Main.
        _provider.GetRequiredService<IDatabaseInitializer>().InitializeAsync().GetAwaiter().GetResult();
        _provider.GetRequiredService<IResetStartupServerStatusUseCase>().ExecuteAsync().GetAwaiter().GetResult();
    }

    public string DataDirectory => Path.Combine(Home, ".config", "ZensaLix");

    public string DocumentsDirectory => Path.Combine(Home, "Documents");

    public T Get<T>() where T : notnull => _provider.GetRequiredService<T>();

    /// <summary>Sends one bridge request and returns the dispatcher's answer.</summary>
    public Task<BridgeResponse> SendAsync(string action, object? payload = null)
    {
        // The request round-trips through the same JSON shape the UI posts, with the payload
        // nested as a JSON string.
        var posted = JsonSerializer.Serialize(new
        {
            id = Guid.NewGuid().ToString(),
            action,
            payloadJson = payload is null ? null : JsonSerializer.Serialize(payload)
        });
        var request = JsonSerializer.Deserialize(posted, DesktopBridgeJsonContext.Default.BridgeRequest)!;
        return Get<IDesktopBridgeDispatcher>().DispatchAsync(request);
    }

    /// <summary>Sends a request that must succeed and returns its data.</summary>
    public async Task<JsonElement> OkAsync(string action, object? payload = null)
    {
        var response = await SendAsync(action, payload);
        Assert.True(response.Success, $"{action}: {response.ErrorCode} {response.ErrorMessage}");
        // A response without data gives a default (Undefined) element. Clone detaches the element
        // from its document.
        return response.DataJson is null ? default : JsonDocument.Parse(response.DataJson).RootElement.Clone();
    }

    /// <summary>Sends a request that must fail and returns its error code.</summary>
    public async Task<string?> FailAsync(string action, object? payload = null)
    {
        var response = await SendAsync(action, payload);
        Assert.False(response.Success, $"{action} succeeded: {response.DataJson}");
        return response.ErrorCode;
    }

    public async Task<JsonElement> AddServerAsync(string name, string host)
    {
        return await OkAsync("addServer", new { displayName = name, host, port = 27000 });
    }

    public void Dispose()
    {
        _provider.Dispose();
        // Releases SQLite file handles so the temp folder's database is not held open.
        SqliteConnection.ClearAllPools();
    }

    private static string FindStubs()
    {
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        // Walks up from the build output until a folder holding "stubs" is found. If none is
        // found, dir is null and this throws.
        while (dir is not null && !Directory.Exists(Path.Combine(dir.FullName, "stubs")))
        {
            dir = dir.Parent;
        }

        return Path.Combine(dir!.FullName, "stubs");
    }
}
