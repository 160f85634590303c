/*
 * Tests ActivityTracking against the stubbed game. Connect plays a player joining, so the
 * connection patch opens a session, and OnUserDisconnected closes it through the prefix. Each
 * Core.ResumeCoroutines call acts as one tick, after which the file is read back. Other tests fill
 * ActivityByWeek by hand to check the queries, the week keys, pruning and loading a broken file.
 */
using System.Text.Json;
using CrimsonUtility.Services;
using ProjectM;
using ProjectM.Network;
using Stunlock.Network;
using Unity.Entities;
using VAMP;
using VAMP.Utilities;

namespace CrimsonUtility.Tests;

public class ActivityTrackingTests : PluginTest
{
    /// <summary>The game's part of a player joining: the user entity, its client and the connection's index.</summary>
    private static NetConnectionId Connect(ulong platformId)
    {
        var bootstrap = Core.SystemService.ServerBootstrapSystem;
        var user = Core.EntityManager.CreateEntity(ComponentType.ReadOnly<User>());
        EntityUtil.Write(user, new User { PlatformId = platformId });
        bootstrap._ApprovedUsersLookup.Add(new ServerBootstrapSystem.ServerClient { UserEntity = user });
        var connection = new NetConnectionId((int)platformId);
        // Points at the client just appended; the patch reads the platform id back through this
        // index, so it must be set before OnUserConnected.
        bootstrap._NetEndPointToApprovedUserIndex[connection] = bootstrap._ApprovedUsersLookup.Count - 1;
        bootstrap.OnUserConnected(connection);
        return connection;
    }

    /// <summary>
    /// Reads the whole file as week key to entries and picks the current week; the indexing throws
    /// if that week is absent.
    /// </summary>
    private static Dictionary<ulong, ActivityData> SavedWeek() =>
        JsonSerializer.Deserialize<Dictionary<string, List<ActivityData>>>(File.ReadAllText(ActivityTracking.ActivityFile))
            [ActivityTracking.GetCurrentWeekKey()].ToDictionary(d => d.player_id);

    [Fact]
    public void SessionsFromConnectionsAreCreditedAndSavedEachTick()
    {
        WriteConfig(toggleMod: true, craftBlocker: false);
        Start();
        var leaving = Connect(1);
        Connect(2);
        Thread.Sleep(20);
        Core.SystemService.ServerBootstrapSystem.OnUserDisconnected(leaving);

        Core.ResumeCoroutines();

        var saved = SavedWeek();
        Assert.Equal([1ul, 2ul], saved.Keys.Order());
        // Player 1's disconnect left its login at MinValue, a closed session, while player 2's
        // session is still open.
        Assert.Equal(DateTime.MinValue, saved[1].login);
        Assert.NotEqual(DateTime.MinValue, saved[2].login);
        Assert.True(saved[1].seconds > 0 && saved[2].seconds > 0);

        Thread.Sleep(20);
        Core.ResumeCoroutines();

        // A second tick credits only the open session: player 1's seconds stay the same and player
        // 2's grow.
        Assert.Equal(saved[1].seconds, SavedWeek()[1].seconds);
        Assert.True(SavedWeek()[2].seconds > saved[2].seconds);
    }

    [Fact]
    public void QueriesSumTheRecentWeeks()
    {
        var now = DateTime.Now;
        ActivityTracking.ActivityByWeek = new()
        {
            [ActivityTracking.GetWeekKey(now)] = [new ActivityData { player_id = 1, seconds = 100 }, new ActivityData { player_id = 2, seconds = 50 }],
            [ActivityTracking.GetWeekKey(now.AddDays(-7))] = [new ActivityData { player_id = 1, seconds = 10 }],
            [ActivityTracking.GetWeekKey(now.AddDays(-70))] = [new ActivityData { player_id = 2, seconds = 1000 }],
        };

        // Worked: player 1 has 100 + 10 = 110, and player 2 has only 50, since the week 70 days
        // back falls outside the window; results run lowest first.
        Assert.Equal([(2ul, 50.0), (1ul, 110.0)], ActivityTracking.GetLowestActivityPlayers(5));
        // The repeated 3 appears once, and 3, having no data, counts as 0.
        Assert.Equal([(3ul, 0.0), (1ul, 110.0)], ActivityTracking.GetLowestActivityPlayers([3, 1, 3], 5));
        Assert.Equal(110, ActivityTracking.GetPlayerTotalActivity(1));
        Assert.Equal([100, 10], ActivityTracking.GetPlayerWeeklyBreakdown(1, 2).Values);
    }

    [Fact]
    public void WeekKeyAtYearEndsTakesTheYearOfItsMondayToSundayWeek()
    {
        // 2021-01-01 is a Friday in the week starting Monday 2020-12-28, ISO week 53 of 2020;
        // 2024-12-30 is a Monday whose week is week 1 of 2025.
        Assert.Equal("2020-W53", ActivityTracking.GetWeekKey(new DateTime(2021, 1, 1)));
        Assert.Equal("2025-W01", ActivityTracking.GetWeekKey(new DateTime(2024, 12, 30)));
    }

    [Fact]
    public void SaveRemovesWeeksPastRetentionAndKeepsUnparsableKeys()
    {
        WriteConfig(toggleMod: true, craftBlocker: false);
        Start();
        var current = ActivityTracking.GetCurrentWeekKey();
        ActivityTracking.ActivityByWeek = new()
        {
            [ActivityTracking.GetWeekKey(DateTime.Now.AddDays(-7 * (ActivityTracking.DataRetentionWeeks + 1)))] = [],
            [current] = [],
            ["not-a-week"] = [],
        };

        ActivityTracking.SubmitTimes();

        Assert.Equal([current, "not-a-week"], ActivityTracking.ActivityByWeek.Keys);
    }

    [Fact]
    public void UnparsableFileStartsEmptyWithAnError()
    {
        WriteConfig(toggleMod: true, craftBlocker: false);
        Directory.CreateDirectory(Plugin.ConfigFiles);
        File.WriteAllText(ActivityTracking.ActivityFile, "{not json");

        Start();

        Assert.Empty(ActivityTracking.ActivityByWeek);
        Assert.Contains("Error loading activity data", Output.ToString());
    }
}
