// The console device (not a stand-in for a package): the phone that runs ObreRo. It starts the app as Android
// does, runs it on one app thread, reads commands (stdin, or --script FILE), and after each command lets the app
// settle and prints the screen. See DESIGN.md "The start" and README.md.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using DeviceBridge;

namespace ConsoleDevice
{
    static class Program
    {
        static readonly object outputGate = new object();
        static TextWriter output = Console.Out;
        static AppThread app;

        static int Main(string[] args)
        {
            string script = null;
            for (int i = 0; i < args.Length; i++)
                if (args[i] == "--script" && i + 1 < args.Length) script = args[++i];

            // The app's data folder; HOME too, so the SQLite file under MyDocuments lands there.
            var data = Environment.GetEnvironmentVariable("OBRERO_DATA");
            if (string.IsNullOrEmpty(data)) data = Directory.CreateTempSubdirectory("obrero-").FullName;
            Directory.CreateDirectory(data);
            Environment.SetEnvironmentVariable("OBRERO_DATA", data);
            Environment.SetEnvironmentVariable("HOME", data);
            // MyDocuments is HOME/Documents on Linux, and "" unless that folder exists.
            Directory.CreateDirectory(Path.Combine(data, "Documents"));

            // Screens go to stdout; what the app itself prints goes to stderr.
            output = new StreamWriter(Console.OpenStandardOutput()) { AutoFlush = true };
            Console.SetOut(Console.Error);
            Console.Error.WriteLine("device: data folder " + data);

            HttpWatch.Start();
            System.Runtime.ExceptionServices.ExceptionHandling.SetUnhandledExceptionHandler(e => { Report(e); return true; });
            TaskScheduler.UnobservedTaskException += (s, e) => { e.SetObserved(); Console.Error.WriteLine("unobserved: " + e.Exception); };

            app = new AppThread(Report);
            Phone.RunOnAppThread = action => app.Post(_ => action(), null);
            app.Invoke(Launcher.Start, Timeout.Infinite);
            Show(20000);

            var echo = script != null || Console.IsInputRedirected;
            var input = script != null ? new StreamReader(script) : Console.In;
            string line;
            while ((line = input.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                if (echo) Write("> " + line);
                var space = line.IndexOf(' ');
                var command = (space < 0 ? line : line.Substring(0, space)).ToLowerInvariant();
                var rest = space < 0 ? "" : line.Substring(space + 1).Trim();
                if (command == "quit") break;
                if (command == "wait")
                {
                    Thread.Sleep(int.TryParse(rest, out var ms) ? ms : 1000);
                    Show();
                    continue;
                }
                string message = null;
                if (!app.Invoke(() => message = Commands.Run(command, rest))) Write("!! the app is busy");
                if (message != null) Write("!! " + message);
                Show();
            }
            app.Invoke(Launcher.Stop, 5000);
            app.Settle(100, 2000);
            output.Flush();
            Environment.Exit(0);
            return 0;
        }

        /// <summary>Lets the app settle, lets the platform catch up with what is shown, then prints the screen.</summary>
        static void Show(int maxMs = 5000)
        {
            app.Settle(300, maxMs);
            var posted = app.Posted;
            app.Invoke(() => { Launcher.Refresh(); Screen.Read(); });
            if (app.Posted > posted + 1) app.Settle(300, maxMs);
            List<string> lines = null;
            if (!app.Invoke(() => lines = Screen.Read().Lines, 10000)) { Write("!! the app is busy"); return; }
            if (lines == null) { Write("!! the screen could not be read"); return; }
            var overlays = Commands.Stash.Concat(Phone.TakeOverlays()).ToList();
            Commands.Stash.Clear();
            lock (outputGate)
            {
                output.WriteLine("== screen ==");
                foreach (var l in lines) output.WriteLine(l);
                foreach (var o in overlays) output.WriteLine(o.ToString().Replace("\r", "").Replace("\n", " / "));
            }
        }

        static void Write(string line)
        {
            lock (outputGate) output.WriteLine(line);
        }

        /// <summary>An exception the app let through: one line on the screen, the whole of it on stderr.</summary>
        public static void Report(Exception e)
        {
            var inner = e;
            while ((inner is TargetInvocationException || inner is AggregateException) && inner.InnerException != null) inner = inner.InnerException;
            Write("!! exception: " + inner.GetType().Name + ": " + (inner.Message ?? "").Replace("\n", " "));
            Console.Error.WriteLine(e);
        }
    }
}
