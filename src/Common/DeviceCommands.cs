/*
 * The headset's one-byte settings protocol. A command byte goes out as the output report
 * {0x01, command}: a read is the bare setting type (0x01 to 0x0F), a write holds the type in the
 * high nibble and the value in the low nibble. A reply comes back as {0x01, type << 4 | value}.
 */
using System;
using System.Diagnostics;

namespace CALROZA.Common
{
    /// <summary>
    /// 장치 명령 공통 유틸리티
    /// </summary>
    public static class DeviceCommands
    {
        private const byte REPORT_ID = 0x01;

        /// <summary>
        /// 응답 바이트의 상위 니블 (메시지 타입)
        /// </summary>
        public static byte ExtractMessageType(byte data) => (byte)(data >> 4);

        /// <summary>
        /// 응답 바이트의 하위 니블 (값)
        /// </summary>
        public static byte ExtractValue(byte data) => (byte)(data & 0x0F);

        /// <summary>
        /// 1 = true, 0 = false
        /// </summary>
        public static bool ExtractBool(byte value) => value == 1;

        public static byte[] CreateReadCommand(byte command) => new byte[] { REPORT_ID, command };

        public static byte[] CreateWriteCommand(byte command) => new byte[] { REPORT_ID, command };

        /// <summary>
        /// 읽기 명령 → 설정 이름
        /// </summary>
        public static string GetCommandName(byte command)
        {
            switch (command)
            {
                case 0x01: return "Speaker Volume";
                case 0x02: return "Mic Volume";
                case 0x04: return "Button Type";
                case 0x06: return "Volume Group";
                case 0x07: return "Mic Volume Control Mode";
                case 0x08: return "Band Setting";
                case 0x09: return "Mode Enabled";
                case 0x0A: return "Beep Tone";
                case 0x0C: return "Battery Level";
                case 0x0D: return "Wheel Beep Tone";
                case 0x0E: return "Sidetone";
                case 0x0F: return "Default Mode";
                default: return $"Unknown(0x{command:X})";
            }
        }

        public static void LogCommand(string action, byte command, byte[] response)
        {
            string reply = response == null ? "" : $" → {BitConverter.ToString(response)}";
            Debug.WriteLine($"[DeviceCommands] {action}: 0x{command:X2}{reply}");
        }
    }
}
