// Starts the gateway stand-in (see GatewayServer.cs) until the process is stopped.
using System;
using System.IO;
using System.Threading;

namespace Gateway
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var prefix = args.Length > 0 ? args[0] : "http://127.0.0.1:5080/";
            var keyPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "gateway-key.pfx");

            using (var server = new GatewayServer(prefix, keyPath, GatewayServer.KeyPassword))
            {
                server.Start();
                Console.WriteLine($"Gateway stand-in listening on {prefix}");
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
