// Stand-in for the Unity player: the scene table and the frame loop; opens scene `system` and runs frames in real time until Application.Quit.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;

namespace Player
{
    public static class Program
    {
        /// <summary>Scene name -> the manager that the scene's root object carries (none for `loading`).</summary>
        public static readonly Dictionary<string, Type> Scenes = new Dictionary<string, Type>
        {
            { "system", typeof(GameManager) },
            { "loading", null },
            { "login", typeof(LoginManager) },
            { "first", typeof(FirstManager) },
            { "main", typeof(MainHallManager) },
        };

        /// <summary>The start's option for a build without the platform SDK (SDKComponent.Open = false).</summary>
        public const string NoSdk = "--no-sdk";

        /// <summary>The command line: [data folder] [--no-sdk].</summary>
        public static void Boot(string[] args)
        {
            Host.Scenes = Scenes;
            Host.Layouts = SceneData.Layouts;
            if (args.Contains(NoSdk))
                SDKComponent.Open = false;
            Host.Start(Path.GetFullPath(args.FirstOrDefault(a => a != NoSdk) ?? "data"), "system");
        }

        public static int Main(string[] args)
        {
            Boot(args);
            Stopwatch clock = Stopwatch.StartNew();
            double last = 0;
            while (!Host.QuitRequested)
            {
                double now = clock.Elapsed.TotalSeconds;
                Host.Step((float)(now - last));
                last = now;
                Thread.Sleep(15);
            }
            return 0;
        }
    }
}
