/*
 * Starts the stand-in for the core system's socket service on its shipped data:
 *   dotnet run --project stubs/CoreStandIn -- [PORT] [CERTIFICATENAME]
 * PORT defaults to the one in the connector's config.json; with CERTIFICATENAME it serves TLS.
 */
using System;
using System.IO;
using Newtonsoft.Json.Linq;

namespace CoreStandIn
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var port = args.Length > 0 ? int.Parse(args[0]) : (int)JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "config.json")))["Port"];
            var server = new CoreServer(Path.Combine(AppContext.BaseDirectory, "data.json"), port, args.Length > 1 ? args[1] : null);
            Console.WriteLine($"Core stand-in listening on 127.0.0.1:{server.Port}{(args.Length > 1 ? " with TLS for " + args[1] : "")}");
            System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
        }
    }
}
