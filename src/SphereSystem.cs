using System;
using Unity.Entities;
using Unity.Transforms;
using Unity.Mathematics;
using UnityEngine;

[Serializable]
public struct SphereComponent : IComponentData
{
    public float3 Velocity;
}

[UpdateInGroup(typeof(FixedStepSimulationSystemGroup))]
public class SphereSystem : SystemBase
{
    const float Gravity = 5.0f;
    public const float StartingVelocity = 0.6f;

    private float bounciness = 0.99f;

    /// <summary>
    /// Seconds before the first bounciness drop; later drops come every 4 seconds.
    /// </summary>
    private float bouncinessTimer = 10.0f;

    protected override void OnUpdate()
    {
        var dt = Time.DeltaTime;

        bouncinessTimer -= dt;
        if (bouncinessTimer <= 0f)
        {
            // Adding rather than resetting keeps any overshoot on the 4-second grid.
            bouncinessTimer += 4;

            // The first drop takes 0.99 to 0.98, below this, so later drops are 0.001 each: 0.979,
            // 0.978.
            if (bounciness > 0.9845)
            {
                bounciness -= 0.01f;
            }
            else
            {
                bounciness -= 0.001f;
            }

            Debug.Log(bounciness);
        }
        // The scheduled lambda captures this local, not the system's field.
        var bounce = bounciness;

        Entities.ForEach(
            (ref Translation translation, ref SphereComponent sphere) =>
            {
                sphere.Velocity.y -= Gravity * dt;
                var velocity = sphere.Velocity * dt;
                var pos = translation.Value;
                var newPos = pos + velocity;
                var d2 = math.lengthsq(newPos);
                // The wall is the unit sphere at the origin.
                if (d2 >= 1f)
                {
                    // New position is over our sphere, so the velocity is clashing.
                    // Find the intersection of our previous position and the new one,
                    // which will be on the surface of the sphere.
                    // Changing our velocity to accommodate this new position will give us a bounce.

                    // Coefficients for quadratic root
                    var a = math.lengthsq(velocity);
                    // Solves |pos + t * velocity|^2 = 1 for t; while pos is inside, c is negative,
                    // so the square root's argument is not negative.
                    var b = 2f * math.dot(velocity, pos);
                    var c = math.lengthsq(pos) - 1f;
                    var det = math.sqrt(b * b - 4f * a * c);

                    // The larger root is the forward crossing; a is zero only for zero velocity.
                    var root = a > 0f ? (-b + det) / (2f * a) : 0f;

                    // The position along our velocity that takes us to the point
                    // on the surface.
                    var intersection = pos + (velocity * root);

                    // The normal is just the normalized version of our intersection,
                    // which isn't unity.
                    var normal = math.normalize(intersection);

                    // Our new velocity along the normal, from the intersection point
                    var newVelocity = velocity - 2 * math.dot(velocity, normal) * normal;

                    // Our new position
                    newPos = intersection + newVelocity;

                    // And finally, our new velocity
                    sphere.Velocity = sphere.Velocity - 2 * math.dot(sphere.Velocity, normal) * normal;
                    // Energy is lost only on a bounce.
                    sphere.Velocity *= bounce;
                }
                translation.Value = newPos;
            }
        ).Schedule();
    }
}
