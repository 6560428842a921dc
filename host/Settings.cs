/*
 * Where the client finds the server stand-in: arguments (--server-ip, --server-port, --http-ip,
 * --http-port) over environment (GAME_PORT, HTTP_PORT) over loopback defaults.
 */
using System;

namespace Host
{
    public class Settings
    {
        public string ServerIp { get; set; } = "127.0.0.1";
        public int ServerPort { get; set; } = FromEnvironment("GAME_PORT", 17666);
        public string HttpIp { get; set; } = "127.0.0.1";
        public int HttpPort { get; set; } = FromEnvironment("HTTP_PORT", 5000);

        public static Settings Parse(string[] args)
        {
            Settings s = new Settings();
            for (int i = 0; i < args.Length; i += 2)
            {
                if (i + 1 >= args.Length)
                {
                    throw new ArgumentException("no value for " + args[i]);
                }
                string value = args[i + 1];
                switch (args[i])
                {
                    case "--server-ip": s.ServerIp = value; break;
                    case "--server-port": s.ServerPort = int.Parse(value); break;
                    case "--http-ip": s.HttpIp = value; break;
                    case "--http-port": s.HttpPort = int.Parse(value); break;
                    default: throw new ArgumentException("unknown setting " + args[i]);
                }
            }
            return s;
        }

        private static int FromEnvironment(string name, int fallback)
        {
            return int.TryParse(Environment.GetEnvironmentVariable(name), out int value) ? value : fallback;
        }
    }
}
