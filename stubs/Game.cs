// Stand-in for the game server's own types (a game server is not rebuilt): the systems the plug-in
// patches, the components it reads and writes, and the prefab map.
using ProjectM.Network;
using Stunlock.Core;
using Stunlock.Network;
using System.Runtime.CompilerServices;
using Unity.Collections;
using Unity.Entities;

namespace Stunlock.Core
{
    public readonly record struct PrefabGUID(int GuidHash)
    {
        public static readonly PrefabGUID Empty = default;
    }
}

namespace Stunlock.Network
{
    public readonly record struct NetConnectionId(int Id);
}

namespace ProjectM
{
    /// <summary>Handles the pending start-craft events and consumes them.</summary>
    public class StartCraftingSystem(EntityManager entityManager)
    {
        public EntityQuery _StartCraftItemEventQuery = entityManager.CreateEntityQuery(
            ComponentType.ReadOnly<StartCraftItemEvent>(), ComponentType.ReadOnly<FromCharacter>());

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnUpdate()
        {
            using var events = _StartCraftItemEventQuery.ToEntityArray(Allocator.Temp);
            foreach (var entity in events)
                entityManager.DestroyEntity(entity);
        }
    }

    /// <summary>Holds the approved users and the connection each one came in on.</summary>
    public class ServerBootstrapSystem(EntityManager entityManager)
    {
        public class ServerClient
        {
            public Entity UserEntity;
        }

        public Dictionary<NetConnectionId, int> _NetEndPointToApprovedUserIndex = new();
        public List<ServerClient> _ApprovedUsersLookup = new();

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnUserConnected(NetConnectionId netConnectionId) => SetConnected(netConnectionId, true);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnUserDisconnected(NetConnectionId netConnectionId)
        {
            SetConnected(netConnectionId, false);
            _NetEndPointToApprovedUserIndex.Remove(netConnectionId);
        }

        private void SetConnected(NetConnectionId netConnectionId, bool connected)
        {
            var userEntity = _ApprovedUsersLookup[_NetEndPointToApprovedUserIndex[netConnectionId]].UserEntity;
            entityManager.SetComponentData(userEntity, entityManager.GetComponentData<User>(userEntity) with { IsConnected = connected });
        }
    }
}

namespace ProjectM.Network
{
    public record struct User(ulong PlatformId, bool IsConnected);

    public record struct FromCharacter(Entity User, Entity Character);

    public record struct StartCraftItemEvent(PrefabGUID RecipeId, Entity Workstation);

    public record struct StopCraftItemEvent(Entity Workstation, PrefabGUID RecipeGuid);

    public record struct NetworkEventType(int EventId, bool IsAdminEvent, bool IsDebugEvent);

    public static class NetworkEvents
    {
        public const int EventId_StopCraftItemEvent = 1001;
    }
}

namespace ProjectM.Shared
{
    public record struct RecipeData;

    public record struct RecipeOutputBuffer(PrefabGUID Guid);
}

namespace ProjectM.Shared.Systems
{
    public class PrefabCollectionSystem
    {
        public Dictionary<PrefabGUID, Entity> _PrefabGuidToEntityMap = new();
    }
}

namespace ProjectM.Sequencer
{
    // Namespace placeholder: the plug-in imports this namespace and uses none of its types.
    public static class SequencerPlaceholder
    {
    }
}
