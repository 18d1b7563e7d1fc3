/*
 * The program's HID access, handed on to HidSharp. getConnectedDevices lists every HID interface
 * the system reports; an instance opens one interface by its path, writes output reports to it and,
 * when asked, reads input reports on a background thread and raises dataReceived with each one.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using HidSharp;

namespace CALROZA.Common
{
    public class HIDDevice
    {
        /// <summary>
        /// HID 인터페이스 정보
        /// </summary>
        public class interfaceDetails
        {
            public string product;
            public int VID;
            public int PID;
            public int versionNumber;
            public string devicePath;
            public int OUT_reportByteLength;
        }

        /// <summary>
        /// 입력 리포트 수신 이벤트 (리포트 ID가 첫 바이트)
        /// </summary>
        public delegate void dataReceivedEvent(byte[] message);
        public event dataReceivedEvent dataReceived;

        private readonly HidDevice _device;
        private readonly HidStream _stream;

        /// <summary>
        /// 시스템의 모든 HID 인터페이스 목록 (정보를 읽을 수 없는 인터페이스는 제외)
        /// </summary>
        public static interfaceDetails[] getConnectedDevices()
        {
            var details = new List<interfaceDetails>();
            foreach (HidDevice device in DeviceList.Local.GetHidDevices())
            {
                try
                {
                    details.Add(new interfaceDetails
                    {
                        product = device.GetProductName(),
                        VID = device.VendorID,
                        PID = device.ProductID,
                        versionNumber = device.ReleaseNumberBcd,
                        devicePath = device.DevicePath,
                        OUT_reportByteLength = device.GetMaxOutputReportLength()
                    });
                }
                catch (Exception ex)
                {
                    Debug.WriteLine($"[HIDDevice] 인터페이스 정보 읽기 실패 (건너뜀): {ex.Message}");
                }
            }
            return details.ToArray();
        }

        /// <summary>
        /// 경로의 인터페이스를 열고, useAsyncReads이면 백그라운드 읽기를 시작
        /// </summary>
        public HIDDevice(string devicePath, bool useAsyncReads)
        {
            _device = DeviceList.Local.GetHidDevices().First(d => d.DevicePath == devicePath);
            _stream = _device.Open();
            _stream.ReadTimeout = Timeout.Infinite;

            if (useAsyncReads)
            {
                new Thread(ReadLoop) { IsBackground = true }.Start();
            }
        }

        private void ReadLoop()
        {
            var buffer = new byte[_device.GetMaxInputReportLength()];
            try
            {
                while (true)
                {
                    int count = _stream.Read(buffer);
                    dataReceived?.Invoke(buffer.Take(count).ToArray());
                }
            }
            catch (Exception ex)
            {
                // 장치 분리 또는 close() 시 읽기 종료
                Debug.WriteLine($"[HIDDevice] 읽기 종료: {ex.Message}");
            }
        }

        /// <summary>
        /// 출력 리포트 전송 (data[0] = 리포트 ID)
        /// </summary>
        public void write(byte[] data)
        {
            _stream.Write(data);
        }

        public void close()
        {
            _stream.Close();
        }
    }
}
