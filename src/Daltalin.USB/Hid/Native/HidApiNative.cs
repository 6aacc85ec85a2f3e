using System;
using System.Runtime.InteropServices;

namespace Daltalin.USB.Hid.Native;

/// <summary>
/// Calls into the native hidapi library, found under the name "hidapi" (libhidapi.so on Linux).
/// </summary>
internal static class HidApiNative
{
    private const string Library = "hidapi";

    [DllImport(Library)]
    public static extern int hid_init();

    [DllImport(Library)]
    public static extern int hid_exit();

    // Returns a linked list of HidDeviceInfoStruct, to be freed with hid_free_enumeration.
    [DllImport(Library)]
    public static extern IntPtr hid_enumerate(ushort vendor_id, ushort product_id);

    [DllImport(Library)]
    public static extern void hid_free_enumeration(IntPtr devs);

    [DllImport(Library)]
    public static extern IntPtr hid_open_path([MarshalAs(UnmanagedType.LPUTF8Str)] string path);

    [DllImport(Library)]
    public static extern int hid_read_timeout(IntPtr device, byte[] data, nuint length, int milliseconds);

    [DllImport(Library)]
    public static extern int hid_write(IntPtr device, byte[] data, nuint length);
}
