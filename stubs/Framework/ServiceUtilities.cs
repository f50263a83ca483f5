// Replacement for the IXVEVO support framework's service utilities (not to be had): JSON posts to
// the cloud state service.
using System;
using System.Configuration;
using System.Net;
using System.Text;
using IXVEVO.SupportFramework.Common.Utilities;

namespace IXVEVO.SupportFramework.Service.Utilities
{
    public static class AWS
    {
        /// <summary>
        /// Base URL of the cloud state service: the application setting "WebHostV1".
        /// </summary>
        public static string WebHostV1
        {
            get { return ConfigurationManager.AppSettings["WebHostV1"]; }
        }

        /// <summary>
        /// POSTs the JSON payload to host + method and returns the response body, or null when the
        /// call fails (the failure is logged).
        /// </summary>
        public static string WebPost(string payload, string method, string host)
        {
            try
            {
                using (WebClient client = new WebClient())
                {
                    client.Encoding = Encoding.UTF8;
                    client.Headers[HttpRequestHeader.ContentType] = "application/json";
                    return client.UploadString(host + method, payload);
                }
            }
            catch (Exception e)
            {
                DebugLog.LogDebugMessage("WebPost " + method + " to " + host + " failed: " + e.Message);
                return null;
            }
        }
    }
}
