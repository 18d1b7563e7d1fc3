/*
 * Describes one connected headset interface as the setup page shows it: name, ids, version and
 * device path, with selection and enable flags.
 */
namespace CALROZA.Models
{
    /// <summary>
    /// 장치 정보 모델
    /// </summary>
    public class DeviceModel
    {
        public string DeviceName { get; set; }
        public string Vid { get; set; }
        public string Pid { get; set; }
        public string Version { get; set; }
        public string DevicePath { get; set; }
        public string UpdateVersion { get; set; }
        public bool Select { get; set; }
        public bool Enable { get; set; }
    }
}
