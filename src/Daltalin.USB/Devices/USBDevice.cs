using System.Threading.Tasks;
using Daltalin.Core.Data;
using Daltalin.Core.Devices;
using Daltalin.USB.Hid;
using Daltalin.USB.Utils;

namespace Daltalin.USB.Devices;

/// <summary>
/// One board, opened when it is created. A read report holds the output state bytes, the input
/// state bytes, one byte of reset seconds and one flags byte (bit 0 timeout active, bit 1 timeout
/// triggered, bit 2 sequence active).
/// </summary>
public class USBDevice : BaseDevice
{
    private readonly HidDevice _device;

    internal USBDevice(HidDevice device)
    {
        _device = device;
        _device.Open();

        Name = device.Product;
        SerialNumber = device.SerialNumber;

        // The model number is the product string's last word. An unknown model leaves the
        // capabilities unset: no outputs, no inputs and no timeout.
        var capabilities = USBDeviceUtils.GetDeviceCapabilities(device.Product?.Split(' ')[^1]);
        if (capabilities != null)
            Capabilities = capabilities;

        TimeoutActive = _timeout;
    }

    /// <summary>
    /// Returns null when the board gives no data.
    /// </summary>
    public Task<ReadData> ReadAsync()
    {
        return Task.Run(() =>
        {
            var bytes = _device.Read((uint)(_outputBytes + _inputBytes + 2));
            if (bytes == null)
                return null;

            var flags = bytes[_outputBytes + _inputBytes + 1];
            TimeoutActive = (flags & 1) != 0;
            TimeoutTriggered = (flags & 2) != 0;
            SequenceActive = (flags & 4) != 0;

            return new ReadData(_outputBits, _inputBits)
            {
                OutputBytes = bytes[.._outputBytes],
                InputBytes = bytes[_outputBytes..(_outputBytes + _inputBytes)],
                ResetSeconds = bytes[_outputBytes + _inputBytes],
                TimeoutActive = TimeoutActive,
                TimeoutTriggered = TimeoutTriggered,
            };
        });
    }

    /// <summary>
    /// Restarts the board's timeout countdown.
    /// </summary>
    public Task PingAsync()
    {
        return Task.Run(() => _device.Write(new byte[] { 0x00, 0x01 }));
    }
}
