// Stands in for the Lunar Mobile Console plug-in: keeps the Debug log from its first use (e.g. its scene object) on; Show prints it to standard output.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace LunarConsolePlugin
{
    public class LunarConsole : MonoBehaviour
    {
        private const int capacity = 1000;
        private static readonly List<string> entries = new List<string>();

        static LunarConsole()
        {
            Engine.Resetting += () => { lock (entries) entries.Clear(); };
            Application.logMessageReceived += (message, stackTrace, type) =>
            {
                lock (entries)
                {
                    entries.Add(type + ": " + message);
                    if (entries.Count > capacity) entries.RemoveAt(0);
                }
            };
        }

        public static void Show()
        {
            lock (entries)
            {
                Console.WriteLine("--- Lunar Console (" + entries.Count + " entries) ---");
                foreach (var entry in entries) Console.WriteLine(entry);
                Console.WriteLine("--- end of Lunar Console ---");
            }
        }
    }
}
