/*
 * Turns Windows device-change messages into DeviceAdded and DeviceRemoved events, raised through
 * the dispatcher. The window handle is registered for USB notifications with RegisterNotification.
 * The window's messages must then be passed into HandleWindowMessage, whose signature fits an
 * HwndSource hook obtained with GetHwndSource. Arrival and removal each have a busy flag, so a
 * second message of the same kind is ignored while the handlers for the first are still running.
 * Arrival also waits 450 ms before raising its event.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;
using CALROZA.Common;

namespace CALROZA.Services
{
    public class UsbDetectionService
    {
        private readonly Dispatcher _dispatcher;
        /// <summary>
        /// A plain bool, set before the handlers run and cleared after them. A message of the same
        /// kind that arrives in between is dropped, not queued.
        /// </summary>
        private bool _isDeviceAddedProcessing = false;      // Device Added 재진입 방지
        private bool _isDeviceRemovedProcessing = false;    // Device Removed 재진입 방지
        private const int USB_DELAY_MS = 450;  // USB 연결 안정화 대기 시간

        public event EventHandler DeviceAdded;
        public event EventHandler DeviceRemoved;

        public UsbDetectionService(Dispatcher dispatcher)
        {
            _dispatcher = dispatcher;
        }

        /// <summary>
        /// A failed registration is only written to debug output and the method returns normally,
        /// so callers cannot tell that it failed.
        /// </summary>
        public void RegisterNotification(IntPtr windowHandle)
        {
            try
            {
                UsbNotification.RegisterUsbDeviceNotification(windowHandle);
            }
            catch (Exception ex)
            {
                // 등록 실패 시 무시
                Debug.WriteLine($"[USBDetection] USB 알림 등록 실패: {ex.Message}");
            }
        }

        // 메시지 처리
        public IntPtr HandleWindowMessage(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // Only 0x0219 is acted on. handled stays false and zero is returned, so the message
            // still reaches other hooks and default processing.
            if (msg != NativeMethods.WM_SHOWME && msg == 0x0219)  // WM_DEVICECHANGE
            {
                HandleDeviceChange((int)wParam);
            }
            handled = false;
            return IntPtr.Zero;
        }

        private void HandleDeviceChange(int wParam)
        {
            // Other event codes are ignored.
            switch (wParam)
            {
                case 0x8000:  // DBT_DEVICEARRIVAL
                    HandleDeviceArrival();
                    break;
                case 0x8004:  // DBT_DEVICEREMOVECOMPLETE
                    HandleDeviceRemoval();
                    break;
            }
        }

        private void HandleDeviceRemoval()
        {
            if (_isDeviceRemovedProcessing)
                return;

            // Dispatcher.Invoke is synchronous, so the flag stays set until every DeviceRemoved
            // handler returns. The finally block clears it even if a handler throws.
            _isDeviceRemovedProcessing = true;

            // UI 스레드에서 처리
            _dispatcher.Invoke(DispatcherPriority.Normal, () =>
            {
                try
                {
                    OnDeviceRemoved(EventArgs.Empty);
                }
                finally
                {
                    _isDeviceRemovedProcessing = false;
                }
            });
        }

        private void HandleDeviceArrival()
        {
            if (_isDeviceAddedProcessing)
                return;

            _isDeviceAddedProcessing = true; // 재진입 방지

            // UI 스레드에서 처리
            _dispatcher.Invoke(DispatcherPriority.Normal, () =>
            {
                // The sleep blocks the dispatcher thread for 450 ms before DeviceAdded fires, so
                // no other dispatcher work runs meanwhile.
                try
                {
                    // USB 장치 초기화 완료까지 대기
                    Thread.Sleep(USB_DELAY_MS);

                    OnDeviceAdded(EventArgs.Empty);
                }
                finally
                {
                    _isDeviceAddedProcessing = false;
                }
            });
        }

        protected virtual void OnDeviceAdded(EventArgs e) => DeviceAdded?.Invoke(this, e);
        protected virtual void OnDeviceRemoved(EventArgs e) => DeviceRemoved?.Invoke(this, e);

        /// <summary>
        /// Returns null when the handle cannot be resolved, so callers must check before adding a
        /// hook.
        /// </summary>
        public HwndSource GetHwndSource(IntPtr windowHandle)
        {
            try
            {
                return HwndSource.FromHwnd(windowHandle);
            }
            catch (Exception ex)
            {
                Debug.WriteLine($"[USBDetection] HwndSource 획득 실패: {ex.Message}");
                return null;
            }
        }
    }
}
