// Stand-in for the robot controller itself: one in-memory virtual controller behind every Dcl object, driven by
// console lines (stubs/controller.txt at start, then standard input). Every request the project makes is recorded
// in Requests and printed as one line on standard output.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace DRAVEVIO.Robotics.Dcl
{
    public static partial class VirtualController
    {
        public static readonly object Sync = new object();
        public static readonly List<string> Requests = new List<string>();
        internal static readonly Dictionary<string, Action<string>> Commands = new Dictionary<string, Action<string>>();

        /// <summary>Raised with (word, rest) for a line whose first word no handler knows.</summary>
        public static event Action<string, string> Unhandled;

        static VirtualController()
        {
            FileRoot = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ctrl");
            AddCoreCommands();
            AddRapidCommands();
        }

        static partial void AddCoreCommands();
        static partial void AddRapidCommands();
        static partial void ResetCore();
        static partial void ResetRapid();

        /// <summary>Folder on this machine that holds the controller's file system.</summary>
        public static string FileRoot { get; set; }

        public static void Execute(string line)
        {
            line = (line ?? "").Trim();
            if (line.Length == 0 || line.StartsWith("#"))
            {
                return;
            }
            int space = line.IndexOf(' ');
            string word = (space < 0 ? line : line.Substring(0, space)).ToLowerInvariant();
            string rest = space < 0 ? "" : line.Substring(space + 1).Trim();
            try
            {
                Action<string> handler;
                if (Commands.TryGetValue(word, out handler))
                {
                    handler(rest);
                }
                else if (Unhandled != null)
                {
                    Unhandled(word, rest);
                }
                else
                {
                    Console.Error.WriteLine("controller: unknown command: " + line);
                }
            }
            catch (Exception ex) when (ex is FormatException || ex is ArgumentException || ex is IndexOutOfRangeException)
            {
                Console.Error.WriteLine("controller: bad line: {0} ({1})", line, ex.Message);
            }
        }

        public static void Load(string path)
        {
            foreach (string line in File.ReadAllLines(path))
            {
                Execute(line);
            }
        }

        public static void StartConsole(TextReader input)
        {
            Thread thread = new Thread(() =>
            {
                string line;
                while ((line = input.ReadLine()) != null)
                {
                    Execute(line);
                }
            });
            thread.IsBackground = true;
            thread.Name = "Device console";
            thread.Start();
        }

        public static void Report(string request)
        {
            lock (Requests)
            {
                Requests.Add(request);
            }
            Console.Out.WriteLine("controller: " + request);
        }

        public static void Reset()
        {
            lock (Requests)
            {
                Requests.Clear();
            }
            ResetCore();
            ResetRapid();
        }
    }
}
