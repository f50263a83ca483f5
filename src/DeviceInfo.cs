/*
 * Declares a plain property bag describing one device: its identity, product and support-link
 * data, warranty fields, detection details and removal or nickname state. It has no logic of its
 * own.
 */
namespace HPWPD.Utils
{
    /// <summary>
    /// Every member is an auto-property with no validation, so strings start as null, bools as
    /// false and ints as 0 until set.
    /// </summary>
    class DeviceInfo
    {
        /// <summary>
        /// PIDRetry is internal while the rest are public, so code outside this assembly cannot see
        /// it.
        /// </summary>
        internal bool PIDRetry { get; set; }
        public bool Active { get; set; }
        public string AfterEOS { get; set; }
        public string DetectMethod { get; set; }
        public bool DeviceNotified { get; set; }
        public string DeviceType { get; set; }
        public string Dynamic { get; set; }
        public string ExtendWarrantyPw { get; set; }
        public string EOSDate { get; set; }
        public string FaqLink { get; set; }
        public string FullSerialNumber { get; set; }
        public string IdMethod { get; set; }
        public string IpAddress { get; set; }
        /// <summary>
        /// Being nullable, this can keep an unknown default-printer state apart from a known false.
        /// </summary>
        public bool? IsDefaultPrinter { get; set; } 
        public bool IsHPSAInstalled { get; set; }
        public bool IsRemoved { get; set; }
        /// <summary>
        /// The paired removal and nickname properties match the registry values that
        /// GetDeviceFromRegKey picks between, depending on whether a profile file exists.
        /// </summary>
        public bool IsRemovedProfile { get; set; }
        public string ImageLink { get; set; }
        public string ManualLink { get; set; }
        public string Masl { get; set; }
        public string NickName { get; set; }
        public string NickProfile { get; set; }
        public int PIDSRetryCount { get; set; }
        public string ProductBigSeriesOid { get; set; }
        public string ProductAudience { get; set; }
        public string ProductImageFilePath { get; set; }
        public string ProductLineCode { get; set; }
        public string ProductLineGroup { get; set; }
        public string ProductName { get; set; }
        public string ProductNumber { get; set; }
        public string ProductNumberOid { get; set; }
        public string ProductNameOid { get; set; }
        public string ProductSeriesOid { get; set; }
        public string ProductType { get; set; }
        public string SamsungSerial { get; set; }
        public string SpecFilePath { get; set; }
        public string SerialNumber { get; set; }
        public string SoftwareLink { get; set; }
        public string SupportLink { get; set; }
        public string SupportNameOid { get; set; }
        public string SupportSubcategoryOid { get; set; }
        public bool UseFullSerial { get; set; }
        public string UUID { get; set; }
        public string UUIDSrc { get; set; }
        public string VidPid { get; set; }
        public string WarrantyNoCarepaq { get; set; }
    }
}
