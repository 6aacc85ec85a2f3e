/*
 * Drives USBDevices and USBDevicesServer against boards described in hid-boards.txt, with one line
 * per board. Each test first rewrites that file with Boards, then lists, reads or serves the
 * boards, and ends with USBDevices.Release or StopAsync. The tests cover listing, decoding of read
 * reports, the timeout that clears the outputs of an unpinged board, plug and unplug events,
 * options callbacks replacing events, checking of the read interval, and continuous reading.
 */
using System.Collections.Concurrent;
using Daltalin.Core.Data;
using Daltalin.USB;
using Daltalin.USB.Devices;
using Xunit;

namespace Daltalin.Tests;

/// <summary>
/// Runs against the board stand-in built from stubs/hidapi, which reads hid-boards.txt in the
/// current directory. The tests share that file, so they stay in this one class and run in turn.
/// </summary>
public class USBTests
{
    static USBTests()
    {
        // The test host holds pool threads while it starts, which can hold back the server's pings
        // past a board's reset second.
        ThreadPool.SetMinThreads(16, 16);
    }

    /// <summary>
    /// Each argument becomes one board line. Boards left out are dropped, which is how a test
    /// unplugs a board.
    /// </summary>
    private static void Boards(params string[] lines)
    {
        // Replaced whole, so that the stand-in never reads a half-written file.
        File.WriteAllLines("hid-boards.txt.new", lines);
        // Overwrite is set because an earlier test leaves the file in place.
        File.Move("hid-boards.txt.new", "hid-boards.txt", true);
    }

    /// <summary>
    /// Polls up to 50 times at 100 ms, about five seconds, then asserts once more, so a condition
    /// never met fails the test.
    /// </summary>
    private static async Task WaitUntil(Func<bool> condition)
    {
        for (var i = 0; i < 50 && !condition(); i++)
            await Task.Delay(100);

        Assert.True(condition());
    }

    /// <summary>
    /// Unlike the example's helper, this one is used only where the bits are known to be present.
    /// </summary>
    private static string Bits(bool[] bits) => string.Concat(bits.Select(bit => bit ? '1' : '0'));

    [Fact]
    public void ListsBoards()
    {
        // Model 20 is known and gives 8 outputs, 8 inputs and a timeout. Model 99 is not known, so
        // its capabilities stay null.
        Boards("/dev/hidraw0 A1000001 20 00 00 1 0", "/dev/hidraw1 B2000002 99 - - 0 0");

        var devices = USBDevices.GetAll();
        // Released before the asserts, so a failing assert still leaves the boards released.
        USBDevices.Release();

        Assert.Equal(new[] { "A1000001", "B2000002" }, devices.Select(device => device.SerialNumber));
        Assert.Equal("USB IO Board 20", devices[0].Name);
        Assert.Equal((8, 8, true), (devices[0].Capabilities.Outputs, devices[0].Capabilities.Inputs, devices[0].Capabilities.Timeout));
        Assert.Null(devices[1].Capabilities);
    }

    [Fact]
    public async Task ReadsBoards()
    {
        Boards("/dev/hidraw0 A1000001 22 A501 3C00 5 1", "/dev/hidraw1 B2000002 16 - 81 0 0");
        var devices = USBDevices.GetAll();

        var data = await devices[0].ReadAsync();
        var inputOnly = await devices[1].ReadAsync();
        // Dropping B2000002 from the file makes its next read return null.
        Boards("/dev/hidraw0 A1000001 22 A501 3C00 5 1");
        var unplugged = await devices[1].ReadAsync();
        USBDevices.Release();

        // Bits run from the least significant bit of each byte. The output bytes A5 01 give
        // 10100101 and then 10000000, since 01 sets only its lowest bit.
        Assert.Equal("1010010110000000", Bits(data.OutputBits));
        Assert.Equal("0011110000000000", Bits(data.InputBits));
        Assert.Equal(5, data.ResetSeconds);
        Assert.True(data.TimeoutActive);
        Assert.False(data.TimeoutTriggered);
        // SequenceActive lives only on the device, which ReadAsync updates from the flags byte.
        Assert.True(devices[0].SequenceActive);
        // A board with no output bytes gives null output bits rather than an empty array.
        Assert.Null(inputOnly.OutputBits);
        Assert.Equal("10000001", Bits(inputOnly.InputBits));
        Assert.False(devices[1].TimeoutActive);
        Assert.Null(unplugged);
    }

    [Fact]
    public async Task PingedBoardKeepsItsOutputs()
    {
        // Reset seconds of 1 mean that a board left unpinged for that long trips its timeout,
        // which clears output FF to 00.
        Boards("/dev/hidraw0 A1000001 3 FF - 1 0");
        // This handle is never pinged, while the server pings its own device for the same line.
        var unpinged = USBDevices.GetAll()[0];
        var server = new USBDevicesServer(new USBDevicesServerOptions { ReadAllDevicesContinuously = false });

        await server.StartAsync();
        // 2.5 seconds spans more than two one-second reset periods.
        await Task.Delay(2500);
        var pinged = await server.GetAllDevices()[0].ReadAsync();
        var tripped = await unpinged.ReadAsync();
        await server.StopAsync();

        Assert.False(pinged.TimeoutTriggered);
        Assert.Equal(new byte[] { 0xFF }, pinged.OutputBytes);
        Assert.True(tripped.TimeoutTriggered);
        Assert.True(unpinged.TimeoutTriggered);
        Assert.Equal(new byte[] { 0 }, tripped.OutputBytes);
    }

