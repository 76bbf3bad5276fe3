// Runs the game as the start does: the example's scenes on the engine stand-in, one test at a time.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public static class Game
{
    /// <summary>
    /// The process id keeps separate test processes from sharing one save folder.
    /// </summary>
    public static readonly string DataPath = Path.Combine(Path.GetTempPath(), "program-tests-" + Environment.ProcessId);
    static readonly StringWriter output = new StringWriter();

    /// <summary>
    /// This runs before any test, so the data path and the captured console are in place before
    /// game code reads them.
    /// </summary>
    [ModuleInitializer]
    internal static void Setup()
    {
        Environment.SetEnvironmentVariable(Application.DataPathVariable, DataPath);
        // Everything the game prints lands in Output.
        Console.SetOut(output);
        Scenes.Register();
    }

    /// <summary>A new run with no save data: the main menu.</summary>
    public static void Start(bool clean = true)
    {
        // With clean false the save data from the last run stays, which lets a new run read it
        // back.
        if (clean && Directory.Exists(DataPath)) Directory.Delete(DataPath, true);
        output.GetStringBuilder().Clear();
        // A new run starts with the game's statics as they were loaded, as Unity's domain reload leaves them.
        typeof(SceneManager).GetField("isLoading", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
        Engine.Start();
    }

    /// <summary>A new run, then Play: TestingGround.</summary>
    public static void Play(bool clean = true)
    {
        Start(clean);
        Assert.True(Engine.Click("Play"));
        // Two frames go through the loading scene (1) to TestingGround (2). One more frame lets
        // that scene's objects start.
        Frames(2);
        Assert.Equal(2, Engine.sceneIndex);
        Frames(1);
    }

    public static string Output => output.ToString();
    public static void Frames(int count) { for (int i = 0; i < count; i++) Engine.Frame(); }
    public static void Tap(string key) { Engine.Press(key); Engine.Frame(); Engine.Release(key); Engine.Frame(); }
    public static GameObject Find(string name) => Engine.Live().FirstOrDefault(o => o.name == name);
    public static bool Shown(string name) => Find(name) != null;
    public static T Get<T>(string name) => Find(name).GetComponent<T>();
    /// <summary>
    /// Every enemy has a StateText, so the enemy is picked by the text's grandparent name.
    /// </summary>
    public static string State(string enemy) => Engine.Live()
        .First(o => o.name == "StateText" && o.transform.parent.parent.name == enemy).GetComponent<TMPro.TextMeshProUGUI>().text;
    public static Transform PlayerTransform => Find("Player").transform;
    public static Transform CameraTransform => Find("Main Camera").transform;

    /// <summary>Turns the view by that many degrees (the camera's sensitivity is 100 a second, frames 1/60 s).</summary>
    public static void Turn(float yaw, float pitch)
    {
        // One unit of look input is 100/60 degrees. Degrees times 0.6 gives the input, so 45
        // degrees is 27. Pitch is negated because a positive pitch here looks down.
        Engine.Look(yaw * 0.6f, -pitch * 0.6f);
        Engine.Frame();
    }

    /// <summary>Puts the player there (as the scene would), facing along +z.</summary>
    public static void PlacePlayer(Vector3 position) => PlayerTransform.position = position;
}
