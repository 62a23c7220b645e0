using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;

namespace ObreRo.Tests
{
    /// <summary>A job as the README starts it: the stand-in server on a free port, then the device with a fresh
    /// data folder and the job's commands as its script.</summary>
    public sealed class Phone : IDisposable
    {
        static readonly string Root = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../.."));
        Process server;
        public string Url { get; }
        public string DataFolder { get; } = Path.Combine(Path.GetTempPath(), "obrero-job-" + Guid.NewGuid().ToString("N"));

        /// <summary>The device's locale (LC_ALL), e.g. ro_RO.UTF-8; unset, the machine's own.</summary>
        public string Locale { get; init; }

        public Phone()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Url = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            StartServer();
        }

        /// <summary>A new server on the same port: it has forgotten what the old one kept (tokens, sessions, posts).</summary>
        public void RestartServer()
        {
            server.Kill(true);
            server.WaitForExit();
            StartServer();
        }

        void StartServer()
        {
            server = Start("stubs/Server/bin/Debug/net10.0/Server.dll", "--urls " + Url);
            using var http = new HttpClient();
            for (var i = 0; i < 100; i++)
            {
                try { http.GetAsync(Url + "/_stand-in/log").Result.EnsureSuccessStatusCode(); return; }
                catch (Exception) { Thread.Sleep(100); }
            }
            throw new InvalidOperationException("the stand-in server did not start");
        }

        static Process Start(string dll, string args, Action<ProcessStartInfo> setUp = null)
        {
            var info = new ProcessStartInfo("dotnet", Path.Combine(Root, dll) + " " + args)
            {
                RedirectStandardOutput = true, RedirectStandardError = true, WorkingDirectory = Root
            };
            setUp?.Invoke(info);
            var process = Process.Start(info);
            process.ErrorDataReceived += (s, e) => { };
            process.BeginErrorReadLine();
            return process;
        }

        /// <summary>Runs the device on this phone's data folder with the given commands; returns the screens it printed.</summary>
        public string Run(params string[] commands)
        {
            var script = Path.GetTempFileName();
            File.WriteAllLines(script, commands);
            var device = Start("stubs/Device/bin/Debug/net10.0/Device.dll", "--script " + script, info =>
            {
                info.Environment["OBRERO_DATA"] = DataFolder;
                info.Environment["OBRERO_SERVER_URL"] = Url;
                info.Environment["OBRERO_DRATABEX_URL"] = Url;
                info.Environment["OBRERO_SOS_HOST"] = "127.0.0.1";
                if (Locale != null) info.Environment["LC_ALL"] = Locale;
            });
            var screens = device.StandardOutput.ReadToEndAsync();
            if (!device.WaitForExit(180_000)) { device.Kill(true); throw new TimeoutException("the device did not finish"); }
            return screens.Result;
        }

        /// <summary>Every request the server got, as its debug log's JSON.</summary>
        public string ServerLog()
        {
            using var http = new HttpClient();
            return http.GetStringAsync(Url + "/_stand-in/log").Result;
        }

        public void Dispose()
        {
            try { server.Kill(true); } catch (InvalidOperationException) { }
        }
    }
}
