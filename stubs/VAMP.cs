// Stand-in for VAMP, the plug-in that gives other plug-ins the server's world: its core, its load
// event, coroutines and entity helpers.
using System.Collections;
using ProjectM;
using ProjectM.Network;
using ProjectM.Shared.Systems;
using Unity.Collections;
using Unity.Entities;
using VAMP.Services;

namespace VAMP
{
    public static class Core
    {
        private static readonly List<IEnumerator> _coroutines = new();

        public static bool hasInitialized;

        public static EntityManager EntityManager { get; private set; }

        public static SystemService SystemService { get; private set; }

        /// <summary>The host's part once the server's world is up: builds it, then raises OnCoreLoaded.</summary>
        public static void Initialize()
        {
            EntityManager = new EntityManager();
            SystemService = new SystemService(EntityManager);
            _coroutines.Clear();
            hasInitialized = true;
            Events.RaiseCoreLoaded();
        }

        /// <summary>Runs the coroutine to its first yield, as Unity does.</summary>
        public static void StartCoroutine(IEnumerator routine)
        {
            if (routine.MoveNext())
                _coroutines.Add(routine);
        }

        /// <summary>The host's part: resumes every coroutine as once its wait is over.</summary>
        public static void ResumeCoroutines()
        {
            foreach (var routine in _coroutines.ToList())
                if (!routine.MoveNext())
                    _coroutines.Remove(routine);
        }
    }

    public static class Events
    {
        public static event Action OnCoreLoaded;

        internal static void RaiseCoreLoaded() => OnCoreLoaded?.Invoke();
    }
}

namespace VAMP.Services
{
    public class SystemService(EntityManager entityManager)
    {
        public PrefabCollectionSystem PrefabCollectionSystem { get; } = new();

        public StartCraftingSystem StartCraftingSystem { get; } = new(entityManager);

        public ServerBootstrapSystem ServerBootstrapSystem { get; } = new(entityManager);
    }

    public static class PlayerService
    {
        /// <summary>The user entities whose User is connected.</summary>
        public static IEnumerable<Entity> GetUsersOnline() =>
            Core.EntityManager.CreateEntityQuery(ComponentType.ReadOnly<User>()).ToEntityArray(Allocator.Temp)
                .Where(user => Core.EntityManager.GetComponentData<User>(user).IsConnected);
    }
}

namespace VAMP.Utilities
{
    public static class EntityUtil
    {
        public static bool Exists(Entity entity) => Core.EntityManager.Exists(entity);

        public static bool Has<T>(Entity entity) => Core.EntityManager.HasComponent<T>(entity);

        public static T Read<T>(Entity entity) => Core.EntityManager.GetComponentData<T>(entity);

        public static bool TryGetComponent<T>(Entity entity, out T component)
        {
            bool has = Has<T>(entity);
            component = has ? Read<T>(entity) : default;
            return has;
        }

        public static void Write<T>(Entity entity, T component) => Core.EntityManager.SetComponentData(entity, component);

        public static DynamicBuffer<T> ReadBuffer<T>(Entity entity) => Core.EntityManager.GetBuffer<T>(entity);
    }

    public static class DevUtil
    {
        /// <summary>Appends the entity and each of its components to the file.</summary>
        public static void Dump(Entity entity, string file) =>
            File.AppendAllLines(file, Core.EntityManager.GetComponents(entity).Select(c => $"{entity}: {c}").Append(""));
    }

    public static class ChatUtil
    {
        /// <summary>A chat message is held in a 512-byte fixed string.</summary>
        public const int MESSAGE_LIMIT = 508;
    }
}
