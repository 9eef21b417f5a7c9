using System.Text.Json;
using System.Text.RegularExpressions;
using ZensaLix.Domain.Enums;

namespace ZensaLix.Tests;

/// <summary>The program's own jobs: app info, settings, audit log, tag catalog, terminal log, bridge errors.</summary>
public sealed class AppJobsTests
{
    [Fact]
    public async Task GetAppInfo_AnswersVersionRuntimeAndDatabasePath()
    {
        using var app = new ComposedApp();

        var info = await app.OkAsync("getAppInfo");

        Assert.Equal("1.1.0", info.GetProperty("appVersion").GetString());
        Assert.Contains(".NET", info.GetProperty("dotNetVersion").GetString());
        Assert.Equal(Path.Combine(app.DataDirectory, "zensalix.db"), info.GetProperty("databasePath").GetString());
        // The database file exists straight after composing because the constructor already ran
        // the initializer.
        Assert.True(File.Exists(Path.Combine(app.DataDirectory, "zensalix.db")));
    }

    [Fact]
    public async Task SaveGlobalSettings_IsWrittenAndReadBackByTheNextStart()
    {
        // The home folder is kept so the second ComposedApp starts again on the same data.
        string home;
        using (var app = new ComposedApp())
        {
            home = app.Home;
            // Before any save, the default timeout is 30 seconds.
            Assert.Equal("00:00:30", (await app.OkAsync("getGlobalSettings")).GetProperty("defaultTimeout").GetString());

            await app.OkAsync("saveGlobalSettings", new { defaultTimeoutSeconds = 12, enableTimeout = false, lmutilPath = "/opt/x/lmutil", expirationAlertDays = 10 });
            Assert.True(File.Exists(Path.Combine(app.DataDirectory, "settings.json")));
        }

        using var next = new ComposedApp(home);
        var settings = await next.OkAsync("getGlobalSettings");
        // The 12 seconds saved above come back formatted as a TimeSpan.
        Assert.Equal("00:00:12", settings.GetProperty("defaultTimeout").GetString());
        Assert.False(settings.GetProperty("enableTimeout").GetBoolean());
        Assert.Equal("/opt/x/lmutil", settings.GetProperty("configuredLmutilPath").GetString());
        Assert.Equal(10, settings.GetProperty("expirationAlertDays").GetInt32());
    }

    [Fact]
    public async Task GetAuditLogs_IsPagedAndFiltered_AndExportsToCsv()
    {
        using var app = new ComposedApp();
        await app.OkAsync("upsertTag", new { name = "Solver" });
        await app.OkAsync("upsertTag", new { name = "Mesher" });
        // This leaves three audit entries: two TagCreated and one TagDeleted.
        await app.OkAsync("deleteTag", new { name = "Mesher" });

        // With pageSize 1 and two TagCreated entries, totalCount is 2 but only one item comes
        // back.
        var created = await app.OkAsync("getAuditLogs", new { pageNumber = 1, pageSize = 1, actionFilter = (int)ActivityActionKind.TagCreated });
        Assert.Equal(2, created.GetProperty("totalCount").GetInt32());
        var item = Assert.Single(created.GetProperty("items").EnumerateArray());
        // Page 1 holds the Mesher entry, the later one of the two. Omitting a colour gives cyan.
        Assert.Equal("Tag 'Mesher' created with color 'cyan'.", item.GetProperty("description").GetString());

        var all = await app.OkAsync("getAuditLogs", new { pageNumber = 1, pageSize = 50 });
        Assert.Equal(3, all.GetProperty("totalCount").GetInt32());

        var csvPath = (await app.OkAsync("exportAuditLogsCsv")).GetString()!;
        var lines = File.ReadAllLines(csvPath);
        Assert.Equal("Timestamp;Action;Operator;Succeeded;Target;Description;Details", lines[0]);
        // One header line plus the three entries gives 4 lines.
        Assert.Equal(4, lines.Length);
        Assert.Contains(lines, l => l.Contains(";TagDeleted;"));
    }

