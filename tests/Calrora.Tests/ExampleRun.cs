using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using AdServer;

namespace Calrora.Tests
{
    /// <summary>
    /// Runs the example host in its own process against a fresh backend stand-in, so each job runs
    /// through the plug-in as the start joins it, with clean static state and PlayerPrefs.
    /// </summary>
    internal sealed class ExampleRun : IDisposable
    {
        private readonly Process process;
        private readonly List<string> output = new List<string>();
        public readonly AdServerHost Server;
        public readonly string Folder;
        private readonly bool createdFolder;

        /// <summary>
        /// Starts the example with its switches; an earlier run's folder (and so its PlayerPrefs)
        /// may be reused, and a location fix handed to the engine stand-in.
        /// </summary>
        public ExampleRun(string[] switches = null, string folder = null, string location = null)
        {
            Server = AdServerHost.Start(0);
            createdFolder = folder == null;
            Folder = folder ?? Directory.CreateTempSubdirectory("calrora-").FullName;
            var start = new ProcessStartInfo("dotnet", $"\"{ExampleDll}\" {string.Join(" ", switches ?? new string[0])}")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                WorkingDirectory = Folder,
            };
            start.Environment["CALRORA_BACKEND_URL"] = Server.BaseUrl;
            start.Environment["UNITY_PLAYERPREFS"] = Path.Combine(Folder, "playerprefs.json");
            if (location != null) start.Environment["UNITY_LOCATION"] = location;
            process = Process.Start(start);
            process.OutputDataReceived += (_, line) => Add(line.Data);
            process.ErrorDataReceived += (_, line) => Add(line.Data);
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
        }

        private static string ExampleDll => Path.Combine(AppContext.BaseDirectory, "Example.dll");

        public string[] Output
        {
            get { lock (output) return output.ToArray(); }
        }

        private void Add(string line)
        {
            if (line == null) return;
            lock (output)
            {
                output.Add(line);
                Monitor.PulseAll(output);
            }
        }

        public void Send(params string[] commands)
        {
            foreach (var command in commands)
            {
                process.StandardInput.WriteLine(command);
            }
        }

        /// <summary>
        /// Waits for the count-th output line that holds every part, and returns it.
        /// </summary>
        public string WaitFor(string text, int count = 1, double seconds = 30)
        {
            var deadline = DateTime.UtcNow.AddSeconds(seconds);
            lock (output)
            {
                while (true)
                {
                    var found = output.Where(line => line.Contains(text)).Skip(count - 1).FirstOrDefault();
                    if (found != null) return found;
                    var left = deadline - DateTime.UtcNow;
                    if (left <= TimeSpan.Zero)
                    {
                        throw new TimeoutException($"No line with \"{text}\" (#{count}). Example:\n{string.Join("\n", output)}\nServer:\n{string.Join("\n", Server.Lines)}");
                    }
                    Monitor.Wait(output, left);
                }
            }
        }

        /// <summary>
        /// Waits until the backend stand-in has printed a line with the text, and returns it.
        /// </summary>
        public string WaitForServer(string text, int count = 1, double seconds = 30)
        {
            var deadline = DateTime.UtcNow.AddSeconds(seconds);
            while (true)
            {
                var found = Server.Lines.Where(line => line.Contains(text)).Skip(count - 1).FirstOrDefault();
                if (found != null) return found;
                if (DateTime.UtcNow > deadline)
                {
                    throw new TimeoutException($"No server line with \"{text}\" (#{count}). Server:\n{string.Join("\n", Server.Lines)}\nExample:\n{string.Join("\n", Output)}");
                }
                Thread.Sleep(50);
            }
        }

        public int Count(string text) => Output.Count(line => line.Contains(text));

        public int CountServer(string text) => Server.Lines.Count(line => line.Contains(text));

        /// <summary>
        /// Runs the command, then a status query as a marker, and returns what was printed between.
        /// </summary>
        public string[] Ask(string command)
        {
            var before = Output.Length;
            var statuses = Count("[Status]");
            Send(command, "status");
            WaitFor("[Status]", statuses + 1);
            return Output.Skip(before).ToArray();
        }

        public void Dispose()
        {
            try
            {
                process.StandardInput.WriteLine("quit");
                if (!process.WaitForExit(5000)) process.Kill(true);
            }
            catch (Exception)
            {
                // The process may have ended already.
            }
            process.Dispose();
            Server.Dispose();
            if (createdFolder) Directory.Delete(Folder, true);
        }
    }
}
