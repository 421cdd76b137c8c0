// Stand-in command: starts one of the stand-ins in this folder.
using System;
using System.Threading;

namespace Velsavo.Stubs
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            switch (args.Length > 0 ? args[0] : null)
            {
                case "mbus-meter":
                    return MbusMeterTransport.Run(args);
                case "mqtt-gateway":
                    return GatewayMqttClient.Run(args).GetAwaiter().GetResult();
                case "online":
                    // online <port> [seed.json]
                    var server = new OnlineServer(int.Parse(args[1]), args.Length > 2 ? args[2] : OnlineServer.DefaultSeedPath).Start();
                    Console.WriteLine("Velsavo Online stand-in: " + server.ApiUri);
                    Thread.Sleep(Timeout.Infinite);
                    return 0;
                default:
                    Console.Error.WriteLine("usage: dotnet run --project stubs -- <stand-in> [options]");
                    return 2;
            }
        }
    }
}
