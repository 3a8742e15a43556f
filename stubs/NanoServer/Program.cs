// Stand-in for Nanolink's matching and relay server: the console entry point.
using System;
using System.Threading;

namespace NanoServer;

static class Program
{
    static void Main()
    {
        int port;
        if (!int.TryParse(Environment.GetEnvironmentVariable("NANOSERVER_PORT"), out port))
            port = 7770;
        new Server(port).start();
        Console.WriteLine("NanoServer listening on 127.0.0.1:" + port);
        Thread.Sleep(Timeout.Infinite);
    }
}
