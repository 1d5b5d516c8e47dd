using System;
using System.IO;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Each test starts the engine afresh, with the start's scenes, and runs its frames at once.</summary>
public abstract class Harness
{
    public const string Secret = "test-secret";
    private static GameServerStub server;
    private static readonly string prefs = Path.Combine(Path.GetTempPath(), "game-tests.playerprefs");

    /// <summary>The game server stand-in, on 127.0.0.1:2612, shared by the tests that need it.</summary>
    protected static GameServerStub Server
    {
        get
        {
            if (server == null) { server = new GameServerStub(Secret); server.StartAsync().Wait(); }
            return server;
        }
    }

    protected static void StopServer() { server?.StopAsync().Wait(); server = null; }

    protected Harness()
    {
        EngineHost.Reset();
        Shell.RealTime = false;
        Scenes.ServerMode = false;
        Scenes.Install();
        PlayerPrefs.FilePath = prefs;
        PlayerPrefs.DeleteAll();
        GameManager.RedPlayer = new MatchmadePlayer { Name = "Ann" };
        GameManager.BluePlayer = new MatchmadePlayer { Name = "Bo" };
        GameManager.ConfigureDedicatedMatchReporting(0);
        typeof(GameManager).GetField("_dedicatedRoomClosedReported", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, false);
    }

    /// <summary>A new start of the program: the engine afresh, the saved preferences kept.</summary>
    protected static void Restart()
    {
        EngineHost.Reset();
        Scenes.Install();
    }

    protected static void Open(string scene)
    {
        SceneManager.LoadScene(scene);
        Shell.Frames(0.1f);
    }

    /// <summary>Runs the start's commands, each followed by a tenth of a second of frames.</summary>
    protected static void Do(params string[] commands)
    {
        foreach (var c in commands)
        {
            Assert.Null(Shell.Run(c));
            Shell.Frames(0.1f);
        }
    }

    /// <summary>Runs frames until the condition holds, for at most five seconds of real time.</summary>
    protected static void Until(Func<bool> condition)
    {
        var end = DateTime.UtcNow.AddSeconds(5);
        while (!condition())
        {
            Assert.True(DateTime.UtcNow < end, "timed out");
            EngineHost.Frame(Shell.FrameTime);
            Thread.Sleep(2);
        }
    }

    protected static string Text(string name) => Shell.Find<TMP_Text>(name).text;

    protected static string Scene => SceneManager.GetActiveScene().name;

    /// <summary>What the engine logs while the action runs.</summary>
    protected static string Log(Action action)
    {
        var old = Console.Out;
        var log = new StringWriter();
        Console.SetOut(log);
        try { action(); }
        finally { Console.SetOut(old); }
        return log.ToString();
    }
}
