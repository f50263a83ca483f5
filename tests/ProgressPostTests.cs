/*
 * Runs the app end to end against the service and checks the progress values it posts, the fields
 * each post carries, and what reaches the registry and the log. The constructor clears state
 * before each test, then each test seeds only what its case needs. The first-run case seeds BIOS,
 * machine GUID and version values, while the other cases seed a ProductLineCode under the devices
 * key.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.Win32;
using Xunit;

namespace Tests
{
    public class ProgressPostTests
    {
        /// <summary>
        /// Protocol=2 gives the new protocol; tests drop it, replace it with Refresh=true or append
        /// Refresh to change the run's behaviour.
        /// </summary>
        private const string Link = "hpwpd:?SessionId=S1&Source=web&Context=c1&Timeout=30&CC=us&LC=en-us&Protocol=2";

        /// <summary>
        /// xUnit creates a new instance for every test, so every test starts from cleared keys and
        /// profiles.
        /// </summary>
        public ProgressPostTests()
        {
            Harness.ClearRegistry();
        }

        [Fact]
        public void FirstRunPostsTheComputerAt50ThenScansAndPostsTheListAt100()
        {
            // The SKU carries '-', '/' and '#', and the product name carries a space, to exercise
            // the escaping checked below.
            Harness.SetValues(Registry.LocalMachine, "HARDWARE\\DESCRIPTION\\System\\BIOS", "SystemManufacturer", "ixvevo Inc.", "SystemProductName", "Book 14", "SystemSKU", "AB12-3/C#");
            Harness.SetValues(Registry.LocalMachine, "SOFTWARE\\Microsoft\\Cryptography", "MachineGuid", "guid-1");
            Harness.SetValues(Registry.LocalMachine, "SOFTWARE\\MellaDor\\IXVEVO Support Assistant", "Version", "9.4");

            Harness.Result run = Harness.Run(Link);

            Assert.Equal(new[] { 50, 100 }, run.Posts.Select(post => post.Progress));
            var computer = Harness.Devices(run.Posts[0]).Single();
            // In Pn, '-' and '/' become '_' and '#' becomes %23; in PName, the space becomes '+'.
            Assert.Equal(new object[] { "AB12_3_C%23", "", "", "Book+14", 1 }, new[] { computer["Pn"], computer["Sn"], computer["Pl"], computer["PName"], computer["Type"] });
            Assert.NotNull(Harness.GetValue(Harness.DevicesPath, "LastScanned"));
            foreach (var post in run.Posts)
            {
                // Both posts repeat the link fields; LC en-us arrives as "en", and ProductNumber
                // keeps '#' that Pn escapes.
                Assert.Equal(new object[] { "S1", "web", "c1", 30, "us", "en", "guid-1", "AB12_3_C#", "", "1.0.0.0", "9.4" },
                    new object[] { post.SessionId, post.Source, post.Context, post.TimeOut, post.CountryCode, post.LanguageCode, post.UUID, post.ProductNumber, post.PL, post.Version, post.Hpsa });
                Assert.NotEmpty(post.OperatingSystem);
                Assert.NotEmpty(post.Framework);
            }
        }

        [Fact]
        public void LaterRunPostsAt0OnlyWithProtocol2AndScansOnlyWithRefresh()
        {
            Harness.SetValues(Registry.LocalMachine, Harness.DevicesPath, "ProductLineCode", "KV");

            Harness.Result run = Harness.Run(Link);
            // With Protocol=2 the seeded run posts 0 with an empty list and does not scan, so
            // LastScanned stays unset.
            Assert.Equal(new[] { 0, 100 }, run.Posts.Select(post => post.Progress));
            Assert.Equal("[]", run.Posts[0].StateData);
            Assert.Equal("KV", run.Posts[0].PL);
            Assert.Null(Harness.GetValue(Harness.DevicesPath, "LastScanned"));

            // Without Protocol=2 and with Refresh, only the 100 post is sent and a scan writes
            // LastScanned.
            run = Harness.Run(Link.Replace("&Protocol=2", "&Refresh=true"));
            Assert.Equal(new[] { 100 }, run.Posts.Select(post => post.Progress));
            Assert.NotNull(Harness.GetValue(Harness.DevicesPath, "LastScanned"));
        }

        [Fact]
        public void ClosingTheWindowPostsCancelledWithProtocol2AndEnds()
        {
            Harness.SetValues(Registry.LocalMachine, Harness.DevicesPath, "ProductLineCode", "KV");
            // The scan reads a FIFO that nothing writes, so the window stays up until it is closed.
            string fifo = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Process.Start("mkfifo", fifo).WaitForExit();

            // With Protocol=2, one post comes before the scan, so Escape waits for one request;
            // cancelling then posts -1 with an empty list.
            Harness.Result run = Harness.Run(Link + "&Refresh=true", devicesFile: fifo, whileRunning: started => PressEscape(started, 1));
            Assert.Equal(new[] { 0, -1 }, run.Posts.Select(post => post.Progress));
            Assert.Equal("[]", run.Posts[1].StateData);

            // Without Protocol=2 nothing is posted before the scan, and cancelling posts nothing
            // either.
            run = Harness.Run(Link.Replace("&Protocol=2", "&Refresh=true"), devicesFile: fifo, whileRunning: started => PressEscape(started, 0));
            Assert.Empty(run.Posts);
        }

        /// <summary>
        /// Presses Escape (the window's Cancel button) once the posts before the scan have arrived.
        /// </summary>
        private static void PressEscape(Harness.Result run, int postsBeforeTheScan)
        {
            // Polls every 100 ms for up to 300 rounds, about 30 seconds, then presses Escape even
            // if the count was not reached; with 0 posts expected it does not wait.
            for (int i = 0; i < 300 && run.Requests.Count < postsBeforeTheScan; i++)
            {
                Thread.Sleep(100);
            }
            // --sync waits for a window titled exactly "Device Detection", then xdotool sleeps one
            // second and sends Escape to the first match.
            Process.Start("xdotool", "search --sync --name \"^Device Detection$\" sleep 1 key --window %1 Escape").WaitForExit();
        }

        [Fact]
        public void AShortLanguageDropsThePostAndServiceFailuresOnlyGetLogged()
        {
            Harness.SetValues(Registry.LocalMachine, Harness.DevicesPath, "ProductLineCode", "KV");

            // A one-letter LC drops the post and logs an exception, yet Run still requires exit
            // code 0.
            Harness.Result run = Harness.Run(Link.Replace("LC=en-us", "LC=e"));
            Assert.Empty(run.Posts);
            Assert.Contains("Exception in PostDevicesData", run.Log);

            // With no service, the app logs an empty response and still exits with 0.
            run = Harness.Run(Link, withService: false);
            Assert.Contains("SetStateData's response is null or empty", run.Log);

            // Without SessionId both posts still reach the service, yet the app logs SetStateData
            // as failed.
            run = Harness.Run(Link.Replace("SessionId=S1&", string.Empty));
            Assert.Equal(2, run.Posts.Count);
            Assert.Contains("SetStateData failed", run.Log);
        }
    }
}
