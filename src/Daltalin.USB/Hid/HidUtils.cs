/*
 * Enumerates the HID devices with one vendor and product id through hidapi, turning each entry of
 * the native linked list into a HidDevice and then freeing the list.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Daltalin.USB.Hid.Native;

namespace Daltalin.USB.Hid;

internal static class HidUtils
{
    // Lists the HID devices of one vendor/product id pair.
    public static List<HidDevice> GetDevices(ushort vendorId, ushort productId)
    {
        var result = new List<HidDevice>();
        var first = HidApiNative.hid_enumerate(vendorId, productId);

        for (var current = first; current != IntPtr.Zero;)
        {
            var info = Marshal.PtrToStructure<HidDeviceInfoStruct>(current);
            result.Add(new HidDevice(info));
            current = info.next;
        }

        // Freed only after the walk, because each step reads the next pointer from that list.
        HidApiNative.hid_free_enumeration(first);
        return result;
    }
}
