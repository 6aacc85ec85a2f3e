/*
 * Output and input counts and timeout support, settable only within the assembly.
 */
namespace Daltalin.Core.Devices;

public class DeviceCapabilities
{
    public int Outputs { get; internal set; }
    public int Inputs { get; internal set; }
    public bool Timeout { get; internal set; }
}
