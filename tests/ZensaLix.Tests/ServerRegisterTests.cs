/*
 * Covers the server register through bridge requests: adding, listing, updating, deleting, marking
 * favourites and setting timeouts. It also covers tags and the tag catalog. Several tests build a
 * second ComposedApp on the first one's home folder, restarting the program on the same data. This
 * shows what happens at start: the tag catalog picks up server tags, and stored statuses are
 * reset.
 */
using System.Text.Json;
using ZensaLix.Domain.Enums;

namespace ZensaLix.Tests;

/// <summary>The server register: add, list, update, delete, favourite, timeout, tags, and the start's reset.</summary>
public sealed class ServerRegisterTests
{
    [Fact]
    public async Task AddServer_ThenGetServers_ShowsItWithTagsAliasesFavouriteAndTimeout()
    {
        using var app = new ComposedApp();

        // The mixed-case alias is expected back in lower case and the IP address unchanged, with
        // aliases and tags kept in the order given.
        var added = await app.OkAsync("addServer", new
        {
            displayName = "Seoul Main",
            host = "lic01",
            port = 27000,
            scope = "CAE",
            customTimeoutSeconds = 45,
            isFavorite = true,
            aliases = new[] { "LIC01.corp.local", "10.0.0.5" },
            tags = new[] { new { name = "CAD", color = "blue" }, new { name = "Nightly", color = "amber" } }
        });

        var server = Assert.Single((await app.OkAsync("getServers")).EnumerateArray());
        Assert.Equal(added.GetProperty("id").GetString(), server.GetProperty("id").GetString());
        // getServers reports the target as one "port@host" string.
        Assert.Equal("27000@lic01", server.GetProperty("target").GetString());
        Assert.Equal("Seoul Main", server.GetProperty("displayName").GetString());
        Assert.Equal("CAE", server.GetProperty("scope").GetString());
        Assert.True(server.GetProperty("isFavorite").GetBoolean());
        Assert.Equal(45, server.GetProperty("customTimeoutSeconds").GetInt32());
        Assert.Equal(["lic01.corp.local", "10.0.0.5"], server.GetProperty("aliases").EnumerateArray().Select(a => a.GetString()));
        Assert.Equal(["CAD:blue", "Nightly:amber"], server.GetProperty("tags").EnumerateArray().Select(t => $"{t.GetProperty("name").GetString()}:{t.GetProperty("color").GetString()}"));
    }

    [Fact]
    public async Task AddServer_RefusesHarmlessMistakesAndTakenHostsOrAliases()
    {
        using var app = new ComposedApp();
        await app.OkAsync("addServer", new { displayName = "Main", host = "lic01", port = 27000, aliases = new[] { "lic01.corp" } });

        // A one-character display name is refused.
        Assert.Equal("Server.InvalidDisplayName", await app.FailAsync("addServer", new { displayName = "M", host = "lic02", port = 27000 }));
        // Port 70000 is beyond the 0 to 65535 TCP range and is refused by the target's own check,
        // hence the ServerTarget prefix.
        Assert.Equal("ServerTarget.InvalidPort", await app.FailAsync("addServer", new { displayName = "Other", host = "lic02", port = 70000 }));
        // Host matching ignores case, and a new host equal to an existing alias counts as the same
        // server. A new alias equal to an existing host is a separate AliasConflict. None of these
        // report ServerLimitExceeded, though the limit is already reached, so these checks run
        // before the limit check.
        Assert.Equal("Server.AlreadyExists", await app.FailAsync("addServer", new { displayName = "Again", host = "LIC01", port = 27000 }));
        Assert.Equal("Server.AlreadyExists", await app.FailAsync("addServer", new { displayName = "ByAlias", host = "lic01.CORP", port = 27000 }));
        Assert.Equal("Server.AliasConflict", await app.FailAsync("addServer", new { displayName = "Other", host = "lic02", port = 27000, aliases = new[] { "lic01" } }));
    }

    [Fact]
    public async Task AddServer_InCommunityEdition_AllowsOneServer()
    {
        using var app = new ComposedApp();
        await app.AddServerAsync("Main", "lic01");

        // Only with a valid, unused host does the one-server Community limit show, and the refused
        // server is not stored.
        Assert.Equal("License.ServerLimitExceeded", await app.FailAsync("addServer", new { displayName = "Second", host = "lic02", port = 27000 }));
        Assert.Equal(1, (await app.OkAsync("getServers")).GetArrayLength());
    }

