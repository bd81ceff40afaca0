// Stand-in map service: command line entry point.
// Usage: dotnet run --project stubs/MapService -- --port 8080 --keys KEY1,KEY2 --data <folder> [--session-seconds 3600]
using System;
using System.Collections.Generic;
using System.Threading;

namespace MapService
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var options = new Dictionary<string, string>();
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                options[args[i].TrimStart('-')] = args[i + 1];
            }

            if (!options.TryGetValue("port", out string port) || !options.TryGetValue("keys", out string keys) || !options.TryGetValue("data", out string data))
            {
                Console.Error.WriteLine("Usage: MapService --port <port> --keys <key1,key2,...> --data <folder> [--session-seconds <seconds>]");
                return 2;
            }

            TimeSpan lifetime = TimeSpan.FromSeconds(options.TryGetValue("session-seconds", out string seconds) ? double.Parse(seconds) : 3600);
            using (var host = new MapServiceHost(int.Parse(port), keys.Split(',', StringSplitOptions.RemoveEmptyEntries), data, lifetime))
            {
                var stop = new ManualResetEventSlim();
                Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
                host.Start();
                Console.WriteLine("Map service stand-in listening on " + host.BaseAddress + " serving " + data);
                stop.Wait();
            }

            return 0;
        }
    }
}
