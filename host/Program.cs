// The start: does the Unity player's part. Builds the game's scenes, loads the first one (boot, or the scene named
// on the command line), then reads typed commands on stdin and runs the player loop (see README).
using System;

namespace Host
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var host = GameHost.Start(args.Length > 0 ? args[0] : null);
            string line;
            while (!host.Quit && (line = Console.ReadLine()) != null)
            {
                try { host.Execute(line, Console.Out); }
                catch (Exception e) { Console.WriteLine("error: " + e.Message); }
                Console.Out.Flush();
            }
            host.Shutdown();
            return 0;
        }
    }
}
