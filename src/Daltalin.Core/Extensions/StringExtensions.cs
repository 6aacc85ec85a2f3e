/*
 * String helpers for repeating, counting non-overlapping matches and clipping to a maximum length.
 */
using System.Text;

namespace Daltalin.Core.Extensions;

public static class StringExtensions
{
    public static string RepeatSB(this string self, int n)
    {
        var result = new StringBuilder(self.Length * n);
        
        for (var i = 0; i < n; i++)
            result.Append(self);

        return result.ToString();
    }

    public static int Occurrences(this string self, string search)
    {
        var count = 0;
        var i = 0;

        if (string.IsNullOrEmpty(search))
            return count;

        // Advancing past each match counts only non-overlapping matches, so "aaaa" contains "aa"
        // twice; a null or empty search returns zero.
        while ((i = self.IndexOf(search, i, StringComparison.InvariantCulture)) != -1)
        {
            i += search.Length;
            count++;
        }

        return count;
    }
    
    public static string Truncate(this string self, int length)
    {
        // Strings no longer than length come back unchanged.
        if (self.Length > length)
            return self.Substring(0, length);

        return self;
    }
}
