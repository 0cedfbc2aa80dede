using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Companion;
using Valnenix.digiDevice;
using Xunit;

namespace Valnenix.Tests
{
    /// <summary>
    /// Companion as the program runs it: MainForm on a thread that pumps Windows Forms messages, the update service
    /// stand-in on 127.0.0.1:8762 (tests/App.config) and stand-in readers plugged through STANDIN_DIR. Dispose leaves
    /// STANDIN_DIR as it was found.
    /// </summary>
    internal sealed class CompanionHarness : IDisposable
    {
        public const BindingFlags Any = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
        public static readonly string Dir = Environment.GetEnvironmentVariable("STANDIN_DIR");
        public static readonly string ShownLog = Path.Combine(Dir, "shown.log");
        public readonly string Work = Path.Combine(Path.GetTempPath(), "companion-" + Guid.NewGuid().ToString("N"));
        public readonly List<string> Errors = new List<string>();
        private readonly string documents = Path.Combine(Dir, "CommonDocuments");
        private readonly bool hadDocuments = Directory.Exists(Path.Combine(Dir, "CommonDocuments"));
        private readonly long shownLength = File.Exists(ShownLog) ? new FileInfo(ShownLog).Length : -1;
        private readonly List<string> plugged = new List<string>();
        private Process service;
        private readonly ThreadExceptionEventHandler failed;
        public MainForm Form { get; private set; }

        /// <param name="serviceArguments">UpdateService.exe arguments besides the port and the firmware folder (the work
        /// folder); null: no service.</param>
        public CompanionHarness(string serviceArguments)
        {
            failed = (s, e) => Errors.Add(e.Exception.ToString());
            try { Start(serviceArguments); }
            catch (Exception) { Dispose(); throw; }
        }

        private void Start(string serviceArguments)
        {
            Directory.CreateDirectory(Work);
            if (serviceArguments != null)
            {
                string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "UpdateService.exe");
                service = Process.Start(new ProcessStartInfo("mono", string.Format("\"{0}\" --port 8762 --firmware-folder \"{1}\" {2}", exe, Work, serviceArguments))
                    { UseShellExecute = false, RedirectStandardOutput = true });
                Assert.StartsWith("UpdateService listening", service.StandardOutput.ReadLine());
            }
            // One thread pumps Windows Forms messages, as in the program, whose form thread also holds the library's
            // device-notification window (MessageEvents): Mono's X11 driver hangs when two threads pump (a scrolling
            // text box waits for an X event that the other thread takes). Created from a test thread, that window has
            // a thread of its own, so the form is made there, posted the way Mono's Control.BeginInvoke posts.
            IntPtr library = (IntPtr)typeof(DeviceManager).Assembly.GetType("ObveRix.Utilities.MessageEvents").GetProperty("WindowHandle", Any).GetValue(null);
            ManualResetEvent shown = new ManualResetEvent(false);
            Assembly forms = typeof(Form).Assembly;
            object call = Activator.CreateInstance(forms.GetType("System.Windows.Forms.AsyncMethodData"));
            call.GetType().GetField("Handle").SetValue(call, library);
            call.GetType().GetField("Method").SetValue(call, new Action(() =>
            {
                Application.ThreadException += failed;
                Form = new MainForm();
                Form.Shown += delegate { shown.Set(); };
                Form.Show();
            }));
            call.GetType().GetField("Result").SetValue(call, Activator.CreateInstance(forms.GetType("System.Windows.Forms.AsyncMethodResult")));
            forms.GetType("System.Windows.Forms.XplatUI").GetMethod("SendAsyncMethod", Any).Invoke(null, new[] { call });
            Assert.True(shown.WaitOne(30000), "the window did not open");
        }

        public static object Field(object o, string name)
        {
            for (Type t = o.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(name, Any | BindingFlags.DeclaredOnly);
                if (f != null)
                    return f.GetValue(o);
            }
            throw new MissingFieldException(o.GetType().Name, name);
        }

        /// <summary>A text of Companion's Resources.resx.</summary>
        public static string Res(string key)
        {
            return (string)typeof(MainForm).Assembly.GetType("Companion.Properties.Resources").GetProperty(key, Any).GetValue(null);
        }

        /// <summary>Runs f on the window's thread.</summary>
        public T On<T>(Func<T> f)
        {
            if (!Form.InvokeRequired)
                return f();
            IAsyncResult call = Form.BeginInvoke(f);
            Assert.True(call.AsyncWaitHandle.WaitOne(30000), "the window does not answer");
            return (T)Form.EndInvoke(call);
        }

        public void On(Action a)
        {
            On(() => { a(); return 0; });
        }

        public T Get<T>(string name) where T : Control
        {
            return (T)On(() => Form.Controls.Find(name, true).Single());
        }

        public string Text(string name)
        {
            return On(() => Get<Control>(name).Text);
        }

