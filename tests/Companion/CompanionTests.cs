using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using System.Windows.Forms;
using Companion;
using Valnenix.digiDevice;
using Xunit;
using static Valnenix.Tests.CompanionHarness;

namespace Valnenix.Tests
{
    /// <summary>Issues 6 and 7: Companion's window with stand-in readers, cards and update service.</summary>
    public class CompanionTests
    {
        /// <summary>The reader's configuration and languages as read from the reader again, past the library's cache.</summary>
        static string ReadBack(CardReader reader)
        {
            // Nulling both cache fields makes the next DeviceConfiguration and Languages reads ask
            // the reader again. The result joins the configuration bytes as hyphenated hex with
            // the current language name, for example "0B-01-0A de".
            foreach (string cache in new[] { "deviceConfiguration", "languages" })
                typeof(CardReader).GetField(cache, Any).SetValue(reader, null);
            return BitConverter.ToString(reader.DeviceConfiguration.ToBytes()) + " " + reader.Languages.CurrentLanguage.Name;
        }

        /// <summary>
        /// Runs with reader 15000021 and a service that announces application version 1.0. It
        /// covers the empty window, the shown reader, two Apply rounds, a reboot and the unplug.
        /// </summary>
        [Fact] // 6.1, 6.2, 6.5, 7.1
        public void ReaderIsShownAndApplyWritesItsConfiguration()
        {
            const string serial = "15000021";
            using (CompanionHarness h = new CompanionHarness("--app-version 1.0"))
            {
                // Assert.DoesNotContain with h.Visible as its predicate passes only if none of the
                // named controls is visible.
                Assert.Equal(Res("CardReaderMissing"), h.Text("labelCardReaderName"));
                Assert.Equal("", h.Text("labelFirmware"));
                Assert.DoesNotContain(new[] { "panelBattery", "tableLayoutPanelConfiguration", "labelApplication", "labelUpgradeAvailable", "linkWebServiceError" }, h.Visible);

                h.Plug(serial);
                // labelUpgradeAvailable is the last control waited for, so the reader details and
                // the update check's results are both shown once it appears.
                h.WaitUntil(() => h.Visible("labelUpgradeAvailable"), "the reader and the update check");
                Assert.Equal("Stand-in digifob (15000021)", h.Text("labelCardReaderName"));
                Assert.Equal("Firmware 1.05a", h.Text("labelFirmware"));
                Assert.True(h.Visible("panelBattery"));
                Assert.Equal(75, h.On(() => h.Get<BatteryPanel>("panelBattery").BatteryLevel));
                // Both combo boxes are fetched once and used again inside the apply delegate
                // below; any access to them goes through h.On.
                ComboBox languages = h.Get<ComboBox>("comboLanguages"), offset = h.Get<ComboBox>("comboTimeOffset");
                Assert.Equal("en de fr", h.On(() => string.Join(" ", languages.Items.Cast<Language>().Select(l => l.Name))));
                Assert.Equal("en", h.On(() => languages.SelectedValue));
                Assert.Equal("+01:00", h.Text("comboTimeOffset"));
                Assert.False(h.On(() => h.Get<CheckBox>("checkBoxPOAAsBreak").Checked));
                string[] options = { "checkBoxAnalysisInfringements", "checkBoxAnalysisSummaries", "checkBoxAnalysisInformation", "checkBoxAnalysisLatest" };
                Assert.All(options, o => Assert.True(h.On(() => h.Get<CheckBox>(o).Checked)));
                // 7.1: nothing newer served
                Assert.Equal("Companion - 1.00", h.Text("labelApplication"));
                Assert.Equal(Res("ApplicationCurrentVersion"), h.Text("labelApplicationUpgrade"));
                Assert.Equal("Firmware 1.05a", h.Text("labelFirmware2"));
                Assert.Equal("Languages 1.02", h.Text("labelLanguagesVersion"));
                Assert.Equal(Res("FirmwareCurrentVersion"), h.Text("labelUpgradeAvailable"));
                Assert.DoesNotContain(new[] { "linkApplication", "linkFirmware", "labelFirmwareUpgrade", "linkWebServiceError" }, h.Visible);

                // 6.5: Apply, with a UTC-plus and a UTC-minus zone
                CardReader reader = (CardReader)Field(h.Form, "cardReader");
                // The controls are set on the window's thread, then linkApply is clicked without
                // waiting. The following ReadBack is posted to the same thread through On, so it
                // runs after the click's handler has returned.
                Action<string, int, bool, bool[]> apply = (language, halfHours, poa, analysis) =>
                {
                    h.On(() =>
                    {
                        languages.SelectedValue = language;
                        // The time offset is counted in half hours: 11 is shown as +05:30 and -7
                        // as -03:30.
                        offset.SelectedValue = halfHours;
                        h.Get<CheckBox>("checkBoxPOAAsBreak").Checked = poa;
                        for (int i = 0; i < 4; i++)
                            h.Get<CheckBox>(options[i]).Checked = analysis[i];
                    });
                    h.Click("linkApply");
                };
                apply("de", 11, true, new[] { false, true, false, true });
                // Read back "0B-01-0A": 0x0B is 11 half hours, 01 is POA as break, and 0x0A =
                // binary 1010 sets bits 1 and 3, one bit i for each analysis[i] that is true.
                Assert.Equal("0B-01-0A de", h.On(() => ReadBack(reader)));
                Assert.Equal("+05:30", h.Text("comboTimeOffset"));
                apply("fr", -7, false, new[] { true, false, true, false });
                // -7 is stored as the byte 0xF9, and the POA byte is now 00.
                // {true,false,true,false} sets bits 0 and 2, which gives 05.
                Assert.Equal("F9-00-05 fr", h.On(() => ReadBack(reader)));
                Assert.Equal("-03:30", h.Text("comboTimeOffset"));
                // issue 15, find 11: the stored UTC-minus zone is shown again when the reader comes back
                h.On(() => offset.SelectedValue = 0);
                reader.Reboot();
                // After the reboot the form holds a new CardReader object. The wait also needs the
                // configuration panel and the update results to be shown again.
                h.WaitUntil(() => Field(h.Form, "cardReader") is CardReader back && back != reader && h.Visible("tableLayoutPanelConfiguration")
                    && h.Visible("labelUpgradeAvailable"), "the reader back and the update check");
                Assert.Equal("-03:30", h.Text("comboTimeOffset"));

                // Unplug returns only after the library's disconnect event for this serial. The
                // form may update after that, so the 'no reader' state is waited for separately.
                h.Unplug(serial);
                h.WaitUntil(() => h.Text("labelCardReaderName") == Res("CardReaderMissing"), "the 'no reader' state");
                Assert.Equal("", h.Text("labelFirmware"));
                Assert.DoesNotContain(new[] { "panelBattery", "tableLayoutPanelConfiguration", "labelApplication", "labelUpgradeAvailable" }, h.Visible);
                h.Close();
                Assert.Empty(h.Errors);
            }
        }

