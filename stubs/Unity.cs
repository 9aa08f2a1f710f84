// A plain stand-in for the Unity engine's namespaces that src/ uses, not the engine: only what src/,
// the player and the tests call. Systems run at once, on this thread, and nothing is rendered.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Unity.Mathematics;
using Unity.Transforms;
using UnityEngine;

namespace UnityEngine
{
    public class SerializeField : Attribute { }
    public class ScriptableObject { }
    public class Texture2D { }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1) { this.r = r; this.g = g; this.b = b; this.a = a; }

        // h, s and v from 0 to 1; h picks one of six sectors of the colour wheel.
        public static Color HSVToRGB(float h, float s, float v)
        {
            var i = (int)(h * 6);
            var f = h * 6 - i;
            float p = v * (1 - s), q = v * (1 - s * f), t = v * (1 - s * (1 - f));
            return i switch
            {
                0 => new Color(v, t, p),
                1 => new Color(q, v, p),
                2 => new Color(p, v, t),
                3 => new Color(p, q, v),
                4 => new Color(t, p, v),
                _ => new Color(v, p, q),
            };
        }
    }

    public class Transform
    {
        public Vector3 position, eulerAngles;
        /// <summary>
        /// Adds the angles to the stored Euler angles without wrapping, so y keeps growing past
        /// 360; Unity rotates through a quaternion and reports eulerAngles within 0 to 360.
        /// </summary>
        public void Rotate(Vector3 angles) => eulerAngles += angles;
    }

    public class Component
    {
        public GameObject gameObject;
        public Transform transform => gameObject.transform;
    }

    public class MonoBehaviour : Component { }

    public class GameObject
    {
        public Transform transform = new();
        readonly List<Component> components = new();

        /// <summary>
        /// The name is discarded here, while Unity stores it as the object's name.
        /// </summary>
        public GameObject(string name) { }

        public T AddComponent<T>() where T : Component, new()
        {
            var c = new T { gameObject = this };
            components.Add(c);
            return c;
        }

        // Calls the method, private ones too, on each component that has it.
        public void SendMessage(string methodName)
        {
            // Components without the method are passed over silently; Unity's SendMessage, by
            // default, logs an error when no component receives it.
            foreach (var c in components)
                c.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(c, null);
        }
    }

    public static class Time
    {
        public static float deltaTime;
        public static float fixedDeltaTime = 0.02f;
    }

    public static class Application
    {
        public static event Action quitting;
        /// <summary>
        /// Only raises quitting and returns, and the process keeps running, whereas a Unity player
        /// shuts down.
        /// </summary>
        public static void Quit() => quitting?.Invoke();
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
    }
}

namespace Unity.Entities
{
    public interface IComponentData { }
    public readonly record struct Entity(int Index);
    public class BlobAssetStore { }

    public class EntityManager
    {
        internal readonly Dictionary<Entity, Dictionary<Type, object>> components = new();
        int next;

        public Entity CreateEntity()
        {
            var e = new Entity(next++);
            components[e] = new();
            return e;
        }

        public Entity Instantiate(Entity source)
        {
            var e = CreateEntity();
            components[e] = new(components[source]);
            return e;
        }

        public void AddComponentData<T>(Entity e, T data) => SetComponentData(e, data);
        public void SetComponentData<T>(Entity e, T data) => components[e][typeof(T)] = data;
        public T GetComponentData<T>(Entity e) => (T)components[e][typeof(T)];
        public bool HasComponent<T>(Entity e) => components[e].ContainsKey(typeof(T));
        public void DestroyEntity(Entity e) => components.Remove(e);
        public Entity[] GetAllEntities() => components.Keys.ToArray();
    }

    public struct TimeData { public float DeltaTime; }

    public class World
    {
        public static World DefaultGameObjectInjectionWorld;
        public readonly EntityManager EntityManager = new();
        public TimeData Time;
        readonly Dictionary<Type, SystemBase> systems = new();

        public T GetOrCreateSystem<T>() where T : SystemBase => (T)GetOrCreateSystem(typeof(T));

        public SystemBase GetOrCreateSystem(Type type)
        {
            if (!systems.TryGetValue(type, out var system))
            {
                systems[type] = system = (SystemBase)Activator.CreateInstance(type);
                system.World = this;
            }
            return system;
        }
    }

