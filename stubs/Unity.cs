// Stand-in for the Unity engine's entity world (a game server is not rebuilt): entities hold their
// components in a dictionary, and queries select the entities that hold every given component.
namespace Unity.Entities
{
    public readonly record struct Entity(int Index, int Version)
    {
        public static readonly Entity Null = default;
    }

    public readonly record struct ComponentType(Type Type)
    {
        public static ComponentType ReadOnly<T>() => new(typeof(T));
    }

    /// <summary>A buffer of elements that an entity holds, read like a list.</summary>
    public class DynamicBuffer<T> : List<T>
    {
    }

    public class EntityManager
    {
        private readonly Dictionary<Entity, Dictionary<Type, object>> _entities = new();
        private int _lastIndex;

        public Entity CreateEntity(params ComponentType[] types)
        {
            var entity = new Entity(++_lastIndex, 1);
            _entities[entity] = types.ToDictionary(t => t.Type, t => Activator.CreateInstance(t.Type));
            return entity;
        }

        public void DestroyEntity(Entity entity) => _entities.Remove(entity);

        public bool Exists(Entity entity) => _entities.ContainsKey(entity);

        public bool HasComponent<T>(Entity entity) => Exists(entity) && _entities[entity].ContainsKey(typeof(T));

        public T GetComponentData<T>(Entity entity) => (T)_entities[entity][typeof(T)];

        public void SetComponentData<T>(Entity entity, T component) => _entities[entity][typeof(T)] = component;

        public DynamicBuffer<T> AddBuffer<T>(Entity entity) =>
            (DynamicBuffer<T>)(_entities[entity][typeof(DynamicBuffer<T>)] = new DynamicBuffer<T>());

        public DynamicBuffer<T> GetBuffer<T>(Entity entity) => GetComponentData<DynamicBuffer<T>>(entity);

        public IEnumerable<object> GetComponents(Entity entity) => _entities[entity].Values;

        public EntityQuery CreateEntityQuery(params ComponentType[] types) => new(this, types);

        internal IEnumerable<Entity> Select(ComponentType[] types) =>
            _entities.Where(e => types.All(t => e.Value.ContainsKey(t.Type))).Select(e => e.Key);
    }

    public class EntityQuery(EntityManager entityManager, ComponentType[] types)
    {
        public Unity.Collections.NativeArray<Entity> ToEntityArray(Unity.Collections.Allocator allocator) =>
            new(entityManager.Select(types));
    }
}

namespace Unity.Collections
{
    public enum Allocator { Temp }

    public class NativeArray<T>(IEnumerable<T> items) : List<T>(items), IDisposable
    {
        public void Dispose() => Clear();
    }
}

namespace Unity.Mathematics
{
    // Namespace placeholder: the plug-in imports this namespace and uses none of its types.
    public static class MathematicsPlaceholder
    {
    }
}

namespace UnityEngine
{
    /// <summary>Yielded by a coroutine to wait; the host decides when the wait is over.</summary>
    public class WaitForSeconds(float seconds)
    {
        public float Seconds { get; } = seconds;
    }
}
