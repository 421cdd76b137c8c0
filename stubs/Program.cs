// Stand-in command: starts one of the stand-ins in this folder.
using System;

namespace Velsavo.Stubs
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            switch (args.Length > 0 ? args[0] : null)
            {
                case "gateway":
                    return GatewayRun.Run(args.Length > 1 ? args[1] : "ttyGW0").GetAwaiter().GetResult();
                case "mbus-meter":
                    return MbusMeterTransport.Run(args);
                case "mqtt-gateway":
                    return GatewayMqttClient.Run(args).GetAwaiter().GetResult();
                default:
                    Console.Error.WriteLine("usage: dotnet run --project stubs -- <stand-in> [options]");
                    return 2;
            }
        }
    }
}
