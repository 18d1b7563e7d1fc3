/*
 * Finds the headset's HID interfaces, opens them, and keeps two dictionaries keyed by device path
 * in step: open HIDDevice handles and DeviceModel descriptions. GetHidDevices filters the system's
 * HID list to supported ids and picks one control interface per physical device.
 * HandleDeviceAddedAsync opens paths not yet tracked, and HandleDeviceRemoved drops paths no
 * longer listed. When nothing is left, either falls back to ClearAllDevices, which closes every
 * handle. Callers receive the handle dictionary itself, so changes made here are visible to
 * everyone holding it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Diagnostics;
using CALROZA.Common;
using CALROZA.Models;

namespace CALROZA.Services
{
    public class DeviceManager
    {
        private readonly Dictionary<string, HIDDevice> _connectedDevices;

        /// <summary>
        /// Compared with ToString("X4") output, which is uppercase hex, so a VID of 0x2ea1 formats
        /// as "2EA1" and matches.
        /// </summary>
        private const string SUPPORTED_VID = "2EA1";
        private const string SUPPORTED_VID_2 = "390A";
        private const string SUPPORTED_PID = "0B00";
        /// <summary>
        /// Only the first six listed interfaces are considered when adding devices or comparing
        /// paths.
        /// </summary>
        private const int MAX_CONNECTED_DEVICES = 6;
        private const string PRODUCT_NAME = "LORVELIX S D200";

        // USB 관련 상수
        private const int USB_DELAY_MS = 450;  // USB 연결 안정화 대기 시간
        private const int RETRY_DELAY_MS = 500; // 재시도 간 대기 시간

        // Public 인터페이스
        public Dictionary<string, DeviceModel> DeviceModels { get; private set; }

        // 재시도 관련
        private bool _isFirstAttempt = true;

        public DeviceManager()
        {
            _connectedDevices = new Dictionary<string, HIDDevice>();
            DeviceModels = new Dictionary<string, DeviceModel>();
        }

        /// <summary>
        /// Returns the live dictionary, not a copy, so ClearAllDevices empties the same instance
        /// that callers hold.
        /// </summary>
        public Dictionary<string, HIDDevice> GetConnectedDevices() => _connectedDevices;

        /// <summary>
        /// 현재 선택된 장치 경로 반환
        /// </summary>
        public string GetSelectedDevicePath() => _connectedDevices.Keys.FirstOrDefault() ?? "";

        public HIDDevice.interfaceDetails[] GetHidDevices()
        {
            var allDevices = HIDDevice.getConnectedDevices();
            return SelectControlInterfaces(allDevices);
        }

        /// <summary>
        /// HID 인터페이스 목록에서 제어용 인터페이스(OUT 리포트 보유)만 선별
        /// D200는 USB Composite Device로 VID/PID는 같지만 여러 HID 인터페이스 노출
        /// - OUT=0인 인터페이스: write() 불가 (별도 충돌 방지)
        /// - OUT>0인 인터페이스: 설정 제어 가능
        /// 물리 장치 기준으로 중복 제거하고 제어용 인터페이스만 반환
        /// </summary>
        private HIDDevice.interfaceDetails[] SelectControlInterfaces(HIDDevice.interfaceDetails[] devices)
        {
            // Null or empty input gives an empty array. Otherwise each physical device keeps one
            // interface. OrderByDescending is stable, so an interface with an OUT report wins and
            // ties keep list order; for example, col01 with OUT length 0 and col02 with 65 gives
            // col02. A group with no OUT interface still returns its first entry.
            if (devices == null || devices.Length == 0)
                return new HIDDevice.interfaceDetails[0];

            // D200 지원 VID/PID만 필터 → 물리 장치별 그룹화 → OUT 인터페이스 우선 선택
            return devices
                .Where(d =>
                {
                    // Both ids are formatted as four uppercase hex digits. The PID must be 0B00,
                    // and the VID must be either supported value.
                    string pid = d.PID.ToString("X4");
                    string vid = d.VID.ToString("X4");
                    return pid.Equals(SUPPORTED_PID) &&
                           (vid.Equals(SUPPORTED_VID) || vid.Equals(SUPPORTED_VID_2));
                })
                .GroupBy(d => GetPhysicalDeviceKey(d.devicePath))
                .Select(g => g.OrderByDescending(d => d.OUT_reportByteLength > 0 ? 1 : 0).First())
                .ToArray();
        }

        /// <summary>
        /// 물리 장치 식별 키 추출
        /// 예: "\\?\hid#vid_2ea1&pid_0b00&col01#7&2f862e19&0&0000#{...}"
        ///  → "\\?\hid#vid_2ea1&pid_0b00"
        /// </summary>
        private static string GetPhysicalDeviceKey(string devicePath)
        {
            // Null or empty paths are returned unchanged.
            if (string.IsNullOrEmpty(devicePath))
                return devicePath;

            // The search for the collection suffix ignores case. A path without "&col" is its own
            // key, so each such interface forms its own group.
            int colIdx = devicePath.IndexOf("&col", StringComparison.OrdinalIgnoreCase);
            return colIdx >= 0 ? devicePath.Substring(0, colIdx) : devicePath;
        }

        // ========== USB 연결/분리 처리 ==========

        public void HandleDeviceRemoved()
        {
            // 재시도 상태 초기화
            _isFirstAttempt = true;

            // Reads the supported interfaces fresh. _isFirstAttempt was reset above, so the next
            // arrival with no device visible again gets its one delayed retry.
            HIDDevice.interfaceDetails[] currentDevices = GetHidDevices();

            if (currentDevices == null || currentDevices.Length == 0)
            {
                ClearAllDevices();
                return;
            }

            // Equal counts are taken to mean nothing needs removing, and paths are not compared.
            if (currentDevices.Length == DeviceModels.Count)
            {
                return;
            }

            // 남아있는 장치 경로
            List<string> currentPaths = currentDevices.Take(MAX_CONNECTED_DEVICES)
                .Select(d => d.devicePath).ToList();
            // Removals are collected first, because removing from DeviceModels while enumerating
            // it would throw InvalidOperationException.
            List<string> toRemove = new List<string>();

            foreach (var kvp in DeviceModels)
            {
                if (!currentPaths.Contains(kvp.Key))
                {
                    toRemove.Add(kvp.Key);
                }
            }

            foreach (string path in toRemove)
            {
                DeviceModels.Remove(path);
                _connectedDevices[path].close();
                _connectedDevices.Remove(path);
            }

            // When the last tracked handle is gone, ClearAllDevices also empties DeviceModels.
            if (_connectedDevices.Count == 0)
            {
                ClearAllDevices();
            }
        }

        /// <summary>
        /// Opens every supported interface not yet tracked and reports whether any are connected.
        /// With none visible it retries once after 500 ms: a first empty call waits and calls
        /// itself with _isFirstAttempt now false, and that call returns failure. The retry comes
        /// back only through HandleDeviceRemoved.
        /// </summary>
        public async Task<DeviceConnectionResult> HandleDeviceAddedAsync()
        {
            HIDDevice.interfaceDetails[] devices = GetHidDevices();

            if (devices == null || devices.Length == 0)
            {
                ClearAllDevices();

                // 첫 시도만 재시도
                if (_isFirstAttempt)
                {
                    _isFirstAttempt = false;
                    await Task.Delay(RETRY_DELAY_MS);
                    return await HandleDeviceAddedAsync();
                }

                return new DeviceConnectionResult { Success = false, HasDevices = false };
            }

            // Matching counts are treated as already up to date and reported as success without
            // opening anything.
            if (DeviceModels.Count > 0 && DeviceModels.Count == devices.Length)
            {
                return new DeviceConnectionResult { Success = true, HasDevices = true };
            }

            bool newDevicesAdded = false;

            // VID/PID 조건 만족하는 장치만 선택 (최대 6개)
            for (int i = 0; i < devices.Length && i < MAX_CONNECTED_DEVICES; i++)
            {
                string devicePath = devices[i].devicePath;
                string pid = devices[i].PID.ToString("X4");
                string vid = devices[i].VID.ToString("X4");

                //VID:2EA1, PID:0B00 or VID:390A, PID:0B00 인 기기에 대해서만 진행

                if ( pid.Equals(SUPPORTED_PID)   )                        
                    if ( vid.Equals(SUPPORTED_VID) || vid.Equals(SUPPORTED_VID_2))  
                    {
                        // 기기가 이미 연결되어 있는지 확인 (Device-specific)
                        if (!_connectedDevices.ContainsKey(devicePath))
                        {
                            // 새 기기 추가
                            HIDDevice hidDevice = new HIDDevice(devicePath, true);
                            // The handle and its model are added together under the same path,
                            // which keeps both dictionaries in step.
                            _connectedDevices.Add(devicePath, hidDevice);

                            DeviceModel deviceModel = CreateDeviceModel(devices[i], devicePath);
                            DeviceModels.Add(devicePath, deviceModel);
                            newDevicesAdded = true;
                        }
                        // 기기가 이미 연결되어 있지만 DeviceModel이 없는 경우 (예: 버전 업그레이드 후)
                        else if (!DeviceModels.ContainsKey(devicePath))
                        {
                            // Covers a path that has a handle but no model, adding the model
                            // without opening a second handle.
                            DeviceModel deviceModel = CreateDeviceModel(devices[i], devicePath);
                            DeviceModels.Add(devicePath, deviceModel);
                            newDevicesAdded = true;
                        }
                    }
            }


            // Success and HasDevices both reflect whether any handle is open, including handles
            // from earlier calls. NewDevicesAdded is true only if this call added a model.
            DeviceConnectionResult result = new DeviceConnectionResult
            {
                Success = _connectedDevices.Count > 0,
                HasDevices = _connectedDevices.Count > 0,
                NewDevicesAdded = newDevicesAdded
            };

            // 연결 실패 시 리소스 정리 (붙임/뺌 감지 개선)
            if (!result.Success)
            {
                ClearAllDevices();
            }

            return result;
        }

        /// <summary>
        /// New models start unselected and enabled, with an empty UpdateVersion.
        /// </summary>
        private DeviceModel CreateDeviceModel(HIDDevice.interfaceDetails device, string devicePath)
        {
            return new DeviceModel
            {
                DeviceName = device.product,       // 항상 "WELVENO"
                Vid = device.VID.ToString("X4"),   // VID는 16진수 4자리 (예: "2EA1")
                Pid = device.PID.ToString("X4"),   // PID도 16진수 4자리 (예: "0B00")
                Version = device.versionNumber.ToString("X4"), // Version도 16진수 4자리 (예: "0308")
                DevicePath = devicePath,
                Select = false,
                Enable = true,
                UpdateVersion = ""
            };
        }

        private void ClearAllDevices()
        {
            foreach (var device in _connectedDevices.Values)
            {
                try
                {
                    device.close();
                }
                catch (Exception ex)
                {
                    // 장치가 이미 분리된 경우 무시
                    Debug.WriteLine($"[ClearAllDevices] 장치 닫기 예외 (무시됨): {ex.Message}");
                }
            }
            // Both dictionaries are emptied after the loop, even if some close() calls threw.
            DeviceModels.Clear();
            _connectedDevices.Clear();
        }

        /// <summary>
        /// 디바이스 모델을 경로로 얻기
        /// </summary>
        public DeviceModel GetDeviceModel(string devicePath)
        {
            // Returns null for an unknown path instead of throwing.
            return DeviceModels.TryGetValue(devicePath, out var model) ? model : null;
        }

        /// <summary>
        /// HID 디바이스 객체를 경로로 얻기 (데이터 송수신용)
        /// </summary>
        public HIDDevice GetHidDevice(string devicePath)
        {
            return _connectedDevices.TryGetValue(devicePath, out var device) ? device : null;
        }


        /// <summary>
        /// 데이터 수신 핸들러 등록
        /// </summary>
        public void RegisterDataReceivedHandler(string devicePath, HIDDevice.dataReceivedEvent handler)
        {
            // Does nothing for an unknown path. Each call adds another subscription, so
            // registering the same handler twice makes it run twice per report.
            if (_connectedDevices.TryGetValue(devicePath, out var device))
            {
                device.dataReceived += handler;  // 여기서 등록!
            }
        }

        /// <summary>
        /// 현재 연결된 장치 수
        /// </summary>
        public int GetDeviceCount() => _connectedDevices.Count;

  }
}
