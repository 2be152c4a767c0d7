// Stand-in for the game's SmartFox server and its web services: the console program (args: --port 9933 --http 8080 --folder DIR).
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace Server
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = 9933;
            int http = 8080;
            string folder = null;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--port") port = int.Parse(args[i + 1]);
                else if (args[i] == "--http") http = int.Parse(args[i + 1]);
                else if (args[i] == "--folder") folder = args[i + 1];
            }
            GameServer server = new GameServer(port, http, folder);
            server.Start();
            Console.WriteLine("SmartFox stand-in on 127.0.0.1:" + server.Port + ", web files (HTTP proxy) on 127.0.0.1:" + server.HttpPort + "; Ctrl+C stops it.");
            ManualResetEvent stop = new ManualResetEvent(false);
            Action<PosixSignalContext> onSignal = c =>
            {
                c.Cancel = true;
                stop.Set();
            };
            using (PosixSignalRegistration.Create(PosixSignal.SIGINT, onSignal))
            using (PosixSignalRegistration.Create(PosixSignal.SIGTERM, onSignal))
            {
                stop.WaitOne();
            }
            server.Stop();
        }
    }
}
