using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Valnenix.digiDevice;
using Valnenix.Files;
using Xunit;

namespace Valnenix.Tests
{
    /// <summary>
    /// The stand-in's serial download device (08000031) on a pseudo-terminal, given to DeviceManager.Settings.UseSerialPort
    /// before DeviceManager.Devices is first touched; HID download devices plugged through STANDIN_DIR on request.
    /// </summary>
    public sealed class DownloadDeviceFixture : IDisposable
    {
        public const string Serial = "08000031";
        public readonly string Folder = NewFolder();
        public readonly string Port;
        readonly Process process;

        public DownloadDeviceFixture()
        {
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "StandIn.exe");
            process = Process.Start(new ProcessStartInfo("mono", string.Format("\"{0}\" serial-device {1} \"{2}\"", exe, Serial, Folder))
                { UseShellExecute = false, RedirectStandardOutput = true });
            Port = process.StandardOutput.ReadLine();
            DeviceManager.Settings.UseSerialPort = Port;
        }

        /// <summary>The Device answering on the pseudo-terminal now (a restart of the device gives a new one).</summary>
        public Device Device
        {
            get { return Wait(() => DeviceManager.Devices[Port], "serial device"); }
        }

        public static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "dd-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        public static T Wait<T>(Func<T> get, string what, int seconds = 10) where T : class
        {
            for (DateTime end = DateTime.Now.AddSeconds(seconds); DateTime.Now < end; Thread.Sleep(50))
            {
                T value = get();
                if (value != null)
                    return value;
            }
            throw new TimeoutException(what);
        }

        /// <summary>Empties the device's folder.</summary>
        public void Reset()
        {
            foreach (string file in Directory.GetFiles(Folder))
                File.Delete(file);
        }

        /// <summary>Stores a device file: [status|type][length 24][60-byte header][contents].</summary>
        public void Put(int id, byte[] contents, Status status = 0, string name = ".bin")
        {
            var file = new TachographFile(contents);
            File.WriteAllBytes(Path.Combine(Folder, id + name), SampleFiles.Cat((int)status | (int)file.Type,
                SampleFiles.Int(contents.Length, 3), file.GetDeviceFileHeader(), contents));
        }

        /// <summary>Runs body with a HID download device plugged in as digidl-serial serving folder; unplugs it after.</summary>
        public static void WithHid(string serial, string folder, Action<Device, List<Device>> body)
        {
            var connected = new List<Device>();
            var disconnected = new List<Device>();
            var batteryLow = new List<Device>();
            DeviceConnectionEventHandler onConnected = (s, e) => { if (e.Device.ConnectionType == ConnectionType.USBHid) lock (connected) connected.Add(e.Device); };
            DeviceConnectionEventHandler onDisconnected = (s, e) => { lock (disconnected) disconnected.Add(e.Device); };
            BatteryLowEventHandler onBatteryLow = (s, e) => { lock (batteryLow) batteryLow.Add(e.Device); };
            Devices devices = DeviceManager.Devices;
            devices.DeviceConnected += onConnected;
            devices.DeviceDisconnected += onDisconnected;
            devices.BatteryLow += onBatteryLow;
            string entry = Path.Combine(Environment.GetEnvironmentVariable("STANDIN_DIR"), "digidl-" + serial);
            try
            {
                File.WriteAllText(entry, folder);
                Device device = Wait(() => { lock (connected) return connected.Count > 0 ? connected[0] : null; }, "HID device");
                string path = device.ConnectionPath;
                Assert.Same(device, devices[path]);
                body(device, batteryLow);
                File.Delete(entry);
                Wait(() => { lock (disconnected) return disconnected.Contains(device) ? device : null; }, "HID removal");
                Assert.Null(devices[path]);
            }
            finally
            {
                File.Delete(entry);
                devices.DeviceConnected -= onConnected;
                devices.DeviceDisconnected -= onDisconnected;
                devices.BatteryLow -= onBatteryLow;
                Directory.Delete(folder, true);
            }
        }

        public void Dispose()
        {
            // The workers stop before the device goes: a worker left polling the port would open whichever stand-in
            // device gets the same pseudo-terminal next. ~Devices would wait for workers again when the test domain
            // is unloaded, where they never report completion.
            DeviceManager.Devices.Close();
            GC.SuppressFinalize(DeviceManager.Devices);
            process.Kill();
            process.WaitForExit();
            Directory.Delete(Folder, true);
        }
    }
}
