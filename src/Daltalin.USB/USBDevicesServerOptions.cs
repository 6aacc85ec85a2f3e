/*
 * Holds the callbacks and read settings for USBDevicesServer. Each callback that is set is awaited
 * by the server in place of the matching event. ReadAllDevicesInterval must be at least 1 when
 * continuous reading is on, or StartAsync throws.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Daltalin.USB.Devices;
using Daltalin.Core.Data;

namespace Daltalin.USB;

public class USBDevicesServerOptions
{
    // 设备连接时的回调函数
    public Func<USBDevice, Task> DeviceConnectedCallback { get; set; }
    // 设备断开时的回调函数
    public Func<USBDevice, Task> DeviceDisconnectedCallback { get; set; }
    // 设备状态变化时的回调函数
    public DevicesChangedCallbackDelagate? DevicesChangedCallback { get; set; }
    // 读取数据时的回调函数
    public Func<USBDevice, ReadData, Task> ReadCallback { get; set; }

    // 是否连续读取所有设备数据
    public bool ReadAllDevicesContinuously { get; set; } = true;
    // 读取所有设备数据的间隔时间（单位：毫秒）
    public int ReadAllDevicesInterval { get; set; } = 10;

    // 定义设备状态变化时的回调函数类型
    public delegate Task DevicesChangedCallbackDelagate(
        List<USBDevice> connectedDevices,
        List<USBDevice> disconnectedDevices,
        List<USBDevice> currentConnectedDevices
    );
}
