using System;
using System.Collections.Specialized;
using System.Web;

namespace HPWPD.Utils
{
    /// <summary>
    /// Reads the launch link that the web page starts the program with, for example
    /// hpwpd:?SessionId=S1&amp;Source=web&amp;Context=c1&amp;Timeout=30&amp;CC=us&amp;LC=en&amp;Refresh=true&amp;Protocol=2.
    /// Names ignore case; an absent text is empty and an absent or bad Timeout is 0.
    /// </summary>
    internal static class CommandLineParser
    {
        public static string SessionId = string.Empty;
        public static string Source = string.Empty;
        public static string Context = string.Empty;
        public static string CC = string.Empty;
        public static string LC = string.Empty;
        public static int Timeout;
        public static bool Refresh;
        /// <summary>
        /// True unless the link asks for Protocol 2 or later.
        /// </summary>
        public static bool ProtocolIsOld = true;

        public static void Parse(string[] args)
        {
            string link = string.Join("&", args);
            NameValueCollection values = HttpUtility.ParseQueryString(link.Substring(link.IndexOf('?') + 1));
            SessionId = values["SessionId"] ?? string.Empty;
            Source = values["Source"] ?? string.Empty;
            Context = values["Context"] ?? string.Empty;
            CC = values["CC"] ?? string.Empty;
            LC = values["LC"] ?? string.Empty;
            int.TryParse(values["Timeout"], out Timeout);
            Refresh = string.Equals(values["Refresh"], "true", StringComparison.OrdinalIgnoreCase);
            int protocol;
            ProtocolIsOld = !(int.TryParse(values["Protocol"], out protocol) && protocol >= 2);
        }
    }
}
