// The start: the Unity player's part. It points the game at the server given by the settings,
// registers the scenes, loads "menu" and runs the frame loop, taking typed commands from standard
// input (see README.md).
using System;
using System.Collections.Concurrent;
using System.Threading;
using UnityEngine;

public static class Program
{
    public static int Main(string[] args)
    {
        string server = Setting(args, "--server", "GAME_SERVER", "http://127.0.0.1:5080");
        string data = Setting(args, "--data", "PLAYER_DATA", "player-data");
        Application.persistentDataPath = System.IO.Path.GetFullPath(data);
        Scenes.Configure(server);
        Scenes.Register();
        UnityEngine.SceneManagement.SceneManager.LoadScene("menu");

        var commands = new BlockingCollection<string>();
        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                commands.Add(line);
            }
            commands.CompleteAdding();
        }) { IsBackground = true }.Start();

        Console.WriteLine("Started. Commands: screen, tap PATH, type PATH TEXT, slide PATH VALUE, choose PATH OPTION, key NAME, wait SECONDS, pick FILE, quit");
        while (!EngineHost.QuitRequested)
        {
            EngineHost.Frame();
            if (commands.TryTake(out string command, 15))
            {
                Console.WriteLine(EngineHost.Command(command));
            }
            else if (commands.IsCompleted)
            {
                break;
            }
        }
        // The player quits: every object is destroyed, so the game closes its connections.
        EngineHost.Reset();
        return 0;
    }

    private static string Setting(string[] args, string flag, string variable, string fallback)
    {
        int i = Array.IndexOf(args, flag);
        if (i >= 0 && i + 1 < args.Length)
        {
            return args[i + 1];
        }
        return Environment.GetEnvironmentVariable(variable) ?? fallback;
    }
}
