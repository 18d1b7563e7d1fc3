/*
 * The main window: owns the device layer and joins it to the pages. Once its handle exists it
 * registers for USB notifications, shows the intro clip and connects a headset already plugged in.
 * Each connect shows the setup page for the selected headset, or the no-device page on failure,
 * and a newly opened headset gets its reply handler and a full settings read. The public methods
 * forward the setup page's reads and writes to DeviceCommunicationService.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;
using CALROZA.Pages;
using CALROZA.Services;

namespace CALROZA
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Created once in the constructor and shared by every handler below: the connect path
        /// reads its result, selected path and model, and the removal handler reads its device
        /// count.
        /// </summary>
        private readonly DeviceManager _deviceManager;
        private readonly DeviceCommunicationService _deviceCommunicationService;
        private readonly PptSetupPage _pptSetupPage;
        private readonly UsbDetectionService _usbDetectionService;
        private readonly NavigationService _navigationService;

        public MainWindow()
        {
            // Must come first, because MainContentFrame, which is handed to NavigationService
            // further down, is created from the XAML here.
            InitializeComponent();

            _deviceManager = new DeviceManager();
            // DeviceManager must exist before this line, since the service is built from its
            // connected-devices collection. HIDDevice raises dataReceived on its background read
            // thread, not the UI thread; the window's Dispatcher is what is passed here.
            _deviceCommunicationService = new DeviceCommunicationService(_deviceManager.GetConnectedDevices(), Dispatcher);
            // A single setup page instance is reused for every connect, because each successful
            // connect navigates to this same _pptSetupPage.
            _pptSetupPage = new PptSetupPage();
            _deviceCommunicationService.SetPptSetupPage(_pptSetupPage);

            // The handlers are attached now, but device-change messages only reach
            // HandleWindowMessage after SourceInitialized registers the window handle and adds the
            // hook.
            _usbDetectionService = new UsbDetectionService(Dispatcher);
            _usbDetectionService.DeviceAdded += UsbDetectionService_DeviceAdded;
            _usbDetectionService.DeviceRemoved += UsbDetectionService_DeviceRemoved;

            _navigationService = new NavigationService(MainContentFrame, this);
            _navigationService.AdjustWindowToScreenSize();

            // WindowInteropHelper.Handle is zero until the window's source exists, so USB
            // registration and the message hook wait for this event.
            SourceInitialized += MainWindow_SourceInitialized;
        }

        /// <summary>
        /// 윈도우 핸들 생성 후: USB 알림 등록, 메시지 훅, 인트로, 연결된 장치 확인
        /// </summary>
        private async void MainWindow_SourceInitialized(object sender, EventArgs e)
        {
            IntPtr handle = new WindowInteropHelper(this).Handle;
            _usbDetectionService.RegisterNotification(handle);
            // If GetHwndSource returns null, the ?. skips AddHook, and WM_DEVICECHANGE messages do
            // not reach HandleWindowMessage.
            _usbDetectionService.GetHwndSource(handle)?.AddHook(_usbDetectionService.HandleWindowMessage);

            // The intro stays on screen only while the awaited connect runs; ConnectDeviceAsync
            // then replaces it with the setup page or the no-device page.
            _navigationService.NavigateToIntroPage(Path.Combine(AppContext.BaseDirectory, "Resources", "intro.mp4"));
            await ConnectDeviceAsync();
        }

        /// <summary>
        /// The notification filter covers every USB device interface, not only headsets, so any
        /// arrival runs the full connect path. HandleDeviceAddedAsync's result decides what is
        /// shown.
        /// </summary>
        private async void UsbDetectionService_DeviceAdded(object sender, EventArgs e)
        {
            await ConnectDeviceAsync();
        }

        private void UsbDetectionService_DeviceRemoved(object sender, EventArgs e)
        {
            _deviceManager.HandleDeviceRemoved();
            // The page changes only when the last device is gone. For example, with two headsets
            // and one removed, the count is 1 and the current page stays.
            if (_deviceManager.GetDeviceCount() == 0)
            {
                _navigationService.NavigateToNoDevicePage();
            }
        }

        /// <summary>
        /// 장치 연결 처리: 실패 시 NoDevicePage, 성공 시 SetupPage (새 장치면 수신 등록 후 설정 읽기)
        /// </summary>
        private async Task ConnectDeviceAsync()
        {
            DeviceConnectionResult result = await _deviceManager.HandleDeviceAddedAsync();
            // Any unsuccessful result leads here and returns before a device path is read or a
            // handler is registered.
            if (!result.Success)
            {
                _navigationService.NavigateToNoDevicePage();
                return;
            }

            string devicePath = _deviceManager.GetSelectedDevicePath();
            // The handler is registered only when the result reports new devices, so a connect
            // that adds none does not register it again. It is registered before the settings
            // reads further down, so their replies have a receiver.
            if (result.NewDevicesAdded)
            {
                _deviceManager.RegisterDataReceivedHandler(devicePath, _deviceCommunicationService.HandleDataReceived);
            }
            // The selection is set before navigating, so reads the page makes go to this path.
            _deviceCommunicationService.SetSelectedDevice(devicePath);
            _navigationService.NavigateToSetupPage(_pptSetupPage, _deviceManager.GetDeviceModel(devicePath));

            if (result.NewDevicesAdded)
            {
                // Awaited after navigation, so the setup page is already shown while the {0x01,
                // type << 4 | value} replies arrive.
                await _deviceCommunicationService.InitializeDeviceSettingsAsync();
            }
        }

        // ========== PptSetupPage → DeviceCommunicationService ==========
        public int ReadSpeakerVolume() => _deviceCommunicationService.ReadSpeakerVolume();
        public int ReadMicVolume() => _deviceCommunicationService.ReadMicVolume();
        /// <summary>
        /// Only the two volume reads return a value; the other reads return void.
        /// </summary>
        public void SetSpeakerVolume(int volume) => _deviceCommunicationService.SetSpeakerVolume(volume);
        public void SetMicVolume(int volume) => _deviceCommunicationService.SetMicVolume(volume);
        /// <summary>
        /// By the protocol, writing 1 to Mode Enabled (type 0x09) is the byte 0x91, sent as the
        /// report {0x01, 0x91}.
        /// </summary>
        public void SendModeCommand(bool enable) => _deviceCommunicationService.SendModeCommand(enable);
        public void ReadModeEnabled() => _deviceCommunicationService.ReadModeEnabled();
        public void SendBandCommand(bool wideband) => _deviceCommunicationService.SendBandCommand(wideband);
        public void ReadBandSetting() => _deviceCommunicationService.ReadBandSetting();
        public void SendWheelBeepToneCommand(bool beepOn) => _deviceCommunicationService.SendWheelBeepToneCommand(beepOn);
        public void ReadWheelBeepTone() => _deviceCommunicationService.ReadWheelBeepTone();
        public void SendVolumeGroupCommand(int volumeLevel) => _deviceCommunicationService.SendVolumeGroupCommand(volumeLevel);
        public void ReadVolumeGroup() => _deviceCommunicationService.ReadVolumeGroup();
        public void SendButtonTypeCommand(bool isPTTButton) => _deviceCommunicationService.SendButtonTypeCommand(isPTTButton);
        public void ReadButtonType() => _deviceCommunicationService.ReadButtonType();
        public void SendBeepToneCommand(bool beepOn) => _deviceCommunicationService.SendBeepToneCommand(beepOn);
        public void ReadBeepTone() => _deviceCommunicationService.ReadBeepTone();
        public void SendSidetoneCommand(bool sidetoneOn) => _deviceCommunicationService.SendSidetoneCommand(sidetoneOn);
        public void ReadSidetone() => _deviceCommunicationService.ReadSidetone();
        public void SendDefaultModeCommand(bool isUsbMode) => _deviceCommunicationService.SendDefaultModeCommand(isUsbMode);
        public void ReadDefaultMode() => _deviceCommunicationService.ReadDefaultMode();
        /// <summary>
        /// Battery Level (type 0x0C) has only a read here; no send method forwards a write for it.
        /// </summary>
        public void ReadBatteryLevel() => _deviceCommunicationService.ReadBatteryLevel();
        public void SendMicVolCtrlModeCommand(bool isVox) => _deviceCommunicationService.SendMicVolumeControlMode(isVox);
        public void ReadMicVolCtrlMode() => _deviceCommunicationService.ReadMicVolumeControlMode();
    }
}
