/*
 * Does a one-off enumeration of the HID devices matching one fixed pair of IDs and wraps each in a
 * USBDevice. GetAll initialises hidapi first, and Release shuts it down again.
 */
using System.Collections.Generic;
using Daltalin.USB.Devices;
using Daltalin.USB.Hid;
using Daltalin.USB.Hid.Native;

namespace Daltalin.USB;

public static class USBDevices
{
    // 初始化HidApiNative，获取HID设备信息，
    // 如果有设备则创建USBDevice对象列表，否则返回空列表
    public static List<USBDevice> GetAll()
    {
        HidApiNative.hid_init();
        // These are the same IDs that USBDevicesServer polls for.
        var devices = HidUtils.GetDevices(5840, 3342);
        if (devices.Count > 0)
        {
            var result = new List<USBDevice>(devices.Count);
            foreach (var dev in devices)
            {
                result.Add(new USBDevice(dev));
            }
            return result;
        }

        return new List<USBDevice>();
    }

    public static void Release()
    {
        HidApiNative.hid_exit();
    }
}
