/*
 * Wraps one enumerated HID device. The constructor copies the path and the descriptive strings out
 * of the native info struct, choosing the Linux or the default string reader. Open obtains the
 * native handle, and both Read overloads and Write use it with a 100 ms read timeout.
 */
using Daltalin.USB.Hid.Native;
using System;
using System.Runtime.InteropServices;

namespace Daltalin.USB.Hid;

internal class HidDevice
{
    /// <summary>
    /// Stays IntPtr.Zero until Open runs, so Open must come before any Read or Write.
    /// </summary>
    private IntPtr _handle;
    public string Path { get; private set; }
    public string Product { get; private set; }
    public string Manufacturer { get; private set; }
    public string SerialNumber { get; private set; }

    // 构造器，从HID设备信息结构体初始化设备信息
    public HidDevice(HidDeviceInfoStruct infoStruct)
    {
        Path = Marshal.PtrToStringAnsi(infoStruct.path);
        // On Linux the native strings are read as 4-byte units through CommonUtils.GetLinuxString,
        // and on other platforms PtrToStringAuto reads them.
        if (OperatingSystem.IsLinux())
            _SetStringsLinux(in infoStruct);
        else
            _SetStrings(in infoStruct);
    }

    // Opens the device by its path, so that Read and Write reach it.
    public void Open()
    {
        _handle = HidApiNative.hid_open_path(Path);
    }

    // Windows平台设置字符串的方法
    private void _SetStrings(in HidDeviceInfoStruct infoStruct)
    {
        Manufacturer = Marshal.PtrToStringAuto(infoStruct.manufacturer_string);
        Product = Marshal.PtrToStringAuto(infoStruct.product_string);
        SerialNumber = Marshal.PtrToStringAuto(infoStruct.serial_number);
    }

    // Linux平台设置字符串的方法
    private unsafe void _SetStringsLinux(in HidDeviceInfoStruct infoStruct)
    {
        // The same 128-int stack buffer serves all three strings, because each call has finished
        // building its string before the next call overwrites the buffer.
        int* buffer = stackalloc int[128];
        Manufacturer = CommonUtils.GetLinuxString(infoStruct.manufacturer_string, buffer);
        Product = CommonUtils.GetLinuxString(infoStruct.product_string, buffer);
        SerialNumber = CommonUtils.GetLinuxString(infoStruct.serial_number, buffer);
    }

    /// <summary>
    /// 读取设备数据
    /// </summary>
    /// <param name="bytesToRead">要读取的字节数</param>
    /// <returns>读取的字节数据</returns>
    public byte[] Read(uint bytesToRead)
    {
        var buffer = new byte[bytesToRead];
        // hid_read_timeout函数通常用于从HID设备中读取数据，并指定读取数据的超时时间
        var readed = HidApiNative.hid_read_timeout(_handle, buffer, bytesToRead, 100);
        // On success the whole buffer of the requested size comes back, even if fewer bytes
        // arrived. A zero result (nothing within 100 ms) or a negative one gives null.
        if (readed > 0)
        {
            return buffer;
        }
        return null;
    }

    /// <summary>
    /// 读取数据到指定的缓冲区
    /// </summary>
    /// <param name="buffer">指定的缓冲区</param>
    /// <returns>读取的字节数据</returns>
    public int Read(byte[] buffer, uint bytesToRead = 0)
    {
        // Zero, the default, means fill the whole buffer. The raw hidapi count is returned, so 0
        // is a timeout and a negative value is an error.
        if (bytesToRead == 0)
        {
            bytesToRead = (uint)buffer.Length;
        }
        return HidApiNative.hid_read_timeout(_handle, buffer, bytesToRead, 100);
    }
    
    public void Write(byte[] buffer)
    {
        // The length sent is always the full array length.
        HidApiNative.hid_write(_handle, buffer, (uint)buffer.Length);
    }
}