        /// <summary>Where the data of an EF (appendix 0) starts in a card image.</summary>
        static int Ef(byte[] image, int fid)
        {
            // Each record has a 5-byte header: a big-endian 2-byte fid, a byte that must be 0, and
            // a big-endian 2-byte length. The next record starts at i + 5 + length. For header 05
            // 0E 00 00 04 it returns i + 5, and a following record would start at i + 9. If no
            // record matches, the index runs past the image and throws IndexOutOfRangeException.
            for (int i = 0; ; i += 5 + (image[i + 3] << 8 | image[i + 4]))
                if ((image[i] << 8 | image[i + 1]) == fid && image[i + 2] == 0)
                    return i + 5;
        }

        /// <summary>Accepts the open Save As dialog, first choosing the format (1-based, 0 = as proposed) and the folder (null = as proposed); returns the proposed name.</summary>
        static string Save(CompanionHarness h, FileDialog dialog, int format, string folder)
        {
            // Mono's FileDialog controls are reached by field name. The proposed name is read
            // after the format is changed, so it already carries that format's name and extension.
            ComboBox name = (ComboBox)Field(dialog, "fileNameComboBox");
            if (format > 0)
                h.On(() => ((ComboBox)Field(dialog, "fileTypeComboBox")).SelectedIndex = format - 1);
            string proposed = h.On(() => name.Text);
            if (folder != null)
                h.On(() => name.Text = Path.Combine(folder, proposed));
            // The click is posted and not awaited. Callers wait for its effect themselves, for
            // example for linkShowInFolder to appear.
            h.Form.BeginInvoke(new Action(((Button)Field(dialog, "openSaveButton")).PerformClick));
            return proposed;
        }

