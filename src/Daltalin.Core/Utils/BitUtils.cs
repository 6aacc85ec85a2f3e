/*
 * Sets a contiguous one-based bit range in an integer.
 */
namespace Daltalin.Core.Utils;

internal static class BitUtils
{
    public static int SetAllBits(int n, int fromBit, int toBit)
    {
        var left = (1 << fromBit - 1) - 1;
        var right = (1 << toBit) - 1;

        // E.g. fromBit 2, toBit 4: left 1, right 15, mask 14.
        return n | (left ^ right);
    }
}
