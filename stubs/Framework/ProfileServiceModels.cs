// Replacement for the IXVEVO profile service's models (not to be had): the state service's
// SetStateData request and response.
using System.Collections.Generic;

namespace IXVEVO.ProfileService.Models
{
    /// <summary>
    /// One progress snapshot of a session; StateData holds the JSON list of devices.
    /// </summary>
    public class CacheInterchange
    {
        public string SessionId { get; set; }
        public string Source { get; set; }
        public string Context { get; set; }
        public int Progress { get; set; }
        public int TimeOut { get; set; }
        public string StateData { get; set; }
        public string UUID { get; set; }
        public string CountryCode { get; set; }
        public string LanguageCode { get; set; }
        public string OperatingSystem { get; set; }
        public string ProductNumber { get; set; }
        public string PL { get; set; }
        public string Version { get; set; }
        public string Framework { get; set; }
        public string Hpsa { get; set; }
    }

    public class SetCacheRequest
    {
        public CacheInterchange CacheDetails { get; set; }
    }

    public class SetCacheResponse
    {
        /// <summary>
        /// Empty when the snapshot was kept.
        /// </summary>
        public List<string> FaultItemList { get; set; }
    }
}
