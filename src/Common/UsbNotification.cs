/*
 * Registers a window for WM_DEVICECHANGE messages about USB device interfaces, so that it
 * receives DBT_DEVICEARRIVAL and DBT_DEVICEREMOVECOMPLETE when a USB device is plugged in or out.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace CALROZA.Common
{
    internal static class UsbNotification
    {
        private const int DBT_DEVTYP_DEVICEINTERFACE = 5;
        private static readonly Guid GUID_DEVINTERFACE_USB_DEVICE = new Guid("A5DCBF10-6530-11D2-901F-00C04FB951ED");

        [StructLayout(LayoutKind.Sequential)]
        private struct DEV_BROADCAST_DEVICEINTERFACE
        {
            public int dbcc_size;
            public int dbcc_devicetype;
            public int dbcc_reserved;
            public Guid dbcc_classguid;
            public short dbcc_name;
        }

        [DllImport("user32", SetLastError = true)]
        private static extern IntPtr RegisterDeviceNotification(IntPtr recipient, IntPtr notificationFilter, int flags);

        /// <summary>
        /// USB 장치 연결/분리 알림 등록 (실패 시 Win32Exception)
        /// </summary>
        public static void RegisterUsbDeviceNotification(IntPtr windowHandle)
        {
            var filter = new DEV_BROADCAST_DEVICEINTERFACE
            {
                dbcc_devicetype = DBT_DEVTYP_DEVICEINTERFACE,
                dbcc_classguid = GUID_DEVINTERFACE_USB_DEVICE
            };
            filter.dbcc_size = Marshal.SizeOf(filter);

            IntPtr buffer = Marshal.AllocHGlobal(filter.dbcc_size);
            try
            {
                Marshal.StructureToPtr(filter, buffer, false);
                if (RegisterDeviceNotification(windowHandle, buffer, 0) == IntPtr.Zero)
                {
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                }
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }
    }
}
