/*
 * Unit tests for the string helpers RepeatSB, Occurrences and Truncate, and for
 * ConsoleUtils.GetShiftAndFKey.
 */
using Daltalin.Core.Extensions;
using Daltalin.Core.Utils;
using Xunit;

namespace Daltalin.Tests;

public class CoreTests
{
    [Fact]
    public void StringHelpers()
    {
        Assert.Equal("ababab", "ab".RepeatSB(3));
        // Matches do not overlap, so aaaa holds aa twice rather than three times, and an empty
        // pattern counts zero.
        Assert.Equal(2, "aaaa".Occurrences("aa"));
        Assert.Equal(0, "aaaa".Occurrences(""));
        Assert.Equal("abc", "abcdef".Truncate(3));
        // A string shorter than the limit comes back unchanged.
        Assert.Equal("ab", "ab".Truncate(3));
    }

    [Fact]
    public void ShiftAndFKey()
    {
        Assert.Equal(ConsoleKey.F5, ConsoleUtils.GetShiftAndFKey(new ConsoleKeyInfo('\0', ConsoleKey.F5, true, false, false)));
        // F24 without Shift maps to F12, while F5 counts only with Shift, and a shifted letter
        // gives null.
        Assert.Equal(ConsoleKey.F12, ConsoleUtils.GetShiftAndFKey(new ConsoleKeyInfo('\0', ConsoleKey.F24, false, false, false)));
        Assert.Null(ConsoleUtils.GetShiftAndFKey(new ConsoleKeyInfo('\0', ConsoleKey.F5, false, false, false)));
        Assert.Null(ConsoleUtils.GetShiftAndFKey(new ConsoleKeyInfo('a', ConsoleKey.A, true, false, false)));
    }
}
