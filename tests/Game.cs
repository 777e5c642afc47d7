using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Starts the player on a fresh data folder and runs its frames, ten times faster than real time.</summary>
public static class Game
{
    public static string Boot(params string[] prefs)
    {
        string dir = Path.Combine(Path.GetTempPath(), "game-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        File.WriteAllLines(Path.Combine(dir, "PlayerPrefs.txt"), prefs.Length > 0 ? prefs : new[] { "Server Address=127.0.0.1" });
        Player.Program.Boot(dir);   // the data path first: the game's statics read it when they are set up
        ResetGameStatics();
        Player.Program.Boot(dir);
        return dir;
    }

    /// <summary>Each run starts as a new process would: the game's static state as first loaded.</summary>
    static void ResetGameStatics()
    {
        foreach (Type type in typeof(GameManager).Assembly.GetTypes())
        {
            if (type.IsGenericTypeDefinition)
                continue;
            foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                if (!field.IsLiteral)
                    field.SetValue(null, field.FieldType.IsValueType ? Activator.CreateInstance(field.FieldType) : null);
            if (type.TypeInitializer != null)
                type.TypeInitializer.Invoke(null, null);
        }
    }

    public static bool RunUntil(Func<bool> done, float seconds = 30)
    {
        Stopwatch clock = Stopwatch.StartNew();
        while (clock.Elapsed.TotalSeconds < seconds)
        {
            Host.Step(0.05f);
            if (done())
                return true;
            Thread.Sleep(5);
        }
        return false;
    }

    /// <summary>The server stand-in on its usual ports (or another game port), serving the content beside the tests.</summary>
    public static GameServer Server(int tcpPort = 9103)
    {
        GameServer server = new GameServer(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "content"), tcpPort);
        server.Start();
        return server;
    }

    /// <summary>Ends a run: the client's connection and threads, then the server.</summary>
    public static void Stop(GameServer server)
    {
        Client.Close();
        if (server != null)
            server.Stop();
    }

    public static T Find<T>() where T : Component
    {
        return UnityEngine.Object.FindObjectOfType(typeof(T)) as T;
    }
}
