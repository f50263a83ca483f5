using System.Collections.Generic;
using System.Web.Script.Serialization;
using Hp.Bridge.Client.SDKs.DeviceDetectionSDK.JsonObjects;
using IXVEVO.SupportFramework.Common.Utilities;
using IXVEVO.SupportFramework.Service.Utilities;
using Microsoft.Win32;

namespace HPWPD.Utils
{
    /// <summary>
    /// Saves the printers that a scan found under the Devices key, one subkey a serial number with
    /// values named as DeviceInfo's properties, and looks up their product data.
    /// </summary>
    internal class HPSADeviceUtils
    {
        /// <summary>
        /// A printer whose product the service does not know is asked this many times at most.
        /// </summary>
        private const int MaxPIDSRetryCount = 3;

        private readonly List<DeviceDetectionObjects> detectedDevices;

        public HPSADeviceUtils(List<DeviceDetectionObjects> detectedDevices)
        {
            this.detectedDevices = detectedDevices;
        }

        /// <summary>
        /// Writes each detected printer (Active True; its other values stay) and sets Active False on
        /// every printer not detected. A null list, from a failed or timed-out scan, changes nothing.
        /// </summary>
        public void SaveHSAValuesToRegistry()
        {
            if (detectedDevices == null) return;
            using (RegistryKey devicesKey = Registry.LocalMachine.CreateSubKey(CommonUtils.LocalDevicesRegPath))
            {
                List<string> detectedKeys = new List<string>();
                foreach (DeviceDetectionObjects device in detectedDevices)
                {
                    DeviceInfo info = new DeviceInfo { SerialNumber = device.SerialNumber, ProductNumber = device.ModelNumber, ProductName = device.ModelName, DetectMethod = device.DetectMethod, Active = true };
                    using (RegistryKey printerKey = devicesKey.CreateSubKey(info.SerialNumber))
                    {
                        SaveValues(printerKey, info, "SerialNumber", "ProductNumber", "ProductName", "DetectMethod", "Active");
                    }
                    detectedKeys.Add(info.SerialNumber.ToLowerInvariant());
                }
                foreach (string keyName in devicesKey.GetSubKeyNames())
                {
                    if (detectedKeys.Contains(keyName.ToLowerInvariant())) continue;
                    using (RegistryKey printerKey = devicesKey.OpenSubKey(keyName, true))
                    {
                        SaveValues(printerKey, new DeviceInfo { Active = false }, "Active");
                    }
                }
            }
        }

        /// <summary>
        /// Asks the state service's GetProductInfo for each printer without a ProductLineCode and
        /// saves the answer; a printer with no answer counts one more try in PIDSRetryCount.
        /// </summary>
        public void GetAndSavePIDValuesToRegistry()
        {
            using (RegistryKey devicesKey = Registry.LocalMachine.OpenSubKey(CommonUtils.LocalDevicesRegPath, true))
            {
                if (devicesKey == null) return;
                // DeviceInfo is not public, which DataContractJsonSerializer (SerializeUtil) requires.
                JavaScriptSerializer json = new JavaScriptSerializer();
                foreach (string keyName in devicesKey.GetSubKeyNames())
                {
                    using (RegistryKey printerKey = devicesKey.OpenSubKey(keyName, true))
                    {
                        int retryCount;
                        int.TryParse((string)printerKey.GetValue("PIDSRetryCount", "0"), out retryCount);
                        if (!string.IsNullOrEmpty((string)printerKey.GetValue("ProductLineCode", string.Empty)) || retryCount >= MaxPIDSRetryCount) continue;

                        string serialNumber = (string)printerKey.GetValue("SerialNumber", keyName);
                        string answer = AWS.WebPost(json.Serialize(new { ProductNumber = (string)printerKey.GetValue("ProductNumber", string.Empty), SerialNumber = serialNumber }), "GetProductInfo", AWS.WebHostV1);
                        if (string.IsNullOrEmpty(answer))
                        {
                            if (DebugLog.IsDebug) DebugLog.LogDebugMessage("HPSADeviceUtils - no product info for " + serialNumber);
                            printerKey.SetValue("PIDSRetryCount", (retryCount + 1).ToString());
                            continue;
                        }
                        SaveValues(printerKey, json.Deserialize<DeviceInfo>(answer), "ProductLineCode", "ProductSeriesOid", "ProductNameOid", "ProductType");
                        printerKey.DeleteValue("PIDSRetryCount", false);
                    }
                }
            }
        }

        /// <summary>
        /// Writes the named DeviceInfo properties that have a value, as strings ("True"/"False" for flags).
        /// </summary>
        private static void SaveValues(RegistryKey key, DeviceInfo info, params string[] names)
        {
            foreach (string name in names)
            {
                object value = typeof(DeviceInfo).GetProperty(name).GetValue(info);
                if (value != null) key.SetValue(name, value.ToString());
            }
        }
    }
}
