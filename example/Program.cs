// Runs the host in real time, about 60 frames a second, reading one command a line from standard
// input; `wait S` holds the next command back S seconds; the end of input quits the game.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using UnityEngine;

public static class Program
{
    public static void Main()
    {
        Host host = new Host();
        BlockingCollection<string> lines = new BlockingCollection<string>();
        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null)
                lines.Add(line);
            lines.Add(null);
        }) { IsBackground = true }.Start();

        Stopwatch clock = Stopwatch.StartNew();
        double last = 0, resumeAt = 0;
        while (Engine.running)
        {
            double now = clock.Elapsed.TotalSeconds;
            host.step((float)(now - last));
            last = now;
            string line;
            while (Engine.running && now >= resumeAt && lines.TryTake(out line))
            {
                if (line == null)
                    Application.Quit();
                else if (line.StartsWith("wait "))
                    resumeAt = now + double.Parse(line.Substring(5), CultureInfo.InvariantCulture);
                else if (line.Trim() != string.Empty)
                    Console.Write(host.command(line));
            }
            Thread.Sleep(15);
        }
    }
}
