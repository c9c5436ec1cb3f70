// The start: plays Unity's part. Loads the scenes, runs frames at about 30 per second and reads commands from standard input.
using System;
using System.Collections.Concurrent;
using System.Threading;
using UnityEngine;

namespace Host
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string platform = "linux", deeplink = null;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--platform") platform = args[i + 1];
                else if (args[i] == "--deeplink") deeplink = args[i + 1];
            }
            var lines = new BlockingCollection<string>();
            new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null) lines.Add(line);
                lines.Add("quit");
            }) { IsBackground = true }.Start();

            App.Start(platform, deeplink);
            while (true)
            {
                if (lines.TryTake(out var line, 33))
                {
                    if (line.Trim() == "quit")
                    {
                        Application.Quit();
                        return 0;
                    }
                    try
                    {
                        Console.Write(App.Execute(line));
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("error: " + e.Message);
                    }
                }
                Engine.Frame();
            }
        }
    }
}
