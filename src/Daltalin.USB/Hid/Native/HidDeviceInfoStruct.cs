using System;
using System.Runtime.InteropServices;

namespace Daltalin.USB.Hid.Native;

/// <summary>
/// hidapi's struct hid_device_info: the fields keep its order and types, and next points to the
/// following entry of the list.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
internal struct HidDeviceInfoStruct
{
    public IntPtr path;
    public ushort vendor_id;
    public ushort product_id;
    public IntPtr serial_number;
    public ushort release_number;
    public IntPtr manufacturer_string;
    public IntPtr product_string;
    public ushort usage_page;
    public ushort usage;
    public int interface_number;
    public IntPtr next;
}