        /// <summary>
        /// Runs with no update service and reader 15000022. It saves a driver card and then a
        /// workshop card, and finishes with a card that is not recognised.
        /// </summary>
        [Fact] // 6.3, 6.4, 6.6, 7.5
        public void CardsAreReadAndSavedAsChosen()
        {
            const string serial = "15000022";
            using (CompanionHarness h = new CompanionHarness(null))
            {
                // Starting from convention 0 gives the C_..._A_... proposed name. Choosing format
                // 2 below gives SelectedIndex 1, and the test then expects NamingConvention 1 to
                // be stored.
                ApplicationSettings.Default.NamingConvention = 0;
                string archive = Path.Combine(h.Work, "archive");
                Directory.CreateDirectory(archive);
                h.Plug(serial);
                h.WaitUntil(() => h.Text("labelDriverCardReading") == Res("CardReadingInsert"), "the reader");
                // Counts only progress reports that carry a string, have a positive percentage and
                // come while the card progress panel is visible. h.Visible goes through On, so it
                // works from whichever thread raises ProgressChanged.
                int progress = 0;
                ((BackgroundWorker)Field(h.Form, "backgroundWorker")).ProgressChanged += (s, e) =>
                {
                    if (e.UserState is string && e.ProgressPercentage > 0 && h.Visible("panelCardProgress"))
                        progress++;
                };

                byte[] driver = SampleFiles.FullCard(false);
                string driverPath = h.Card(driver);
                h.Plug(serial, driverPath);
                FileDialog dialog = h.WaitForSaveDialog();
                Assert.Equal(Res("CardReadingComplete"), h.Text("labelDriverCardReading"));
                Assert.True(progress > 0, "no read progress shown");
                Assert.Equal(ApplicationSettings.Default.ArchiveFolder, dialog.InitialDirectory);
                // The first name proposed, before any format is chosen, follows convention 0.
                Assert.Matches(@"^C_\d{8}_\d{4}_A_SAMPLE_DF00001234567800\.ddd$", h.On(() => ((ComboBox)Field(dialog, "fileNameComboBox")).Text));
                string name = Save(h, dialog, 2, archive);
                Assert.Matches(@"^D__DF00001234567800\d{10}\.c1b$", name);
                string saved = Path.Combine(archive, name);
                h.WaitUntil(() => h.Visible("linkShowInFolder"), "the saved card");
                Assert.Equal(driver, File.ReadAllBytes(saved));
                Assert.Equal(archive, ApplicationSettings.Default.ArchiveFolder);
                Assert.Equal(1, ApplicationSettings.Default.NamingConvention);
                // Settings.xml is looked up in the folder two levels above FirmwareFilename, and
                // the new archive folder must appear in it.
                Assert.Contains(archive, File.ReadAllText(Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(ApplicationSettings.Default.FirmwareFilename)), "Settings.xml")));
                // Four bytes at the start of EF 0x050E's data, read from the card file after the
                // read, are reversed so that BitConverter yields them big-endian. As Unix seconds,
                // they must fall within 120 seconds of now.
                uint written = BitConverter.ToUInt32(File.ReadAllBytes(driverPath).Skip(Ef(driver, 0x050E)).Take(4).Reverse().ToArray(), 0);
                Assert.InRange(DateTimeOffset.UtcNow.ToUnixTimeSeconds() - written, 0, 120);
                // 7.5
                h.Click("linkShowInFolder");
                h.WaitUntil(() => File.Exists(ShownLog) && File.ReadAllText(ShownLog).Contains("explorer.exe /select," + saved), "explorer.exe");

