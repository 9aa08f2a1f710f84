/*
 * Pulls each entity carrying SphereComponent2 toward the origin every fixed step, with an
 * acceleration of Gravity divided by squared distance. It then moves the entity by its updated
 * velocity.
 */
using System;
using Unity.Entities;
using Unity.Transforms;
using Unity.Mathematics;

[Serializable]
public struct SphereComponent2 : IComponentData
{
    public float3 Velocity;
}

[UpdateInGroup(typeof(FixedStepSimulationSystemGroup))]
public class SphereSystem2 : SystemBase
{
    const float Gravity = 5.0f;

    protected override void OnUpdate()
    {
        var dt = Time.DeltaTime;

        Entities.ForEach(
            (ref Translation translation, ref SphereComponent2 sphere) =>
            {
                var to = -translation.Value;
                var d2 = math.lengthsq(to);
                // Clamping squared distance at 0.1 caps acceleration at 5 / 0.1 = 50 near the
                // origin and keeps the division finite.
                if (d2 < 0.1f) d2 = 0.1f;
                to = math.normalize(to);
                var g = Gravity / d2;
                var acceleration = to * g;
                sphere.Velocity += acceleration * dt;
                translation.Value += sphere.Velocity * dt;
            }
        ).Schedule();
    }
}
