/*
 * Starts the app and, when asked, the state service as mono child processes from one shared copy
 * of the build output, then collects what the service prints and what the app logs. CopyApp runs
 * once per test process and rewrites both config files to a freshly picked port. Run starts the
 * service first and waits for its Listening line, starts the app with the link and calls
 * whileRunning. It then waits for the app to exit and kills the service. Only after that are the
 * SetStateData lines turned into Posts and the per-run log read.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Web.Script.Serialization;
using IXVEVO.ProfileService.Models;
using IXVEVO.SupportFramework.Common.Utilities;
using Microsoft.Win32;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Runs HPWPD.exe as a child process against a StateService of its own, both from a copy of the
    /// build output whose WebHostV1 points at a free port and whose Debug setting is on. The registry
    /// is the one of the test process (MONO_REGISTRY_PATH and HOME, set by tests/run.sh).
    /// </summary>
    static class Harness
    {
        /// <summary>
        /// Relative to LocalMachine, as GetValue opens it; tests seed ProductLineCode here and read
        /// LastScanned back.
        /// </summary>
        public const string DevicesPath = "SOFTWARE\\MellaDor\\HPWPD\\Devices";

        /// <summary>
        /// A static field initializer, so the copy and port choice happen once, before Harness is
        /// first used; every run shares that folder and port.
        /// </summary>
        private static readonly string AppFolder = CopyApp();

        /// <summary>
        /// Requests holds each non-Listening service line in arrival order; Posts holds the
        /// CacheDetails of the SetStateData lines in that same order; Log stays empty when no log
        /// file was written.
        /// </summary>
        public class Result
        {
            public List<string> Requests = new List<string>();
            public List<CacheInterchange> Posts = new List<CacheInterchange>();
            public string Log = string.Empty;
        }

        /// <summary>
        /// Removes the keys that the program reads or writes, and the Profile.json files.
        /// </summary>
        public static void ClearRegistry()
        {
            // Covers every LocalMachine path the tests seed, so each test starts with none of
            // those values present.
            foreach (string path in new[] { "SOFTWARE\\MellaDor", "SOFTWARE\\Microsoft\\Cryptography", "HARDWARE\\DESCRIPTION\\System\\BIOS" })
            {
                // With throwOnMissingSubKey false, a key that is already absent is skipped rather
                // than raising an error.
                Registry.LocalMachine.DeleteSubKeyTree(path, false);
            }
            Registry.CurrentUser.DeleteSubKeyTree("SOFTWARE\\MellaDor", false);
            // File.Delete raises no error when the file itself is absent.
            foreach (string profile in ProfilePaths) File.Delete(profile);
        }

        /// <summary>
        /// Profile.json where the support framework is installed, and where it is not.
        /// </summary>
        public static readonly string[] ProfilePaths =
        {
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "MellaDor/IXVEVO Support Framework/Profile/Profile.json"),
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Packages/AD2F1837.HPSupportAssistant_v10z8vjag6ke6/LocalCache/Profile/Profile.json")
        };

        /// <summary>
        /// Sets string values: names and values in turn.
        /// </summary>
        public static void SetValues(RegistryKey root, string path, params string[] namesAndValues)
        {
            // CreateSubKey opens an existing key or creates it along with any missing parents, so
            // one call can seed a deep path.
            using (RegistryKey key = root.CreateSubKey(path))
            {
                // Reads pairs at i and i+1, so "Version", "9.4" sets Version to "9.4"; an odd
                // count throws IndexOutOfRangeException on the last name.
                for (int i = 0; i < namesAndValues.Length; i += 2) key.SetValue(namesAndValues[i], namesAndValues[i + 1]);
            }
        }

        public static object GetValue(string path, string name)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(path))
            {
                // Returns null both for a missing key and for a missing value, which tests use to
                // mean "never written".
                return key == null ? null : key.GetValue(name);
            }
        }

        /// <summary>
        /// The devices of a post's StateData.
        /// </summary>
        public static List<Dictionary<string, object>> Devices(CacheInterchange post)
        {
            // JavaScriptSerializer gives whole numbers as int, so tests compare Type with the int
            // 1.
            return new JavaScriptSerializer().Deserialize<List<Dictionary<string, object>>>(post.StateData);
        }

        /// <summary>
        /// Runs HPWPD.exe with the launch link until it ends; whileRunning gets the requests seen so far.
        /// </summary>
        public static Result Run(string link, bool withService = true, string devicesFile = null, Action<Result> whileRunning = null)
        {
            Result result = new Result();
            // A fresh folder per run, passed as TMPDIR to both children, so the log read at the
            // end belongs to this run only.
            string temp = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(temp);
            Process service = null;
            try
            {
                if (withService)
                {
                    // Set on the output thread when the service prints Listening; waiting on it
                    // keeps the app from starting before the service is up.
                    ManualResetEvent listening = new ManualResetEvent(false);
                    service = Start("StateService.exe", string.Empty, temp, null, line =>
                    {
                        // The lock guards Requests, because output callbacks add to it while the
                        // test thread reads it through whileRunning.
                        if (line.StartsWith("Listening")) listening.Set();
                        else lock (result) result.Requests.Add(line);
                    });
                    // If this throws, the finally block still kills the service.
                    Assert.True(listening.WaitOne(30000), "StateService did not start");
                }
                using (Process app = Start("HPWPD.exe", "\"" + link + "\"", temp, devicesFile, null))
                {
                    // Runs on the test thread while the app is up, so the 60-second wait below
                    // starts only after it returns.
                    if (whileRunning != null) whileRunning(result);
                    bool ended = app.WaitForExit(60000);
                    // Kills a hung app before the assertion so it does not outlive the test.
                    if (!ended) app.Kill();
                    Assert.True(ended, "HPWPD did not end");
                    Assert.Equal(0, app.ExitCode);
                }
            }
            finally
            {
                if (service != null)
                {
                    service.Kill();
                    // WaitForExit without a timeout also waits for the redirected output to be
                    // drained, so Requests is complete before it is read below.
                    service.WaitForExit();
                    service.Dispose();
                }
            }
            // Strips the "SetStateData " prefix and keeps CacheDetails, so Posts keeps the
            // service's arrival order.
            foreach (string request in result.Requests.Where(r => r.StartsWith("SetStateData ")))
            {
                result.Posts.Add(SerializeUtil.Deserialize<SetCacheRequest>(request.Substring("SetStateData ".Length)).CacheDetails);
            }
            string log = Path.Combine(temp, "HPWPD.log");
            if (File.Exists(log)) result.Log = File.ReadAllText(log);
            return result;
        }

        private static Process Start(string program, string arguments, string temp, string devicesFile, Action<string> onLine)
        {
            ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + Path.Combine(AppFolder, program) + "\" " + arguments)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            start.EnvironmentVariables["TMPDIR"] = temp;
            // Set to an empty string rather than left unset when no file is given.
            start.EnvironmentVariables["DEVICE_DETECTION_STUB_FILE"] = devicesFile ?? string.Empty;
            Process process = new Process { StartInfo = start };
            // e.Data is null once the stream closes, so that null is filtered out and onLine sees
            // only real lines.
            process.OutputDataReceived += (sender, e) => { if (e.Data != null && onLine != null) onLine(e.Data); };
            process.Start();
            // Starts the asynchronous line reading, which can begin only after Start.
            process.BeginOutputReadLine();
            return process;
        }

        private static string CopyApp()
        {
            string folder = Path.Combine(Path.GetTempPath(), "hpwpd-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            // Copies only top-level files, so both executables and their config files must sit
            // directly in the base directory.
            foreach (string file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory))
            {
                File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
            }
            // Port 0 lets the system choose a free loopback port; the listener stops at once so
            // the service can bind that port.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            foreach (string config in new[] { "HPWPD.exe.config", "StateService.exe.config" })
            {
                string path = Path.Combine(folder, config);
                // A plain text replace: a config without these exact strings is left unchanged.
                File.WriteAllText(path, File.ReadAllText(path).Replace("http://localhost:8631/", "http://localhost:" + port + "/")
                    .Replace("key=\"Debug\" value=\"false\"", "key=\"Debug\" value=\"true\""));
            }
            return folder;
        }
    }
}
