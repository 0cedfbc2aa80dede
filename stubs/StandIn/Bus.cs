// Stand-in for the USB bus and the PC/SC reader list of Windows: what is plugged in is read from the folder named by
// STANDIN_DIR (digifob-<serial>, digidl-<serial>, pcsc-<name>), a few times a second. Each HID device gets a raw
// pseudo-terminal that carries its 65-byte reports; arrivals and removals are posted as WM_DEVICECHANGE to the
// windows given to RegisterDeviceNotification.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace StandIn
{
    internal sealed class Bus
    {
        public static readonly Guid HidInterface = new Guid("4d1e55b2-f16f-11cf-88cb-001111000030");
        public static readonly Guid SmartCardReaderInterface = new Guid("50dd5230-ba8a-11d1-bf5d-0000f805f530");
        private const int WM_DEVICECHANGE = 0x0219, DBT_DEVICEARRIVAL = 0x8000, DBT_DEVICEREMOVECOMPLETE = 0x8004;
        private static readonly Regex HidEntry = new Regex(@"^(digifob|digidl)-(\d{8})$");
        private static readonly Regex PcscEntry = new Regex(@"^pcsc-(.+)$");

        private static Bus instance;
        private static readonly object creating = new object();

        public static Bus Instance
        {
            get
            {
                lock (creating)
                {
                    if (instance == null)
                    {
                        instance = new Bus(Environment.GetEnvironmentVariable("STANDIN_DIR"));
                        instance.Scan();
                        Thread watcher = new Thread(instance.Watch) { IsBackground = true, Name = "StandIn bus" };
                        watcher.Start();
                    }
                    return instance;
                }
            }
        }

        public readonly object Sync = new object();
        public readonly string Folder;
        private readonly Dictionary<string, HidPort> hid = new Dictionary<string, HidPort>();
        private readonly Dictionary<string, PcscReader> pcsc = new Dictionary<string, PcscReader>();
        private readonly Dictionary<string, DateTime> failed = new Dictionary<string, DateTime>();
        private readonly List<KeyValuePair<IntPtr, Guid?>> windows = new List<KeyValuePair<IntPtr, Guid?>>();
        private readonly List<KeyValuePair<DateTime, IntPtr>> posted = new List<KeyValuePair<DateTime, IntPtr>>();

        private Bus(string folder)
        {
            Folder = folder;
        }

        private void Watch()
        {
            while (true)
            {
                Thread.Sleep(250);
                try { Scan(); }
                catch (Exception ex) when (!(ex is ThreadAbortException)) { Log("bus scan: " + ex); }
            }
        }

        // Brings the plugged devices in line with the folder.
        public void Scan()
        {
            if (string.IsNullOrEmpty(Folder) || !Directory.Exists(Folder))
                return;
            lock (Sync)
            {
                HashSet<string> names = new HashSet<string>(Directory.GetFiles(Folder).Select(Path.GetFileName));
                foreach (string name in hid.Keys.Where(n => !names.Contains(n)).ToList())
                {
                    hid[name].Remove();
                    hid.Remove(name);
                }
                foreach (string name in pcsc.Keys.Where(n => !names.Contains(n)).ToList())
                {
                    pcsc.Remove(name);
                    Notify(false, SmartCardReaderInterface, name.Substring(5));
                }
                foreach (string name in names.OrderBy(n => n, StringComparer.Ordinal))
                {
                    if (name.EndsWith(".display", StringComparison.Ordinal) || hid.ContainsKey(name))
                        continue;
                    string path = Path.Combine(Folder, name);
                    PcscReader reader;
                    if (pcsc.TryGetValue(name, out reader))
                    {
                        reader.Update();
                        continue;
                    }
                    DateTime written = File.GetLastWriteTimeUtc(path);
                    DateTime failedAt;
                    if (failed.TryGetValue(name, out failedAt) && failedAt == written)
                        continue;
                    try
                    {
                        Match m = HidEntry.Match(name);
                        if (m.Success)
                        {
                            bool fob = m.Groups[1].Value == "digifob";
                            string serial = m.Groups[2].Value;
                            IFrameDevice device = fob ? (IFrameDevice)new DigifobReader(path, serial)
                                                      : new DownloadDevice(serial, File.ReadAllText(path).Trim());
                            HidPort port = new HidPort(this, name, serial, fob ? (ushort)0x0F00 : (ushort)0x0D00,
                                                       fob ? "digifob" : "digidl", device);
                            hid.Add(name, port);
                            port.Start();
                        }
                        else if ((m = PcscEntry.Match(name)).Success)
                        {
                            reader = new PcscReader(m.Groups[1].Value, path);
                            reader.Update();
                            pcsc.Add(name, reader);
                            // The name passed here is the PC/SC reader name, whereas a Windows
                            // device-interface notification carries the interface's device path.
                            Notify(true, SmartCardReaderInterface, reader.Name);
                        }
                        failed.Remove(name);
                    }
                    catch (Exception ex)
                    {
                        failed[name] = written;
                        Log("cannot plug " + name + ": " + ex.Message);
                    }
                }
            }
        }

        // HID devices on the bus now (under Sync).
        public List<HidPort> PresentHid()
        {
            // Devices are sorted by device path, an order that Windows device enumeration does not
            // promise, so the same set of devices is always listed in the same order here.
            return hid.Values.Where(p => p.Present).OrderBy(p => p.DevicePath, StringComparer.Ordinal).ToList();
        }

        public HidPort FindBySlave(string slaveName)
        {
            return slaveName == null ? null : hid.Values.FirstOrDefault(p => p.Present && p.SlaveName == slaveName);
        }

        public HidPort FindByPath(string devicePath)
        {
            return hid.Values.FirstOrDefault(p => p.Present && string.Equals(p.DevicePath, devicePath, StringComparison.OrdinalIgnoreCase));
        }

        public List<PcscReader> Readers()
        {
            return pcsc.Values.OrderBy(r => r.Name, StringComparer.Ordinal).ToList();
        }

        public void AddWindow(IntPtr window, Guid? interfaceClass)
        {
            lock (Sync)
                windows.Add(new KeyValuePair<IntPtr, Guid?>(window, interfaceClass));
        }

        // Posts WM_DEVICECHANGE to every window registered for this interface class (under Sync). Windows Forms is
        // reached through the assembly the program already loaded, so nothing is loaded when no window is registered.
        public void Notify(bool arrival, Guid interfaceClass, string name)
        {
            List<IntPtr> targets = windows.Where(w => w.Value == null || w.Value.Value == interfaceClass).Select(w => w.Key).ToList();
            if (targets.Count == 0)
                return;
            Assembly forms = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == "System.Windows.Forms");
            Type xplatUI = forms == null ? null : forms.GetType("System.Windows.Forms.XplatUI");
            Type msg = forms == null ? null : forms.GetType("System.Windows.Forms.Msg");
            MethodInfo post = xplatUI == null || msg == null ? null : xplatUI.GetMethod("PostMessage",
                BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic, null,
                new[] { typeof(IntPtr), msg, typeof(IntPtr), typeof(IntPtr) }, null);
            if (post == null)
            {
                // Where these Windows Forms internals are missing, arrivals and removals reach no
                // registered window, though the devices still appear in the lists. Windows
                // notifies registered windows either way.
                Log("cannot post WM_DEVICECHANGE: System.Windows.Forms.XplatUI.PostMessage not found");
                return;
            }
            foreach (KeyValuePair<DateTime, IntPtr> old in posted.Where(p => p.Key < DateTime.UtcNow).ToList())
            {
                Marshal.FreeHGlobal(old.Value);
                posted.Remove(old);
            }
            foreach (IntPtr window in targets)
            {
                // DEV_BROADCAST_DEVICEINTERFACE: the DEV_BROADCAST_HDR {size, devicetype 5, reserved}, the class, the name.
                byte[] text = WinApi.AutoString(name);
                int size = 28 + text.Length;
                IntPtr lParam = Marshal.AllocHGlobal(size);
                Marshal.WriteInt32(lParam, 0, size);
                Marshal.WriteInt32(lParam, 4, 5);
                Marshal.WriteInt32(lParam, 8, 0);
                Marshal.Copy(interfaceClass.ToByteArray(), 0, lParam + 12, 16);
                Marshal.Copy(text, 0, lParam + 28, text.Length);
                posted.Add(new KeyValuePair<DateTime, IntPtr>(DateTime.UtcNow.AddMinutes(1), lParam));
                try
                {
                    // The message is posted here rather than sent, as Windows does for registered
                    // windows, so the handler runs later. For that reason the structure outlives
                    // this call, and it is freed only by a later Notify at least a minute on.
                    post.Invoke(null, new object[] { window, Enum.ToObject(msg, WM_DEVICECHANGE),
                        (IntPtr)(arrival ? DBT_DEVICEARRIVAL : DBT_DEVICEREMOVECOMPLETE), lParam });
                }
                catch (Exception ex) { Log("PostMessage: " + (ex.InnerException ?? ex).Message); }
            }
        }

        public static void Log(string text)
        {
            Console.Error.WriteLine("StandIn: " + text);
        }
    }

    // A USB HID device on the bus: its pseudo-terminal and the thread that turns its reports into frames.
    internal sealed class HidPort
    {
        public const ushort VendorId = 0x266B;
        public readonly string Serial, Product, DevicePath;
        public readonly ushort ProductId;
        public readonly IFrameDevice Device;
        private readonly Bus bus;
        private Pty pty;
        private volatile bool removed;

        public HidPort(Bus bus, string entry, string serial, ushort productId, string product, IFrameDevice device)
        {
            this.bus = bus;
            Serial = serial;
            ProductId = productId;
            Product = product;
            Device = device;
            // The instance part of this path is the folder entry name, where Windows would use an
            // instance id assigned by Plug and Play.
            DevicePath = string.Format(@"\\?\hid#vid_{0:x4}&pid_{1:x4}#{2}#{{{3}}}", VendorId, productId, entry, Bus.HidInterface);
        }

        public bool Present { get { return pty != null && !removed; } }

        public string SlaveName { get { return pty == null ? null : pty.SlaveName; } }

        // Plugs the device in (under Sync) and starts serving it.
        public void Start()
        {
            pty = new Pty();
            bus.Notify(true, Bus.HidInterface, DevicePath);
            new Thread(Serve) { IsBackground = true, Name = "StandIn " + DevicePath }.Start();
        }

        // Unplugs it for good (under Sync); the serving thread closes the pseudo-terminal.
        public void Remove()
        {
            removed = true;
        }

        private void Unplug()
        {
            lock (bus.Sync)
            {
                if (pty == null)
                    return;
                pty.Dispose();
                pty = null;
                bus.Notify(false, Bus.HidInterface, DevicePath);
            }
        }

        private void Serve()
        {
            byte[] buffer = new byte[65 * 4];
            byte[] report = new byte[65];
            int fill = 0;
            FrameAssembler frames = new FrameAssembler();
            try
            {
                while (!removed)
                {
                    Pty current = pty;
                    if (!Libc.Wait(current.Master, Libc.POLLIN, 200))
                        continue;
                    int n = current.Read(buffer);
                    for (int i = 0; i < n; i++)
                    {
                        report[fill++] = buffer[i];
                        if (fill < report.Length)
                            continue;
                        fill = 0;
                        frames.Add(report, 2, Math.Min((int)report[1], 63));
                        byte[] frame;
                        while ((frame = frames.Next()) != null)
                        {
                            byte[] reply = FrameAssembler.Process(Device, frame);
                            for (int at = 0; reply != null && at < reply.Length; at += 63)
                            {
                                byte[] outReport = new byte[65];
                                int count = Math.Min(63, reply.Length - at);
                                outReport[1] = (byte)count;
                                Array.Copy(reply, at, outReport, 2, count);
                                if (!current.Write(outReport, 2000))
                                {
                                    Bus.Log(DevicePath + ": reply report not taken, dropped");
                                    break;
                                }
                            }
                            if (Device.RestartPending)
                            {
                                Restart();
                                frames = new FrameAssembler();
                                fill = 0;
                                break;
                            }
                        }
                        if (fill == 0 && pty != current)
                            break;
                    }
                }
            }
            catch (ThreadAbortException)
            {
                // The application domain is being unloaded: nobody is left to notify.
                lock (bus.Sync)
                {
                    if (pty != null)
                        pty.Dispose();
                    pty = null;
                }
                return;
            }
            catch (Exception ex) { Bus.Log(DevicePath + ": " + ex); }
            Unplug();
        }

        // Drops off the bus, and comes back with the same device object about 1.5 s later.
        private void Restart()
        {
            Thread.Sleep(300);
            Unplug();
            Thread.Sleep(1500);
            Device.RestartPending = false;
            lock (bus.Sync)
            {
                if (removed)
                    return;
                pty = new Pty();
                bus.Notify(true, Bus.HidInterface, DevicePath);
            }
        }
    }

    // A PC/SC reader on the list; the file's text names the inserted card image (empty: no card).
    internal sealed class PcscReader
    {
        public readonly string Name, EntryPath;
        public TachographCardImage Card { get; private set; }
        // Counts insertions and removals, so that a card handle notices that its card has gone.
        public int Generation { get; private set; }
        private string cardText;

        public PcscReader(string name, string entryPath)
        {
            Name = name;
            EntryPath = entryPath;
        }

        public void Update()
        {
            string text;
            try { text = File.ReadAllText(EntryPath).Trim(); }
            catch (IOException) { return; }
            if (text == cardText)
                return;
            cardText = text;
            Generation++;
            Card = null;
            if (text.Length > 0)
            {
                try { Card = new TachographCardImage(text); }
                catch (Exception ex) { Bus.Log("pcsc-" + Name + ": card image " + text + ": " + ex.Message); }
            }
        }
    }

    // Collects the bytes of a stream into request frames 55 INS LENhi LENlo data CS (bytes before a 55 are dropped).
    internal sealed class FrameAssembler
    {
        private readonly List<byte> pending = new List<byte>();

        public void Add(byte[] data, int offset, int count)
        {
            for (int i = 0; i < count; i++)
                pending.Add(data[offset + i]);
        }

        public byte[] Next()
        {
            int start = pending.IndexOf(0x55);
            if (start < 0)
            {
                pending.Clear();
                return null;
            }
            pending.RemoveRange(0, start);
            if (pending.Count < 4)
                return null;
            int total = 4 + (pending[2] << 8 | pending[3]) + 1;
            if (pending.Count < total)
                return null;
            byte[] frame = pending.GetRange(0, total).ToArray();
            pending.RemoveRange(0, total);
            return frame;
        }

        public static byte[] Process(IFrameDevice device, byte[] frame)
        {
            try { return device.Process(frame); }
            catch (Exception ex)
            {
                Bus.Log("device failed on " + BitConverter.ToString(frame, 0, Math.Min(frame.Length, 8)) + ": " + ex);
                return null;
            }
        }
    }
}
