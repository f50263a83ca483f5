// Replacement for the IXVEVO support framework's common utilities (not to be had): logging,
// JSON, reflection calls and the registry paths that HPWPD shares with the other IXVEVO products.
using System;
using System.Configuration;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization.Json;
using System.Text;
using Microsoft.Win32;

namespace IXVEVO.SupportFramework.Common.Utilities
{
    public static class DebugLog
    {
        /// <summary>
        /// True when the application setting "Debug" is "true".
        /// </summary>
        public static bool IsDebug = string.Equals(ConfigurationManager.AppSettings["Debug"], "true", StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// Appends a time-stamped line to HPWPD.log in the temp folder. Logging never throws.
        /// </summary>
        public static void LogDebugMessage(string message)
        {
            try
            {
                File.AppendAllText(Path.Combine(Path.GetTempPath(), "HPWPD.log"), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + message + Environment.NewLine);
            }
            catch (Exception)
            {
            }
        }
    }

    public static class SerializeUtil
    {
        public static string Serialize<T>(T value)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                new DataContractJsonSerializer(typeof(T)).WriteObject(stream, value);
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        public static T Deserialize<T>(string json)
        {
            using (MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(json)))
            {
                return (T)new DataContractJsonSerializer(typeof(T)).ReadObject(stream);
            }
        }
    }

    public static class DynamicInvoke
    {
        /// <summary>
        /// Loads the assembly by name and calls the method, or reads the property, of the class on
        /// the instance (null for a static member). Returns null when any step fails.
        /// </summary>
        public static object Invoke(string assemblyName, string className, string memberName, object[] parameters, object instance, bool isMethod)
        {
            try
            {
                Type type = Assembly.Load(assemblyName).GetType(className, true);
                if (isMethod)
                {
                    return type.GetMethod(memberName).Invoke(instance, parameters);
                }
                return type.GetProperty(memberName).GetValue(instance, parameters);
            }
            catch (Exception e)
            {
                DebugLog.LogDebugMessage("DynamicInvoke of " + className + "." + memberName + " failed: " + e.Message);
                return null;
            }
        }
    }

    public static class CommonUtils
    {
        /// <summary>
        /// HKLM: the key itself stands for this computer, its subkeys (named by serial) for the printers.
        /// </summary>
        public const string LocalDevicesRegPath = "SOFTWARE\\MellaDor\\HPWPD\\Devices\\";

        /// <summary>
        /// HKCU: one subkey a remote printer.
        /// </summary>
        public const string RemoteDevicesRegPath = "SOFTWARE\\MellaDor\\HPWPD\\RemoteDevices";

        public static bool HPSSFIsInstalled()
        {
            return KeyExists("SOFTWARE\\MellaDor\\IXVEVO Support Framework");
        }

        public static bool HPSADesktopIsInstalled()
        {
            return KeyExists("SOFTWARE\\MellaDor\\IXVEVO Support Assistant");
        }

        private static bool KeyExists(string path)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(path))
            {
                return key != null;
            }
        }
    }
}
