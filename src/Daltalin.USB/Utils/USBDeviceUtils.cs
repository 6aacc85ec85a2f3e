/*
 * Maps a device model string to a fixed capabilities entry. The model is parsed as a 1-based
 * number into a table of 25 entries, and anything that is not a number, is zero or less, or is
 * past 25 yields null. Models 1–14 only have outputs (4, 4, then three each of 8, 16, 32 and 64).
 * Models 15–19 only have inputs (4, 8, 16, 32, 64). Models 20–25 have equal outputs and inputs (8,
 * 8, 16, 16, 32, 32). Timeout is true exactly for the entries with 8 or more outputs.
 */
using Daltalin.Core.Devices;

namespace Daltalin.USB.Utils;

/// <summary>
/// Holds an output count and an input count as plain public fields.
/// </summary>
internal class OutputsAndInputs
{
    public int Outputs;
    public int Inputs;
}

internal static class USBDeviceUtils
{
    /// <summary>
    /// The position in this array is the model number minus one, so entries must not be reordered
    /// or removed without renumbering the models.
    /// </summary>
    private static DeviceCapabilities[] _capabilitiesByModel = new[]
    {
        new DeviceCapabilities
        {
            // This first entry is model "1", and the second entry is identical.
            Outputs = 4,
            Inputs = 0,
            Timeout = false,
        },
        new DeviceCapabilities
        {
            Outputs = 4,
            Inputs = 0,
            Timeout = false,
        },
        new DeviceCapabilities
        {
            Outputs = 8,
            Inputs = 0,
            Timeout = true,
        },
        new DeviceCapabilities
        {
            Outputs = 8,
            Inputs = 0,
            Timeout = true,
        },
        new DeviceCapabilities
        {
            Outputs = 8,
            Inputs = 0,
            Timeout = true,
        },
        new DeviceCapabilities
        {
            Outputs = 16,
            Inputs = 0,
            Timeout = true,
        },
        new DeviceCapabilities
        {
            Outputs = 16,
            Inputs = 0,
            Timeout = true,
        },
        new DeviceCapabilities
        {
            Outputs = 16,
            Inputs = 0,
            Timeout = true,
        },
        new DeviceCapabilities
        {
            Outputs = 32,
            Inputs = 0,
            Timeout = true,
        },
        new DeviceCapabilities
        {
            Outputs = 32,
            Inputs = 0,
            Timeout = true,
        },
        new DeviceCapabilities
        {
            Outputs = 32,
            Inputs = 0,
            Timeout = true,
        },
        new DeviceCapabilities
        {
            Outputs = 64,
            Inputs = 0,
            Timeout = true,
        },
        new DeviceCapabilities
        {
            Outputs = 64,
            Inputs = 0,
            Timeout = true,
        },
        new DeviceCapabilities
        {
            Outputs = 64,
            Inputs = 0,
            Timeout = true,
        },
        new DeviceCapabilities
        {
            Outputs = 0,
            Inputs = 4,
            Timeout = false,
        },
        new DeviceCapabilities
        {
            Outputs = 0,
            Inputs = 8,
            Timeout = false,
        },
        new DeviceCapabilities
        {
            Outputs = 0,
            Inputs = 16,
            Timeout = false,
        },
        new DeviceCapabilities
        {
            Outputs = 0,
            Inputs = 32,
            Timeout = false,
        },
        new DeviceCapabilities
        {
            Outputs = 0,
            Inputs = 64,
            Timeout = false,
        },
        new DeviceCapabilities
        {
            Outputs = 8,
            Inputs = 8,
            Timeout = true,
        },
        new DeviceCapabilities
        {
            Outputs = 8,
            Inputs = 8,
            Timeout = true,
        },
        new DeviceCapabilities
        {
            Outputs = 16,
            Inputs = 16,
            Timeout = true,
        },
        new DeviceCapabilities
        {
            Outputs = 16,
            Inputs = 16,
            Timeout = true,
        },
        new DeviceCapabilities
        {
            Outputs = 32,
            Inputs = 32,
            Timeout = true,
        },
        new DeviceCapabilities
        {
            Outputs = 32,
            Inputs = 32,
            Timeout = true,
        },
    };
    public static DeviceCapabilities? GetDeviceCapabilities(string model)
    {
        // int.TryParse accepts surrounding whitespace and a sign, so " 3" and "+3" both select
        // index 3. For example, "3" gives entry [2], which has 8 outputs, 0 inputs and a timeout.
        // "0" and "26" both give null.
        if (int.TryParse(model, out var index) && index > 0 && index <= _capabilitiesByModel.Length)
        {
            // The shared table entry itself is returned, not a new one.
            return _capabilitiesByModel[index - 1];
        }
        return null;
    }
}
