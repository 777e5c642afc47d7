// Stand-in for the game's HTTP resource server (UpdateFile.xml, NewRes/xml, NewRes/pic), the announcement fallback and the payment page.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace GameServerStub
{
    /// <summary>A small HTTP/1.0 server on 127.0.0.1: one request per connection.</summary>
    public class HttpServer
    {
        readonly string root;
        public readonly int Port;
        TcpListener listener;
        Thread thread;
        volatile bool running;

        public HttpServer(string contentRoot, int port)
        {
            root = Path.GetFullPath(contentRoot);
            Port = port;
        }

        public void Start()
        {
            listener = new TcpListener(IPAddress.Loopback, Port);
            listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            listener.Start();
            running = true;
            thread = new Thread(Loop) { IsBackground = true, Name = "GameServer http" };
            thread.Start();
        }

        public void Stop()
        {
            running = false;
            if (listener != null) listener.Stop();
            if (thread != null) thread.Join(2000);
            thread = null;
            listener = null;
        }

        void Loop()
        {
            while (running)
            {
                Socket s;
                try { s = listener.AcceptSocket(); }
                catch (Exception) { break; }
                Thread t = new Thread(() => Serve(s)) { IsBackground = true, Name = "GameServer http request" };
                t.Start();
            }
        }

        void Serve(Socket s)
        {
            try
            {
                s.ReceiveTimeout = 10000;
                byte[] buf = new byte[8192];
                int have = 0, end = -1;
                while (end < 0)
                {
                    if (have == buf.Length) Array.Resize(ref buf, buf.Length * 2);
                    int n = s.Receive(buf, have, buf.Length - have, SocketFlags.None);
                    if (n <= 0) return;
                    have += n;
                    end = IndexOf(buf, have, "\r\n\r\n");
                }
                string head = Encoding.ASCII.GetString(buf, 0, end);
                string[] lines = head.Split(new[] { "\r\n" }, StringSplitOptions.None);
                string[] first = lines[0].Split(' ');
                string method = first[0].ToUpperInvariant();
                string target = first.Length > 1 ? first[1] : "/";
                Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                for (int i = 1; i < lines.Length; i++)
                {
                    int c = lines[i].IndexOf(':');
                    if (c > 0) headers[lines[i].Substring(0, c).Trim()] = lines[i].Substring(c + 1).Trim();
                }
                string v;
                int length = headers.TryGetValue("Content-Length", out v) ? Tables.Int(v) : 0;
                if (length > 0 && headers.TryGetValue("Expect", out v) && v.ToLowerInvariant().Contains("100-continue"))
                {
                    s.Send(Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n"));
                }
                int bodyHave = have - end - 4;
                while (bodyHave < length)
                {
                    if (have == buf.Length) Array.Resize(ref buf, buf.Length * 2);
                    int n = s.Receive(buf, have, buf.Length - have, SocketFlags.None);
                    if (n <= 0) break;
                    have += n;
                    bodyHave += n;
                }
                string path = target;
                int q = path.IndexOf('?');
                if (q >= 0) path = path.Substring(0, q);
                if (path.StartsWith("http://", StringComparison.OrdinalIgnoreCase))
                {
                    int slash = path.IndexOf('/', 7);
                    path = slash >= 0 ? path.Substring(slash) : "/";
                }
                path = Uri.UnescapeDataString(path);
                Respond(s, method, path);
            }
            catch (Exception) { }
            finally
            {
                try { s.Shutdown(SocketShutdown.Both); } catch (Exception) { }
                s.Close();
            }
        }

        void Respond(Socket s, string method, string path)
        {
            if (method == "POST" && path.Equals("/pay_rlsz/req_feiliu.aspx", StringComparison.OrdinalIgnoreCase))
            {
                // The stand-in takes no payments: every order comes back unpaid.
                Send(s, 200, "text/xml", Encoding.UTF8.GetBytes("<Response><RetCode>1</RetCode><RetMsg>unpaid</RetMsg></Response>"), method);
                return;
            }
            string file = null;
            if (path.Equals("/sml2/res/xml/anno.xml", StringComparison.OrdinalIgnoreCase))
            {
                file = Path.Combine(root, Path.Combine("rlsz", Path.Combine("NewRes", Path.Combine("xml", "anno.xml"))));
            }
            else if (path.StartsWith("/rlsz/", StringComparison.Ordinal))
            {
                string rel = path.Substring(1).Replace('/', Path.DirectorySeparatorChar);
                file = Path.GetFullPath(Path.Combine(root, rel));
                if (!file.StartsWith(root + Path.DirectorySeparatorChar, StringComparison.Ordinal)) file = null;
            }
            if ((method == "GET" || method == "HEAD") && file != null && File.Exists(file))
            {
                string type = file.EndsWith(".xml", StringComparison.OrdinalIgnoreCase) ? "text/xml" : "application/octet-stream";
                Send(s, 200, type, File.ReadAllBytes(file), method);
                return;
            }
            Send(s, 404, "text/plain", Encoding.ASCII.GetBytes("not found"), method);
        }

        static void Send(Socket s, int code, string type, byte[] body, string method)
        {
            string status = code == 200 ? "200 OK" : "404 Not Found";
            string head = "HTTP/1.0 " + status + "\r\nContent-Type: " + type + "\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n";
            s.Send(Encoding.ASCII.GetBytes(head));
            if (method != "HEAD") s.Send(body);
        }

        static int IndexOf(byte[] b, int count, string pattern)
        {
            for (int i = 0; i + pattern.Length <= count; i++)
            {
                int j = 0;
                while (j < pattern.Length && b[i + j] == pattern[j]) j++;
                if (j == pattern.Length) return i;
            }
            return -1;
        }
    }
}
