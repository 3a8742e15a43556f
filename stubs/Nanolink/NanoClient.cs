// Stand-in for the Nanolink networking SDK: matching, relay, latency and match recording through
// the stubs/NanoServer stand-in over TCP.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using UnityEngine;

namespace Nanolink;

public enum Mode { PVE = 0 }

public static class NanoRandom
{
    public static int Range(int min, int max) => System.Random.Shared.Next(min, max);
}

public static class NanoClient
{
    // frames: int32 LE length, kind, a first byte, the rest. To server: JOIN(index or 255, room), SEND(target,
    // bytes), PING(timestamp), LEAVE; from server: PAIRED(index), MSG(from, bytes), PONG(PING's bytes), PEER_LEFT
    const byte JOIN = 1, SEND = 2, PING = 3, LEAVE = 4, PAIRED = 5, MSG = 6, PONG = 7, PEER_LEFT = 8;

    class Rec { public long ms; public byte from; public byte[] data; }

    static readonly object gate = new object();
    static readonly Dictionary<string, string> cfg = new Dictionary<string, string>();
    static readonly Queue<Rec> inbox = new Queue<Rec>();
    static List<Rec> record = new List<Rec>();
    static string status = "idle", room = "";
    static TcpClient link;
    static int generation, timeoutMs, playPos;
    static float deadline, pairedAt = -1, playStart;
    static bool playing;

    public static void init(string appId, int mode)
    {
        lock (gate)
        {
            reset("idle");
            cfg.Clear();
            cfg["mode"] = mode.ToString();
            cfg["client-index"] = "-1";
            cfg["latency"] = "0";
            cfg["time-scale"] = "25";
        }
    }

    public static void config(string key, string value) { lock (gate) cfg[key] = value; }

    public static int getInt(string key) => getInt(key, 0);

    public static int getInt(string key, int defaultValue)
    {
        lock (gate)
            return cfg.TryGetValue(key, out string v) && int.TryParse(v, out int n) ? n : defaultValue;
    }

    public static void connect(uint level, int area, int timeoutMs) => connect("level-" + level, timeoutMs);

    public static void connect(string group, int timeoutMs)
    {
        lock (gate)
        {
            reset("matching");
            room = group ?? "";
            NanoClient.timeoutMs = timeoutMs;
            deadline = Time.realtimeSinceStartup + timeoutMs / 1000f;
            int gen = generation;
            new Thread(() => run(gen)) { IsBackground = true }.Start();
            new Thread(() => ping(gen)) { IsBackground = true }.Start();
        }
    }

    public static void send(byte[] data) => send(data, 255);

    public static void send(byte[] data, byte target)
    {
        lock (gate)
        {
            if (status != "connected" || link == null)
                return;
            write(link, SEND, target, data);
            keep((byte)getInt("client-index", -1), data);
        }
    }

    public static bool recv(out byte[] data, out byte fromIndex)
    {
        lock (gate)
        {
            Rec r = null;
            if (playing)
            {
                if (playPos < record.Count && scaledMs() >= record[playPos].ms)
                    r = record[playPos++];
                if (playPos == record.Count)
                    status = "disconnected";
            }
            else if (inbox.Count > 0)
            {
                r = inbox.Dequeue();
                keep(r.from, r.data);
            }
            data = r?.data;
            fromIndex = r == null ? (byte)0 : r.from;
            return r != null;
        }
    }

    public static string getStatus()
    {
        lock (gate)
        {
            if ((status == "matching" || status == "reconnecting") && Time.realtimeSinceStartup > deadline)
                shut("disconnected");
            return status;
        }
    }

    public static bool isConnected() => getStatus() == "connected";

    public static bool isDisconnect() => getStatus() == "disconnected";

    public static void disconnect()
    {
        lock (gate)
        {
            if (link != null)
                write(link, LEAVE, 0, new byte[0]);
            shut("disconnected");
        }
    }

    // a header "nanolink-record <client-index> <time-scale>", then a line "<ms> <sender> <base64>" per message
    public static void save(string path)
    {
        lock (gate)
        {
            StringBuilder sb = new StringBuilder("nanolink-record " + getInt("client-index", -1) + " " + getInt("time-scale", 25) + "\n");
            foreach (Rec r in record)
                sb.Append(r.ms + " " + r.from + " " + Convert.ToBase64String(r.data) + "\n");
            File.WriteAllText(path, sb.ToString());
        }
    }

