/*
 * These tests run the program against registry contents they prepare and check the device list in
 * the last snapshot it posts. Each run must reach Progress 100, and the list is keyed by each
 * entry's "Sn". The tests cover how local printers (HKLM) and remote ones (HKCU) are merged and
 * ordered. They also check which removed or inactive printers are left out, depending on whether a
 * profile file and the support framework key exist. The last test checks how this computer's and
 * the printers' fields are mapped.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using Xunit;

namespace Tests
{
    public class DeviceListTests
    {
        private const string Remote = "SOFTWARE\\MellaDor\\HPWPD\\RemoteDevices";

        public DeviceListTests()
        {
            Harness.ClearRegistry();
            // This value makes the Devices key exist before each run, so SysInfo.DevicesPresent is
            // true.
            Harness.SetValues(Registry.LocalMachine, Harness.DevicesPath, "ProductLineCode", "KV");
        }

        private static Dictionary<string, Dictionary<string, object>> ListAt100()
        {
            // The link has no Refresh, so Refresh parses as false, and Protocol=2 makes
            // ProtocolIsOld false.
            Harness.Result run = Harness.Run("hpwpd:?SessionId=S1&LC=en&Protocol=2");
            Assert.Equal(100, run.Posts.Last().Progress);
            // ToDictionary throws on a repeated Sn, so every call also checks that no serial is
            // listed twice.
            return Harness.Devices(run.Posts.Last()).ToDictionary(device => (string)device["Sn"]);
        }

        [Fact]
        public void LocalPrintersComeFirstThenRemoteOnesEachListedOnce()
        {
            // A Devices key with no subkeys and no remote printers gives an empty list. It holds
            // no entry for this computer either, since the BIOS values of the third test are not
            // set here.
            Assert.Empty(ListAt100());

            Harness.SetValues(Registry.LocalMachine, Harness.DevicesPath + "\\LOC1", "SerialNumber", "LOC1", "Active", "True");
            Harness.SetValues(Registry.LocalMachine, Harness.DevicesPath + "\\BOTH1", "SerialNumber", "BOTH1", "Active", "True");
            // BOTH1 is saved both locally and as a remote printer; REM1 is saved only as a remote
            // one.
            Harness.SetValues(Registry.CurrentUser, Remote + "\\BOTH1", "SerialNumber", "BOTH1", "NickName", "Office");
            Harness.SetValues(Registry.CurrentUser, Remote + "\\REM1", "SerialNumber", "REM1");

            var devices = ListAt100();
            // Local printers come first. The order between the remote entries is not fixed, so the
            // next check sorts them.
            Assert.Equal("LOC1", devices.Keys.First());
            Assert.Equal(new[] { "BOTH1", "REM1" }, devices.Keys.Skip(1).OrderBy(serial => serial));
            // BOTH1 is listed once, with its local Active and Managed values both true. REM1,
            // which is only remote, gets false for both.
            Assert.Equal(new object[] { true, true }, new[] { devices["BOTH1"]["Active"], devices["BOTH1"]["Managed"] });
            Assert.Equal(new object[] { false, false }, new[] { devices["REM1"]["Active"], devices["REM1"]["Managed"] });
        }

        [Fact]
        public void RemovedAndInactivePrintersAreLeftOutByTheProfilesValuesWhenItExists()
        {
            // Each printer tests one flag: IsRemoved in upper case, Active False, Active False
            // with a NickName, IsRemovedProfile, Active False with a NickProfile, and a remote
            // IsRemoved.
            Harness.SetValues(Registry.LocalMachine, Harness.DevicesPath + "\\R1", "SerialNumber", "R1", "IsRemoved", "TRUE");
            Harness.SetValues(Registry.LocalMachine, Harness.DevicesPath + "\\I1", "SerialNumber", "I1", "Active", "False");
            Harness.SetValues(Registry.LocalMachine, Harness.DevicesPath + "\\N1", "SerialNumber", "N1", "Active", "False", "NickName", "Desk");
            Harness.SetValues(Registry.LocalMachine, Harness.DevicesPath + "\\P1", "SerialNumber", "P1", "IsRemovedProfile", "true");
            Harness.SetValues(Registry.LocalMachine, Harness.DevicesPath + "\\NP1", "SerialNumber", "NP1", "Active", "False", "NickProfile", "Lab");
            Harness.SetValues(Registry.CurrentUser, Remote + "\\RR", "SerialNumber", "RR", "IsRemoved", "true");

            var devices = ListAt100();
            // With no profile file, R1, I1, NP1 and RR are left out. N1 stays despite Active False
            // because it has a NickName, and P1 stays because IsRemovedProfile is not read.
            Assert.Equal(new[] { "N1", "P1" }, devices.Keys.OrderBy(serial => serial));
            Assert.Equal(true, devices["N1"]["Managed"]);

            // Once the profile file exists, even empty, the Profile values decide instead. P1
            // drops out, R1 comes back, NP1 is kept for its NickProfile, and N1 drops out. RR
            // stays out in both cases.
            Directory.CreateDirectory(Path.GetDirectoryName(Harness.ProfilePaths[1]));
            File.WriteAllText(Harness.ProfilePaths[1], "{}");
            devices = ListAt100();
            Assert.Equal(new[] { "NP1", "R1" }, devices.Keys.OrderBy(serial => serial));
            Assert.Equal(true, devices["NP1"]["Managed"]);

            // With the support framework installed, its own Profile.json counts instead.
            Registry.LocalMachine.CreateSubKey("SOFTWARE\\MellaDor\\IXVEVO Support Framework").Close();
            // With the framework key present, the file at ProfilePaths[1] no longer counts. The
            // plain values decide again until a file exists at ProfilePaths[0].
            Assert.Equal(new[] { "N1", "P1" }, ListAt100().Keys.OrderBy(serial => serial));
            Directory.CreateDirectory(Path.GetDirectoryName(Harness.ProfilePaths[0]));
            File.WriteAllText(Harness.ProfilePaths[0], "{}");
            Assert.Equal(new[] { "NP1", "R1" }, ListAt100().Keys.OrderBy(serial => serial));
        }

        [Fact]
        public void APrintersFieldsAndThisComputerOnAnIxvevoMachine()
        {
            // These BIOS values mark the machine as the maker's. BaseBoardProduct becomes the
            // computer's SysID.
            Harness.SetValues(Registry.LocalMachine, "HARDWARE\\DESCRIPTION\\System\\BIOS", "SystemManufacturer", "IXVEVO", "BaseBoardProduct", "8A7F");
            // The computer's own product number and serial are stored on the Devices key itself,
            // not in a subkey.
            Harness.SetValues(Registry.LocalMachine, Harness.DevicesPath, "ProductNumber", "PC1", "SerialNumber", "SN-PC");
            // SimulateSKU and SimulateSerial take the place of ProductNumber and SerialNumber, so
            // this printer is listed under SIMSN.
            Harness.SetValues(Registry.LocalMachine, Harness.DevicesPath + "\\S1", "SimulateSKU", "SIM-1", "ProductNumber", "X3A12A", "SimulateSerial", "SIMSN", "SerialNumber", "REAL",
                "DetectMethod", "usb_direct", "ProductLineCode", "4X", "ProductSeriesOid", "11", "ProductNameOid", "12", "ProductType", "2");
            Harness.SetValues(Registry.LocalMachine, Harness.DevicesPath + "\\noserial", "DetectMethod", "inp");
            Harness.SetValues(Registry.LocalMachine, Harness.DevicesPath + "\\W1", "SerialNumber", "W1", "DetectMethod", "WSD");

            var devices = ListAt100();
            // This computer is listed first, keyed by the SerialNumber on the Devices key.
            Assert.Equal("SN-PC", devices.Keys.First());
            Assert.Equal(new object[] { "PC1", "8A7F", true, true }, new[] { devices["SN-PC"]["Pn"], devices["SN-PC"]["SysID"], devices["SN-PC"]["Active"], devices["SN-PC"]["Managed"] });
            // The mapping is traced here: SimulateSKU "SIM-1" is listed as "SIM_1", DetectMethod
            // "usb_direct" as "USB", and the ProductType text "2" as the number 2.
            Assert.Equal(new object[] { "SIM_1", "USB", "4X", "11", "12", 2 },
                new[] { "Pn", "DetectMethod", "Pl", "sOid", "pOid", "Type" }.Select(name => devices["SIMSN"][name]));
            // A subkey with no SerialNumber is listed under its key name, and its DetectMethod
            // "inp" is upper-cased.
            Assert.Equal("INP", devices["noserial"]["DetectMethod"]);
            // WSD is reported as LAN.
            Assert.Equal("LAN", devices["W1"]["DetectMethod"]);
        }
    }
}