                h.Plug(serial, "");
                h.WaitUntil(() => h.Text("labelDriverCardReading") == Res("CardReadingInsert"), "the card removed");
                byte[] workshop = SampleFiles.FullCard(true);
                workshop[Ef(workshop, 0x050E) + 1] = 7;
                string workshopPath = h.Card(workshop);
                h.Plug(serial, workshopPath);
                dialog = h.WaitForSaveDialog();
                // The dialog now opens in the archive folder saved by the previous card, and
                // format 0 keeps the name proposed under the stored convention 1.
                Assert.Equal(archive, dialog.InitialDirectory);
                name = Save(h, dialog, 0, null);
                Assert.Matches(@"^D__DW00009876543200\d{10}\.w1b$", name);
                h.WaitUntil(() => h.Visible("linkShowInFolder"), "the saved card");
                Assert.Equal(workshop, File.ReadAllBytes(Path.Combine(archive, name)));
                Assert.Equal(0, File.ReadAllBytes(workshopPath)[Ef(workshop, 0x050E) + 1]);

                h.Plug(serial, "");
                h.WaitUntil(() => h.Text("labelDriverCardReading") == Res("CardReadingInsert"), "the card removed");
                byte[] other = SampleFiles.FullCard(false);
                // The first data byte of EF 0x0501 is changed to 3, and the window must then
                // report an unknown card instead of offering a save.
                other[Ef(other, 0x0501)] = 3;
                h.Plug(serial, h.Card(other));
                h.WaitUntil(() => h.Text("labelDriverCardReading") == Res("CardReaderUnknownCard"), "the unknown card");

