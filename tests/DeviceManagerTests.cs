/*
 * Tests DeviceManager on a machine with no headset, through its real HIDDevice over HidSharp.
 */
using System.Threading.Tasks;
using CALROZA.Services;
using Xunit;

namespace CALROZA.Tests
{
    public class DeviceManagerTests
    {
        [Fact]
        public async Task WithNoHeadsetNothingIsConnected()
        {
            // Uses the real HidSharp device list, so the result depends on no headset being
            // attached to the machine.
            var deviceManager = new DeviceManager();

            DeviceConnectionResult result = await deviceManager.HandleDeviceAddedAsync();

            Assert.False(result.Success);
            Assert.False(result.HasDevices);
            Assert.Empty(deviceManager.DeviceModels);
            // With nothing connected, the selected path is an empty string, not null.
            Assert.Equal("", deviceManager.GetSelectedDevicePath());

            // Removal with nothing connected must not throw, and it leaves the count at 0 and the
            // model list empty.
            deviceManager.HandleDeviceRemoved();

            Assert.Equal(0, deviceManager.GetDeviceCount());
            Assert.Empty(deviceManager.DeviceModels);
        }
    }
}
