// Stand-in for the game's servers: starts StubServer on 127.0.0.1 (port argument, default 5280) until Ctrl+C or SIGTERM.
using System;
using System.Threading.Tasks;

namespace CantWaitToLearn.Server
{
    public static class Program
    {
        public static async Task Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : StubServer.DefaultPort;
            string content = args.Length > 1 ? args[1] : null;
            await using var server = await StubServer.StartAsync(port, content);
            Console.WriteLine($"Stub servers listening on {server.BaseUrl} (content: {server.ContentRoot}). Ctrl+C to stop.");
            await server.WaitForShutdownAsync();
        }
    }
}
