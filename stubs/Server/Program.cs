// Stand-in of the game server: the console start, `dotnet run --project stubs/Server [-- udpPort httpPort]`.
using System;
using System.Threading;
using PENet;

namespace Server
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int udpPort = args.Length > 0 ? int.Parse(args[0]) : Setting("GAME_PORT", 17666);
            int httpPort = args.Length > 1 ? int.Parse(args[1]) : Setting("HTTP_PORT", 5000);
            KCPTool.ColorLogFunc = (color, text) => Console.WriteLine(text);
            new GameServer(udpPort, httpPort).Start();
            Console.WriteLine($"Game server stand-in: KCP/UDP on 127.0.0.1:{udpPort}, HTTP on http://127.0.0.1:{httpPort}/ (runs until killed)");
            Thread.Sleep(Timeout.Infinite);
        }

        private static int Setting(string name, int fallback)
        {
            return int.TryParse(Environment.GetEnvironmentVariable(name), out int value) ? value : fallback;
        }
    }
}
