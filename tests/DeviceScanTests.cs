/*
 * These tests run the program with Refresh=true and Protocol=2, passing a temporary JSON file that
 * lists the printers detection should find. They check what ends up in the registry and in the
 * posted list. The tests cover a normal scan with product lookup, the cap on product lookups,
 * handing the scan to the support framework and a failed scan. Each test starts from a cleared
 * registry holding only OLD1.
 */
using System;
using System.IO;
using System.Linq;
using HPWPD.Utils;
using Microsoft.Win32;
using Xunit;

namespace Tests
{
    public class DeviceScanTests
    {
        private const string Link = "hpwpd:?SessionId=S1&LC=en&Refresh=true&Protocol=2";

        public DeviceScanTests()
        {
            Harness.ClearRegistry();
            // OLD1 already has a ProductLineCode, so GetAndSavePIDValuesToRegistry skips it. Its
            // Active value shows whether the saving step ran.
            Harness.SetValues(Registry.LocalMachine, Harness.DevicesPath + "\\OLD1", "SerialNumber", "OLD1", "Active", "True", "ProductLineCode", "ZZ");
        }

        private static string DevicesFile(string json)
        {
            // A GUID name keeps each call's file separate; the files are not deleted.
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".json");
            File.WriteAllText(file, json);
            return file;
        }

        [Fact]
        public void FoundPrintersAreSavedIdentifiedAndListed()
        {
            string devices = DevicesFile("[{\"SerialNumber\":\"CN1\",\"ModelNumber\":\"X3A12A\",\"ModelName\":\"Jet 100\",\"DetectMethod\":\"USB\"},"
                + "{\"SerialNumber\":\"CN2\",\"ModelNumber\":\"Y7B40B\",\"ModelName\":\"Jet 200\",\"DetectMethod\":\"WSD\"}]");

            Harness.Result run = Harness.Run(Link, devicesFile: devices);

            // All values are saved as text, including ProductType "2" from the catalogue answer
            // for X3A12A.
            Assert.Equal(new object[] { "True", "X3A12A", "Jet 100", "USB", "4X", "5310011", "5310012", "2" },
                new[] { "Active", "ProductNumber", "ProductName", "DetectMethod", "ProductLineCode", "ProductSeriesOid", "ProductNameOid", "ProductType" }
                    .Select(name => Harness.GetValue(Harness.DevicesPath + "\\CN1", name)));
            // OLD1 was not found, so only its Active value is changed to False.
            Assert.Equal("False", Harness.GetValue(Harness.DevicesPath + "\\OLD1", "Active"));
            Assert.NotNull(Harness.GetValue(Harness.DevicesPath, "LastScanned"));
            var listed = Harness.Devices(run.Posts.Last()).ToDictionary(device => (string)device["Sn"]);
            Assert.Equal(new[] { "CN1", "CN2" }, listed.Keys.OrderBy(serial => serial));
            // In the posted list, ProductType becomes the number 2. CN2's WSD is listed as LAN,
            // with the 7Y line code from the catalogue.
            Assert.Equal(new object[] { "4X", "5310011", "5310012", 2, "USB" }, new[] { "Pl", "sOid", "pOid", "Type", "DetectMethod" }.Select(name => listed["CN1"][name]));
            Assert.Equal(new object[] { "7Y", "LAN" }, new[] { "Pl", "DetectMethod" }.Select(name => listed["CN2"][name]));
        }

        [Fact]
        public void AProductTheCatalogueLacksIsAskedForThreeTimes()
        {
            string devices = DevicesFile("[{\"SerialNumber\":\"CN9\",\"ModelNumber\":\"UNKNOWN1\",\"ModelName\":\"Jet 900\",\"DetectMethod\":\"SNMP\"}]");
            // The retry count is traced over four runs. Runs 1 to 3 each post GetProductInfo and
            // raise PIDSRetryCount to 1, 2 and then 3. Run 4 reads 3, which equals
            // MaxPIDSRetryCount, and skips the request.
            for (int run = 1; run <= 4; run++)
            {
                Harness.Result result = Harness.Run(Link, devicesFile: devices);
                Assert.Equal(run <= 3, result.Requests.Any(request => request.StartsWith("GetProductInfo")));
                Assert.Equal(Math.Min(run, 3).ToString(), Harness.GetValue(Harness.DevicesPath + "\\CN9", "PIDSRetryCount"));
            }
        }

        [Fact]
        public void WithTheSupportFrameworkTheScanIsHandedToItsServiceManager()
        {
            // With this key present, CommonUtils.HPSSFIsInstalled returns true.
            Registry.LocalMachine.CreateSubKey("SOFTWARE\\MellaDor\\IXVEVO Support Framework").Close();
            string devices = DevicesFile("[{\"SerialNumber\":\"CN1\",\"ModelNumber\":\"X3A12A\",\"ModelName\":\"Jet 100\",\"DetectMethod\":\"USB\"}]");

            Harness.Result run = Harness.Run(Link, devicesFile: devices);

            // The link sets no Timeout, so it parses as 0, yet the service manager is asked with a
            // timeout of 30 seconds.
            Assert.Contains("StartDeviceDetections return: Device detection started, timeout 30 s", run.Log);
            // The program's own saving did not run: CN1 was never written and OLD1 stayed active.
            Assert.Null(Harness.GetValue(Harness.DevicesPath + "\\CN1", "Active"));
            Assert.Equal("True", Harness.GetValue(Harness.DevicesPath + "\\OLD1", "Active"));
            // The posted progress still reaches 100 when the scan is handed over.
            Assert.Equal(100, run.Posts.Last().Progress);
        }

        [Fact]
        public void AFailedScanChangesNothing()
        {
            // A null list stands for a failed scan, and SaveHSAValuesToRegistry returns before it
            // opens the registry.
            new HPSADeviceUtils(null).SaveHSAValuesToRegistry();
            Assert.Equal("True", Harness.GetValue(Harness.DevicesPath + "\\OLD1", "Active"));
        }
    }
}
