/*
 * Drive the src/ scripts and systems through Player.Step, one 0.02 s step at a time, and check
 * counts, positions, colours and log output against worked numbers. xUnit builds a new instance
 * for each test, so each test gets a fresh world, which Initialize also stores as the default
 * world, and a fresh spawner object. Balls come either from a Spawner's Start or straight from the
 * entity manager, and Balls<T> then finds them by component type.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;
using UnityEngine;
using Xunit;

// The stand-in keeps static state (the default world, Time, Application), so these run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class SceneTests
{
    World world = DefaultWorldInitialization.Initialize("Test");
    GameObject spawner = new GameObject("Spawner");
    EntityManager Manager => world.EntityManager;

    Entity[] Balls<T>() => Manager.GetAllEntities().Where(Manager.HasComponent<T>).ToArray();

    /// <summary>
    /// Adds a new Spawner to the shared spawner object, so call it once per test; a second call
    /// would leave two spawners receiving every message.
    /// </summary>
    Entity[] Start(int number)
    {
        var s = spawner.AddComponent<Spawner>();
        s.NumberOfObjects = number;
        s.Prefab = new GameObject("Ball");
        spawner.SendMessage("Start");
        return Balls<SphereComponent2>();
    }

    Entity Bouncing(float y, float velocity)
    {
        var e = Manager.CreateEntity();
        Manager.AddComponentData(e, new Translation { Value = new float3(0, y, 0) });
        Manager.AddComponentData(e, new SphereComponent { Velocity = new float3(0, velocity, 0) });
        return e;
    }

    static void Near(float expected, float actual) => Assert.Equal(expected, actual, 3);

    [Fact]
    public void StartSpawnsBallsWithHuesWrappingPast360()
    {
        var colours = Start(4).Select(b => Manager.GetComponentData<ColorTint>(b).Value).ToArray();

        Assert.Equal(4, colours.Length);
        // 278 degrees, between blue and magenta; halfway, 409 wraps to 49, between red and yellow.
        Assert.Equal((0.633f, 0f, 1f), (MathF.Round(colours[0].x, 3), colours[0].y, colours[0].z));
        // With full saturation and value, 49/360 × 6 = 0.817 falls in sector 0, giving (v, t, p) =
        // (1, 0.817, 0); 278° gives 4.633, sector 4, (t, p, v) = (0.633, 0, 1).
        Assert.Equal((1f, 0.817f, 0f), (colours[2].x, MathF.Round(colours[2].y, 3), colours[2].z));
    }

    /// <summary>
    /// The expected pull is 5/d², and on the z axis d² is z², so 0.6 gives 5/0.36 ≈ 13.9, while 0.1
    /// would give 500 without the floor.
    /// </summary>
    [Theory]
    [InlineData(0.6f, 5 / 0.36f)]
    [InlineData(0.1f, 50f)] // d2 is floored at 0.1
    public void AttractedBallIsPulledToTheCentre(float z, float pull)
    {
        var ball = Start(1)[0];
        Manager.SetComponentData(ball, new Translation { Value = new float3(0, 0, z) });

        Player.Step(world, spawner);

        // 0.0004 is 0.02 squared, so the expected shift after one step is pull × Δt².
        Near(z - pull * 0.0004f, Manager.GetComponentData<Translation>(ball).Value.z);
    }

    [Fact]
    public void AfterTwentySecondsBallsAreReplacedByBouncingOnesThenTheSceneQuits()
    {
        Start(150);
        var quit = false;
        Application.quitting += () => quit = true;
        var step = 0;
        // Steps until the first bouncing ball appears, capped at 1010 so a failure cannot loop
        // forever; 1000 steps are 20 s.
        for (; Balls<SphereComponent>().Length == 0 && step < 1010; step++) Player.Step(world, spawner);

        Assert.Equal(1000, step);
        Assert.Equal((100, 50), (Balls<SphereComponent>().Length, Balls<SphereComponent2>().Length));
        Player.Step(world, spawner);
        Assert.Equal((150, 0), (Balls<SphereComponent>().Length, Balls<SphereComponent2>().Length));
        var last = step;
        // The scene should then quit after about 250 steps, or 5 s; the cap of 253 ends the loop
        // if it never does.
        for (; !quit && step - last < 253; step++) Player.Step(world, spawner);
        Assert.InRange(step - last, 250, 252);
    }

    [Fact]
    public void BallLeavingTheSphereBouncesBackInside()
    {
        var ball = Bouncing(-0.99f, -5);

        Player.Step(world);

        // Gravity takes the velocity to -5.1; the step would reach -1.092, so it bounces at -1.
        Near(5.1f * 0.99f, Manager.GetComponentData<SphereComponent>(ball).Velocity.y);
        Near(-1 + 0.102f, Manager.GetComponentData<Translation>(ball).Value.y);
    }

    [Fact]
    public void BallAtRestOnTheWallStaysWhereItIs()
    {
        var ball = Bouncing(1, 0);

        world.GetOrCreateSystem<SphereSystem>().Update(); // DeltaTime is 0 before the first step

        Assert.Equal(1f, Manager.GetComponentData<Translation>(ball).Value.y);
    }

    [Fact]
    public void BouncinessDropsAtTenSecondsBy001ThenEveryFourBy0001()
    {
        var log = new StringWriter();
        var console = Console.Out;
        // Debug.Log writes to Console here, so capturing Console.Out collects what the systems
        // log.
        Console.SetOut(log);
        var drops = new List<(int, float)>();
        for (var step = 1; step <= 750; step++)
        {
            Player.Step(world);
            if (log.ToString() == "") continue;
            drops.Add((step, MathF.Round(float.Parse(log.ToString()), 3)));
            log.GetStringBuilder().Clear();
        }
        Console.SetOut(console);

        // Steps 500 and 700 are 10 s and 14 s; the next drop, at 18 s, would fall beyond 750
        // steps.
        Assert.Equal(new[] { (500, 0.98f), (700, 0.979f) }, drops);
    }

    [Fact]
    public void SpinnerTurns15DegreesASecond()
    {
        var camera = new GameObject("Camera");
        camera.AddComponent<Spin>();

        // Player.Step sets deltaTime to 0.02 before Update, so 50 steps make one second.
        for (var i = 0; i < 50; i++) Player.Step(world, camera);

        Near(15, camera.transform.eulerAngles.y);
    }
}
