// Stand-in for the device-detection SDK's network and USB discovery: the devices "found" are those
// listed in the JSON file named by the environment variable DEVICE_DETECTION_STUB_FILE
// ([{"SerialNumber", "ModelNumber", "ModelName", "DetectMethod"}]) whose method is enabled.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Hp.Bridge.Client.SDKs.DeviceDetectionSDK.JsonObjects;
using IXVEVO.SupportFramework.Common.Utilities;

namespace Hp.Bridge.Client.SDKs.DeviceDetectionSDK
{
    public static class DeviceDetectionHelper
    {
        public static Task<DeviceDetectionResult> DeviceDetectionAsync(DeviceDetectionRequestParameters parameters)
        {
            return Task.Run(() =>
            {
                DeviceDetectionResult result = new DeviceDetectionResult { DeviceObject = new List<DeviceDetectionObjects>() };
                string file = Environment.GetEnvironmentVariable("DEVICE_DETECTION_STUB_FILE");
                if (string.IsNullOrEmpty(file) || !File.Exists(file))
                {
                    return result;
                }
                foreach (DeviceDetectionObjects device in SerializeUtil.Deserialize<List<DeviceDetectionObjects>>(File.ReadAllText(file)))
                {
                    string method = (device.DetectMethod ?? string.Empty).ToUpperInvariant();
                    if ((method.Contains("USB") && parameters.enableUSB) || (method.Contains("WSD") && parameters.enableWSD)
                        || (method.Contains("SNMP") && parameters.enableSNMP) || (method.Contains("SLP") && parameters.enableSLP))
                    {
                        result.DeviceObject.Add(device);
                    }
                }
                return result;
            });
        }
    }
}

namespace Hp.Bridge.Client.SDKs.DeviceDetectionSDK.JsonObjects
{
    public class DeviceDetectionRequestParameters
    {
        public bool enableSLP { get; set; }
        public bool enableSNMP { get; set; }
        public bool enableUSB { get; set; }
        public bool enableWSD { get; set; }
    }

    public class DeviceDetectionResult
    {
        public List<DeviceDetectionObjects> DeviceObject { get; set; }
    }

    public class DeviceDetectionObjects
    {
        public string SerialNumber { get; set; }
        public string ModelNumber { get; set; }
        public string ModelName { get; set; }
        public string DetectMethod { get; set; }
    }
}
