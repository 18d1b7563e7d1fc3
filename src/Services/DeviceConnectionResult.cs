/*
 * Result of a device-add pass: whether any device is open, and whether new ones were added.
 */
namespace CALROZA.Services
{
    /// <summary>
    /// 장치 연결 처리 결과
    /// </summary>
    public class DeviceConnectionResult
    {
        public bool Success { get; set; }
        public bool HasDevices { get; set; }
        public bool NewDevicesAdded { get; set; }
    }
}
