// Stand-in for the ad backend: command line start (--port, --api-key, --inventory), runs until Ctrl+C or SIGTERM.
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace AdServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var port = AdServerHost.DefaultPort;
            string apiKey = null;
            string inventoryPath = null;
            for (var i = 0; i < args.Length; i++)
            {
                var value = i + 1 < args.Length ? args[i + 1] : null;
                switch (args[i])
                {
                    case "--port" when int.TryParse(value, out port):
                    case "--api-key" when (apiKey = value) != null:
                    case "--inventory" when (inventoryPath = value) != null:
                        i++;
                        break;
                    default:
                        Console.Error.WriteLine("Usage: AdServer [--port 8085] [--api-key KEY] [--inventory PATH]");
                        return 2;
                }
            }

            using var stopped = new ManualResetEventSlim();
            void Stop(PosixSignalContext context)
            {
                context.Cancel = true;
                stopped.Set();
            }
            using var interrupt = PosixSignalRegistration.Create(PosixSignal.SIGINT, Stop);
            using var terminate = PosixSignalRegistration.Create(PosixSignal.SIGTERM, Stop);
            using (var host = AdServerHost.Start(port, apiKey, inventoryPath))
            {
                Console.WriteLine($"Ad backend stand-in listening on {host.BaseUrl} (Ctrl+C stops it)");
                stopped.Wait();
            }
            return 0;
        }
    }
}
