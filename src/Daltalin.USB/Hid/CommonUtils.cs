using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Daltalin.USB.Hid;

internal static class CommonUtils
{
    // Linux获取字符串的方法，通过指针和缓冲区来获取字符串
    public static unsafe string GetLinuxString(IntPtr ptr, int* bufferPtr)
    {
        int* ptrPtr = (int*)ptr;
        int* bufferPtrCpy = bufferPtr;
        int bufferPosition = 0;
        if (ptrPtr != null)
        {
            while (*ptrPtr != 0 && bufferPosition < 128)
            {
                *bufferPtrCpy = *ptrPtr;
                ptrPtr++;
                bufferPosition++;
                bufferPtrCpy++;
            }

            // The bytes are decoded as UTF-16, which turns each 4-byte character into two chars.
            // Keeping every second char keeps the low half. For example, "AB" is 8 bytes, giving 4
            // chars, and the loop returns "AB".
            var tmp = Encoding.Unicode.GetString((byte*)bufferPtr, bufferPosition * 4);
            char[] buffer = new char[tmp.Length / 2];
            var j = 0;
            for (int i = 0; i < tmp.Length; i += 2)
            {
                buffer[j++] = tmp[i];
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
