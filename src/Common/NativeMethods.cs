/*
 * Win32 declarations shared by the window code: the registered WM_SHOWME message.
 */
using System.Runtime.InteropServices;

namespace CALROZA.Common
{
    internal static class NativeMethods
    {
        /// <summary>
        /// "WM_SHOWME" 이름으로 등록된 윈도우 메시지
        /// </summary>
        public static readonly int WM_SHOWME = RegisterWindowMessage("WM_SHOWME");

        [DllImport("user32", CharSet = CharSet.Unicode)]
        private static extern int RegisterWindowMessage(string message);
    }
}
