/*
 * Console key helpers: a polling, cancellable key read, and a mapping of Shift+F1–F12 or F13–F24
 * onto F1–F12.
 */
namespace Daltalin.Core.Utils;

public static class ConsoleUtils
{
    public static async ValueTask<ConsoleKeyInfo?> ReadKeyAsync(bool intercept, int checkIntervalMs, CancellationToken cancel)
    {
        // Polls KeyAvailable every checkIntervalMs, and checks cancellation only after each delay,
        // returning null rather than throwing.
        while (!Console.KeyAvailable)
        {
            await Task.Delay(checkIntervalMs);

            if (cancel.IsCancellationRequested)
                return null;
        }

        if (cancel.IsCancellationRequested)
            return null;

        return Console.ReadKey(intercept);
    }

    public static ConsoleKey? GetShiftAndFKey(ConsoleKeyInfo keyInfo)
    {
        if ((keyInfo.Key is >= ConsoleKey.F1 and <= ConsoleKey.F12) && ((keyInfo.Modifiers & ConsoleModifiers.Shift) != 0))
            return keyInfo.Key;
        // Keys F13–F24 shift down by twelve, so F15 returns F3.
        if (keyInfo.Key is >= ConsoleKey.F13 and <= ConsoleKey.F24)
            return keyInfo.Key - 12;

        return null;
    }
}
