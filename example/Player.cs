// The player: does the engine's part for src/ over stubs/, running fixed steps until the scripts quit.
using System;
using System.Linq;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;
using UnityEngine;

public static class Player
{
    const int StepsPerSecond = 50; // Time.fixedDeltaTime is 0.02 s.

    /// <summary>
    /// Runs one 0.02 s step: script FixedUpdate, then the fixed-step systems, then script Update;
    /// with no scene objects, only the systems run.
    /// </summary>
    public static void Step(World world, params GameObject[] scene)
    {
        // Update scripts read deltaTime, so they move by the same 0.02 s as the systems.
        Time.deltaTime = Time.fixedDeltaTime;
        foreach (var o in scene) o.SendMessage("FixedUpdate");
        world.GetOrCreateSystem<FixedStepSimulationSystemGroup>().Update();
        foreach (var o in scene) o.SendMessage("Update");
    }

    static void Main()
    {
        var world = DefaultWorldInitialization.Initialize("Default World");
        var spawner = new GameObject("Spawner");
        spawner.AddComponent<Spawner>().Prefab = new GameObject("Ball");
        var camera = new GameObject("Camera");
        camera.AddComponent<Spin>();
        GameObject[] scene = { spawner, camera };

        var quit = false;
        // The loop ends only when Application.Quit raises this event.
        Application.quitting += () => quit = true;
        foreach (var o in scene) o.SendMessage("Start");

        var manager = world.EntityManager;
        var step = 0;
        while (!quit)
        {
            Step(world, scene);
            // Reports once per 50 steps, that is, once per simulated second.
            if (++step % StepsPerSecond != 0) continue;
            var balls = manager.GetAllEntities();
            // Distance from the origin, the square root of the squared length.
            var farthest = balls.Max(e => math.sqrt(math.lengthsq(manager.GetComponentData<Translation>(e).Value)));
            Console.WriteLine($"{step / StepsPerSecond,3} s: {balls.Count(manager.HasComponent<SphereComponent2>),4} attracted, " +
                $"{balls.Count(manager.HasComponent<SphereComponent>),4} bouncing, farthest {farthest:0.000}, spinner {camera.transform.eulerAngles.y:0.0}");
        }
        // Elapsed simulated time is steps × 0.02, so for example 1250 steps print 25.00 s.
        Console.WriteLine($"The scene quit itself at {step * Time.fixedDeltaTime:0.00} s.");
    }
}