    [Fact]
    public async Task TagCatalog_SeedsCuratedTags_AndUpsertsRenamesRecoloursDeletes()
    {
        using var app = new ComposedApp();

        var seeded = (await app.OkAsync("getTagCatalog")).EnumerateArray().ToList();
        Assert.Contains(seeded, t => t.GetProperty("name").GetString() == "CAD" && t.GetProperty("color").GetString() == "blue");

        // Creating a tag without a colour gives cyan. An unknown colour name is rejected.
        Assert.Equal("cyan", (await app.OkAsync("upsertTag", new { name = "Mesher" })).GetProperty("color").GetString());
        Assert.Equal("Tag.InvalidColor", await app.FailAsync("upsertTag", new { name = "Mesher", color = "pink" }));

        await app.OkAsync("renameTag", new { oldName = "Mesher", newName = "Meshing" });
        Assert.Equal("Tag.InvalidName", await app.FailAsync("renameTag", new { oldName = "Meshing", newName = " " }));

        // "Amber" is accepted and stored lower-case. Hex values are not accepted.
        await app.OkAsync("updateTagColor", new { name = "Meshing", color = "Amber" });
        Assert.Equal("Tag.InvalidColor", await app.FailAsync("updateTagColor", new { name = "Meshing", color = "#ff0000" }));

        var meshing = (await app.OkAsync("getTagCatalog")).EnumerateArray().Single(t => t.GetProperty("name").GetString() == "Meshing");
        Assert.Equal("amber", meshing.GetProperty("color").GetString());
        // Upserting an existing tag without a colour keeps amber rather than falling back to cyan.
        Assert.Equal("amber", (await app.OkAsync("upsertTag", new { name = "Meshing" })).GetProperty("color").GetString());

        await app.OkAsync("deleteTag", new { name = "Meshing" });
        Assert.Equal("Tag.NotFound", await app.FailAsync("deleteTag", new { name = "Meshing" }));
        // After the delete the catalog is back to the seeded count.
        Assert.Equal(seeded.Count, (await app.OkAsync("getTagCatalog")).GetArrayLength());
    }

    [Fact]
    public async Task ExportTerminalLog_WritesTheRawOutputIntoTheDocumentsFolder()
    {
        using var app = new ComposedApp();

        // The "/" in the server name becomes "_" in the file name.
        var path = (await app.OkAsync("exportTerminalLog", new { serverName = "Main/Lic", rawOutput = "lmstat output" })).GetString()!;

        Assert.Equal(app.DocumentsDirectory, Path.GetDirectoryName(path));
        Assert.StartsWith("lmutil_Main_Lic_", Path.GetFileName(path));
        Assert.Equal("lmstat output", File.ReadAllText(path));
    }

    [Fact]
    public async Task Dispatcher_AnswersUnknownActionsAndMissingOrMalformedPayloads()
    {
        using var app = new ComposedApp();

        Assert.Equal("Desktop.UnknownAction", await app.FailAsync("launchRocket"));
        Assert.Equal("Desktop.MissingPayload", await app.FailAsync("addServer"));

        // This bypasses SendAsync, which would always serialize the payload as valid JSON.
        var malformed = await app.Get<ZensaLix.Desktop.Bridge.IDesktopBridgeDispatcher>()
            .DispatchAsync(new ZensaLix.Desktop.Bridge.BridgeRequest("9", "addServer", "{not json"));
        Assert.Equal("Desktop.MalformedPayload", malformed.ErrorCode);
    }

    [Fact]
    public async Task WebUi_IsBuiltBesideTheProgram_AndEachOfItsActionsIsAnswered()
    {
        using var app = new ComposedApp();
        // The update check points at a local loopback address, so that action answers without
        // outside network.
        Environment.SetEnvironmentVariable("ZENSALIX_UPDATE_URL", "http://127.0.0.1:9/version.json");

        var page = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "wwwroot", "index.html"));
        // The page embeds a JSON object that maps each action name to a sample payload, or null
        // for none.
        var actionsJson = Regex.Match(page, "<script type=\"application/json\" id=\"actions\">(.*?)</script>", RegexOptions.Singleline).Groups[1].Value;
        using var actions = JsonDocument.Parse(actionsJson);

        Assert.NotEmpty(actions.RootElement.EnumerateObject());
        foreach (var action in actions.RootElement.EnumerateObject())
        {
            var payloadJson = action.Value.ValueKind == JsonValueKind.Null ? null : action.Value.GetRawText();
            var response = await app.Get<ZensaLix.Desktop.Bridge.IDesktopBridgeDispatcher>()
                .DispatchAsync(new ZensaLix.Desktop.Bridge.BridgeRequest(action.Name, action.Name, payloadJson));
            // Any other error code is accepted. Only an unknown action or an unreadable payload
            // fails the test.
            Assert.True(response.ErrorCode is not ("Desktop.UnknownAction" or "Desktop.MalformedPayload"), $"{action.Name}: {response.ErrorCode}");
        }
    }
}
