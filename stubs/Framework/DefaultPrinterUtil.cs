// Stand-in for the IXVEVO support assistant's default-printer rule, which asks the Windows print
// spooler: there is no spooler here, so the list is returned as it came.
using System.Collections.Generic;
using Hp.Bridge.Client.SDKs.DeviceDetectionSDK.JsonObjects;

namespace IXVEVO.SupportAssistant.Engine.Utils
{
    public class DefaultPrinterUtil
    {
        public List<DeviceDetectionObjects> SetDefaultPrinter(List<DeviceDetectionObjects> detectedDevices)
        {
            return detectedDevices;
        }
    }
}