    [Fact]
    public async Task ReportsPlugsAndUnplugs()
    {
        Boards("/dev/hidraw0 A1000001 1 00 - 0 0");
        var server = new USBDevicesServer(new USBDevicesServerOptions { ReadAllDevicesContinuously = false });
        var connected = new List<string>();
        var disconnected = new List<string>();
        // Each entry records one OnDevicesChanged call: the boards added, the boards removed and
        // the full current list.
        var changes = new List<(List<USBDevice> Connected, List<USBDevice> Disconnected, List<USBDevice> Current)>();
        var checks = 0;
        server.OnDeviceConnected += device => connected.Add(device.SerialNumber);
        server.OnDeviceDisconnected += device => disconnected.Add(device.SerialNumber);
        server.OnDevicesChanged += (added, removed, current) => changes.Add((added, removed, current));
        server.OnChecked += () => checks++;

        await server.StartAsync();
        await WaitUntil(() => connected.Count == 1);
        Boards("/dev/hidraw0 A1000001 1 00 - 0 0", "/dev/hidraw1 B2000002 1 00 - 0 0");
        await WaitUntil(() => connected.Count == 2);
        Boards("/dev/hidraw0 A1000001 1 00 - 0 0");
        await WaitUntil(() => disconnected.Count == 1);
        // Gives the server time for further checks after the unplug, so that any extra change
        // would show up in the count.
        await Task.Delay(300);
        await server.StopAsync();

        Assert.Equal(new[] { "A1000001", "B2000002" }, connected);
        Assert.Equal(new[] { "B2000002" }, disconnected);
        // There are three changes: the first board found at start, the plug of B2000002 and its
        // unplug.
        Assert.Equal(3, changes.Count);
        Assert.Equal("B2000002", Assert.Single(changes[1].Connected).SerialNumber);
        Assert.Empty(changes[1].Disconnected);
        Assert.Equal(2, changes[1].Current.Count);
        Assert.Equal("B2000002", Assert.Single(changes[2].Disconnected).SerialNumber);
        Assert.Single(changes[2].Current);
        // More than three checks show that the server kept polling between changes.
        Assert.True(checks > 3);
    }

    [Fact]
    public async Task CallbackReplacesEventAndIntervalIsChecked()
    {
        Boards("/dev/hidraw0 A1000001 1 00 - 0 0");
        var callbacks = new ConcurrentBag<string>();
        var events = 0;
        var server = new USBDevicesServer(new USBDevicesServerOptions
        {
            ReadAllDevicesContinuously = false,
            DeviceConnectedCallback = device =>
            {
                callbacks.Add(device.SerialNumber);
                return Task.CompletedTask;
            },
        });
        server.OnDeviceConnected += _ => events++;

        await server.StartAsync();
        await WaitUntil(() => callbacks.Count == 1);
        await server.StopAsync();

        // With DeviceConnectedCallback set, OnDeviceConnected is not raised.
        Assert.Equal(0, events);
        var invalid = new USBDevicesServer(new USBDevicesServerOptions { ReadAllDevicesInterval = 0 });
        // ThrowsAsync needs the exact type, so StartAsync must throw Exception itself for an
        // interval of 0.
        await Assert.ThrowsAsync<Exception>(invalid.StartAsync);
    }

    [Fact]
    public async Task ReadsEveryBoardContinuously()
    {
        // Continuous reading is on because ReadAllDevicesContinuously is left at its default.
        Boards("/dev/hidraw0 A1000001 1 01 - 0 0", "/dev/hidraw1 B2000002 16 - 02 0 0");
        var fromCallback = new ConcurrentDictionary<string, ReadData>();
        var fromEvent = new ConcurrentDictionary<string, ReadData>();
        var server = new USBDevicesServer(new USBDevicesServerOptions
        {
            ReadCallback = (device, data) =>
            {
                fromCallback[device.SerialNumber] = data;
                return Task.CompletedTask;
            },
        });
        server.OnRead += (device, data) => fromEvent[device.SerialNumber] = data;

        await server.StartAsync();
        await WaitUntil(() => fromCallback.Count == 2);
        await server.StopAsync();

        // ReadCallback replaces OnRead, so the event dictionary stays empty.
        Assert.Empty(fromEvent);
        Assert.Equal(new byte[] { 1 }, fromCallback["A1000001"].OutputBytes);
        Assert.Equal(new byte[] { 2 }, fromCallback["B2000002"].InputBytes);

        // fromEvent is still empty here, so reaching two entries shows that default options raise
        // OnRead for each board.
        server = new USBDevicesServer(new USBDevicesServerOptions());
        server.OnRead += (device, data) => fromEvent[device.SerialNumber] = data;
        await server.StartAsync();
        await WaitUntil(() => fromEvent.Count == 2);
        await server.StopAsync();
    }
}
