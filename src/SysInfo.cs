/*
 * CollectSystemInfo fills static fields from the registry BIOS key, the Win32_BIOS WMI class, the
 * Cryptography MachineGuid, the Devices key, the runtime and the support assistant key. ReadString
 * turns every missing key or value into an empty string. The fields keep their initial values
 * (empty, false, ProductType 1) until CollectSystemInfo runs. SetDevicesScanned creates the
 * Devices key, so the next CollectSystemInfo reports DevicesPresent as true.
 */
using System;
using System.Management;
using IXVEVO.SupportFramework.Common.Utilities;
using Microsoft.Win32;

namespace HPWPD.Utils
{
    /// <summary>
    /// What the state service is told about this computer, read from the registry, WMI and the runtime.
    /// </summary>
    internal static class SysInfo
    {
        /// <summary>
        /// True when the BIOS SystemManufacturer contains the maker name, ignoring case. It is
        /// false when the BIOS key or that value is absent, because ReadString then gives an empty
        /// string.
        /// </summary>
        public static bool IsHPMachine;
        public static string ProductName = string.Empty;
        public static string ProductNumber = string.Empty;
        /// <summary>
        /// Taken from the BIOS BaseBoardProduct value.
        /// </summary>
        public static string SysID = string.Empty;
        public static string SerialNumber = string.Empty;
        public static string UUID = string.Empty;
        /// <summary>
        /// True when the Devices key exists, that is once a scan has run on this computer.
        /// </summary>
        public static bool DevicesPresent;
        public static string ProductLineCode = string.Empty;
        /// <summary>
        /// 1 unless the Devices key itself holds a ProductType.
        /// </summary>
        public static int ProductType = 1;
        public static string OSVersion = string.Empty;
        public static string FrameworkVersion = string.Empty;
        public static string HPSAVersion = string.Empty;

        public static void CollectSystemInfo()
        {
            // OpenSubKey opens the key read-only and gives null when the key is absent; ReadString
            // handles that null.
            using (RegistryKey biosKey = Registry.LocalMachine.OpenSubKey("HARDWARE\\DESCRIPTION\\System\\BIOS"))
            {
                IsHPMachine = ReadString(biosKey, "SystemManufacturer").IndexOf("IXVEVO", StringComparison.OrdinalIgnoreCase) >= 0;
                ProductName = ReadString(biosKey, "SystemProductName");
                ProductNumber = ReadString(biosKey, "SystemSKU");
                SysID = ReadString(biosKey, "BaseBoardProduct");
            }
            // A WMI failure is logged only when debug logging is on. SerialNumber then keeps its
            // earlier value, which is empty on the first call.
            try
            {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT SerialNumber FROM Win32_BIOS"))
                {
                    // When WMI returns several BIOS objects the last one wins. When it returns
                    // none, SerialNumber is left unchanged.
                    foreach (ManagementBaseObject bios in searcher.Get())
                    {
                        // Convert.ToString gives an empty string for a null property, so Trim
                        // cannot fail here.
                        SerialNumber = Convert.ToString(bios["SerialNumber"]).Trim();
                    }
                }
            }
            catch (Exception e)
            {
                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("SysInfo - serial number not read from WMI: " + e.Message);
            }
            using (RegistryKey cryptographyKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Cryptography"))
            {
                UUID = ReadString(cryptographyKey, "MachineGuid");
            }
            using (RegistryKey devicesKey = Registry.LocalMachine.OpenSubKey(CommonUtils.LocalDevicesRegPath))
            {
                // This checks the key itself, not its subkeys, so it is true even when no printer
                // is saved, for example after SetDevicesScanned alone.
                DevicesPresent = devicesKey != null;
                // This is the value on the Devices key itself, which stands for this computer, not
                // a printer's value.
                ProductLineCode = ReadString(devicesKey, "ProductLineCode");
                // GetValue falls back to 1 when the value is missing. Convert.ToInt32 accepts a
                // DWORD or numeric text, so "2" gives 2.
                ProductType = Convert.ToInt32(devicesKey == null ? 1 : devicesKey.GetValue("ProductType", 1));
            }
            OSVersion = Environment.OSVersion.VersionString;
            // This is the version of the runtime that is executing.
            FrameworkVersion = Environment.Version.ToString();
            using (RegistryKey hpsaKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\MellaDor\\IXVEVO Support Assistant"))
            {
                HPSAVersion = ReadString(hpsaKey, "Version");
            }
        }

        /// <summary>
        /// Records that a scan has run: creates the Devices key and writes LastScanned (UTC).
        /// </summary>
        public static void SetDevicesScanned()
        {
            // CreateSubKey opens the key with write access, creating it first if it is missing,
            // and so needs write rights on HKLM.
            using (RegistryKey devicesKey = Registry.LocalMachine.CreateSubKey(CommonUtils.LocalDevicesRegPath))
            {
                // The "u" format does not convert to UTC itself; it is correct here only because
                // the time comes from UtcNow.
                devicesKey.SetValue("LastScanned", DateTime.UtcNow.ToString("u"));
            }
        }

        private static string ReadString(RegistryKey key, string name)
        {
            // The empty default covers a missing value. Convert.ToString writes a DWORD as decimal
            // text.
            return key == null ? string.Empty : Convert.ToString(key.GetValue(name, string.Empty));
        }
    }
}
