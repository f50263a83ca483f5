/*
 * Collects identity data for this machine and its printers, runs a printer scan when asked, and
 * posts the results as JSON state data to a web service, reporting progress as it goes. Detect
 * drives the sequence: it gathers system info, posts an early message at progress 50 or 0, may
 * await StartDeviceDetection, then posts the device list read back from the registry at progress
 * 100 and exits the process. StartDeviceDetection picks one of two scanners, and only the
 * in-process scan's results are handed to HPSADeviceUtils to be saved in the registry.
 * GetDevicesList later reads a current-user tree of remote devices and a local-machine tree of
 * local devices to build the final array. GetDeviceFromRegKey decides, key by key, whether a
 * device is listed, active and managed, and assembles its JSON object by string concatenation.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Windows.Forms;
using System.Runtime.Serialization.Json;
using System.Management;
using System.Web.Script.Serialization;
using System.Resources;
using System.Security;
using System.Security.Cryptography;
using Microsoft.Win32;
using IXVEVO.SupportFramework.Common.Utilities;
using Hp.Bridge.Client.SDKs.DeviceDetectionSDK;
using Hp.Bridge.Client.SDKs.DeviceDetectionSDK.JsonObjects;
using IXVEVO.ProfileService.Models;
using IXVEVO.SupportAssistant.Engine.Utils;
using IXVEVO.SupportFramework.Service.Utilities;
using HPWPD.Utils;

namespace HPWPD.Utils
{
    /// <summary>
    /// All members are static and share state only through SysInfo and CommandLineParser. SysInfo
    /// must be filled by CollectSystemInfo before the other methods read it, which Detect does
    /// first.
    /// </summary>
    class DeviceDetection
    {
        /// <summary>
        /// On the normal path this ends the process with exit code 0 once the final post is made,
        /// so code awaiting it does not resume. Exceptions from the in-process scan are caught
        /// inside StartDeviceDetection, so the 100 post is still reached after a failed or
        /// timed-out scan.
        /// </summary>
        public async static Task Detect()
        {
            // Must run first, because every later step reads SysInfo fields such as IsHPMachine,
            // DevicesPresent, UUID and ProductNumber.
            SysInfo.CollectSystemInfo();
            // The system entry is only built on an IXVEVO machine; otherwise the list is empty
            // and PostDevicesData sends "[]" in its place. The product number and name are
            // URL-encoded, but the serial number and product line are inserted as they stand.
            string sysInfo = SysInfo.IsHPMachine ? "[{\"Pn\": \"" + System.Web.HttpUtility.UrlEncode(FormatProductNumber(SysInfo.ProductNumber)) + "\",\"Sn\": \"" + SysInfo.SerialNumber + "\",\"Pl\": \"" + SysInfo.ProductLineCode + "\",\"PName\": \"" + System.Web.HttpUtility.UrlEncode(SysInfo.ProductName) + "\",\"sOid\": \"" + string.Empty + "\",\"pOid\": \"" + string.Empty + "\",\"Managed\": false,\"Type\": " + SysInfo.ProductType.ToString() + "}]" : string.Empty;
            if (!SysInfo.DevicesPresent)        //device specific registry key is not exists at 1st place, First time post only sysInfo with 50 progress
            {
                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Devices key not present, so sending sysInfo alone with 50% progress: \r\n" + sysInfo);
                // Forcing Refresh makes the scan below run on this first run even if the command
                // line did not ask for one.
                CommandLineParser.Refresh = true;
                PostDevicesData(sysInfo, 50);
            }
            else
            {   //0 progress only claim when protocol is latest
                if (!CommandLineParser.ProtocolIsOld)
                {
                    // With an old protocol nothing is posted at this point, so the service sees
                    // only the final 100 post.
                    PostDevicesData(sysInfo, 0);
                }
            }
            if (CommandLineParser.Refresh)
            {
                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Refresh flag is true, running device scan now");
                // The command-line timeout is passed through unchanged; StartDeviceDetection
                // clamps it to its allowed range.
                await StartDeviceDetection(CommandLineParser.Timeout);
            }
            //device detection is done, get final devices data
            PostDevicesData(GetDevicesList(), 100);

            // The device list posted just before this line is read from the registry, so it
            // reflects whatever the scan saved there.
            Environment.Exit(0);

        }


        /// <summary>
        /// Cancel procedures
        /// </summary>
        public static void Cancel()
        {
            //only post with -1 progress when protocol is latest
            if (!CommandLineParser.ProtocolIsOld)
            {
                // PostDevicesData turns the empty list into "[]", so the service receives progress
                // -1 with an empty array.
                PostDevicesData(string.Empty, -1);
            }
        }
        /// <summary>
        /// Replace invalid characters with underscore
        /// </summary>
        /// <param name="productNumber"></param>
        /// <returns></returns>
        private static string FormatProductNumber(string productNumber)
        {
            // A null or empty number gives an empty string rather than throwing.
            if (string.IsNullOrEmpty(productNumber)) return string.Empty;
            char[] productNumberChars = null;
            // Only the first 15 characters are kept, e.g. a 20-character number is cut to 15
            // before characters are replaced.
            if (productNumber.Length > 15)
            {
                productNumberChars = productNumber.Substring(0, 15).ToCharArray();
            }
            else
            {
                productNumberChars = productNumber.ToCharArray();
            }
            for (int i = 0; i < productNumberChars.Length; i++)
            {
                char letter = productNumberChars[i];
                // Letters and digits (as char.IsLetterOrDigit sees them), underscore, hash and
                // space are kept; anything else becomes '_'. For example "ABC-12/3" gives
                // "ABC_12_3". The length never changes.
                if (!char.IsLetterOrDigit(letter) && letter != '_' && letter != '#' && letter != ' ')
                {
                    productNumberChars[i] = '_';
                }
            }
            return new string(productNumberChars);
        }

        /// <summary>
        /// Builds one SetCacheRequest from the command-line session values and SysInfo, serializes
        /// it and posts it synchronously to the SetStateData endpoint. Every exception, from
        /// building, serializing, posting or parsing, is caught and logged only when debug logging
        /// is on, so callers cannot tell whether the post succeeded.
        /// </summary>
        internal static void PostDevicesData(string devicesList, int progress)
        {
            try
            {
                CacheInterchange cache = new CacheInterchange();
                cache.SessionId = CommandLineParser.SessionId;
                cache.Source = CommandLineParser.Source;
                cache.Context = CommandLineParser.Context;
                cache.Progress = progress;
                cache.TimeOut = CommandLineParser.Timeout;
                // A null or empty list becomes "[]", so StateData always holds JSON array text.
                cache.StateData = !string.IsNullOrEmpty(devicesList) ? devicesList : "[]";
                cache.UUID = SysInfo.UUID;
                cache.CountryCode = CommandLineParser.CC;
                // Only the first two characters of the language code are sent, e.g. "en-US" gives
                // "en".
                cache.LanguageCode = CommandLineParser.LC.Substring(0, 2);
                cache.OperatingSystem = SysInfo.OSVersion;
                // Same truncation and character replacement as the Pn field built in Detect, but
                // without URL encoding.
                cache.ProductNumber = FormatProductNumber(SysInfo.ProductNumber);
                cache.PL = SysInfo.ProductLineCode;
                // Reports the version of the running assembly.
                cache.Version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
                cache.Framework = SysInfo.FrameworkVersion;
                cache.Hpsa = SysInfo.HPSAVersion;
                SetCacheRequest setCacheRequest = new SetCacheRequest()
                {
                    CacheDetails = cache
                };
                string payload = SerializeUtil.Serialize<SetCacheRequest>(setCacheRequest);
                DebugLog.LogDebugMessage("Sending paload: " + payload);
                string responseString = AWS.WebPost(payload, "SetStateData", AWS.WebHostV1);
                if (string.IsNullOrEmpty(responseString))
                {
                    if (DebugLog.IsDebug) DebugLog.LogDebugMessage("SetStateData's response is null or empty");
                }
                else
                {
                    // A parsed response with an empty FaultItemList counts as success, and any
                    // fault items count as failure. In every case the outcome is only logged.
                    var response = SerializeUtil.Deserialize<SetCacheResponse>(responseString);
                    if (response == null)
                    {
                        if (DebugLog.IsDebug) DebugLog.LogDebugMessage("SetStateData's response is not null,but parsed as null");
                    }
                    else if (response.FaultItemList.Count == 0)
                    {
                        //All succeed
                        DebugLog.LogDebugMessage("SetStateData sucessful: \r\n" + responseString);
                    }
                    else
                    {
                        DebugLog.LogDebugMessage("SetStateData failed with fulowing error: \r\n" + responseString);
                    }
                }
            }
            catch (Exception e)
            {
                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Exception in PostDevicesData method:" + e.Message);
            }
        }

        /// <summary>
        /// Setup necessary registry key and value before sending json to WPD cloud.
        /// </summary>
        private async static Task StartDeviceDetection(int timeout)
        {
            if (DebugLog.IsDebug) DebugLog.LogDebugMessage("DeviceDetection - StartDeviceDetection() - ENTRY");
            // Timeouts outside 20 to 120 seconds, bounds inclusive, fall back to 30. For example
            // 10 gives 30, 60 stays 60 and 121 gives 30.
            int newTimeout = timeout;
            if (timeout < 20 || timeout > 120)
            {
                newTimeout = 30;
            }
            // When CommonUtils.HPSSFIsInstalled returns true, detection goes to the service
            // manager and the method returns before the registry saves below.
            if (CommonUtils.HPSSFIsInstalled())
            {
                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("DeviceDetection - StartDeviceDetection() - Do SSF device detection.");
                DeviceDetectionSSF(newTimeout);
                return;
            }

            // Stays null when the scan throws or times out, and HPSADeviceUtils is then built with
            // null.
            List<DeviceDetectionObjects> detectedDeviceList = null;

            try
            {
                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("DeviceDetection - StartDeviceDetection() - Do HSA device detection.");
                // DeviceDetectionHSA throws TimeoutException when the scan takes longer than
                // newTimeout seconds. The catch below logs that and execution still continues to
                // the registry step.
                detectedDeviceList = await DeviceDetectionHSA(newTimeout);
                if (detectedDeviceList != null && detectedDeviceList.Count > 0)
                {
                    
                    StringBuilder sbDDResult = new StringBuilder();
                    sbDDResult.AppendLine("DeviceDetection - StartDeviceDetection() - HSA detected printer count: " + detectedDeviceList.Count);
                    for (int i = 0; i < detectedDeviceList.Count; i++)
                    {
                        sbDDResult.AppendLine("DeviceDetection - StartDeviceDetection() - HSA detected printer [" + i + "] " + detectedDeviceList[i].SerialNumber + ", " + detectedDeviceList[i].ModelNumber + ", " + detectedDeviceList[i].ModelName);
                    }
                    if (DebugLog.IsDebug) DebugLog.LogDebugMessage(sbDDResult.ToString());
                    // check and set WSD printer as default printer [start]
                    DefaultPrinterUtil defaultPrinterUtil = new DefaultPrinterUtil();
                    // The list returned here replaces the scanned one, so it is this list that is
                    // saved to the registry below.
                    detectedDeviceList = defaultPrinterUtil.SetDefaultPrinter(detectedDeviceList);
                    // check and set WSD printer as default printer [end]

                }
                else if (DebugLog.IsDebug) DebugLog.LogDebugMessage("StartDeviceDetection() - HSA device detection returned 0 device!");
            }
            catch ( Exception e )
            {
                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("DeviceDetection - StartDeviceDetection() - HSA device detection exception: " + e.Message);
            }

            // Runs even after a failed scan, so the save methods then receive a null or empty
            // list.
            HPSADeviceUtils deviceUtils = new HPSADeviceUtils(detectedDeviceList);

            deviceUtils.SaveHSAValuesToRegistry();
            deviceUtils.GetAndSavePIDValuesToRegistry();
        }
        /// <summary>
        /// Calls the service manager through DynamicInvoke. It first obtains the Instance member
        /// with no target object, then calls StartDeviceDetections on the returned object with the
        /// timeout and "0". The call runs synchronously and its result is only logged.
        /// </summary>
        private static void DeviceDetectionSSF(int timeout)
        {
            if (DebugLog.IsDebug) DebugLog.LogDebugMessage("DeviceDetectionSSF() - ENTRY");
            string serviceManagerAssemblyName = "IXVEVO.SupportFramework.ServiceManager";
            string serviceManagerClassName = "IXVEVO.SupportFramework.ServiceManager.Interfaces.ServiceInterface";
            object serviceInstance = DynamicInvoke.Invoke(serviceManagerAssemblyName, serviceManagerClassName, "Instance", null, null, false);
            object result = DynamicInvoke.Invoke(serviceManagerAssemblyName, serviceManagerClassName, "StartDeviceDetections", new object[] { timeout, "0" }, serviceInstance, true);
            if (DebugLog.IsDebug) DebugLog.LogDebugMessage("DeviceDetectionSSF() - StartDeviceDetections return: " + result.ToString());
        }


        /// <summary>
        /// Starts the SDK scan with SLP, SNMP, USB and WSD discovery all enabled, then races it
        /// against a delay of timeout seconds. It returns the detected device list, null when the
        /// SDK returns no result, or throws TimeoutException when the delay wins.
        /// </summary>
        private async static Task<List<DeviceDetectionObjects>> DeviceDetectionHSA(int timeout)
        {
            if (DebugLog.IsDebug) DebugLog.LogDebugMessage("DeviceDetection - DeviceDetectionHSA() - ENTRY");
            DeviceDetectionRequestParameters ddRequestParameters = new DeviceDetectionRequestParameters();
            ddRequestParameters.enableSLP = true;
            ddRequestParameters.enableSNMP = true;
            ddRequestParameters.enableUSB = true;
            ddRequestParameters.enableWSD = true;
            Task<DeviceDetectionResult> detectionTask = DeviceDetectionHelper.DeviceDetectionAsync(ddRequestParameters);
            using (var timeoutCTS = new System.Threading.CancellationTokenSource())
            {
                // WhenAny completes with whichever task finishes first, and comparing it with
                // detectionTask tells a finished scan from an elapsed delay. For example, timeout
                // 30 gives a 30000 ms delay.
                if ( await Task.WhenAny( detectionTask, Task.Delay( timeout * 1000, timeoutCTS.Token ) ) == detectionTask)
                {
                    // Cancels the pending delay once the scan has won, so the timer does not keep
                    // running.
                    timeoutCTS.Cancel();
                    // The task is already complete, so this await only unwraps the result or
                    // rethrows the scan's own exception.
                    var ddResult = await detectionTask;
                    if (ddResult == null)
                    {
                        if (DebugLog.IsDebug) DebugLog.LogDebugMessage("DeviceDetection - DeviceDetectionHSA() - HSA API DeviceDetectionAsync returned null!");
                        return null;
                    }
                    else
                    {
                        if (DebugLog.IsDebug) DebugLog.LogDebugMessage("DeviceDetection - DeviceDetectionHSA() - HSA API DeviceDetectionAsync succeed");
                    }
                    try
                    {
                        // The devices are marked as scanned only after a non-null result. A
                        // failure here is logged and does not stop the list from being returned.
                        SysInfo.SetDevicesScanned();
                    }
                    catch ( Exception e )
                    {
                        if (DebugLog.IsDebug) DebugLog.LogDebugMessage("DeviceDetection - StartDeviceDetection() - SetDevicesScanned Exception: " + e.Message);
                    }
                    return ddResult.DeviceObject;

                }
                else
                {
                    if (DebugLog.IsDebug) DebugLog.LogDebugMessage("DeviceDetection - DeviceDetectionHSA() - HSA API DeviceDetectionAsync timeout (" + timeout + ")!");
                    // StartDeviceDetection catches and logs this exception, then goes on to save a
                    // null list.
                    throw new TimeoutException("Device detection timeout!");
                }
            }
        }

        /// <summary>
        /// remote devices.
        /// </summary>
        private static string GetDevicesList()
        {
            // Local entries come first in the returned array and remote ones after, e.g. one local
            // and two remote entries give "[L,R1,R2]".
            string devicesNodes = string.Empty;
            string remoteDevicesNodes = string.Empty;
            string localDevicesNodes = string.Empty;
            // Counts the entries added so far, starting at 1, and is passed to each
            // GetDeviceFromRegKey call.
            int deviceCounter = 1;
            // Only names of keys that actually produced an entry are added, and List.Contains
            // compares them case-sensitively. A remote key skipped because IsRemoved is true
            // therefore does not suppress the local key of the same name.
            List<string> remoteList = new List<string>();  //to be used to avoid duplicate local devices
            try
            {
                // A missing key opens as null and is skipped, which leaves no remote entries.
                using (RegistryKey remoteKey = Registry.CurrentUser.OpenSubKey(CommonUtils.RemoteDevicesRegPath))
                {
                    if (remoteKey != null)
                    {
                        foreach (string keyName in remoteKey.GetSubKeyNames())
                        {
                            using (RegistryKey deviceKey = remoteKey.OpenSubKey(keyName))
                            {
                                string deviceStr = GetDeviceFromRegKey(deviceKey, deviceCounter, true);
                                if (deviceStr != string.Empty)
                                {
                                    if (string.IsNullOrEmpty(remoteDevicesNodes))
                                    {
                                        remoteDevicesNodes = deviceStr;
                                    }
                                    else
                                    {
                                        remoteDevicesNodes = remoteDevicesNodes + "," + deviceStr;
                                    }
                                    ++deviceCounter;
                                    remoteList.Add(keyName);
                                }
                            }
                        }
                    }
                }
                // The local tree's top key is listed as a device itself, and it is also the parent
                // of the per-printer subkeys.
                using (RegistryKey deviceKey = Registry.LocalMachine.OpenSubKey(CommonUtils.LocalDevicesRegPath))
                {
                    string deviceStr = null;
                    if ( deviceKey != null)
                    {
                        // The same Devices key is read first as a device entry.
                        // GetDeviceFromRegKey returns empty for it on a machine that is not
                        // IXVEVO.
                        deviceStr = GetDeviceFromRegKey(deviceKey, deviceCounter, false);  //1st get for main device
                        if (deviceStr != string.Empty)
                        {
                            if (string.IsNullOrEmpty(localDevicesNodes))
                            {
                                localDevicesNodes = deviceStr;
                            }
                            else
                            {
                                localDevicesNodes = localDevicesNodes + "," + deviceStr;
                            }
                            ++deviceCounter;
                        }

                        foreach (string keyName in deviceKey.GetSubKeyNames())
                        {
                            // Skips a local subkey whose name was already listed from the remote
                            // tree.
                            if (remoteList.Contains(keyName)) continue;

                            using (RegistryKey printerKey = deviceKey.OpenSubKey(keyName))
                            {
                                deviceStr = GetDeviceFromRegKey(printerKey, deviceCounter, false);
                                if (deviceStr != string.Empty)
                                {
                                    if (string.IsNullOrEmpty(localDevicesNodes))
                                    {
                                        localDevicesNodes = deviceStr;
                                    }
                                    else
                                    {
                                        localDevicesNodes = localDevicesNodes + "," + deviceStr;
                                    }
                                    ++deviceCounter;
                                    remoteList.Add(keyName);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A registry failure stops collection at that point but keeps the entries gathered
                // so far, so a partial list is still returned.
                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Exception in SetKeysforDevices method:" + ex.Message);
            }

            //if there is no local devices,and remote devices contains all devices.
            devicesNodes = localDevicesNodes;
            // With no local entries the remote list is used alone, and with no entries at all the
            // result is "[]".
            if (string.IsNullOrEmpty(devicesNodes))
            {
                devicesNodes = remoteDevicesNodes;
            }
            else
            {
                if (!string.IsNullOrEmpty(remoteDevicesNodes))
                {
                    devicesNodes = devicesNodes + "," + remoteDevicesNodes;
                }
            }
            return "[" + devicesNodes + "]";
        }
        /// <summary>
        /// Get string value from registry,then compose string for printers node which is to be used as json data
        /// </summary>
        /// <param name="deviceKey"></param>
        /// <param name="deviceCounter"></param>
        /// <param name="isRemote"></param>
        /// <returns></returns>
        private static string GetDeviceFromRegKey(RegistryKey deviceKey, int deviceCounter, bool isRemote)
        {
            // Returns one JSON object for the device in deviceKey, or an empty string when the key
            // should not be listed. The checks run in order: the main-device gate, then the
            // removed flag, then inactive-without-nickname (local keys only). Active and Managed
            // are settled before the product values are read.
            bool isMainDevice = false;
            // Takes the last segment of the key path, ignoring a trailing backslash, e.g.
            // "...\\Devices\\ABC123" gives "ABC123".
            string LastKeyName = deviceKey.Name.TrimEnd('\\').Substring(deviceKey.Name.TrimEnd('\\').LastIndexOf("\\") + 1);
            // A key named "Devices" is the main device, and it is listed only on an IXVEVO
            // machine.
            if (string.Compare(LastKeyName, "Devices", true) == 0)
            {
                if (SysInfo.IsHPMachine)
                {
                    isMainDevice = true;
                }
                else
                {
                    return string.Empty;
                }
            }
            // A missing Active value reads as empty and becomes "False" further down unless it is
            // set to "True".
            string isActive = (string)deviceKey.GetValue("Active", string.Empty);
            string profilePath = string.Empty;
            bool isProfileExist = false;
            // Which profile path is checked depends on CommonUtils.HPSSFIsInstalled. Whether that
            // file exists decides which removal and nickname values are read for local keys.
            if (CommonUtils.HPSSFIsInstalled())
            {
                profilePath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData) + "\\MellaDor\\IXVEVO Support Framework\\Profile\\Profile.json";
            }
            else
            {
                profilePath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData) + "\\Packages\\AD2F1837.HPSupportAssistant_v10z8vjag6ke6\\LocalCache\\Profile\\Profile.json";
            }
            isProfileExist = File.Exists(profilePath);
            // If IsRemoved/IsRemovedProfile is "true", then return nothing.
            if (isRemote)
            {
                // A remote key is dropped only when IsRemoved equals "True", ignoring case. No
                // nickname or Active check applies to remote keys.
                if (string.Compare((string)deviceKey.GetValue("IsRemoved", string.Empty), "True", true) == 0)
                {
                    return string.Empty;
                }
            }
            else
            {
                string nick = string.Empty;
                string isRemoved = string.Empty;
                // When the profile file exists, IsRemovedProfile and NickProfile are used;
                // otherwise IsRemoved and NickName are used.
                if (isProfileExist)
                {
                    isRemoved = (string)deviceKey.GetValue("IsRemovedProfile", string.Empty);
                    nick = (string)deviceKey.GetValue("NickProfile", string.Empty);
                }
                else
                {
                    isRemoved = (string)deviceKey.GetValue("IsRemoved", string.Empty);
                    nick = (string)deviceKey.GetValue("NickName", string.Empty);
                }
                if (string.Compare(isRemoved, "True", true) == 0)
                {
                    return string.Empty;
                }
                //If active value is False and no nick name.
                if (string.Compare(isActive, "False", true) == 0 && string.IsNullOrEmpty(nick))
                {
                    return string.Empty;
                }
            }

            // To support NMU/USB IXVEVO Printers detected during Main/Local device check.
            if (isRemote)
            {
                // A remote device counts as active when the local-machine key of the same name has
                // Active "True". A missing key or value leaves the remote key's own value in
                // place.
                using (RegistryKey devicePrinterKey = Registry.LocalMachine.OpenSubKey(CommonUtils.LocalDevicesRegPath + LastKeyName))
                {
                    if (devicePrinterKey != null && string.Compare((string)devicePrinterKey.GetValue("Active", "False"), "True", true) == 0)
                    {
                        isActive = "True";
                    }
                }
            }
            else if (isMainDevice)
            {
                // The main device is always reported active.
                isActive = "True";
            }
            // Empty Active becomes "False", so the lower-cased value is written into the JSON as a
            // bare boolean.
            if (string.IsNullOrEmpty(isActive))
            {
                isActive = "False";
            }

            // Managed IXVEVO printer need to be shown after reboot if state of device is "Pending", so set "Managed" to "true" if NickName exists.
            string managed = "false";
            // A remote key is managed when it has a NickName. A local key is managed when it has
            // NickProfile (if the profile exists) or otherwise NickName. Failing that, the main
            // device's state depends on which support apps are reported installed.
            if (isRemote)
            {
                if (!string.IsNullOrEmpty((string)deviceKey.GetValue("NickName", string.Empty)))
                {
                    managed = "true";
                }
            }
            else
            {
                if (isProfileExist)
                {
                    if (!string.IsNullOrEmpty((string)deviceKey.GetValue("NickProfile", string.Empty)))
                    {
                        managed = "true";
                    }
                }
                else if (!string.IsNullOrEmpty((string)deviceKey.GetValue("NickName", string.Empty)))
                {
                    managed = "true";
                }
                else if (isMainDevice)
                {
                    // The main device is managed when HPSADesktopIsInstalled is true or
                    // HPSSFIsInstalled is false. It stays unmanaged only when the second app is
                    // installed and the first is not.
                    if (CommonUtils.HPSADesktopIsInstalled())
                    {
                        managed = "true";
                    }
                    else if (!CommonUtils.HPSSFIsInstalled())
                    {
                        managed = "true";
                    }
                }
            }

            // A SimulateSKU value overrides ProductNumber when present, and the fallback is
            // ProductNumber or empty.
            string productNumber = (string)deviceKey.GetValue("SimulateSKU", deviceKey.GetValue("ProductNumber", string.Empty));
            string productName = (string)deviceKey.GetValue("ProductName", string.Empty);
            string productlineCode = (string)deviceKey.GetValue("ProductLineCode", string.Empty);
            string productSeriesOid = (string)deviceKey.GetValue("ProductSeriesOid", string.Empty);
            string productNameOid = (string)deviceKey.GetValue("ProductNameOid", string.Empty);
            // ProductType defaults to "1" and is written into the JSON unquoted, so it is expected
            // to hold a number.
            string productType = (string)deviceKey.GetValue("ProductType", "1");
            string detectMethod = FormatDetectMethod((string)deviceKey.GetValue("DetectMethod", string.Empty));
            // SimulateSerial likewise overrides SerialNumber. With neither value present, the
            // key's own name is used as the serial, e.g. "ABC123".
            string serialNumber = (string)deviceKey.GetValue("SimulateSerial", deviceKey.GetValue("SerialNumber", string.Empty));
            if (serialNumber == string.Empty)
            {
                serialNumber = LastKeyName;
            }

            if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Composing deviceStr for " + serialNumber);
            // Only the product number and name are URL-encoded. SysID is inserted only for the
            // main device, between pOid and Managed. Managed, Type and Active are written as
            // unquoted literals.
            string deviceStr = "{\"Pn\": \"" + HttpUtility.UrlEncode(FormatProductNumber(productNumber)) + "\",\"Sn\": \"" + serialNumber + "\",\"Pl\": \"" + productlineCode
                              + "\",\"PName\": \"" + HttpUtility.UrlEncode(productName) + "\",\"sOid\": \"" + productSeriesOid
                              + "\",\"pOid\": \"" + productNameOid + (isMainDevice ? "\",\"SysID\": \"" + SysInfo.SysID : string.Empty) 
                              + "\",\"Managed\": " + managed
                              + ",\"Type\": " + productType
                              + ",\"DetectMethod\": \"" + detectMethod
                              + "\",\"Active\": " + isActive.ToLowerInvariant() + "}";
            return deviceStr;
        }
        /// <summary>
        /// Format detectMethod for service payload.
        /// </summary>
        /// <param name="detectMethod"></param>
        /// <returns></returns>
        private static string FormatDetectMethod(string detectMethod)
        {
            // Maps the stored method to one of three service values, ignoring case. Anything
            // containing USB gives "USB", exactly "INP" gives "INP", and any other non-empty text
            // gives "LAN". For example "usb-direct" gives "USB", "wsd" gives "LAN", and empty
            // stays empty.
            if (string.IsNullOrEmpty(detectMethod)) return string.Empty;

            if (detectMethod.ToUpper().Contains("USB")) { return "USB"; }
            if (detectMethod.ToUpper() == "INP") { return "INP"; }
            return "LAN";
        } 

    }
}
