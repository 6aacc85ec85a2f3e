/*
 * Runs background loops over a shared dictionary of devices keyed by HID path. One loop detects
 * arrivals and removals and reports them, another optionally reads every device on a fixed
 * interval, and a third pings devices whose timeout is active. StartAsync launches the tasks and
 * returns at once. StopAsync cancels through the shared token source, waits for the loops, clears
 * the dictionary and shuts down hidapi. For each kind of notification, a callback set in the
 * options is awaited and the matching C# event is then skipped.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;
using Daltalin.USB.Hid.Native;
using System.Threading;
using Daltalin.USB.Devices;
using Daltalin.USB.Hid;
using Daltalin.Core.Data;

namespace Daltalin.USB;

public class USBDevicesServer
{
    /// <summary>
    /// Only the check loop adds and removes entries, apart from Clear in StopAsync. The reading and
    /// timeout loops enumerate the dictionary concurrently, which the concurrent dictionary allows.
    /// </summary>
    private ConcurrentDictionary<string, USBDevice> _devices;
    /// <summary>
    /// A new source is made on each start. Every loop checks it only at the top of an iteration and
    /// the delays ignore it, so stopping waits for the current pass and delay to end.
    /// </summary>
    private CancellationTokenSource _cancellationTokenSource;
    private Task _checkTask;
    private Task _readingTask;
    private Task _timeOutTask;
    private bool _isRunning;
    private readonly USBDevicesServerOptions _options;

    // 检查事件
    public event OnCheckedDelegate? OnChecked;
    // 读取事件
    public event OnReadDelegate? OnRead;
    // 设备连接事件
    public event OnDeviceConnectedDelegate? OnDeviceConnected;
    // 设备断开事件
    public event OnDeviceDisconnectedDelegate? OnDeviceDisconnected;
    // 设备状态变化事件
    public event OnDevicesChangedDelegate? OnDevicesChanged;

    public delegate void OnCheckedDelegate();
    public delegate void OnReadDelegate(USBDevice device, ReadData data);
    public delegate void OnDeviceConnectedDelegate(USBDevice device);
    public delegate void OnDeviceDisconnectedDelegate(USBDevice device);
    public delegate void OnDevicesChangedDelegate(
        List<USBDevice> connectedDevices,
        List<USBDevice> disconnectedDevices,
        List<USBDevice> currentConnectedDevices
    );

    public USBDevicesServer(USBDevicesServerOptions options)
    {
        _devices = new ConcurrentDictionary<string, USBDevice>();
        _options = options;
    }

    /// <summary>
    /// Starts the service to look for USB devices.
    /// </summary>
    public Task StartAsync()
    {
        // This check runs on every call, even when the service is already running.
        if (_options.ReadAllDevicesContinuously && _options.ReadAllDevicesInterval < 1)
        {
            throw new Exception("ReadAllDevicesInterval must be grater than 0");
        }

        // A second call while running starts nothing and still returns a completed task.
        if (!_isRunning)
        {
            _isRunning = true;
            _cancellationTokenSource = new CancellationTokenSource();

            _checkTask = Task.Run(_CheckDevicesAsync);
            _timeOutTask = Task.Run(_CheckTimeoutAsync);

            if (_options.ReadAllDevicesContinuously)
            {
                _readingTask = Task.Run(_StartReadingAsync);
            }
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Stops the service.
    /// </summary>
    public async Task StopAsync()
    {
        // Precondition: StartAsync must have run, because the token source and the check and
        // timeout tasks are created there. An exception thrown inside a loop surfaces at these
        // awaits.
        _cancellationTokenSource.Cancel();
        await _checkTask;
        await _timeOutTask;
        // The reading task exists only when continuous reading was enabled at start.
        if (_readingTask != null)
        {
            await _readingTask;
        }
        _devices.Clear();
        _isRunning = false;

        HidApiNative.hid_exit();
    }

    /// <summary>
    /// Each pass reads the devices one after another from a snapshot, so a slow device or callback
    /// delays the rest. If neither a read callback nor OnRead is set, nothing is read, but the loop
    /// still waits out the interval.
    /// </summary>
    private async Task _StartReadingAsync()
    {
        while (true)
        {
            if (_cancellationTokenSource.Token.IsCancellationRequested)
            {
                return;
            }

            if (_options.ReadCallback != null)
            {
                var devices = _devices.Values.ToList();
                foreach (var device in devices)
                {
                    var data = await device.ReadAsync();
                    if (data != null)
                    {
                        await _options.ReadCallback.Invoke(device, data);
                    }
                }
            }
            else if (OnRead != null)
            {
                var devices = _devices.Values.ToList();
                foreach (var device in devices)
                {
                    var data = await device.ReadAsync();
                    if (data != null)
                    {
                        OnRead?.Invoke(device, data);
                    }
                }
            }

            // This is the interval in milliseconds, which StartAsync requires to be at least 1
            // when this loop runs.
            await Task.Delay(_options.ReadAllDevicesInterval);
        }
    }

    /// <summary>
    /// Polls every 100 ms. The two lists are reused across passes, and handlers receive copies of
    /// them.
    /// </summary>
    private async Task _CheckDevicesAsync()
    {
        List<USBDevice> connected = new();
        List<USBDevice> disconnected = new();

        while (true)
        {
            if (_cancellationTokenSource.Token.IsCancellationRequested)
            {
                return;
            }

            connected.Clear();
            disconnected.Clear();
            // The known paths are captured before enumerating, so devices added in this pass are
            // never tested for removal. For example, with known {A, B} and found {B, C}, C is
            // added and reported as connected, and A is removed and reported as disconnected.
            var devicesPaths = _devices.Keys.ToList();

            var devices = HidUtils.GetDevices(5840, 3342);
            foreach (var d in devices)
            {
                if (!_devices.ContainsKey(d.Path))
                {
                    var device = new USBDevice(d);
                    _devices.TryAdd(d.Path, device);
                    connected.Add(device);
                }
            }

            foreach (var devicePath in devicesPaths)
            {
                // This is a linear search per known path, comparing by path string only.
                if (devices.FindIndex(x => x.Path == devicePath) == -1)
                {
                    // Removal must succeed for the device to be reported, so a path cleared
                    // concurrently by StopAsync is not reported twice.
                    if (_devices.TryRemove(devicePath, out USBDevice value))
                    {
                        disconnected.Add(value);
                    }
                }
            }

            if (connected.Count > 0)
            {
                if (_options.DeviceConnectedCallback != null)
                {
                    foreach (var device in connected)
                    {
                        await _options.DeviceConnectedCallback.Invoke(device);
                    }
                }
                else if (OnDeviceConnected != null)
                {
                    foreach (var device in connected)
                    {
                        OnDeviceConnected?.Invoke(device);
                    }
                }
            }

            if (disconnected.Count > 0)
            {
                if (_options.DeviceDisconnectedCallback != null)
                {
                    foreach (var device in disconnected)
                    {
                        await _options.DeviceDisconnectedCallback.Invoke(device);
                    }
                }
                else if (OnDeviceDisconnected != null)
                {
                    foreach (var device in disconnected)
                    {
                        OnDeviceDisconnected?.Invoke(device);
                    }
                }
            }

            // The aggregate notification fires after the per-device ones. Its third list reflects
            // the dictionary after this pass's additions and removals.
            if (connected.Count > 0 || disconnected.Count > 0)
            {
                if (_options.DevicesChangedCallback != null)
                {
                    // ToList copies matter here: the reused lists are cleared on the next pass,
                    // which would otherwise empty what the handler holds.
                    await _options.DevicesChangedCallback.Invoke(
                        connected.ToList(),
                            disconnected.ToList(),
                            _devices.Values.ToList()
                    );
                }
                else if (OnDevicesChanged != null)
                {
                    OnDevicesChanged?.Invoke(
                        connected.ToList(),
                            disconnected.ToList(),
                            _devices.Values.ToList()
                        );
                }
            }

            // OnChecked fires on every pass, whether or not anything changed, and regardless of
            // any option callbacks.
            if (OnChecked != null)
            {
                OnChecked?.Invoke();
            }

            await Task.Delay(100);
        }
    }

    /// <summary>
    /// Every 200 ms, pings each device whose TimeoutActive is set. It enumerates the live
    /// dictionary, so devices added or removed meanwhile may or may not be visited.
    /// </summary>
    private async Task _CheckTimeoutAsync()
    {
        while (true)
        {
            if (_cancellationTokenSource.Token.IsCancellationRequested)
            {
                return;
            }

            await Task.Delay(200);

            foreach (var device in _devices.Values)
            {
                if (device.TimeoutActive)
                {
                    await device.PingAsync();
                }
            }
        }
    }

    /// <summary>
    /// Returns a copy, so later connects and disconnects do not change a list already handed out.
    /// </summary>
    public List<USBDevice> GetAllDevices()
    {
        return _devices.Values.ToList();
    }
}
