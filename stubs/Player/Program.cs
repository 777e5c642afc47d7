// Stand-in for the Unity player: the scene table and the frame loop; opens scene `system` and runs frames in real time until Application.Quit.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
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

        public static void Boot(string dataFolder)
        {
            Host.Scenes = Scenes;
            Host.Layouts = SceneData.Layouts;
            Host.Start(Path.GetFullPath(dataFolder), "system");
        }

        public static int Main(string[] args)
        {
            Boot(args.Length > 0 ? args[0] : "data");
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
