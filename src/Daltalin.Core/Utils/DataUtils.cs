/*
 * Byte array conversions: unpacking into booleans, and a comma-separated decimal listing.
 */
namespace Daltalin.Core.Utils;

internal static class DataUtils
{
    public static bool[] GetBitsFromBytes(byte[] bytes, int bitsCount)
    {
        var bitsIndex = 0;
        var bits = new bool[bitsCount];
        
        foreach (var b in bytes)
        {
            // Bits are taken least significant first, so byte 5 gives true, false, true; surplus
            // bytes are ignored and missing ones leave false.
            for (var i = 0; i < 8 && bitsIndex < bitsCount; bitsIndex++, i++)
                bits[bitsIndex] = (b & (1 << i)) != 0;
        }

        return bits;
    }

    public static string GetBytesAsString(byte[] bytes)
    {
        return string.Join(", ", bytes);
    }
}
