using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Newtonsoft.Json.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ELLERA.Common.Tests
{
    /// <summary>
    /// One run of the program as the README starts it: the server stand-in on a free loopback port
    /// (in this process, so a test can read what it stored) and the app on the device stand-in, in a
    /// process of its own with its own HOME, fed the user's commands.
    /// </summary>
    public sealed class AppSession : IDisposable
    {
        public const string RiversideKey = "F7G4B88BF-4005-13BBM", RiversideCode = "246810";
        public const string LakesideKey = "A1B2C3D4E-5678-90ABL", LakesideCode = "135790";
        public const string HilltopKey = "K9L8M7N6P-1122-3344M", HilltopCode = "112233";

        public readonly Server.PracticeServer Server = new Server.PracticeServer();
        public readonly string Home = Path.Combine(Path.GetTempPath(), "ellera-test-" + Guid.NewGuid().ToString("N"));

        /// <param name="changeSeed">a change to the server's seed data for this run, or null</param>
        public AppSession(Action<JObject> changeSeed = null)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Directory.CreateDirectory(Path.Combine(Home, "Documents"));
            string seedPath = null;
            if (changeSeed != null)
            {
                var seed = global::Server.PracticeServer.ReadSeed(global::Server.PracticeServer.DefaultSeedPath);
                changeSeed(seed);
                File.WriteAllText(seedPath = Path.Combine(Home, "seed.json"), seed.ToString());
            }
            Server.Start(port, seedPath);
        }

        /// <summary>What the server stores for the practice now.</summary>
        public JObject Practice(string apiKey) => Server.GetPractice(apiKey);

        /// <summary>Starts the device (a tablet unless phone), types the commands, and returns what it showed.</summary>
        public Transcript Run(bool phone, params string[] commands)
        {
            var device = typeof(Emulator.Program).Assembly.Location;
            var info = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false };
            info.ArgumentList.Add(device);
            if (phone)
                info.ArgumentList.Add("--phone");
            info.Environment["HOME"] = Home;
            info.Environment["ELLERA_CLOUD_URL"] = Server.CloudUrl;
            info.Environment["ELLERA_STAGING_URL"] = Server.StagingUrl;
            using (var process = Process.Start(info))
            {
                var error = process.StandardError.ReadToEndAsync();
                foreach (var command in commands)
                    process.StandardInput.WriteLine(command);
                process.StandardInput.WriteLine("quit");
                process.StandardInput.Close();
                var output = process.StandardOutput.ReadToEndAsync();
                if (!process.WaitForExit(300000))
                    process.Kill(true);
                return new Transcript(output.Result, error.Result);
            }
        }

        public Transcript Run(params string[] commands) => Run(false, commands);

        /// <summary>The commands that register the device with a practice on the login page.</summary>
        public static string[] Register(string key, string code) =>
            new[] { "type key " + key, "type code " + code, "tap Save" };

        /// <summary>Register, then log in.</summary>
        public static string[] Login(string key, string code, string user, string password) =>
            Register(key, code).Concat(new[] { "type User " + user, "type Password " + password, "tap Log In" }).ToArray();

        public void Dispose()
        {
            Server.Stop();
            try { Directory.Delete(Home, true); } catch (IOException) { }
        }
    }

    /// <summary>What the device printed: the first screen, then for each command what it showed after it.</summary>
    public sealed class Transcript
    {
        public readonly List<KeyValuePair<string, string>> Steps = new List<KeyValuePair<string, string>>();
        public readonly string Text, Errors;

        public Transcript(string text, string errors)
        {
            Text = text;
            Errors = errors;
            string command = "", screen = "";
            foreach (var line in text.Split('\n'))
            {
                if (line.StartsWith("$ "))
                {
                    Steps.Add(new KeyValuePair<string, string>(command, screen));
                    command = line.Substring(2).TrimEnd('\r');
                    screen = "";
                }
                else
                    screen += line + "\n";
            }
            Steps.Add(new KeyValuePair<string, string>(command, screen));
        }

        /// <summary>The screen after the last command that starts with the text.</summary>
        public string After(string command) => Steps.Last(s => s.Key.StartsWith(command)).Value;

        /// <summary>The last screen before quit.</summary>
        public string Last => Steps[Steps.Count - 2].Value;

        /// <summary>The last text of each line of the last screen that shows the image (a schedule row's patient).</summary>
        public IEnumerable<string> RowsWith(string image) =>
            Last.Split('\n').Where(l => l.Contains("(" + image + ")")).Select(l => l.Substring(l.LastIndexOf("| ") + 2));

        public override string ToString() => Text + Errors;
    }
}
