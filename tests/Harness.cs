// Test harness: a host in this process, stepped in virtual time, the server stand-in on a free
// port, and peers as second host processes fed on standard input.
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class Player : IDisposable
{
    public Host host;
    public string data = Directory.CreateTempSubdirectory("gobang").FullName;
    public NanoServer.Server server;
    public int port;

    // a fresh data folder; with a nickname, already signed in
    public Player(string nickname = null, bool withServer = false, string prefs = "")
    {
        Environment.SetEnvironmentVariable("GOBANG_DATA", data);
        if (nickname != null)
            File.WriteAllText(Path.Combine(data, "PlayerPrefs.json"), "{\"nickname\":\"" + nickname + "\"" + prefs + "}");
        TcpListener free = new TcpListener(IPAddress.Loopback, 0);
        free.Start();
        port = ((IPEndPoint)free.LocalEndpoint).Port;
        free.Stop();
        Environment.SetEnvironmentVariable("NANOLINK_SERVER", "127.0.0.1:" + port);
        if (withServer)
        {
            server = new NanoServer.Server(port);
            server.start();
        }
        host = new Host();
        run(0.1f);
    }

    public void cmd(string line) { host.command(line); run(0.05f); }

    // virtual seconds of frames
    public void run(float seconds)
    {
        for (float t = 0; t < seconds; t += 1 / 60f)
            host.step(1 / 60f);
    }

    // frames until the condition holds, letting real time pass for the network; virtual time
    // keeps pace with real time, so a slow peer or server doesn't run out a game timer
    public void until(Func<bool> condition, float realSeconds = 15)
    {
        Stopwatch clock = Stopwatch.StartNew();
        float stepped = 0;
        while (!condition())
        {
            Assert.True(clock.Elapsed.TotalSeconds < realSeconds, "timed out waiting:\n" + host.show());
            if (clock.Elapsed.TotalSeconds < stepped)
                Thread.Sleep(2);
            else
            {
                host.step(1 / 60f);
                stepped += 1 / 60f;
            }
        }
    }

    // both choose the same match and wait for the colours to be drawn on both sides
    public void pair(Peer peer, params string[] commands)
    {
        foreach (string line in commands.Length > 0 ? commands : new[] { "onButtonClick level" })
        {
            peer.cmd(line);
            cmd(line);
        }
        until(() => shown("OpeningHint") && text("OpeningHint") != "");
        peer.until("AdversaryInfo/Nickname: " + text("Buttom/SelfInfo/Nickname") + "\n");
    }

    public bool myTurn { get { return GameManager.curTurn == GameManager.userColor; } }

    // a stone by whoever's turn it is, sent after the 2 s undo window; the turn then passes,
    // on the peer's side too before the next stone
    public void play(Peer peer, int x, int y)
    {
        bool mine = myTurn;
        if (mine)
            cmd("tap " + x + " " + y);
        else
            peer.cmd("tap " + x + " " + y);
        run(2.1f);
        until(() => myTurn != mine);
        if (mine)
            peer.until(" " + x + "," + y + "\n");
    }

    // the first to move makes five along y 0, the other plays four along y 5
    public void playToFive(Peer peer)
    {
        for (int i = 0; i < 4; i++)
        {
            play(peer, i, 0);
            play(peer, i, 5);
        }
        play(peer, 4, 0);
    }

    public GameObject find(string path) { return GameObject.Find("UI").transform.Find(path)?.gameObject; }
    public bool shown(string path) { GameObject go = find(path); return go != null && go.activeInHierarchy; }
    public string text(string path) { return find(path).GetComponentInChildren<Text>().text; }
    public string log() { return File.ReadAllText(Path.Combine(data, "AppLogger.log")); }

    public Peer peer(string nickname, string prefs = "") { return new Peer(nickname, port, prefs); }

    public void Dispose()
    {
        if (Engine.running)
            UnityEngine.Application.Quit();
        server?.stop();
    }
}

public class Peer : IDisposable
{
    public Process process;
    public string data = Directory.CreateTempSubdirectory("gobang").FullName;

    public Peer(string nickname, int port, string prefs)
    {
        File.WriteAllText(Path.Combine(data, "PlayerPrefs.json"), "{\"nickname\":\"" + nickname + "\"" + prefs + "}");
        ProcessStartInfo start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "Host.dll"))
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
        };
        start.Environment["GOBANG_DATA"] = data;
        start.Environment["NANOLINK_SERVER"] = "127.0.0.1:" + port;
        process = Process.Start(start);
        show();
    }

    public void cmd(string line) { process.StandardInput.WriteLine(line); }

    // the host's show, up to the answer to an unknown marker command
    public string show()
    {
        cmd("show");
        cmd("end-of-show");
        string all = "", line;
        while ((line = process.StandardOutput.ReadLine()) != null && !line.Contains("end-of-show"))
            all += line + "\n";
        return all;
    }

    // shows until the text is there
    public string until(string text)
    {
        Stopwatch clock = Stopwatch.StartNew();
        string all;
        while (!(all = show()).Contains(text))
            Assert.True(clock.Elapsed.TotalSeconds < 10, "the peer never showed " + text + ":\n" + all);
        return all;
    }

    public void Dispose()
    {
        if (!process.HasExited)
            process.Kill();
    }
}