                // 6.6
                h.Close();
                // After the close, the reader's display file holds an empty text line and "LED
                // Off". Display returns "" if the file is missing, so this also shows that the
                // close wrote it.
                Assert.Equal("\nLED Off\n", Display(serial));
                Assert.Empty(h.Errors);
            }
        }

        /// <summary>
        /// The service announces application version 9.5 and serves firmware.bin from the work
        /// folder. The test checks the two offers, the browser launch and a full firmware upgrade.
        /// </summary>
        [Fact] // 7.2, 7.3
        public void NewerApplicationAndFirmwareAreOfferedAndTheFirmwareUpgraded()
        {
            const string serial = "15000023";
            using (CompanionHarness h = new CompanionHarness("--app-version 9.5"))
            {
                byte[] firmware = SampleFiles.Firmware();
                File.WriteAllBytes(Path.Combine(h.Work, "firmware.bin"), firmware);
                // Counting starts before the plug, so the 3 asserted after the upgrade means two
                // connections beyond the first one.
                int connects = 0;
                CardReaderConnectionEventHandler connected = (s, e) => { if (e.CardReader.Identity.SerialNumber == serial) connects++; };
                DeviceManager.CardReaders.CardReaderConnected += connected;
                try
                {
                    h.Plug(serial);
                    h.WaitUntil(() => h.Visible("labelUpgradeAvailable"), "the update check");
                    Assert.Equal("Companion - 1.00", h.Text("labelApplication"));
                    // Version 9.5 from the service is shown in the SoftwareUpgradeAvailable text
                    // as "9.05".
                    Assert.Equal(string.Format(Res("SoftwareUpgradeAvailable"), "9.05"), h.Text("labelApplicationUpgrade"));
                    Assert.True(h.Visible("linkApplication"), "linkApplication");
                    h.Click("linkApplication");
                    h.WaitUntil(() => File.Exists(ShownLog) && File.ReadAllText(ShownLog).Contains("xdg-open http://downloads.example/software/downloads.aspx"), "the browser");

                    Assert.Equal(Res("FirmwareUpgradeAvailable"), h.Text("labelUpgradeAvailable"));
                    // The firmware is fetched during the update check, and the saved file must
                    // match the served bytes exactly.
                    Assert.Equal(firmware, File.ReadAllBytes(ApplicationSettings.Default.FirmwareFilename));
                    Assert.Equal("Firmware 1.05a", h.Text("labelFirmware2"));
                    Assert.Equal("Languages 1.02", h.Text("labelLanguagesVersion"));
                    Assert.Equal("Firmware 1.23a", h.Text("labelFirmwareUpgrade"));
                    Assert.Equal("Languages 2.05", h.Text("labelLanguagesUpgrade"));
                    Assert.True(h.Visible("linkFirmware"), "linkFirmware");
                    h.Click("linkFirmware");
                    Form upgrade = h.WaitForForm(f => f is FirmwareUpgrade, "the firmware upgrade");
                    Func<string, Control> control = name => (Control)Field(upgrade, name);
                    // The upgrade can take up to 90 seconds. It counts as done only when the
                    // status label shows the complete text and Close is enabled.
                    h.WaitUntil(() => control("labelStatus").Text == control("labelComplete").Text && control("buttonClose").Enabled, "the upgrade", 90);
                    Assert.Equal(3, connects);
                    h.On(((Button)control("buttonClose")).PerformClick);
                    h.WaitUntil(() => !upgrade.Visible, "the upgrade dialog to close");
                    h.WaitUntil(() => h.Text("labelFirmware") == "Firmware 1.23a" && h.Text("labelLanguagesVersion") == "Languages 2.05"
                        && h.Text("labelUpgradeAvailable") == Res("FirmwareCurrentVersion"), "the new versions");
                    h.Close();
                    Assert.Empty(h.Errors);
                }
                finally
                {
                    // DeviceManager is static, so a handler left attached would go on counting in
                    // later tests.
                    DeviceManager.CardReaders.CardReaderConnected -= connected;
                }
            }
        }

        [Fact] // issue 15, find 10
        public void FirmwareUpgradeTouchesItsControlsOnTheirThreadOnly()
        {
            // The global flag is saved here and restored in the finally block, whatever the test's
            // outcome.
            bool crossThreadChecks = Control.CheckForIllegalCrossThreadCalls;
            using (CompanionHarness h = new CompanionHarness("--app-version 1.0"))
            {
                File.WriteAllBytes(Path.Combine(h.Work, "firmware.bin"), SampleFiles.Firmware());
                h.Plug("15000025");
                h.WaitUntil(() => h.Visible("linkFirmware"), "the firmware upgrade offer");
                Form upgrade;
                try
                {
                    // as .NET checks under a debugger: a control used off its own thread throws
                    Control.CheckForIllegalCrossThreadCalls = true;
                    // the upgrade's worker starts only once the dialog is shown, as on a busy machine: it first reads the
                    // settings, which are synchronized
                    lock (Companion.Properties.Settings.Default)
                    {
                        // Because the Settings lock is held here, the dialog and its buttonClose
                        // handle are created while the checks are on and before the worker can
                        // read the settings.
                        h.Click("linkFirmware");
                        upgrade = h.WaitForForm(f => f is FirmwareUpgrade && f.Visible, "the firmware upgrade");
                        h.WaitUntil(() => ((Control)Field(upgrade, "buttonClose")).IsHandleCreated, "the dialog's buttons");
                    }
                    // the checks end once the worker began the upload: waiting for the reader's restart it pumps messages,
                    // which Mono's X11 driver hands it for the windows of the form's thread too
                    h.WaitUntil(() => Field(upgrade, "status") != null || !((BackgroundWorker)Field(upgrade, "backgroundWorker")).IsBusy, "the upload");
                }
                finally
                {
                    Control.CheckForIllegalCrossThreadCalls = crossThreadChecks;
                }
                // The cross-thread checks are already off when this wait starts. The worker may
                // still run for up to 90 seconds.
                h.WaitUntil(() => !((BackgroundWorker)Field(upgrade, "backgroundWorker")).IsBusy, "the upgrade to end", 90);
                Func<string, Control> control = name => (Control)Field(upgrade, name);
                Assert.Equal(h.On(() => control("labelComplete").Text), h.On(() => control("labelStatus").Text));
                Assert.True(h.On(() => control("buttonClose").Enabled), "buttonClose");
                h.On(((Button)control("buttonClose")).PerformClick);
                h.WaitUntil(() => !upgrade.Visible, "the upgrade dialog to close");
                h.Close();
                Assert.Empty(h.Errors);
            }
        }

        [Fact] // issue 15, find 17
        public void UpdateCheckNeitherKeepsTheProgramNorFailsAfterTheWindowCloses()
        {
            using (CompanionHarness h = new CompanionHarness("--app-version 1.0"))
            {
                // the check's thread, seen when it asks the reader for its languages version (55 CA 00 01 06); the watch
                // goes on the reader before the form's handler starts the check
                bool? background = null;
                // Sent bytes are compared as hyphenated hex, and the thread that sends the
                // languages-version command has its IsBackground recorded.
                DataEventHandler sent = (s, e) =>
                {
                    if (BitConverter.ToString(e.Data).StartsWith("55-CA-00-01-06"))
                        background = Thread.CurrentThread.IsBackground;
                };
                // A delegate made from the same form and method equals the one MainForm attached,
                // so -= removes it. Adding it back after watch makes watch run first, because
                // multicast handlers run in the order they were added.
                CardReaderConnectionEventHandler form = (CardReaderConnectionEventHandler)Delegate.CreateDelegate(typeof(CardReaderConnectionEventHandler), h.Form, "CardReaders_CardReaderConnected");
                CardReaderConnectionEventHandler watch = (s, e) => e.CardReader.DataSent += sent;
                DeviceManager.CardReaders.CardReaderConnected -= form;
                DeviceManager.CardReaders.CardReaderConnected += watch;
                DeviceManager.CardReaders.CardReaderConnected += form;
                try
                {
                    h.Plug("15000026");
                    h.WaitUntil(() => h.Visible("labelUpgradeAvailable"), "the update check");
                }
                finally
                {
                    DeviceManager.CardReaders.CardReaderConnected -= watch;
                }
                // background stays null if the command was never seen, and Assert.True fails on
                // null as well as on false.
                Assert.True(background, "the update check's thread is not a background one");

                h.Close();
                // the check ending only now, after the window closed
                Exception error = Record.Exception(() => typeof(MainForm).GetMethod("CheckSoftwareUpgrades", Any).Invoke(h.Form, null));
                Assert.Null(error);
                Assert.Empty(h.Errors);
            }
        }

        [Fact] // 7.4
        public void ServiceFailureShowsItsException()
        {
            // Without the service nothing listens on port 8762, so the update check fails and the
            // window shows the failure instead of any version.
            using (CompanionHarness h = new CompanionHarness(null))
            {
                h.Plug("15000024");
                h.WaitUntil(() => h.Visible("linkWebServiceError"), "the service failure");
                Assert.True(h.Visible("labelServiceFailure"));
                Assert.DoesNotContain(new[] { "labelApplication", "labelApplicationUpgrade", "labelUpgradeAvailable", "linkApplication", "linkFirmware" }, h.Visible);
                // The exception is kept in the link's Tag, and the box opened by the click must
                // show it.
                Exception error = (Exception)h.On(() => h.Get<LinkLabel>("linkWebServiceError").Tag);
                Assert.IsType<EndpointNotFoundException>(error);
                h.Click("linkWebServiceError");
                // The box is matched by exact type Form, which excludes MainForm and other
                // subclasses. Its first control holds a text box with the full ToString and a
                // label starting with Message.
                Form box = h.WaitForForm(f => f.GetType() == typeof(Form), "the exception box");
                Assert.Equal(error.ToString(), h.On(() => box.Controls[0].Controls.OfType<TextBox>().Single().Text));
                Assert.StartsWith(error.Message, h.On(() => box.Controls[0].Controls.OfType<Label>().Single().Text));
                h.On(((Button)box.AcceptButton).PerformClick);
                h.WaitUntil(() => box.IsDisposed, "the exception box to close");
                h.Close();
                Assert.Empty(h.Errors);
            }
        }
    }
}
