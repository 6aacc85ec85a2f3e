/*
 * Lists every board found, then runs a server that reports each connection, disconnection and read
 * until a key is pressed. The handlers are attached before StartAsync, and StopAsync runs only
 * after the key wait ends.
 */
using Daltalin.Core.Utils;
using Daltalin.USB;

// Lists the boards, then prints what a server sees until a key is pressed.
foreach (var device in USBDevices.GetAll())
    Console.WriteLine($"{device.Name}, serial {device.SerialNumber}: {device.Capabilities?.Outputs ?? 0} outputs, {device.Capabilities?.Inputs ?? 0} inputs");

var server = new USBDevicesServer(new USBDevicesServerOptions { ReadAllDevicesInterval = 1000 });
server.OnDeviceConnected += device => Console.WriteLine($"Connected: {device.Name}, serial {device.SerialNumber}");
server.OnDeviceDisconnected += device => Console.WriteLine($"Disconnected: {device.Name}, serial {device.SerialNumber}");
server.OnRead += (device, data) => Console.WriteLine(
    $"{device.SerialNumber}: outputs {Bits(data.OutputBits)}, inputs {Bits(data.InputBits)}, reset {data.ResetSeconds} s, " +
    $"timeout active {data.TimeoutActive}, triggered {data.TimeoutTriggered}");

await server.StartAsync();
Console.WriteLine("Press a key to stop.");
await ConsoleUtils.ReadKeyAsync(true, 100, CancellationToken.None);
await server.StopAsync();

// A board with no outputs or no inputs gives null bits, which print as none; otherwise {true,
// false, true} prints 101.
static string Bits(bool[] bits) => bits == null ? "none" : string.Concat(bits.Select(bit => bit ? '1' : '0'));
