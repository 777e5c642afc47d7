// Stand-in for the game server process: starts GameServer with the content folder beside the exe; each console line is pushed as a server message.
using System;
using System.IO;
using System.Threading;

namespace GameServerStub
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string content = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "content");
            int tcp = args.Length > 0 ? int.Parse(args[0]) : 9103;
            int http = args.Length > 1 ? int.Parse(args[1]) : 80;
            GameServer server = new GameServer(content, tcp, http);
            server.Start();
            Console.WriteLine("GameServer: TCP 127.0.0.1:" + tcp + ", HTTP http://127.0.0.1:" + http + "/rlsz/ (content " + content + ")");
            Console.WriteLine("Type a line to broadcast it as a server message; Ctrl-C to stop.");
            ManualResetEvent quit = new ManualResetEvent(false);
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; quit.Set(); };
            Thread input = new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    if (line.Length > 0) server.BroadcastServerMessage(line);
                }
            }) { IsBackground = true };
            input.Start();
            quit.WaitOne();
            server.Stop();
            return 0;
        }
    }
}
