/*
 * Tests the headset's one-byte protocol helpers: reply splitting and report building.
 */
using CALROZA.Common;
using Xunit;

namespace CALROZA.Tests
{
    public class DeviceCommandsTests
    {
        [Fact]
        public void ReplyByteSplitsIntoTypeAndValue()
        {
            // 0x15 >> 4 gives type 0x01, and 0x15 & 0x0F gives value 5. 0xD1 is Wheel Beep Tone
            // (0x0D) with value 1, so true; 0xD0 has value 0, so false.
            Assert.Equal(0x01, DeviceCommands.ExtractMessageType(0x15));
            Assert.Equal(5, DeviceCommands.ExtractValue(0x15));
            Assert.Equal(0x0D, DeviceCommands.ExtractMessageType(0xD1));
            Assert.True(DeviceCommands.ExtractBool(DeviceCommands.ExtractValue(0xD1)));
            Assert.False(DeviceCommands.ExtractBool(DeviceCommands.ExtractValue(0xD0)));
        }

        [Fact]
        public void CommandsBuildReportOneWithTheCommandByte()
        {
            // A read is the bare type (0x0C). The write 0x91 is type 9 with value 1; both builders
            // only prefix report ID 0x01.
            Assert.Equal(new byte[] { 0x01, 0x0C }, DeviceCommands.CreateReadCommand(0x0C));
            Assert.Equal(new byte[] { 0x01, 0x91 }, DeviceCommands.CreateWriteCommand(0x91));
        }
    }
}