    [Fact]
    public async Task UpdateDeleteFavouriteAndTimeout_ChangeTheServerAndAreAudited()
    {
        using var app = new ComposedApp();
        var id = (await app.AddServerAsync("Main", "lic01")).GetProperty("id").GetString()!;

        await app.OkAsync("updateServer", new
        {
            serverId = id,
            displayName = "Main EU",
            host = "lic01.eu",
            port = 27001,
            scope = "EU",
            aliases = new[] { "lic-eu" },
            tags = new[] { new { name = "Prod", color = "rose" } }
        });
        await app.OkAsync("toggleFavorite", new { serverId = id });
        await app.OkAsync("setServerTimeout", new { serverId = id, seconds = 20 });

        var server = Assert.Single((await app.OkAsync("getServers")).EnumerateArray());
        Assert.Equal("27001@lic01.eu", server.GetProperty("target").GetString());
        Assert.Equal("Main EU", server.GetProperty("displayName").GetString());
        Assert.Equal("EU", server.GetProperty("scope").GetString());
        Assert.Equal("lic-eu", Assert.Single(server.GetProperty("aliases").EnumerateArray()).GetString());
        Assert.Equal("Prod", Assert.Single(server.GetProperty("tags").EnumerateArray()).GetProperty("name").GetString());
        Assert.True(server.GetProperty("isFavorite").GetBoolean());
        Assert.Equal(20, server.GetProperty("customTimeoutSeconds").GetInt32());

        Assert.Equal("Server.NotFound", await app.FailAsync("deleteServer", new { serverId = Guid.NewGuid().ToString() }));
        Assert.Equal("Server.NotFound", await app.FailAsync("toggleFavorite", new { serverId = Guid.NewGuid().ToString() }));
        await app.OkAsync("deleteServer", new { serverId = id });
        Assert.Equal(0, (await app.OkAsync("getServers")).GetArrayLength());

        var actions = (await app.OkAsync("getAuditLogs", new { pageNumber = 1, pageSize = 50 })).GetProperty("items")
            .EnumerateArray().Select(e => (ActivityActionKind)e.GetProperty("action").GetInt32()).ToList();
        // Exactly three ServerUpdated entries: one each for the update, the favourite toggle and
        // the timeout change. The toggle on an unknown id adds none.
        Assert.Equal(3, actions.Count(a => a == ActivityActionKind.ServerUpdated));
        Assert.Contains(ActivityActionKind.ServerCreated, actions);
        Assert.Contains(ActivityActionKind.ServerDeleted, actions);
    }

    [Fact]
    public async Task TagJobs_ReachServerTags_AndAServerTagJoinsTheCatalogAtTheNextStart()
    {
        string home;
        using (var app = new ComposedApp())
        {
            home = app.Home;
            await app.OkAsync("addServer", new { displayName = "Main", host = "lic01", port = 27000, tags = new[] { new { name = "Nightly", color = "amber" } } });
            // Tags given on a server do not reach the catalog while this app is running.
            Assert.DoesNotContain(await CatalogNamesAsync(app), n => n == "Nightly");
        }

        using var next = new ComposedApp(home);
        // After a restart on the same home, the server's tag appears in the catalog.
        Assert.Contains(await CatalogNamesAsync(next), n => n == "Nightly");

        await next.OkAsync("renameTag", new { oldName = "Nightly", newName = "Weekly" });
        await next.OkAsync("updateTagColor", new { name = "Weekly", color = "rose" });
        var tag = Assert.Single(Assert.Single((await next.OkAsync("getServers")).EnumerateArray()).GetProperty("tags").EnumerateArray());
        Assert.Equal("Weekly", tag.GetProperty("name").GetString());
        Assert.Equal("rose", tag.GetProperty("color").GetString());

        await next.OkAsync("deleteTag", new { name = "Weekly" });
        // Deleting a catalog tag also removes it from the server that carried it.
        Assert.Equal(0, Assert.Single((await next.OkAsync("getServers")).EnumerateArray()).GetProperty("tags").GetArrayLength());
    }

    [Fact]
    public async Task TheStart_ResetsACheckedServersStatusToUnknown()
    {
        string home;
        using (var app = new ComposedApp())
        {
            home = app.Home;
            // No license file is set for this app, so checking this host is expected to leave the
            // server Offline.
            var id = (await app.AddServerAsync("Main", "nowhere")).GetProperty("id").GetString();
            await app.OkAsync("checkServer", new { serverId = id });
            Assert.Equal((int)ServerHealthStatus.Offline, Assert.Single((await app.OkAsync("getServers")).EnumerateArray()).GetProperty("status").GetInt32());
        }

        using var next = new ComposedApp(home);
        // The ComposedApp constructor runs the start's status reset, so the stored Offline becomes
        // Unknown.
        Assert.Equal((int)ServerHealthStatus.Unknown, Assert.Single((await next.OkAsync("getServers")).EnumerateArray()).GetProperty("status").GetInt32());
    }

    private static async Task<List<string?>> CatalogNamesAsync(ComposedApp app)
    {
        // Returns only tag names, in the order getTagCatalog lists them.
        return (await app.OkAsync("getTagCatalog")).EnumerateArray().Select(t => t.GetProperty("name").GetString()).ToList();
    }
}
