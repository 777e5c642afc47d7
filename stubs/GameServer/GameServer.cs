// Stand-in for the game server: TCP game port (framing of shared/server-contract.md section 1) and the HTTP resource server.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using GameServerStub;

/// <summary>The game-server stand-in. Listens on 127.0.0.1 only; keeps all state in memory.</summary>
public class GameServer
{
    public const int ReplySize = 684;
    public const int DataSize = 640;
    static readonly Encoding Gb = Encoding.GetEncoding("gb2312");

    readonly int tcpPort;
    readonly HttpServer http;
    readonly Procedures procs;
    readonly World world;
    TcpListener listener;
    Thread acceptThread, beatThread;
    volatile bool running;
    readonly List<Connection> conns = new List<Connection>();

    public GameServer(string contentRoot, int tcpPort = 9103, int httpPort = 80)
    {
        this.tcpPort = tcpPort;
        world = new World(new Tables(contentRoot));
        procs = new Procedures(world);
        http = new HttpServer(contentRoot, httpPort);
    }

    public int TcpPort { get { return tcpPort; } }
    public int HttpPort { get { return http.Port; } }
    /// <summary>The server's state, for a test that arranges what the database holds.</summary>
    public World World { get { return world; } }

    public void Start()
    {
        listener = new TcpListener(IPAddress.Loopback, tcpPort);
        listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
        listener.Start();
        http.Start();
        running = true;
        acceptThread = new Thread(AcceptLoop) { IsBackground = true, Name = "GameServer accept" };
        acceptThread.Start();
        beatThread = new Thread(BeatLoop) { IsBackground = true, Name = "GameServer heartbeat" };
        beatThread.Start();
    }

    public void Stop()
    {
        running = false;
        if (listener != null) listener.Stop();
        DropConnections();
        http.Stop();
        if (acceptThread != null) acceptThread.Join(2000);
        if (beatThread != null) { beatThread.Interrupt(); beatThread.Join(2000); }
        acceptThread = beatThread = null;
        listener = null;
    }

    /// <summary>Closes every client connection (the client then reconnects and re-logs in).</summary>
    public void DropConnections()
    {
        List<Connection> all;
        lock (conns) { all = new List<Connection>(conns); conns.Clear(); }
        foreach (Connection c in all) c.Close();
        foreach (Connection c in all) if (c.Thread != Thread.CurrentThread) c.Thread.Join(2000);
    }

    /// <summary>Pushes a marquee message (main 211, sub 0, S_ServerMessage) to every connected player.</summary>
    public void BroadcastServerMessage(string text)
    {
        S_ServerMessage msg = new S_ServerMessage();
        msg.content = text;
        byte[] bytes = Packet(ByteConvert.StructToBytes(typeof(S_ServerMessage), msg, true), 211, 0);
        foreach (Connection c in Snapshot()) if (c.Player != null) c.Send(bytes);
    }

    List<Connection> Snapshot()
    {
        lock (conns) return new List<Connection>(conns);
    }

    void AcceptLoop()
    {
        while (running)
        {
            Socket s;
            try { s = listener.AcceptSocket(); }
            catch (Exception) { break; }
            if (!running) { s.Close(); break; }
            Connection c = new Connection(s);
            c.Thread = new Thread(() => ReadLoop(c)) { IsBackground = true, Name = "GameServer connection" };
            lock (conns) conns.Add(c);
            c.Thread.Start();
        }
    }

    void BeatLoop()
    {
        byte[] beat = Header(8, 1, 1);
        try
        {
            while (running)
            {
                Thread.Sleep(5000);
                foreach (Connection c in Snapshot()) c.Send(beat);
            }
        }
        catch (ThreadInterruptedException) { }
    }

    void ReadLoop(Connection c)
    {
        byte[] buf = new byte[8192];
        int have = 0;
        try
        {
            while (true)
            {
                if (have == buf.Length) Array.Resize(ref buf, buf.Length * 2);
                int n = c.Socket.Receive(buf, have, buf.Length - have, SocketFlags.None);
                if (n <= 0) break;
                have += n;
                while (have >= 8)
                {
                    int len = buf[0] | buf[1] << 8;
                    // A header sent without its length field set is taken as a bare 8-byte header.
                    if (len < 8) len = 8;
                    if (len > have) break;
                    byte[] pkt = new byte[len];
                    Buffer.BlockCopy(buf, 0, pkt, 0, len);
                    Buffer.BlockCopy(buf, len, buf, 0, have - len);
                    have -= len;
                    OnPacket(c, pkt);
                }
            }
        }
        catch (Exception) { }
        c.Close();
        lock (conns) conns.Remove(c);
    }

    void OnPacket(Connection c, byte[] pkt)
    {
        ushort main = U16(pkt, 4), sub = U16(pkt, 6);
        switch (main)
        {
            case 1:
                // The client answers every heartbeat it gets; its own heartbeats are not answered.
                break;
            case 240:
                {
                    List<int> servers = world.T.Servers;
                    byte[] r = Header(8 + servers.Count, 240, 0);
                    Array.Resize(ref r, 8 + servers.Count);
                    for (int i = 0; i < servers.Count; i++) r[8 + i] = (byte)servers[i];
                    c.Send(r);
                }
                break;
            case 210:
            case 220:
            case 230:
                OnJson(c, pkt, main, sub);
                break;
            case 212:
                OnChat(c, pkt);
                break;
        }
    }

