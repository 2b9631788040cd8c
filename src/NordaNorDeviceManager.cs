/*
 * Keeps the set of open devices in line with the attached HID devices that match the vendor and
 * product ids. Device list changes and device faults schedule a rescan on a one-shot timer. Each
 * rescan diffs the attached paths against the dictionary, disposes and reports devices that are
 * gone, and opens and reports new ones. The dictionary is only touched under a lock, while
 * opening, disposing and event callbacks run outside it.
 */
using HidSharp;
using static SimHub.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace SimHubNordaNor
{
    // Watches the HID device list and keeps one NordaNorDevice per attached unit,
    // keyed by device path. Rescans arrive from the HidSharp device list events
    // and after a device fault.
    sealed class NordaNorDeviceManager : IDisposable
    {
        readonly Timer rescanTimer;
        volatile bool disposed;

        /// <summary>
        /// Guards the devices dictionary only; rescanLock separately keeps two rescans from running
        /// at once.
        /// </summary>
        readonly object sync = new object();
        readonly object rescanLock = new object();
        readonly Dictionary<string, NordaNorDevice> devices = new Dictionary<string, NordaNorDevice>(StringComparer.OrdinalIgnoreCase);

        public event Action<NordaNorDevice> DeviceConnected;
        public event Action<NordaNorDevice> DeviceDisconnected;

        public NordaNorDeviceManager()
        {
            // Created disabled. ScheduleRescan arms it as a one-shot, and a new schedule before it
            // fires restarts the delay, so bursts of changes lead to one rescan.
            rescanTimer = new Timer(delegate { Rescan(); }, null, -1, -1);
        }

        public void Start()
        {
            DeviceList.Local.Changed += OnDeviceListChanged;
            ScheduleRescan(0);
        }

        public NordaNorDevice[] Devices
        {
            // Returns a snapshot, so callers can iterate while rescans change the dictionary.
            get { lock (sync) return devices.Values.ToArray(); }
        }

        public NordaNorDevice[] FindAll(string serialNumber)
        {
            lock (sync)
            {
                // Several devices can match, because one serial may appear on more than one path.
                return devices.Values
                    .Where(d => string.Equals(d.SerialNumber, serialNumber, StringComparison.OrdinalIgnoreCase))
                    .ToArray();
            }
        }

        void OnDeviceListChanged(object sender, DeviceListChangedEventArgs e)
        {
            // give Windows a moment to mount the device interface
            ScheduleRescan(300);
        }

        void ScheduleRescan(int delayMs)
        {
            if (disposed) return;
            try
            {
                rescanTimer.Change(delayMs, Timeout.Infinite);
            }
            catch (ObjectDisposedException)
            {
                // shut down concurrently
            }
        }

        void Rescan()
        {
            lock (rescanLock)
            {
                // Timer callbacks can overlap on the thread pool, so the lock keeps two diffs from
                // opening the same path twice.
                RescanCore();
            }
        }

        void RescanCore()
        {
            if (disposed) return;

            List<HidDevice> found;
            try
            {
                found = DeviceList.Local
                    .GetHidDevices(NordaNorProtocol.VendorId, NordaNorProtocol.ProductId)
                    .ToList();
            }
            catch (Exception ex)
            {
                Current.Error("NORDANOR: device enumeration failed", ex);
                return;
            }

            var present = new HashSet<string>(found.Select(d => d.DevicePath), StringComparer.OrdinalIgnoreCase);

            // Pull the affected devices out from under the lock, then run the
            // callbacks and the (possibly blocking) device open outside of it.
            List<NordaNorDevice> removed;
            List<HidDevice> toOpen;
            lock (sync)
            {
                removed = devices.Values.Where(d => !present.Contains(d.DevicePath)).ToList();
                foreach (var device in removed) devices.Remove(device.DevicePath);

                // Computed after the removals above, so a path that vanished and reappeared is not
                // reopened in this pass.
                toOpen = found.Where(d => !devices.ContainsKey(d.DevicePath)).ToList();
            }

            foreach (var device in removed)
            {
                // Disposing a device blanks it and joins its writer, which is why this happens
                // outside the lock.
                device.Dispose();
                Current.Info("NORDANOR disconnected: " + device.SerialNumber);
                if (DeviceDisconnected != null) DeviceDisconnected(device);
            }

            foreach (var hidDevice in toOpen)
            {
                var device = new NordaNorDevice(hidDevice);
                if (!device.Open())
                {
                    Current.Warn("NORDANOR: unable to open " + hidDevice.DevicePath);
                    device.Dispose();
                    continue;
                }
                device.Faulted += OnDeviceFaulted;

                lock (sync)
                {
                    // If Dispose ran while this device was opening, it was never added to the
                    // dictionary and Dispose cannot reach it, so it is disposed here. The rest of
                    // the rescan is abandoned.
                    if (disposed) { device.Dispose(); return; }
                    devices[device.DevicePath] = device;
                }

                Current.Info("NORDANOR connected: " + device.SerialNumber + ", firmware " + device.FirmwareVersion);
                if (DeviceConnected != null) DeviceConnected(device);
            }
        }

        void OnDeviceFaulted(NordaNorDevice device)
        {
            // This handler runs on the failing device's writer thread.
            bool removed;
            lock (sync)
            {
                // False when a rescan already removed the device, which prevents a second
                // disconnect event.
                removed = devices.Remove(device.DevicePath);
            }
            if (removed)
            {
                // Dispose joins the writer thread this handler runs on, so it is moved to the
                // thread pool.
                ThreadPool.QueueUserWorkItem(delegate { device.Dispose(); });
                if (DeviceDisconnected != null) DeviceDisconnected(device);
            }
            // If the unit is still attached, the rescan finds its path missing from the dictionary
            // and opens it again.
            ScheduleRescan(1000);
        }

        public void Dispose()
        {
            // Set first so that rescans already queued or running stop adding devices.
            disposed = true;
            DeviceList.Local.Changed -= OnDeviceListChanged;
            rescanTimer.Dispose();

            NordaNorDevice[] all;
            lock (sync)
            {
                all = devices.Values.ToArray();
                devices.Clear();
            }
            foreach (var device in all) device.Dispose();
        }
    }
}