        public bool Visible(string name)
        {
            return On(() => Get<Control>(name).Visible);
        }

        /// <summary>Clicks a link as the user does, without waiting for what it opens.</summary>
        public void Click(string name)
        {
            LinkLabel link = Get<LinkLabel>(name);
            MethodInfo clicked = typeof(LinkLabel).GetMethod("OnLinkClicked", Any);
            Form.BeginInvoke(new Action(() => clicked.Invoke(link, new object[] { new LinkLabelLinkClickedEventArgs(link.Links[0]) })));
        }

        public void WaitUntil(Func<bool> condition, string what, int seconds = 20)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!On(condition))
            {
                Assert.True(DateTime.Now < end, "timed out waiting for " + what + string.Concat(Errors));
                Thread.Sleep(100);
            }
        }

        /// <summary>Waits for an open form (a modal dialog) that matches.</summary>
        public Form WaitForForm(Func<Form, bool> match, string what, int seconds = 20)
        {
            Form found = null;
            WaitUntil(() => (found = Application.OpenForms.Cast<Form>().FirstOrDefault(match)) != null, what, seconds);
            return found;
        }

        /// <summary>The SaveFileDialog that the FileDialogExtenders stand-in shows (Mono's dialog form knows its owner).</summary>
        public FileDialog WaitForSaveDialog()
        {
            return (FileDialog)Field(WaitForForm(f => f.GetType().Name == "DialogForm", "the Save As dialog"), "owner");
        }

        /// <summary>Writes a card image into the work folder; returns its path.</summary>
        public string Card(byte[] image)
        {
            string path = Path.Combine(Work, Guid.NewGuid().ToString("N") + ".img");
            File.WriteAllBytes(path, image);
            return path;
        }

        /// <summary>Plugs a reader, or inserts (path) or removes ("") its card.</summary>
        public void Plug(string serial, string cardPath = "")
        {
            if (!plugged.Contains(serial))
                plugged.Add(serial);
            File.WriteAllText(Path.Combine(Dir, "digifob-" + serial), cardPath);
        }

        /// <summary>Unplugs a reader and waits for the library's disconnect event.</summary>
        public void Unplug(string serial)
        {
            ManualResetEvent gone = new ManualResetEvent(false);
            CardReaderConnectionEventHandler handler = (s, e) => { if (e.CardReader.Identity.SerialNumber == serial) gone.Set(); };
            DeviceManager.CardReaders.CardReaderDisconnected += handler;
            File.Delete(Path.Combine(Dir, "digifob-" + serial));
            bool seen = gone.WaitOne(10000);
            DeviceManager.CardReaders.CardReaderDisconnected -= handler;
            File.Delete(Path.Combine(Dir, "digifob-" + serial + ".display"));
            plugged.Remove(serial);
            Assert.True(seen, "reader " + serial + " was not seen leaving");
        }

        /// <summary>The last text and LED colour shown by a reader.</summary>
        public static string Display(string serial)
        {
            try { return File.ReadAllText(Path.Combine(Dir, "digifob-" + serial + ".display")); }
            catch (IOException) { return ""; }
        }

        /// <summary>Closes the window as the user does. Its background worker is stopped first, as the end of the process would.</summary>
        public void Close()
        {
            if (Form == null || Form.IsDisposed)
                return;
            BackgroundWorker worker = (BackgroundWorker)Field(Form, "backgroundWorker");
            On(worker.CancelAsync);
            WaitUntil(() => !worker.IsBusy, "the worker to stop");
            On(Form.Close);
            Assert.True(Form.IsDisposed, "the window did not close");
        }

        public void Dispose()
        {
            try { Close(); } catch (Exception) { }
            Application.ThreadException -= failed;
            // the form's handlers stay on the static DeviceManager: take them off
            if (Form != null)
            {
                DeviceManager.CardReaders.CardReaderConnected -= (CardReaderConnectionEventHandler)Delegate.CreateDelegate(typeof(CardReaderConnectionEventHandler), Form, "CardReaders_CardReaderConnected");
                DeviceManager.CardReaders.CardReaderDisconnected -= (CardReaderConnectionEventHandler)Delegate.CreateDelegate(typeof(CardReaderConnectionEventHandler), Form, "CardReaders_CardReaderDisconnected");
            }
            foreach (string serial in plugged.ToArray())
                try { Unplug(serial); } catch (Exception) { }
            if (service != null)
            {
                service.Kill();
                service.WaitForExit();
            }
            if (shownLength < 0)
                File.Delete(ShownLog);
            else
                using (FileStream log = File.OpenWrite(ShownLog))
                    log.SetLength(shownLength);
            if (!hadDocuments && Directory.Exists(documents))
                Directory.Delete(documents, true);
            if (Directory.Exists(Work))
                Directory.Delete(Work, true);
        }
    }
}
