// The host: does Unity's part for the game's scripts in a console. It builds the scenes, starts
// LoginScreen, runs about 50 frames a second, and reads input lines on standard input.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;

public static class Program
{
    public static void Main(string[] args)
    {
        BlockingCollection<string> lines = new BlockingCollection<string>();
        Thread reader = new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                lines.Add(line);
            }
            lines.Add("quit");
        });
        reader.IsBackground = true;
        reader.Start();

        Host host = new Host();
        host.Start();

        Stopwatch clock = Stopwatch.StartNew();
        long frame = 0;
        while (!host.Quit)
        {
            string line;
            if (!host.Busy && lines.TryTake(out line))
            {
                host.Execute(line);
            }
            host.Step();

            frame++;
            int ahead = (int)(frame * Host.FrameTime * 1000 - clock.ElapsedMilliseconds);
            if (ahead > 0)
            {
                Thread.Sleep(ahead);
            }
        }
        Environment.Exit(0);
    }
}