    public static class DefaultWorldInitialization
    {
        // Puts each system in the group that its [UpdateInGroup] names; the engine has loaded all
        // script assemblies, .NET loads one when it is first used.
        public static World Initialize(string name)
        {
            var world = World.DefaultGameObjectInjectionWorld = new World();
            var stubs = typeof(SystemBase).Assembly.FullName;
            bool usesStubs(Assembly a) => a.GetReferencedAssemblies().Any(r => r.FullName == stubs);
            var loaded = AppDomain.CurrentDomain.GetAssemblies().Where(usesStubs).ToArray();
            foreach (var type in loaded.SelectMany(a => a.GetReferencedAssemblies()).Select(Assembly.Load)
                .Where(usesStubs).Concat(loaded).Distinct().SelectMany(a => a.GetTypes()))
            {
                var group = type.GetCustomAttribute<UpdateInGroupAttribute>()?.GroupType;
                if (group != null && type.IsSubclassOf(typeof(SystemBase)))
                    ((ComponentSystemGroup)world.GetOrCreateSystem(group)).AddSystemToUpdateList(world.GetOrCreateSystem(type));
            }
            return world;
        }
    }

    public class UpdateInGroupAttribute(Type groupType) : Attribute
    {
        public readonly Type GroupType = groupType;
    }

    public delegate void RefAction<A, B>(ref A a, ref B b);

    public class LambdaForEach(EntityManager manager)
    {
        Action job;

        public LambdaForEach ForEach<A, B>(RefAction<A, B> lambda)
        {
            job = () =>
            {
                foreach (var c in manager.components.Values)
                {
                    if (!c.TryGetValue(typeof(A), out var a) || !c.TryGetValue(typeof(B), out var b)) continue;
                    var (x, y) = ((A)a, (B)b);
                    lambda(ref x, ref y);
                    (c[typeof(A)], c[typeof(B)]) = (x, y);
                }
            };
            return this;
        }

        public void Schedule() => job();
    }

    public abstract class SystemBase
    {
        public World World { get; internal set; }
        protected TimeData Time => World.Time;
        protected LambdaForEach Entities => new(World.EntityManager);
        protected abstract void OnUpdate();
        public void Update() => OnUpdate();
    }

    public class ComponentSystemGroup : SystemBase
    {
        readonly List<SystemBase> systems = new();
        public void AddSystemToUpdateList(SystemBase system) => systems.Add(system);
        /// <summary>
        /// Members update in the order they were added; Unity sorts a group's systems by their
        /// ordering attributes.
        /// </summary>
        protected override void OnUpdate() => systems.ForEach(s => s.Update());
    }

    public class FixedStepSimulationSystemGroup : ComponentSystemGroup
    {
        /// <summary>
        /// Runs its systems exactly once per call; Unity's fixed-step group may run zero or several
        /// times in a frame to catch up with elapsed time.
        /// </summary>
        protected override void OnUpdate()
        {
            World.Time.DeltaTime = UnityEngine.Time.fixedDeltaTime;
            base.OnUpdate();
        }
    }

    public class GameObjectConversionSettings
    {
        public World World;
        public static GameObjectConversionSettings FromWorld(World world, BlobAssetStore store) => new() { World = world };
    }

    public static class GameObjectConversionUtility
    {
        /// <summary>
        /// Creates one entity holding only a Translation from the root's position; Unity converts
        /// the whole hierarchy, with its other components and children.
        /// </summary>
        public static Entity ConvertGameObjectHierarchy(GameObject root, GameObjectConversionSettings settings)
        {
            var manager = settings.World.EntityManager;
            var e = manager.CreateEntity();
            var p = root.transform.position;
            manager.AddComponentData(e, new Translation { Value = new float3(p.x, p.y, p.z) });
            return e;
        }
    }
}

namespace Unity.Transforms
{
    public struct Translation : Unity.Entities.IComponentData { public float3 Value; }
}

namespace Unity.Rendering
{
    public enum MaterialPropertyFormat { Float4 }

    public class MaterialPropertyAttribute : Attribute
    {
        public MaterialPropertyAttribute(string name, MaterialPropertyFormat format) { }
    }
}

namespace Unity.Mathematics
{
    public struct float3
    {
        public float x, y, z;
        public float3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static float3 operator +(float3 a, float3 b) => new float3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static float3 operator -(float3 a, float3 b) => a + -b;
        public static float3 operator -(float3 a) => a * -1;
        public static float3 operator *(float3 a, float s) => new float3(a.x * s, a.y * s, a.z * s);
        public static float3 operator *(float s, float3 a) => a * s;
    }

    public struct float4
    {
        public float x, y, z, w;
        public float4(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
    }

    public static class math
    {
        public static float lerp(float a, float b, float t) => a + (b - a) * t;
        public static float dot(float3 a, float3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
        public static float lengthsq(float3 a) => dot(a, a);
        public static float sqrt(float a) => MathF.Sqrt(a);
        public static float3 normalize(float3 a) => a * (1 / sqrt(lengthsq(a)));
    }
}
