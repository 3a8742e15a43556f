// Stand-in for Nanolink's matching and relay server: pairs two clients per room (slots 0 and 1),
// relays their messages, answers latency pings and tells a client when its peer leaves.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace NanoServer;

public class Server
{
    // the frames of stubs/Nanolink/NanoClient.cs: int32 LE length, kind, a first byte, the rest
    const byte JOIN = 1, SEND = 2, PING = 3, LEAVE = 4, PAIRED = 5, MSG = 6, PONG = 7, PEER_LEFT = 8;

    class Session { public string room; public Client[] slots = new Client[2]; }
    class Client { public TcpClient tcp; public Session session; public int slot; }

    readonly int port;
    readonly object gate = new object();
    readonly List<Client> clients = new List<Client>();
    readonly List<Session> sessions = new List<Session>();
    TcpListener listener;

    public Server(int port) { this.port = port; }

    public void start()
    {
        TcpListener l = new TcpListener(IPAddress.Loopback, port);
        l.Start();
        lock (gate)
            listener = l;
        new Thread(() => accept(l)) { IsBackground = true }.Start();
    }

    // stops listening and closes every client connection
    public void stop()
    {
        lock (gate)
        {
            listener?.Stop();
            listener = null;
            foreach (Client c in clients)
            {
                c.session = null;
                c.tcp.Close();
            }
            clients.Clear();
            sessions.Clear();
        }
    }

    void accept(TcpListener l)
    {
        while (true)
        {
            Client c = new Client();
            try { c.tcp = l.AcceptTcpClient(); } catch (Exception) { return; }
            c.tcp.NoDelay = true;
            lock (gate)
            {
                if (listener != l)
                {
                    c.tcp.Close();
                    return;
                }
                clients.Add(c);
            }
            new Thread(() => serve(c)) { IsBackground = true }.Start();
        }
    }

    void serve(Client c)
    {
        try
        {
            for (byte[] f = readFrame(c.tcp.GetStream()); f[0] != LEAVE; f = readFrame(c.tcp.GetStream()))
            {
                if (f[0] == JOIN)
                    join(c, Encoding.UTF8.GetString(f, 2, f.Length - 2), f[1] == 255 ? -1 : f[1]);
                else if (f[0] == SEND)
                    relay(c, f[1], f[2..]);
                else if (f[0] == PING && int.TryParse(Environment.GetEnvironmentVariable("NANOSERVER_DELAY_MS"), out int ms))
                    new Thread(() => { Thread.Sleep(ms); write(c, PONG, f[1], f[2..]); }).Start();
                else if (f[0] == PING)
                    write(c, PONG, f[1], f[2..]);
            }
        }
        catch (Exception) { }
        leave(c);
    }

    // index -1: the free slot of a session with one client waiting, else slot 0 of a new session;
    // index n (a rejoin): a session with slot n free and the other filled, else a new one; a
    // waiting client whose link is already closed (a connect that replaced it) is passed over
    void join(Client c, string room, int n)
    {
        lock (gate)
        {
            if (c.session != null)
                return;
            Session s = sessions.Find(x => x.room == room && (x.slots[0] == null) != (x.slots[1] == null) && (n < 0 || x.slots[n] == null)
                && !Array.Exists(x.slots, w => w != null && w.tcp.Client.Poll(0, SelectMode.SelectRead) && w.tcp.Available == 0));
            if (s == null)
                sessions.Add(s = new Session { room = room });
            c.slot = n >= 0 ? n : s.slots[0] == null ? 0 : 1;
            c.session = s;
            s.slots[c.slot] = c;
            if (s.slots[1 - c.slot] != null)
            {
                write(s.slots[0], PAIRED, 0, new byte[0]);
                write(s.slots[1], PAIRED, 1, new byte[0]);
            }
        }
    }

    // to the other slot, as MSG(sender slot, data), when the target is 255 or that slot
    void relay(Client c, byte target, byte[] data)
    {
        lock (gate)
        {
            Client other = c.session?.slots[1 - c.slot];
            if (other != null && (target == 255 || target == 1 - c.slot))
                write(other, MSG, (byte)c.slot, data);
        }
    }

    void leave(Client c)
    {
        lock (gate)
        {
            clients.Remove(c);
            Session s = c.session;
            c.session = null;
            if (s != null)
            {
                sessions.Remove(s);
                Client other = s.slots[1 - c.slot];
                if (other != null)
                {
                    other.session = null;
                    write(other, PEER_LEFT, 0, new byte[0]);
                }
            }
        }
        c.tcp.Close();
    }

    static void write(Client c, byte kind, byte first, byte[] rest)
    {
        byte[] f = new byte[6 + rest.Length];
        BinaryPrimitives.WriteInt32LittleEndian(f, 2 + rest.Length);
        f[4] = kind;
        f[5] = first;
        rest.CopyTo(f, 6);
        try
        {
            lock (c)
                c.tcp.GetStream().Write(f);
        }
        catch (Exception) { }
    }

    static byte[] readFrame(Stream s)
    {
        byte[] head = new byte[4];
        s.ReadExactly(head);
        byte[] f = new byte[Math.Clamp(BinaryPrimitives.ReadInt32LittleEndian(head), 2, 1 << 24)];
        s.ReadExactly(f);
        return f;
    }
}
