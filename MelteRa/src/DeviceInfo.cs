/*
 * Plain container for device and application details: every member is an auto-property with no
 * logic, so values stay null or zero until a caller assigns them, and memory figures are held as
 * long.
 */
using Microsoft.Phone.Info;
using System.IO.IsolatedStorage;
using System.Net.NetworkInformation;

namespace MelteRa
{
    /// <summary>
    /// 设备信息类
    /// </summary>
    class DeviceInfo
    {
        public string AnonymousUserId { get; set; }
        public string Manufacturer { get; set; }
        public string DeviceName { get; set; }
        /// <summary>
        /// 手机唯一设备号
        /// </summary>
        public string DeviceUniqueId { get; set; }
        public string DeviceFirmwareVersion { get; set; }
        public string DeviceHardwareVersion { get; set; }
        public long DeviceTotalMemory { get; set; }
        public long ApplicationCurrentMemoryUsage { get; set; }
        public long ApplicationPeakMemoryUsage { get; set; }
        public string OSVersion { get; set; }
        public string AppVersion { get; set; }
    }
}
