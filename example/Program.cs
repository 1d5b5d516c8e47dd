// The start: does the Unity player's part for this game. Reads one command a line from standard
// input, runs about 60 frames a second, and prints the screen after each command.
using System;
using System.Collections.Concurrent;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Program
{
    private const float SettleSeconds = 0.5f;

    public static int Main(string[] args)
    {
        string red = "Red", blue = "Blue", scene = "Login", secret = null, api = null;
        int matchId = 0;
        bool server = false;
        for (int i = 0; i < args.Length; i++)
        {
            string Next() => i + 1 < args.Length ? args[++i] : throw new ArgumentException($"{args[i]} needs a value");
            switch (args[i])
            {
                case "--red": red = Next(); break;
                case "--blue": blue = Next(); break;
                case "--demo": scene = "Demo"; break;
                case "--server": server = true; scene = "Game"; break;
                case "--match-id": matchId = int.Parse(Next()); break;
                case "--secret": secret = Next(); break;
                case "--api": api = Next(); break;
                default:
                    Console.Error.WriteLine("usage: [--red NAME --blue NAME] [--demo] [--server --match-id N --secret S [--api URL]]");
                    return 2;
            }
        }

        GameManager.RedPlayer = new MatchmadePlayer { Name = red };
        GameManager.BluePlayer = new MatchmadePlayer { Name = blue };
        if (server)
            GameManager.ConfigureDedicatedMatchReporting(matchId, secret, api);
        Scenes.ServerMode = server;
        Scenes.Install();
        SceneManager.LoadScene(scene);

        var commands = new BlockingCollection<string>();
        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null) commands.Add(line);
            commands.Add("quit");
        }) { IsBackground = true }.Start();

        Shell.Frames(SettleSeconds);
        Console.Write(Shell.Screen());
        while (!EngineHost.QuitRequested)
        {
            if (!commands.TryTake(out string command))
            {
                Shell.Frames(Shell.FrameTime);
                continue;
            }
            Console.WriteLine("> " + command);
            string said = Shell.Run(command);
            if (said != null) Console.WriteLine(said);
            Shell.Frames(SettleSeconds);
            if (!EngineHost.QuitRequested) Console.Write(Shell.Screen());
        }
        return 0;
    }
}