    public static void load(string path)
    {
        lock (gate)
        {
            reset("disconnected");
            try
            {
                string[] lines = File.ReadAllLines(path);
                for (int i = 1; i < lines.Length; i++)
                {
                    string[] p = lines[i].Split(' ');
                    record.Add(new Rec { ms = long.Parse(p[0]), from = byte.Parse(p[1]), data = Convert.FromBase64String(p[2]) });
                }
                string[] head = lines[0].Split(' ');
                cfg["client-index"] = head[1];
                cfg["time-scale"] = head[2];
            }
            catch (Exception)
            {
                record.Clear();
                return;
            }
            playStart = Time.realtimeSinceStartup;
            playing = true;
            status = "connected";
        }
    }

    // playback clock: elapsed real milliseconds times the time-scale setting
    static double scaledMs()
    {
        if (!double.TryParse(cfg["time-scale"], NumberStyles.Float, CultureInfo.InvariantCulture, out double scale))
            scale = 1;
        return (Time.realtimeSinceStartup - playStart) * 1000.0 * scale;
    }

    static void keep(byte from, byte[] data)
    {
        if (pairedAt >= 0 && cfg.TryGetValue("time-machine", out string tm) && tm == "true")
            record.Add(new Rec { ms = (long)((Time.realtimeSinceStartup - pairedAt) * 1000), from = from, data = (byte[])data.Clone() });
    }

    // the helpers below run under gate: shut closes the link and ends the last connect's threads
    static void shut(string newStatus)
    {
        generation++;
        playing = false;
        link?.Close();
        link = null;
        status = newStatus;
    }

    static void reset(string newStatus)
    {
        shut(newStatus);
        inbox.Clear();
        record = new List<Rec>();
        pairedAt = -1;
        playPos = 0;
    }

    static void write(TcpClient tcp, byte kind, byte first, byte[] rest)
    {
        byte[] f = new byte[6 + rest.Length];
        BinaryPrimitives.WriteInt32LittleEndian(f, 2 + rest.Length);
        f[4] = kind;
        f[5] = first;
        rest.CopyTo(f, 6);
        try { tcp.GetStream().Write(f); } catch (Exception) { }
    }

    // opens the link, joins and reads frames; when the link is lost, retries every 0.5 s until shut
    static void run(int gen)
    {
        while (true)
        {
            TcpClient tcp = new TcpClient { NoDelay = true };
            try
            {
                string addr = Environment.GetEnvironmentVariable("NANOLINK_SERVER") ?? "127.0.0.1:7770";
                int colon = addr.LastIndexOf(':');
                tcp.Connect(addr.Substring(0, colon), int.Parse(addr.Substring(colon + 1)));
                lock (gate)
                {
                    if (gen != generation)
                        throw new OperationCanceledException();
                    link = tcp;
                    int index = status == "reconnecting" ? getInt("client-index", -1) : -1;
                    write(tcp, JOIN, (byte)index, Encoding.UTF8.GetBytes(room));
                }
                while (handle(gen, readFrame(tcp.GetStream()))) { }
                return;
            }
            catch (Exception) { }
            tcp.Close();
            lock (gate)
            {
                if (gen != generation)
                    return;
                link = null;
                if (status == "connected")
                {
                    status = "reconnecting";
                    deadline = Time.realtimeSinceStartup + timeoutMs / 1000f;
                }
            }
            Thread.Sleep(500);
        }
    }

    static byte[] readFrame(Stream s)
    {
        byte[] head = new byte[4];
        s.ReadExactly(head);
        byte[] f = new byte[Math.Clamp(BinaryPrimitives.ReadInt32LittleEndian(head), 1, 1 << 24)];
        s.ReadExactly(f);
        return f;
    }

    // one server frame; false when this link is done
    static bool handle(int gen, byte[] f)
    {
        lock (gate)
        {
            if (gen != generation)
                return false;
            if (f[0] == PAIRED)
            {
                cfg["client-index"] = f[1].ToString();
                status = "connected";
                if (pairedAt < 0)
                    pairedAt = Time.realtimeSinceStartup;
            }
            else if (f[0] == MSG)
                inbox.Enqueue(new Rec { from = f[1], data = f[2..] });
            else if (f[0] == PONG)
                cfg["latency"] = ((long)Stopwatch.GetElapsedTime(BitConverter.ToInt64(f, 1)).TotalMicroseconds).ToString();
            else if (f[0] == PEER_LEFT)
                shut("disconnected");
            return f[0] != PEER_LEFT;
        }
    }

    static void ping(int gen)
    {
        while (true)
        {
            Thread.Sleep(1000);
            lock (gate)
            {
                if (gen != generation)
                    return;
                if (status == "connected" && link != null)
                {
                    byte[] t = BitConverter.GetBytes(Stopwatch.GetTimestamp());
                    write(link, PING, t[0], t[1..]);
                }
            }
        }
    }
}
