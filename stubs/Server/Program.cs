// Stand-in for the game's SmartFox server and its web services: the console program (args: --port 9933 --http 8080 --folder DIR);
// on its standard input, `promote NAME LEVEL` promotes a connected user, as an admin does on the real server.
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
            new Thread(() =>
            {
                for (string line; (line = Console.ReadLine()) != null;)
                {
                    string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                    if (words.Length == 3 && words[0] == "promote") Console.WriteLine(server.Promote(words[1], words[2]));
                }
            }) { IsBackground = true }.Start();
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
