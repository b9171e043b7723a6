// Stand-in for the game's server: console start of GameServer.Server on 127.0.0.1 (port from args[0], default 5080).
using System;
using System.Threading;

namespace GameServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var port = args.Length > 0 ? int.Parse(args[0]) : 5080;
            var server = new Server(port);
            server.Start();
            Console.WriteLine("Game server stand-in on http://127.0.0.1:" + port + "/");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
