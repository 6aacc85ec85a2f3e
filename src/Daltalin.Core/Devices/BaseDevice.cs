/*
 * Base for devices where setting Capabilities derives cached bit and byte counts for subclasses,
 * so Capabilities must be set before those protected fields are used.
 */
namespace Daltalin.Core.Devices;

public abstract class BaseDevice
{
    private DeviceCapabilities _capabilities;

    protected int _outputBits;
    protected int _inputBits;

    protected int _outputBytes;
    protected int _inputBytes;

    protected bool _timeout;

    public string Name { get; internal set; }
    public string SerialNumber { get; internal set; }

    public DeviceCapabilities Capabilities
    {
        get => _capabilities;
        internal set
        {
            _capabilities = value;

            _outputBits = value.Outputs;
            _inputBits = value.Inputs;

            // Ceiling division rounds bits up to whole bytes, e.g. 10 outputs give (10 + 7) / 8 =
            // 2 bytes.
            _outputBytes = (_outputBits + 8 - 1) / 8;
            _inputBytes = (_inputBits + 8 - 1) / 8;

            _timeout = value.Timeout;
        }
    }

    public bool TimeoutActive { get; internal set; }
    public bool TimeoutTriggered { get; internal set; }
    
    public bool SequenceActive { get; internal set; }
}
