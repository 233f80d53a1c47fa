// Stand-in for the Android phone: launches the head's MainLauncher activity and prints the screen after each command read
// from standard input (Phone does the commands). Piped input runs as a script: each command is echoed before its screen.
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace VirtualTracker.Device
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var phone = new Phone();
            var script = Console.IsInputRedirected;
            var lines = new BlockingCollection<string>();
            new Thread(() =>
            {
                string line;
                while ((line = Console.In.ReadLine()) != null)
                    lines.Add(line);
                lines.CompleteAdding();
            }) { IsBackground = true }.Start();

            Console.Write(phone.Launch());
            while (!phone.Closed)
            {
                string line;
                while (!lines.TryTake(out line, 0))
                {
                    if (lines.IsCompleted)
                        return Quit();
                    Console.Write(phone.Idle(20));
                }
                line = line.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                    continue;
                if (script)
                    Console.WriteLine("> " + line);
                if (line == "quit")
                    break;
                Console.Write(phone.Run(line));
            }
            return Quit();
        }

        // Background work (a hub connection, timers) must not keep the process alive.
        static int Quit()
        {
            Console.Out.Flush();
            Environment.Exit(0);
            return 0;
        }
    }
}
