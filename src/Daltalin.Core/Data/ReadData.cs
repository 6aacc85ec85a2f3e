/*
 * Holds one read's raw output and input bytes plus timeout state; the bit views unpack those bytes
 * on each access, using the bit counts fixed at construction.
 */
using Daltalin.Core.Utils;

namespace Daltalin.Core.Data;

public class ReadData
{
    private readonly int _outputBits;
    private readonly int _inputBits;

    internal ReadData(int outputBits, int inputBits)
    {
        _outputBits = outputBits;
        _inputBits = inputBits;
    }
    
    public byte[] OutputBytes { get; internal set; }
    public byte[] InputBytes { get; internal set; }

    public bool[] OutputBits
    {
        get
        {
            // A count of zero or less yields null instead of an empty array; otherwise a new array
            // is built on every get.
            if (_outputBits > 0)
                return DataUtils.GetBitsFromBytes(OutputBytes, _outputBits);

            return null;
        }
    }

    public bool[] InputBits
    {
        get
        {
            if (_inputBits > 0)
                return DataUtils.GetBitsFromBytes(InputBytes, _inputBits);

            return null;
        }
    }
    
    public int ResetSeconds { get; internal set; }
    public bool TimeoutActive { get; internal set; }
    public bool TimeoutTriggered { get; internal set; }
}
