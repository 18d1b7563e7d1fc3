/*
 * Sends single-byte settings commands to the selected HID headset and passes its replies to the
 * setup page. Reads and writes go out through write() on the HIDDevice stored under the selected
 * path. Replies come back separately through HandleDataReceived, which gets a type and a value
 * and, on the dispatcher, pushes the value into PptSetupPage and records that the type answered.
 * InitializeDeviceSettingsAsync clears that record, sends every read in turn with a pause after
 * each, then enables each page setting that answered and disables the rest. SetSelectedDevice and
 * SetPptSetupPage must be called first; until then commands are not sent and replies are dropped.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Threading;
using CALROZA.Common;
using CALROZA.Pages;

namespace CALROZA.Services
{
    /// <summary>
    /// 장치 통신 서비스
    /// - Speaker Volume
    /// - Mic Volume
    /// - Codec Band Setting (ReadBandSetting / SendBandCommand)
    /// - Mode Enabled (ReadModeEnabled / SendModeCommand) : true=USB, false=PTT
    /// - Button Type (ReadButtonType / SendButtonTypeCommand)
    /// - Volume Group (ReadVolumeGroup / SendVolumeGroupCommand): 0=Low, 1=Medium, 2=High
    /// - Beep Tone (ReadBeepTone / SendBeepToneCommand)
    /// - Sidetone (ReadSidetone / SendSidetoneCommand)
    /// - Default Mode (ReadDefaultMode / SendDefaultModeCommand)
    /// - PTT/VOX (SendMicVolumeControlMode) : 1=VOX, 0=PTT
    /// - 각 설정은 응답이 없으면(timeout) disable(비활성화)
    /// </summary>
    public class DeviceCommunicationService
    {
        /// <summary>
        /// Stores the caller's dictionary reference rather than a copy, so devices the caller adds
        /// or removes are seen here. Lookups use _selectedDevicePath as the key.
        /// </summary>
        private readonly Dictionary<string, HIDDevice> _connectedDevices;
        /// <summary>
        /// Null or empty stops every send, because both send paths return false before touching a
        /// device.
        /// </summary>
        private string _selectedDevicePath;
        /// <summary>
        /// Typed as Page, but replies and enable/disable updates act only when it is a
        /// PptSetupPage. Any other page, or null, makes them return early.
        /// </summary>
        private Page _pptSetupPage;
        /// <summary>
        /// Runs every page update. Invoke is synchronous, so the thread that delivers a reply waits
        /// until the page has been updated.
        /// </summary>
        private readonly Dispatcher _dispatcher;
        // 타이밍 상수
        private const int INITIAL_DELAY_MS = 100;      // 초기 장치 안정화 대기
        /// <summary>
        /// Pause after each read in InitializeDeviceSettingsAsync, giving a reply time to arrive
        /// before the next read. With 12 reads, initialisation takes at least 12 × 800 = 9600 ms
        /// plus INITIAL_DELAY_MS.
        /// </summary>
        private const int READ_DELAY_MS = 800;         // 각 설정 읽기 후 대기
        /// <summary>
        /// Counts extra attempts after the first, so a read is tried at most three times (retry 0,
        /// 1 and 2).
        /// </summary>
        private const int RETRY_COUNT = 2;             // 읽기 실패 시 재시도 횟수
        private const int RETRY_DELAY_MS = 200;        // 재시도 간 대기
        
        // ========== Read 응답 추적 (응답 기반 enable/disable) ==========
        private readonly HashSet<byte> _receivedResponseTypes = new HashSet<byte>();
        /// <summary>
        /// Guards _receivedResponseTypes. The set is cleared on the thread running
        /// InitializeDeviceSettingsAsync, and it is filled and read inside dispatcher callbacks.
        /// </summary>
        private readonly object _responseLock = new object();
       
        /// <summary>
        /// Only the device dictionary and dispatcher are fixed here. The selected device and the
        /// page are supplied later through their setters.
        /// </summary>
        public DeviceCommunicationService(Dictionary<string, HIDDevice> connectedDevices, Dispatcher dispatcher)
        {
            _connectedDevices = connectedDevices;
            _dispatcher = dispatcher;
        }

        public void SetSelectedDevice(string devicePath)
        {
            _selectedDevicePath = devicePath;
        }

        public void SetPptSetupPage(Page pptSetupPage)
        {
            _pptSetupPage = pptSetupPage;
        }

        /// <summary>
        /// 수신 데이터 처리 (PttSetupPage로 전달) - 공통 유틸리티 사용
        /// </summary>
        public void HandleDataReceived(byte[] message)
        {
            // Only two-byte reports whose first byte is 0x01 are handled as setting replies. The
            // second byte holds both the message type and its value, which DeviceCommands
            // separates. Any other report is ignored without notice.
            if (message.Length == 2 && message[0] == 0x01)
            {
                byte type = DeviceCommands.ExtractMessageType(message[1]);
                byte value = DeviceCommands.ExtractValue(message[1]);
                ProcessReceivedData(type, value);
            }
        }

        /// <summary>
        /// Records the reply type, enables that setting on the page, then passes the value to the
        /// matching page setter. A reply of any type enables its setting, even a type with no case
        /// below.
        /// </summary>
        private void ProcessReceivedData(byte type, byte value)
        {
            _dispatcher.Invoke(() =>
            {
                // Without a PptSetupPage the reply is discarded before it is recorded. It then
                // does not count toward the enable decision in EvaluateResponsesAndUpdateUI.
                if (!(_pptSetupPage is PptSetupPage setupPage))
                    return;

                // ========== 응답 수신 기록 (enable/disable 판단용) ==========
                lock (_responseLock)
                {
                    // The HashSet ignores duplicates, so repeated replies of one type leave a
                    // single entry.
                    _receivedResponseTypes.Add(type);
                }

                setupPage.SetSettingEnabledByType(type, true);

                switch (type)
                {
                    // ========== Volume (0~20) ==========
                    case 0x01:  // Speaker Volume
                        setupPage.setSpeakerVolume(value);
                        break;

                    case 0x02:  // Mic Volume
                        setupPage.setMicVolume(value);
                        break;

                    // ========== Band Setting (0/1) ==========
                    case 0x08:  // Band Setting
                        bool isWideband = DeviceCommands.ExtractBool(value);
                        setupPage.setBandSetting(isWideband);
                        break;

                    // ========== Mode Enabled (USB/PTT) ==========
                    case 0x09:  // Mode Enabled: true=USB, false=PTT
                        bool modeEnabled = DeviceCommands.ExtractBool(value);
                        setupPage.setModeEnabled(modeEnabled);
                        break;

                    // ========== MIC Volume Control Mode (PTT/VOX) ==========
                    case 0x07:  // MIC Volume Control Mode: 1=VOX, 0=PTT
                        bool isVox = DeviceCommands.ExtractBool(value);
                        setupPage.setMicVolCtrlMode(isVox);
                        break;

                    // ========== Button Type (PTT/PBTL) ==========
                    case 0x05:  // Button Type: 1=PTT, 0=PBTL
                        // The button type arrives as reply type 0x05, although its read command is
                        // 0x04. GetExpectedResponseType holds that mapping.
                        bool isPTTButton = DeviceCommands.ExtractBool(value);
                        setupPage.setButtonType(isPTTButton);
                        break;

                    // ========== Volume Group (0=Low, 1=Medium, 2=High) ==========
                    case 0x06:  // Volume Group
                        // value: 0=Low, 1=Medium, 2=High (PttSetupPage.VolumeGroup와 동일)
                        setupPage.setVolumeLevel(value);
                        break;

                    // ========== Beep Tone ==========
                    case 0x0A:  // Beep Tone
                        bool isBeepOn = DeviceCommands.ExtractBool(value);
                        setupPage.setBeepTone(isBeepOn);
                        break;

                    // ========== Battery Level (0~4: Level 0~4) ==========
                    case 0x0C:  // Battery Level
                        setupPage.setBatteryLevel(value);
                        break;

                    // ========== Wheel Beep Tone (0xD1/0xD0) ==========
                    case 0x0D:  // Wheel Beep Tone
                        bool isWheelBeepOn = DeviceCommands.ExtractBool(value);
                        setupPage.setWheelBeepTone(isWheelBeepOn);
                        break;

                    // ========== Sidetone ==========
                    case 0x0E:  // Sidetone
                        bool isSidetoneOn = DeviceCommands.ExtractBool(value);
                        setupPage.setSidetone(isSidetoneOn);
                        break;

                    // ========== Default Mode (USB/PTT) ==========
                    // 쓰기: 0xF1 = USB(기본값), 0xF0 = PTT
                    case 0x0F:  // Default Mode → DefaultMode Setting
                        bool isDefaultModeToggle = DeviceCommands.ExtractBool(value);
                        setupPage.setDefaultMode(isDefaultModeToggle);
                        break;
                }
            });
        }

        /// <summary>
        /// 장치에 명령 전송 (읽기) - 공통 유틸리티 사용
        /// </summary>
        private async Task<bool> ReadDeviceSettingAsync(byte command, string settingName, CancellationToken cancellationToken = default)
        {
            // Fails at once when nothing is connected or no device is selected. No retry is made
            // in that case.
            if (_connectedDevices.Count == 0 || string.IsNullOrEmpty(_selectedDevicePath))
                return false;

            // Success means only that write() returned without throwing, not that the headset
            // replied. Replies are handled by HandleDataReceived.
            for (int retry = 0; retry <= RETRY_COUNT; retry++)
            {
                try
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    byte[] sendCmd = DeviceCommands.CreateReadCommand(command);
                    // A selected path missing from the dictionary throws here, and that exception
                    // is caught and retried like a failed write.
                    _connectedDevices[_selectedDevicePath].write(sendCmd);
                    return true;
                }
                catch (Exception)
                {
                    // There is no delay after the last failure; the loop ends and false is
                    // returned. A cancellation thrown inside the try is caught like any other
                    // failure and then surfaces from this Task.Delay, except on the last attempt,
                    // which ends in false.
                    if (retry < RETRY_COUNT)
                    {
                        await Task.Delay(RETRY_DELAY_MS, cancellationToken);
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// 장치에 명령 전송 (쓰기) - 공통 유틸리티 사용
        /// </summary>
        private bool WriteDeviceSetting(byte command, string settingName)
        {
            // Uses the same checks as reads. Every exception is swallowed, so a false return is
            // the only sign of failure.
            if (_connectedDevices.Count == 0 || string.IsNullOrEmpty(_selectedDevicePath))
                return false;

            try
            {
                byte[] sendCmd = DeviceCommands.CreateWriteCommand(command);
                _connectedDevices[_selectedDevicePath].write(sendCmd);
                DeviceCommands.LogCommand($"Write {settingName}", command, null);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        // ========== 개별 읽기 메서드 (응답은 ProcessReceivedData에서 처리) - 공통 유틸리티 사용 ==========

        public int ReadSpeakerVolume() => SendReadCommand(0x01, "Speaker Volume");
        /// <summary>
        /// Like every single read here, this sends through SendReadCommand or SendReadCommandVoid.
        /// The value is applied later, when the reply reaches ProcessReceivedData.
        /// </summary>
        public int ReadMicVolume() => SendReadCommand(0x02, "Mic Volume");
        public void ReadBandSetting() => SendReadCommandVoid(0x08, "Band Setting");
        public void ReadModeEnabled() => SendReadCommandVoid(0x09, "Mode Enabled");
        /// <summary>
        /// Sends 0x04, but the reply is expected with type 0x05, as GetExpectedResponseType
        /// records.
        /// </summary>
        public void ReadButtonType() => SendReadCommandVoid(0x04, "Button Type");
        public void ReadVolumeGroup() => SendReadCommandVoid(0x06, "Volume Group");
        public void ReadBeepTone() => SendReadCommandVoid(0x0A, "Beep Tone");
        public void ReadBatteryLevel() => SendReadCommandVoid(0x0C, "Battery Level");
        public void ReadWheelBeepTone() => SendReadCommandVoid(0x0D, "Wheel Beep Tone");
        public void ReadSidetone() => SendReadCommandVoid(0x0E, "Sidetone");
        public void ReadDefaultMode() => SendReadCommandVoid(0x0F, "Default Mode");
        public void ReadMicVolumeControlMode() => SendReadCommandVoid(0x07, "Mic Volume Control Mode");

        /// <summary>
        /// Always returns -1; the real value arrives later through HandleDataReceived. The read goes
        /// out through ReadDeviceSettingAsync with DeviceCommands.CreateReadCommand, as in
        /// InitializeDeviceSettingsAsync, and is not awaited.
        /// </summary>
        private int SendReadCommand(byte command, string settingName)
        { _ = ReadDeviceSettingAsync(command, settingName); return -1; }
        private void SendReadCommandVoid(byte command, string settingName)
        { _ = ReadDeviceSettingAsync(command, settingName); }

        // ========== 개별 쓰기 메서드 ========== 
        public void SetSpeakerVolume(int volume)
        {
            // Only the connection count is checked here; WriteDeviceSetting also requires a
            // selected path.
            if (_connectedDevices.Count == 0)
                return;
            try
            {
                // The volume is added to the base byte without a range check. For example, volume
                // 5 gives 0x15 and volume 20 gives 0x24.
                byte command = (byte)(0x10 + volume);  // 0x10 + volume
                WriteDeviceSetting(command, "Speaker Volume");
            }
            catch (Exception)
            {
            }
        }

        public void SetMicVolume(int volume)
        {
            if (_connectedDevices.Count == 0)
                return;
            try
            {
                // Follows the speaker scheme with base 0x20, so volume 7 gives 0x27.
                byte command = (byte)(0x20 + volume);  // 0x20 + volume
                WriteDeviceSetting(command, "Mic Volume");
            }
            catch (Exception)
            {
            }
        }

        public void SendModeCommand(bool enable)
        {
            // Each toggle has its own high nibble, and the low nibble is 1 for true and 0 for
            // false. Here that gives 0x91 for enable and 0x90 otherwise.
            byte command = enable ? (byte)0x91 : (byte)0x90;
            WriteDeviceSetting(command, "Mode");
        }

        public void SendBandCommand(bool wideband)
        {
            byte command = wideband ? (byte)0x81 : (byte)0x80;
            WriteDeviceSetting(command, "Band");
        }

        public void SendWheelBeepToneCommand(bool beepOn)
        {
            byte command = beepOn ? (byte)0xD1 : (byte)0xD0;
            WriteDeviceSetting(command, "Wheel Beep Tone");
        }

        /// <summary>
        /// Volume Group 설정 명령 전송
        /// 0=Low(0x60), 1=Medium(0x61), 2=High(0x62)
        /// </summary>
        public void SendVolumeGroupCommand(int volumeLevel)
        {
            // No range check is made. Level 1 gives 0x61, and values outside 0–2 give bytes
            // outside 0x60–0x62.
            byte command = (byte)(0x60 + volumeLevel);  // 0x60~0x62
            WriteDeviceSetting(command, "Volume Group");
        }

        /// <summary>
        /// Button Type 설정 명령 전송
        /// 0x40 = PTT, 0x41 = PBTL
        /// </summary>
        public void SendButtonTypeCommand(bool isPTTButton)
        {
            // Unlike the other toggles, true maps to the lower byte 0x40 and false to 0x41.
            byte command = isPTTButton ? (byte)0x40 : (byte)0x41;
            WriteDeviceSetting(command, "Button Type");
        }

        public void SendBeepToneCommand(bool beepOn)
        {
            byte command = beepOn ? (byte)0xA1 : (byte)0xA0;
            WriteDeviceSetting(command, "Beep Tone");
        }

        public void SendSidetoneCommand(bool sidetoneOn)
        {
            byte command = sidetoneOn ? (byte)0xE1 : (byte)0xE0;
            WriteDeviceSetting(command, "Sidetone");
        }

        /// <summary>
        /// Default Mode 설정 명령 전송
        /// 쓰기: 0xF0 = PTT, 0xF1 = USB(기본값)
        /// </summary>
        public void SendDefaultModeCommand(bool isUsbMode)
        {
            byte command = isUsbMode ? (byte)0xF1 : (byte)0xF0;
            WriteDeviceSetting(command, "Default Mode");
        }

        /// <summary>
        /// PTT/VOX 설정 명령 전송
        /// 0x70 = PTT mode, 0x71 = VOX mode
        /// </summary>
        public void SendMicVolumeControlMode(bool IsEnabled)  // IsEnabled true = VOX
        {
            byte command = IsEnabled ? (byte)0x71 : (byte)0x70;
            WriteDeviceSetting(command, "Mic Volume Control Mode");
        }


        // ======== 초기화 ======== 
        /// <summary>
        /// 장치 초기 설정 읽기
        /// 응답이 있으면 enable, timeout이면 disable
        /// </summary>
        public async Task InitializeDeviceSettingsAsync(IProgress<string> progress = null, CancellationToken cancellationToken = default)
        {
            // 초기화 전 Read 응답 상태 초기화
            lock (_responseLock)
            {
                // Cleared before any read goes out, so replies recorded in an earlier run cannot
                // enable settings in this one.
                _receivedResponseTypes.Clear();
            }

            // A cancellation here, or in any later Task.Delay, throws OperationCanceledException
            // and skips the enable/disable pass entirely.
            await Task.Delay(INITIAL_DELAY_MS, cancellationToken);
            // The order in which reads are sent. The same array is passed to
            // EvaluateResponsesAndUpdateUI, so every setting that is read is also evaluated.
            byte[] settings = new byte[]
            {
                0x01,   // Speaker Volume
                0x02,   // Mic Volume
                0x08,   // Band Setting
                0x09,   // Mode Enabled
                0x04,   // Button Type
                0x0A,   // Beep Tone
                0x06,   // Volume Group
                0x0C,   // Battery Level
                0x0D,   // Wheel Beep Tone
                0x0E,   // Sidetone
                0x0F,   // Default Mode
                0x07    // Mic Volume Control Mode
            };

            int completed = 0;
            var errors = new List<string>();

            foreach (byte command in settings)
            {
                string settingName = DeviceCommands.GetCommandName(command);
                progress?.Report($"Reading {settingName}...");

                // Awaited one at a time: each read's retries and its 800 ms pause finish before
                // the next command goes out.
                bool success = await ReadDeviceSettingAsync(command, settingName, cancellationToken);
                if (success)
                {
                    completed++;
                }
                else
                {
                    errors.Add(settingName);
                }

                // Replies arrive separately through HandleDataReceived, and this pause gives each
                // one time to land before the next read and the final evaluation.
                await Task.Delay(READ_DELAY_MS, cancellationToken);
            }

            // 응답 수신 여부로 각 설정 항목 enable/disable 판단
            EvaluateResponsesAndUpdateUI(settings);
        }

        /// <summary>
        /// Read 전송 순서 배열의 각 명령에 대해 응답 수신 여부 확인 후 UI 갱신
        /// 응답 있음 → 해당 설정 항목 활성화(Enable)
        /// 응답 없음(timeout) → 해당 설정 항목 비활성화(Disable)
        /// </summary>
        private void EvaluateResponsesAndUpdateUI(byte[] readCommands)
        {
            // With no PptSetupPage, no setting is enabled or disabled at all.
            if (!(_pptSetupPage is PptSetupPage setupPage))
                return;

            _dispatcher.Invoke(() =>
            {
                foreach (byte command in readCommands)
                {
                    // Maps the read command to its reply type. 0xFF marks a command with no reply
                    // type, and that setting is left as it is.
                    byte expectedType = GetExpectedResponseType(command);
                    if (expectedType == 0xFF)
                        continue;

                    bool hasResponse;
                    lock (_responseLock)
                    {
                        // A type counts as answered if any reply of that type arrived since the
                        // clear, not necessarily during its own pause.
                        hasResponse = _receivedResponseTypes.Contains(expectedType);
                    }

                    // Both directions are set, so a setting that answered in an earlier run but
                    // not in this one becomes disabled.
                    setupPage.SetSettingEnabledByType(expectedType, hasResponse);
                }
            });
        }

        /// <summary>
        /// 응답 메시지 타입 → 설정 이름 매핑
        /// </summary>
        private static string GetSettingNameByResponseType(byte type)
        {
            // Unknown types are formatted in hex without padding; for example, 0x0B gives
            // "Unknown(0xB)".
            switch (type)
            {
                case 0x01: return "Speaker Volume";
                case 0x02: return "Microphone Volume";
                case 0x05: return "Button Type";
                case 0x06: return "Volume Group";
                case 0x07: return "Microphone Volume Control";
                case 0x08: return "Band Setting";
                case 0x09: return "Mode Enabled";
                case 0x0A: return "Beep Tone";
                case 0x0C: return "Battery Level";
                case 0x0D: return "Wheel Beep";
                case 0x0E: return "Sidetone";
                case 0x0F: return "Default Mode";
                default: return $"Unknown(0x{type:X})";
            }
        }

        /// <summary>
        /// Read 전송 명령 → 예상 응답 타입 매핑
        /// 0xFF = 매핑 없음
        /// </summary>
        private static byte GetExpectedResponseType(byte readCommand)
        {
            // Returns the command itself for every command except Button Type, whose read 0x04 is
            // answered with type 0x05.
            switch (readCommand)
            {
                case 0x01: return 0x01;     // Speaker Volume
                case 0x02: return 0x02;     // Mic Volume
                case 0x04: return 0x05;     // Button Type
                case 0x06: return 0x06;     // Volume Group
                case 0x07: return 0x07;     // Mic Volume Control Mode
                case 0x08: return 0x08;     // Band Setting
                case 0x09: return 0x09;     // Mode Enabled
                case 0x0A: return 0x0A;     // Beep Tone
                case 0x0C: return 0x0C;     // Battery Level
                case 0x0D: return 0x0D;     // Wheel Beep Tone
                case 0x0E: return 0x0E;     // Sidetone
                case 0x0F: return 0x0F;     // Default Mode
                default:   return 0xFF;
            }
        }

    }
}
