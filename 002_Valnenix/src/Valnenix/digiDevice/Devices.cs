/*
 * Keeps a table of connected devices, keyed by connection path, and raises events when devices
 * appear, vanish or report a low battery. Detection first runs one second after construction and
 * runs again each time Connections reports a new connection. It starts one BackgroundWorker for
 * each new serial or HID path. Each worker connects, polls, and adds or removes its Device in the
 * shared devices table, so these events arrive on worker threads. Close sets the closing flag,
 * which ends every worker loop, and then waits for the workers to stop.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Management;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using Timer = System.Threading.Timer;

namespace Valnenix.digiDevice
{
    public class Devices : IEnumerable
    {
        /// <summary>
        /// Walks a copy of the keys taken under the collection's lock. Devices added after the copy
        /// are not visited, and a device removed after it yields null from the lookup.
        /// </summary>
        public class Enumerator : IEnumerator
        {
            private Device current;
            private HybridDictionary collection;
            private string[] keys;
            private int index = -1;

            internal Enumerator(HybridDictionary collection)
            {
                index = -1;
                this.collection = collection;

                lock (collection)
                {
                    keys = new string[collection.Keys.Count];
                    collection.Keys.CopyTo(keys, 0);
                }
            }

            object IEnumerator.Current
            {
                get { return Current; }
            }

            public Device Current
            {
                get
                {
                    if (index == -1 || index > keys.Length)
                        throw new IndexOutOfRangeException("Enumerator not started."); 

                    return current;
                }
            }

            public bool MoveNext()
            {
                // With three keys, index goes 0, 1, 2 over three true results, and the fourth call
                // fails because 2 is not below 2.
                if (index < keys.Length - 1)
                {
                    index++;
                    current = (Device)collection[keys[index]];
                    return true;
                }

                // Pinning index to the number of keys keeps every later MoveNext returning false.
                index = keys.Length;
                return false;
            }

            public void Reset()
            {
                index = -1;
                current = null;
            }
        }

        public event BatteryLowEventHandler BatteryLow;

        public event DeviceConnectionEventHandler DeviceConnected;

        public event DeviceConnectionEventHandler DeviceDisconnected;

        protected virtual void OnBatteryLow(BatteryLowEventArgs e)
        {
            if (BatteryLow != null)
                BatteryLow(this, e);
        }

        protected virtual void OnDeviceConnected(DeviceConnectionEventArgs e)
        {
            if (DeviceConnected != null)
                DeviceConnected(this, e);
        }

        protected virtual void OnDeviceDisconnected(DeviceConnectionEventArgs e)
        {
            if (DeviceDisconnected != null)
                DeviceDisconnected(this, e);
        }

        /// <summary>
        /// This flag is static, so the re-entry guard in DetectConnections is shared by every
        /// Devices instance.
        /// </summary>
        private static bool inDetectConnections;
        private bool closing;

        /// <summary>
        /// Maps a connection path to the worker serving it; later detection skips any path already
        /// here.
        /// </summary>
        private HybridDictionary connections = new HybridDictionary();

        /// <summary>
        /// Maps a connection path to the Device answering on it; only AddDevice and RemoveDevice
        /// write it, each under its lock.
        /// </summary>
        private HybridDictionary devices = new HybridDictionary();

        /// <summary>
        /// Keyed by serial number, so the low-battery window outlives a device being removed and
        /// added again.
        /// </summary>
        private HybridDictionary batteryLowInfos = new HybridDictionary();

        internal Devices()
        {
            Connections.ConnectionAdded += new EventHandler(Connections_ConnectionAdded);

            Timer timer = null;
            // Timer(callback) starts with no due time, so the local is assigned before the
            // callback can dispose it. Change then runs detection once, 1000 ms later.
            timer = new Timer(delegate(object state)
                {
                    timer.Dispose();
                    DetectConnections();
                });

            timer.Change(1000, Timeout.Infinite);
        }

        ~Devices()
        {
            Close();
        }

        internal void Close()
        {
            closing = true;

            Connections.ConnectionAdded -= new EventHandler(Connections_ConnectionAdded);

            try
            {
                // Detection adds no worker while they are walked.
                lock (connections)
                {
                    foreach (BackgroundWorker bw in connections.Values)
                    {
                        bw.CancelAsync();
                        // DoEvents keeps the calling thread's message loop alive while a worker
                        // finishes its current sleep or command.
                        while (bw.IsBusy)
                        {
                            Application.DoEvents();
                            Thread.Sleep(1);
                        }
                    }
                }
            }
            catch
            { }
        }

        public int Count
        {
            get { return devices.Count; }
        }

        public Enumerator GetEnumerator()
        {
            return new Enumerator(devices);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return new Enumerator(devices);
        }

        public Device this[string connectionPath]
        {
            get
            {
                if (devices.Contains(connectionPath))
                    return (Device)devices[connectionPath];
                
                return null;
            }
        }

        /// <summary>
        /// Debounces low-battery reports per serial number. When the window start is more than 10
        /// seconds old, the count restarts at 0; otherwise it goes up by 1. Seven reports at 0 s to
        /// 6 s in one window give counts 0 to 6, so the seventh passes the test. The flag is then
        /// set and BatteryLow is raised, but only while IsBatteryLow was false.
        /// </summary>
        private void device_BatteryLow(object sender, EventArgs e)
        {
            Device device = (Device)sender;

            if (!batteryLowInfos.Contains(device.Identity.SerialNumber))
                batteryLowInfos.Add(device.Identity.SerialNumber, new BatteryLowInfo());

            BatteryLowInfo info = (BatteryLowInfo)batteryLowInfos[device.Identity.SerialNumber];

            if (info.FirstEvent < DateTime.Now.AddSeconds(-10))
            {
                info.IncidentCount = 0;
                info.FirstEvent = DateTime.Now;
            }
            else
                info.IncidentCount++;

            if (info.IncidentCount > 5 && !device.IsBatteryLow)
            {
                device.IsBatteryLow = true;
                // The event carries the instance held in the table and is skipped if the device
                // has already been removed.
                if (devices.Contains(device.ConnectionPath))
                    OnBatteryLow(new BatteryLowEventArgs((Device)devices[device.ConnectionPath]));
            }
        }

        /// <summary>
        /// One pass of the outer loop is one connect session. The inner loops exit only when
        /// closing is set, and cancellation and closing are checked between sessions.
        /// </summary>
        private void backgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            Thread.CurrentThread.CurrentUICulture = DeviceManager.Settings.Language;

            BackgroundWorker bw = (BackgroundWorker)sender;
            ConnectionBase conn = (ConnectionBase)e.Argument;
            while (!bw.CancellationPending && !closing)
            {
                // Retries Connect once a second; only closing ends this loop, not CancelAsync.
                while (!closing)
                {
                    try
                    {
                        conn.Connect();
                        break;
                    }
                    catch
                    {
                        Thread.Sleep(1000);
                    }
                }

                Device device = null;
                // Polls every 100 ms. An Acknowledge goes out only when nothing has been sent for
                // a second, so any other command serves as a keep-alive. A Device is built on the
                // first pass that finds no entry for this path.
                while (!closing)
                {
                    try
                    {
                        if (conn.LastCommandTime.AddSeconds(1) < DateTime.Now)
                            conn.ExecuteCommand(Protocol.Acknowledge());

                        if (!devices.Contains(conn.ConnectionPath))
                        {
                            device = new Device(conn);
                            AddDevice(device);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any failure drops the device this session added. An acknowledge timeout
                        // keeps polling so a later pass can build a new Device; any other error
                        // disconnects and reconnects.
                        if (device != null)
                        {
                            RemoveDevice(device);
                            device = null;
                        }

                        if (ex as AcknowledgeTimeoutException == null)
                            break;
                    }

                    Thread.Sleep(100);
                }
                conn.Disconnect();
            }

            e.Cancel = true;
        }

        private void AddDevice(Device device)
        {
            // HybridDictionary.Add throws on a duplicate path. The connected event follows only a
            // successful add, and BatteryLow is hooked only after handlers have seen the device.
            lock (devices)
                devices.Add(device.ConnectionPath, device);
            OnDeviceConnected(new DeviceConnectionEventArgs(device));
            device.BatteryLow += new EventHandler(device_BatteryLow);
        }

        private void RemoveDevice(Device device)
        {
            // The device is removed before the event, so handlers already see it gone, and it is
            // closed after they run.
            lock (devices)
                devices.Remove(device.ConnectionPath);
            OnDeviceDisconnected(new DeviceConnectionEventArgs(device));
            device.Close();
        }

        private void Connections_ConnectionAdded(object sender, EventArgs e)
        {
            Thread.CurrentThread.CurrentUICulture = DeviceManager.Settings.Language;
            DetectConnections();
        }

        private void AddConnection(ConnectionType connectionType, string connectionPath)
        {
            ConnectionBase connection = null;
            switch (connectionType)
            { 
                case ConnectionType.USBHid:
                    connection = new HIDConnection(connectionPath);
                    break;
                case ConnectionType.USBSerialPort:
                    connection = new SerialPortConnection(connectionPath);
                    break;
            }

            BackgroundWorker backgroundWorker = new BackgroundWorker();
            backgroundWorker.WorkerSupportsCancellation = true;
            backgroundWorker.DoWork += new DoWorkEventHandler(backgroundWorker_DoWork);
            backgroundWorker.RunWorkerAsync(connection);
            lock (connections)
                connections.Add(connectionPath, backgroundWorker);
        }

        private void DetectConnections()
        {
            // The static flag is tested and set under the connections lock, so a second caller
            // returns at once instead of waiting. The finally clears the flag even if a source
            // throws.
            lock (connections)
            {
                if (inDetectConnections)
                    return;
                inDetectConnections = true;
            }

            try
            {
                //'Get SerialPort specified in settings
                string path = DeviceManager.Settings.UseSerialPort;
                // Sources are read in order: the port named in settings, then WMI serial ports,
                // then HID paths. Each new path gets its own worker.
                if (!string.IsNullOrEmpty(path) && !connections.Contains(path))
                    AddConnection(ConnectionType.USBSerialPort, path);

                //'Get new SerialPort connections 
                foreach (string name in PNPEntityList("^USB Serial Port", "DIGIUSB"))
                {
                    path = PortNameFromCaption(name);
                    if (!connections.Contains(path))
                        AddConnection(ConnectionType.USBSerialPort, path);
                }

                //'Get HID connections 
                foreach (string hidPath in ObveRix.Utilities.Hid.GetDevices(9835, 0x0D00))
                {
                    if (!connections.Contains(hidPath))
                        AddConnection(ConnectionType.USBHid, hidPath);
                }
            }
            finally
            {
                inDetectConnections = false;
            }

        }

        /// <summary>
        /// Returns the sorted captions of Plug and Play entities matching both patterns; any WMI or
        /// regex failure gives an empty array.
        /// </summary>
        private string[] PNPEntityList(string caption, string deviceid)
        {
            try
            {
                //PnP entities lookup
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT DeviceID, Caption FROM Win32_PNPEntity"))
                using (ManagementObjectCollection entities = searcher.Get())
                {
                    //scratch
                    ArrayList list = new ArrayList();

                    //lookup
                    foreach (ManagementObject entity in entities)
                    {
                        using (entity)
                        {
                            // A null Caption or DeviceID matches as an empty string.
                            if (Regex.IsMatch(Convert.ToString(entity["Caption"]), caption) && Regex.IsMatch(Convert.ToString(entity["DeviceID"]), deviceid))
                                list.Add(entity["Caption"].ToString());
                        }
                    }
                    list.Sort();
                    return (string[])list.ToArray(typeof(string));
                }
            }
            catch
            {
                return new string[] { };
            }
        }

        /// <summary>
        /// Takes the text between the first "(" and the first ")", so "USB Serial Port (COM3)"
        /// gives "COM3". Without parentheses the length works out to -1, Substring throws, and an
        /// empty string is returned.
        /// </summary>
        private string PortNameFromCaption(string caption)
        {
            try
            {
                return caption.Substring(caption.IndexOf("(") + 1, caption.IndexOf(")") - caption.IndexOf("(") - 1);
            }
            catch
            {
                return "";
            }
        }
}
}
