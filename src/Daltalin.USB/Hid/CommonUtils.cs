/*
 * Converts native string pointers into managed strings. The Linux path copies up to 128 four-byte
 * characters into a buffer that the caller supplies, then keeps the low 16 bits of each one.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Daltalin.USB.Hid;

internal static class CommonUtils
{
    // Linux获取字符串的方法，通过指针和缓冲区来获取字符串
    public static unsafe string GetLinuxString(IntPtr ptr, int* bufferPtr)
    {
        int* charPtr = (int*)ptr;
        int* bufferPtrCpy = bufferPtr;
        int bufferPosition = 0;
        if (charPtr != null)
        {
            while (*charPtr != 0 && bufferPosition < 128)
            {
                *bufferPtrCpy = *charPtr;
                charPtr++;
                bufferPosition++;
                bufferPtrCpy++;
            }

            // Each copied int becomes two UTF-16 chars, the low half first, and the loop below
            // keeps every first one. For example, ints 0x41, 0x42 give bytes 41 00 00 00 42 00 00
            // 00, which decode to "A\0B\0" and then become "AB".
            var utf16 = Encoding.Unicode.GetString((byte*)bufferPtr, bufferPosition * 4);
            char[] buffer = new char[utf16.Length / 2];
            var j = 0;
            for (int i = 0; i < utf16.Length; i += 2)
            {
                buffer[j++] = utf16[i];
            }
            return new string(buffer);
        }
        return null;
    }

    // 获取字符串的方法
    internal static string GetString(IntPtr pointer)
    {
        return Marshal.PtrToStringAuto(pointer);
    }
}
