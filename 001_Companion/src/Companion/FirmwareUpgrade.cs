/*
 * Modal dialog that upgrades a card reader's firmware in a background worker. The steps are:
 * upload the firmware, restore, wait for the device to reconnect, upload the language files,
 * reboot, then wait again. The worker stores the current step text in status. The FileProgress
 * handler reuses that text to report per-file percentages, and the ProgressChanged handler updates
 * the bar and status label on the UI thread. CardReader must be set before ShowDialog, because the
 * worker reads its serial number first. After each restart the reconnect handler replaces
 * CardReader with the newly connected instance. Closing is refused until the worker's finally
 * block clears upgrading.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using ObveRix.Utilities;
using Valnenix.digiDevice;
using Companion.Properties;
using Settings = Companion.Properties.Settings;

namespace Companion
{
    public partial class FirmwareUpgrade : Form
    {
        #region Fields

        /// <summary>Aktueller Status.</summary>
        private string status;
        /// Seriennummer auf die gewartet wird.
        private string waitingSerialNumber;
        /// <summary>True wenn das Gerät bereits wieder da ist.</summary>
        private bool reconnected;
        /// <summary>
        /// Starts true so the form cannot be closed before the worker finishes; only the worker's
        /// finally block clears it.
        /// </summary>
        private bool upgrading = true;
        /// <summary>Messgerät mit dem die Firmware geladen werden soll.</summary>
        private CardReader cardReader;

        #endregion

        #region Lifecycle

        public FirmwareUpgrade()
        {
            InitializeComponent();
            Text = ApplicationInfo.Title;
            FontHelper.UseStandardFont(Controls);

            // The title uses 14.25 pt in the same font family; the caption and step labels below
            // use 9.25 pt.
            Font font = new Font(labelTitle.Font.FontFamily, 14.25f);
            {
                labelTitle.Font = font;
            }

            font = new Font(labelCaption.Font.FontFamily, 9.25f);
            {
                labelCaption.Font = font;
                labelStatus.Font = font;
                labelUpgrade.Font = font;
                labelLanguageFile.Font = font;
            }

            buttonClose.Margin = new Padding(3, 30, 30, 3);
        }

        /// <summary>Verhindert den Schliessen-Button wärend des Ladens.</summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            base.OnFormClosing(e);
            // Cancels every close request, including from the window's own close box, while
            // upgrading is true.
            e.Cancel = upgrading;
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            base.OnFormClosed(e);
            // Detaches from the reader held in CardReader at this point, which after a reconnect
            // is the replacement instance.
            CardReader.FileProgress -= CardReader_FileProgress;
        }

        #endregion

        #region Methods

        /// <summary>Startet die Aktualisierung. Es wird sofort ein (Modaler) Dialog angezeigt</summary>
        /// <remarks>Muss auf dem Haupt Thread aufgerufen,</remarks>
        public void ShowDialog(IWin32Window owner)
        {
            buttonClose.Enabled = false;
            // The worker is started before the modal call because ShowDialog blocks until the form
            // closes.
            backgroundWorker.RunWorkerAsync();
            base.ShowDialog(owner);
        }

        private void backgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Sets the worker thread's UI culture to the configured language, so resource strings
            // such as the restart timeout message follow it.
            Thread.CurrentThread.CurrentUICulture = Settings.Default.Language;
            waitingSerialNumber = CardReader.Identity.SerialNumber;
            try
            {
                try
                {
                    // Each step's text comes from a designer label and is kept in status so
                    // FileProgress reports can reuse it.
                    status = labelStatus.Text;
                    backgroundWorker.ReportProgress(100, status);
                    CardReader.UploadFirmware(ApplicationSettings.Default.FirmwareFilename);

                    status = labelUpgrade.Text;
                    backgroundWorker.ReportProgress(100, status);
                    CardReader.Restore();
                    WaitForRestart();

                    // Percent restarts at 0 here; the language upload's file progress then drives
                    // it.
                    status = labelLanguageFile.Text;
                    backgroundWorker.ReportProgress(0, status);
                    CardReader.UploadLanguages(ApplicationSettings.Default.FirmwareFilename);
                    CardReader.Reboot();
                    WaitForRestart();
                }
                catch (Exception ex)
                {
                    // Any failure, including a reconnect timeout, ends the sequence here and skips
                    // the remaining steps.
                    ExceptionHelper.ShowException(ex);
                }
            }
            finally
            {
                upgrading = false;
                // Runs after success and failure alike, so the completion text is the last status
                // shown.
                backgroundWorker.ReportProgress(100, labelComplete.Text);
            }
        }

        private void backgroundWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            panelProgress.Percent = e.ProgressPercentage;
            labelStatus.Text = (string)e.UserState;
            Application.DoEvents();
        }

        private void backgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Only from here on can the user close the dialog with the button.
            buttonClose.Enabled = true;
        }

        private void buttonClose_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void CardReader_FileProgress(object sender, FileProgressEventArgs e)
        {
            int percent = 0;
            // Example: Value 512 of Maximum 2048 gives 100*512/2048 = 25; a zero Maximum throws,
            // the exception is swallowed, and 0 is reported.
            try { percent = 100 * e.Value / e.Maximum; }
            catch { }
            backgroundWorker.ReportProgress(percent, status);
        }

        private void CardReaders_CardReaderReconnected(object sender, CardReaderConnectionEventArgs e)
        {
            // Only a reader whose serial number matches the one captured at the start of the
            // worker counts as the restarted device.
            if (e.CardReader.Identity.SerialNumber == waitingSerialNumber)
            {
                reconnected = true;
                // Assigning through the property also attaches FileProgress to the new instance.
                CardReader = e.CardReader;
            }
        }

        private bool WaitForRestart()
        {
            try
            {
                reconnected = false;
                // Polls every 100 ms for up to 60 seconds before giving up.
                DateTime deadline = DateTime.Now.AddSeconds(60);
                DeviceManager.CardReaders.CardReaderConnected += CardReaders_CardReaderReconnected;
                do
                {
                    if (reconnected)
                    {
                        return true;
                    }
                    Application.DoEvents();
                    Thread.Sleep(100);
                } while (DateTime.Now <= deadline);
                // Caught in DoWork, which shows the message and stops the sequence.
                throw new ApplicationException(Resources.RestartTimeout);
            }
            finally
            {
                // Detached on both return and timeout, so later connections are ignored.
                DeviceManager.CardReaders.CardReaderConnected -= CardReaders_CardReaderReconnected;
            }
        }

        #endregion

        #region Properties

        /// <summary>Messgerät mit dem die Firmware geladen werden soll.</summary>
        public CardReader CardReader
        {
            get { return cardReader; }
            set
            {
                // Each assignment subscribes FileProgress on the assigned reader; OnFormClosed
                // detaches it from the last one.
                cardReader = value;
                CardReader.FileProgress += CardReader_FileProgress;
            }
        }

        #endregion
    }
}
