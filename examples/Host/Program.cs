// The start: plays BepInEx (loads the plug-in), VAMP (builds the world and raises OnCoreLoaded), the
// game server, Unity and a calling plug-in, from commands read one a line on standard input.
using CrimsonUtility;
using CrimsonUtility.Services;
using CrimsonUtility.Utility;
using ProjectM;
using ProjectM.Network;
using ProjectM.Shared;
using Stunlock.Core;
using Stunlock.Network;
using Unity.Entities;
using VampireCommandFramework;
using VAMP;
using VAMP.Utilities;

// Core.Initialize raises OnCoreLoaded, so the plug-in is loaded first and any handler it registers
// during Load is called once the world exists.
new Plugin().Load();
Core.Initialize();

var entityManager = Core.EntityManager;
var systems = Core.SystemService;
// Platform id to user entity, made on first use and kept for the whole run, so a player who
// reconnects keeps one user entity.
var users = new Dictionary<ulong, Entity>();
var connections = new Dictionary<ulong, NetConnectionId>();
var workstation = entityManager.CreateEntity();
// Pre-incremented before use, so connection ids run 1, 2, 3 in the order of connect commands,
// repeat connects included.
int lastConnection = 0;

// Returns the cached user entity, or creates one holding a User whose PlatformId is the given id.
Entity UserEntity(ulong platformId)
{
    if (!users.TryGetValue(platformId, out var user))
    {
        users[platformId] = user = entityManager.CreateEntity(ComponentType.ReadOnly<User>());
        EntityUtil.Write(user, new User { PlatformId = platformId });
    }
    return user;
}

string line;
while ((line = Console.ReadLine()) != null)
{
    var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    if (words.Length == 0)
        continue;

    switch (words[0])
    {
        case "connect":
        {
            ulong platformId = ulong.Parse(words[1]);
            var bootstrap = systems.ServerBootstrapSystem;
            // Each connect appends a new client, even for an id seen before, and index Count - 1
            // points at it. Both must be set before OnUserConnected, because the connection patch
            // reads the user through them. Example: the first connect gets connection 1 and index
            // 0.
            bootstrap._ApprovedUsersLookup.Add(new ServerBootstrapSystem.ServerClient { UserEntity = UserEntity(platformId) });
            var connection = connections[platformId] = new NetConnectionId(++lastConnection);
            bootstrap._NetEndPointToApprovedUserIndex[connection] = bootstrap._ApprovedUsersLookup.Count - 1;
            // Runs the stub system and, through its postfix patch, starts the player's activity
            // session.
            bootstrap.OnUserConnected(connection);
            Console.WriteLine($"{platformId} connected");
            break;
        }
        case "disconnect":
        {
            ulong platformId = ulong.Parse(words[1]);
            // Only ids still in connections are disconnected, so a second disconnect of the same
            // id only prints that it is not connected.
            if (connections.Remove(platformId, out var connection))
            {
                // The patch's prefix reads the platform id before the stub system drops the
                // connection's index.
                systems.ServerBootstrapSystem.OnUserDisconnected(connection);
                Console.WriteLine($"{platformId} disconnected");
            }
            else
                Console.WriteLine($"{platformId} is not connected");
            break;
        }
        case "craft":
        {
            // Expects craft followed by a platform id and a recipe number, and parses both as
            // numbers.
            var recipe = new PrefabGUID(int.Parse(words[2]));
            var prefabs = systems.PrefabCollectionSystem._PrefabGuidToEntityMap;
            // An unseen recipe gets a prefab holding RecipeData and one output naming the recipe
            // itself; later crafts of that recipe reuse this prefab.
            if (!prefabs.ContainsKey(recipe))
            {
                var prefab = prefabs[recipe] = entityManager.CreateEntity(ComponentType.ReadOnly<RecipeData>());
                entityManager.AddBuffer<RecipeOutputBuffer>(prefab).Add(new RecipeOutputBuffer { Guid = recipe });
            }
            var craft = entityManager.CreateEntity(ComponentType.ReadOnly<StartCraftItemEvent>(), ComponentType.ReadOnly<FromCharacter>());
            EntityUtil.Write(craft, new StartCraftItemEvent { RecipeId = recipe, Workstation = workstation });
            EntityUtil.Write(craft, new FromCharacter { User = UserEntity(ulong.Parse(words[1])), Character = entityManager.CreateEntity() });
            systems.StartCraftingSystem.OnUpdate();

            // Stop events are gathered after the update and destroyed as they are printed, so each
            // craft reports only its own.
            using var stops = entityManager.CreateEntityQuery(ComponentType.ReadOnly<StopCraftItemEvent>()).ToEntityArray(Unity.Collections.Allocator.Temp);
            foreach (var stop in stops)
            {
                Console.WriteLine($"queued {EntityUtil.Read<StopCraftItemEvent>(stop)} from {EntityUtil.Read<FromCharacter>(stop)}");
                entityManager.DestroyEntity(stop);
            }
            Console.WriteLine($"craft of {recipe.GuidHash} handled, {stops.Count} stop event(s)");
            break;
        }
        case "tick":
            // One tick resumes every waiting coroutine once.
            Core.ResumeCoroutines();
            Console.WriteLine("ticked");
            break;
        case "lowest":
        {
            int count = int.Parse(words[1]);
            var ids = words.Skip(2).Select(ulong.Parse).ToList();
            // Ids after the count restrict the ranking to those players; with none it covers
            // everyone tracked.
            var lowest = ids.Count > 0 ? ActivityTracking.GetLowestActivityPlayers(ids, count) : ActivityTracking.GetLowestActivityPlayers(count);
            foreach (var (playerId, totalSeconds) in lowest)
                Console.WriteLine($"{playerId}: {totalSeconds:F1} s");
            Console.WriteLine($"{lowest.Count} player(s)");
            break;
        }
        case "total":
        {
            ulong platformId = ulong.Parse(words[1]);
            Console.WriteLine($"{platformId}: {ActivityTracking.GetPlayerTotalActivity(platformId):F1} s over recent weeks");
            foreach (var (week, seconds) in ActivityTracking.GetPlayerWeeklyBreakdown(platformId))
                Console.WriteLine($"  {week}: {seconds:F1} s");
            break;
        }
        case "say":
            // Drops the leading word say, then turns each literal backslash-n into a newline, so
            // say a\nb replies with the two lines a and b.
            ChatUtility.ReplyWithPagination(new ChatCommandContext(), line.Trim()[3..].Trim().Replace("\\n", "\n"));
            break;
        default:
            Console.WriteLine($"unknown command: {words[0]}");
            break;
    }
}
