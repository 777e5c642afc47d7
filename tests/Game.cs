using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Starts the player on a fresh data folder and runs its frames, ten times faster than real time.</summary>
public static class Game
{
    /// <summary>What the run logged as errors since the last Boot.</summary>
    public static readonly List<string> Errors = new List<string>();

    static Game()
    {
        Host.LogMessage += (level, text) => { if (level == "Error") lock (Errors) Errors.Add(text); };
    }

    /// <summary>Starts the player on a fresh data folder with those command-line options (Player.Program.NoSdk).</summary>
    public static string Boot(params string[] options)
    {
        lock (Errors) Errors.Clear();
        string dir = Path.Combine(Path.GetTempPath(), "game-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        File.WriteAllLines(Path.Combine(dir, "PlayerPrefs.txt"), new[] { "Server Address=127.0.0.1" });
        Restart(dir, options);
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

    /// <summary>Ends a run: the client's connection and threads, then the server; the run must have logged no error.</summary>
    public static void Stop(GameServer server)
    {
        Client.Close();
        if (server != null)
            server.Stop();
        lock (Errors)
            Assert.True(Errors.Count == 0, "the run logged: " + string.Join("\n", Errors));
    }

    public static T Find<T>() where T : Component
    {
        return UnityEngine.Object.FindObjectOfType(typeof(T)) as T;
    }

    /// <summary>Starts the player again on the data folder of an earlier run, as a new process would.</summary>
    public static void Restart(string dir, params string[] options)
    {
        Client.Close();   // a previous run's connection, if any
        string[] args = new[] { dir }.Concat(options).ToArray();
        Player.Program.Boot(args);   // the data path first: the game's statics read it when they are set up
        ResetGameStatics();
        Player.Program.Boot(args);
    }

    static int accounts;

    /// <summary>A click as NGUI sends it.</summary>
    public static void Click(GameObject go) { UICamera.Notify(go, "OnClick", null); }

    public static void Wait(Func<bool> done, string what) { Assert.True(RunUntil(done), "waiting for " + what); }

    /// <summary>A row's folding part, shown and unfolded (y scale 1).</summary>
    public static bool Unfolded(Transform part) { return part.gameObject.active && part.localScale.y == 1; }

    /// <summary>Runs until scene `name` is loaded with its manager T, before the manager starts.</summary>
    public static T Scene<T>(string name) where T : Component
    {
        Wait(() => Application.loadedLevelName == name && Find<T>() != null, "scene " + name);
        return Find<T>();
    }

    /// <summary>The naming prefab the start button opened, once it has started.</summary>
    public static NewUserName NewUser()
    {
        Wait(() => Find<NewUserName>() != null, "the naming");
        RunUntil(() => true);
        return Find<NewUserName>();
    }

    /// <summary>From the start to scene `first` (not started yet) for a new platform account "pN" (server started by the caller).</summary>
    public static FirstManager EnterFirst()
    {
        com.fenbeto.FENBETOAndroidSDK.NickName = "p" + ++accounts;
        com.fenbeto.FENBETOAndroidSDK.Uin = Guid.NewGuid().ToString("N");
        Boot();
        LoginManager login = Scene<LoginManager>("login");
        Wait(() => login.btnServer.GetComponentInChildren<UILabel>().text != "", "SDK sign-in");
        Click(login.touch.gameObject);
        return Scene<FirstManager>("first");
    }

    /// <summary>From the start to the main hall for a new platform account "pN" (server started by the caller).</summary>
    public static void EnterMain()
    {
        FirstManager first = EnterFirst();
        Wait(() => first.btn_choose.GetComponent<UIEventListener>().onClick != null, "roles");
        Click(first.role[0]);
        Click(first.btn_choose);
        Wait(() => first.show_go.active, "tiro cards");
        Click(first.btn_start);
        NewUserName name = NewUser();
        name.iptName.text = com.fenbeto.FENBETOAndroidSDK.NickName;
        Click(name.btnSure);
        MainHallManager main = Scene<MainHallManager>("main");
        Wait(() => main.btnAccManage.GetComponents<MouseEventForward>().Length > 0, "main hall");
    }
}
