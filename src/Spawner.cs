/*
 * Fills the default ECS world with NumberOfObjects copies of a converted prefab, each tinted along
 * a hue sweep and placed at a tiny z offset around 0.6. After a 20 second wait, FixedUpdate
 * destroys the oldest tracked entities, up to 100 per step, and spawns an untracked replacement
 * for each. It quits five seconds after the list empties.
 */
using UnityEngine;
using Unity.Mathematics;
using Unity.Entities;
using System.Collections.Generic;
using Unity.Transforms;
using Unity.Rendering;

/// <summary>
/// Binds Value to the shader's _color property, so each entity renders its own tint.
/// </summary>
[MaterialProperty("_color", MaterialPropertyFormat.Float4)]
public struct ColorTint : IComponentData
{
    public float4 Value;
}

public class Spawner : MonoBehaviour
{
    private EntityManager _entityManager;

    [SerializeField]
    public int NumberOfObjects = 1000;
    [SerializeField]
    public GameObject Prefab;

    private GameObjectConversionSettings _settings;
    private Entity _entity;

    /// <summary>
    /// Seconds of fixed time left before replacement starts; it is reset to zero after each batch.
    /// </summary>
    private float delay = 20f;

    private List<Entity> _entities = new List<Entity>();

    void Start()
    {
        _settings = GameObjectConversionSettings.FromWorld(World.DefaultGameObjectInjectionWorld, null);
        _entityManager = World.DefaultGameObjectInjectionWorld.EntityManager;

        _entity = GameObjectConversionUtility.ConvertGameObjectHierarchy(Prefab, _settings);

        for (int i = 0; i < NumberOfObjects; i++)
        {
            var e = _entityManager.Instantiate(_entity);
            _entities.Add(e);

            // Sweeps hue from 278 to 540 degrees: at i/N = 0.5 it gives 409 / 360 ≈ 1.136, which
            // the next line wraps to 0.136.
            var hue = math.lerp(278f, 540f, i / (float)NumberOfObjects) / 360f;
            if (hue >= 1) hue--;
            var rgb = Color.HSVToRGB(hue, 1f, 1f);

            // Offset spans -0.8 to 0.8; divided by 1000, the z values stay within 0.5992 to
            // 0.6008.
            var offset = i / (float)NumberOfObjects * 1.6f - 0.8f;

            _entityManager.SetComponentData(e, new Translation { Value = new float3(0, 0, 0.6f + offset / 1000f) });
            _entityManager.AddComponentData(e, new SphereComponent2 { Velocity = new float3(SphereSystem.StartingVelocity, 0, 0) });
            _entityManager.AddComponentData(e, new ColorTint() { Value = new float4(rgb.r, rgb.g, rgb.b, 1) });
        }
    }

    void FixedUpdate()
    {
        delay -= Time.fixedDeltaTime;
        if (delay > 0f) return;

        if (_entities.Count == 0)
        {
            // delay keeps falling from the 0 set below, so this waits five seconds after the last
            // batch.
            if (delay < -5f)
            {
                Application.Quit();
            }
        }
        else
        {
            for (int i = 0; i < 100 && _entities.Count > 0; i++)
            {
                // Get rid of the first item, which is the oldest, and create a new
                // one with the next color; the one the old one had.
                _entityManager.DestroyEntity(_entities[0]);
                _entities.RemoveAt(0);

                var e = _entityManager.Instantiate(_entity);

                // Uses the count after removal, so with 1000 objects the first replacement gets
                // i/N = 999/1000.
                var hue = math.lerp(278f, 540f, _entities.Count / (float)NumberOfObjects) / 360f;
                if (hue >= 1) hue--;
                var rgb = Color.HSVToRGB(hue, 1f, 1f);

                var offset = _entities.Count / (float)NumberOfObjects * 1.6f - 0.8f;

                _entityManager.SetComponentData(e, new Translation { Value = new float3(0, 0, 0.6f + offset / 1000f) });
                _entityManager.AddComponentData(e, new SphereComponent { Velocity = new float3(SphereSystem.StartingVelocity, 0, 0) });
                _entityManager.AddComponentData(e, new ColorTint() { Value = new float4(rgb.r, rgb.g, rgb.b, 1) });
            }
            delay = 0;
        }
    }
}