    void OnJson(Connection c, byte[] pkt, ushort main, ushort sub)
    {
        if (pkt.Length < 16) return;
        int funcLen = U16(pkt, 12), paraLen = U16(pkt, 14);
        funcLen = Math.Min(funcLen, pkt.Length - 16);
        paraLen = Math.Min(paraLen, pkt.Length - 16 - funcLen);
        string func = Gb.GetString(pkt, 16, funcLen);
        string para = Gb.GetString(pkt, 16 + funcLen, paraLen);
        Reply reply;
        try
        {
            reply = procs.Handle(c, main, sub, func, Json.Params(para));
        }
        catch (Exception e)
        {
            Console.Error.WriteLine("GameServer: " + func + "(" + para + ") failed: " + e);
            reply = Reply.Fail(-1, "服务器错误");
        }
        if (reply == null) return;
        if (reply.ErrorPacket)
        {
            c.Send(JsonPacket(main, 110, func, reply.Result, reply.Data));
            return;
        }
        c.Send(JsonPacket(main, sub, func, reply.Result, reply.Data));
    }

    void OnChat(Connection c, byte[] pkt)
    {
        if (c.Player == null) return;
        CS_UserChat chat;
        // ByteConvert's struct reader keeps a static cursor; the lock keeps two server threads from sharing it.
        lock (typeof(ByteConvert)) chat = (CS_UserChat)ByteConvert.BytesToStruct(typeof(CS_UserChat), pkt, 0);
        Player me = c.Player;
        chat.serverSN = me.Server;
        chat.senderSN = me.Sn;
        chat.senderName = me.Name;
        byte[] bytes = Packet(ByteConvert.StructToBytes(typeof(CS_UserChat), chat, true), 212, 0);
        foreach (Connection o in Snapshot())
        {
            Player p = o.Player;
            if (p == null) continue;
            // World chat goes to every logged-in player; a private message to the target and back to the sender.
            bool to = chat.targetSN == 0 || p.Sn == chat.targetSN || p.Sn == me.Sn;
            if (to) o.Send(bytes);
        }
    }

    /// <summary>The fixed 684-byte JSON reply: head, int32 result at 8, function name at 12 (32 bytes), data at 44 (640 bytes).</summary>
    public static byte[] JsonPacket(ushort main, ushort sub, string func, int result, string data)
    {
        byte[] p = Header(ReplySize, main, sub);
        Array.Resize(ref p, ReplySize);
        byte[] r = BitConverter.GetBytes(result);
        if (!BitConverter.IsLittleEndian) Array.Reverse(r);
        Buffer.BlockCopy(r, 0, p, 8, 4);
        byte[] f = Gb.GetBytes(func ?? string.Empty);
        Buffer.BlockCopy(f, 0, p, 12, Math.Min(32, f.Length));
        byte[] d = Gb.GetBytes(data ?? string.Empty);
        if (d.Length > DataSize) Console.Error.WriteLine("GameServer: reply of " + func + " is " + d.Length + " bytes, cut to " + DataSize);
        Buffer.BlockCopy(d, 0, p, 44, Math.Min(DataSize, d.Length));
        return p;
    }

    public static int DataBytes(string data)
    {
        return Gb.GetByteCount(data ?? string.Empty);
    }

    static byte[] Header(int length, ushort main, ushort sub)
    {
        byte[] h = new byte[8];
        h[0] = (byte)length; h[1] = (byte)(length >> 8);
        h[4] = (byte)main; h[5] = (byte)(main >> 8);
        h[6] = (byte)sub; h[7] = (byte)(sub >> 8);
        return h;
    }

    /// <summary>Sets length, main and sub of an encoded struct that starts with its packet head.</summary>
    static byte[] Packet(byte[] bytes, ushort main, ushort sub)
    {
        byte[] h = Header(bytes.Length, main, sub);
        Buffer.BlockCopy(h, 0, bytes, 0, 2);
        Buffer.BlockCopy(h, 4, bytes, 4, 4);
        return bytes;
    }

    static ushort U16(byte[] b, int i) { return (ushort)(b[i] | b[i + 1] << 8); }
}

namespace GameServerStub
{
    /// <summary>One client connection and the account/player logged in on it.</summary>
    public class Connection
    {
        public readonly Socket Socket;
        public Thread Thread;
        public Account Account;
        public Player Player;
        readonly object sendLock = new object();

        public Connection(Socket s) { Socket = s; }

        public void Send(byte[] bytes)
        {
            lock (sendLock)
            {
                try { Socket.Send(bytes); }
                catch (Exception) { }
            }
        }

        public void Close()
        {
            try { Socket.Shutdown(SocketShutdown.Both); } catch (Exception) { }
            try { Socket.Close(); } catch (Exception) { }
        }
    }

    /// <summary>A procedure's answer: result code and data (JSON or a message); ErrorPacket sends it with sub 110.</summary>
    public class Reply
    {
        public int Result;
        public string Data = string.Empty;
        public bool ErrorPacket;

        public static Reply Ok(object value) { return new Reply { Result = 0, Data = value is string ? (string)value : Json.Write(value) }; }
        public static Reply Ok(int result, object value) { Reply r = Ok(value); r.Result = result; return r; }
        public static Reply Fail(int code, string message) { return new Reply { Result = code, Data = message }; }
    }
}
