/*
 * Drives a window for a single tachograph card reader: it binds the first suitable reader it
 * finds, polls it for inserted cards, and lets the user save each card's contents to a file. It
 * also shows and writes back the reader's configuration, and asks a web service about application
 * and firmware upgrades. OnLoad builds the time-offset list, hooks the device manager's connect
 * and disconnect events, and only then starts the background worker. The worker loop reads cards
 * and passes status and results back through ReportProgress, and the ProgressChanged handler shows
 * them on the UI thread. The cardReader field is shared by the UI thread, the worker and the
 * upgrade-check thread; the disconnect handler sets it to null.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.ServiceModel;
using System.Threading;
using System.Windows.Forms;
using Plasmoid.Extensions;
using Valnenix.MessageBox;
using Valnenix.Files;
using Valnenix.System;
using Valnenix.digiDevice;
using ObveRix.Utilities;
using Companion.Utilities;
using FileDialogExtenders;
using Companion.Properties;
using Settings = Companion.Properties.Settings;

namespace Companion
{
	/// <summary>
	/// Summary description for MainForm.
	/// </summary>
	public class MainForm : Form
	{
		#region Fields

		/// <summary>
		/// The one reader this form is bound to, or null when none is. It is set and cleared only
		/// by the connect and disconnect handlers. The worker loop, the upgrade thread and the cell
		/// painter all read it.
		/// </summary>
		CardReader cardReader;
		/// <summary>
		/// Moment before which the worker loop must not overwrite the reader's display with the
		/// ready message; the connect handler sets it two seconds ahead so its greeting stays on
		/// screen that long.
		/// </summary>
		private DateTime readyAt;
		private System.ComponentModel.IContainer components;
        private Panel panelIcon;
		private Label labelCardReaderName;
		private Label labelFirmware;
		private BatteryPanel panelBattery;
        private TableLayoutPanel tableLayoutPanelBottom;
        private ToolTip toolTip;
        private BackgroundWorker backgroundWorker;
        private BufferedTableLayoutPanel tableLayoutPanelAreas;
        private BufferedTableLayoutPanel tableLayoutPanelDownload;
        private Label labelDriverCardReading;
        private ProgressPanel panelCardProgress;
        private Label labelDriverCardTitle;
		private BufferedTableLayoutPanel tableLayoutPanelSoftware;
        private Label labelSoftwareTitle;
        private Label labelApplication;
        private AutoGrowLabel labelApplicationUpgrade;
        private LinkLabel linkApplication;
        private Label labelFirmware2;
        private LinkLabel linkFirmware;
		private Label labelConfigurationTitle;
        private LinkLabel linkShowInFolder;
		private BufferedTableLayoutPanel tableLayoutPanelConfiguration;
		private ComboBox comboTimeOffset;
		private ComboBox comboLanguages;
		private CheckBox checkBoxPOAAsBreak;
		private CheckBox checkBoxAnalysisInfringements;
		private CheckBox checkBoxAnalysisSummaries;
		private CheckBox checkBoxAnalysisInformation;
		private CheckBox checkBoxAnalysisLatest;
		private LinkLabel linkApply;
        private Label labelServiceFailure;
        private LinkLabel linkWebServiceError;
		private Label labelLanguagesVersion;
		private Label labelFirmwareUpgrade;
		private Label labelLanguagesUpgrade;
		private AutoGrowLabel labelUpgradeAvailable;
		

		#endregion
		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="MainForm"/> class.
		/// </summary>
		public MainForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

            // Form icon and caption come from shared resources and application info rather than
            // designer values.
            Icon = Resources.App;
            Text = ApplicationInfo.Title;

            // The explicit sizes set below run after this, so they are what those labels finally
            // get.
            FontHelper.UseStandardFont(this.Controls);

			// Keeps the label's font family and changes only the size, making the reader name the
			// largest text.
			Font font = new Font(this.labelCardReaderName.Font.FontFamily, 14.25f);
				this.labelCardReaderName.Font = font;
			// One font object is shared by the three section titles, so they always match.
			font = new Font(this.labelDriverCardTitle.Font.FontFamily, 9.25f);
            {
				this.labelDriverCardTitle.Font = font;
				this.labelConfigurationTitle.Font = font;
				this.labelSoftwareTitle.Font = font;
            }
            // The designer leaves the battery panel's ToolTip null; it gets the form's component
            // here.
            panelBattery.ToolTip = toolTip;
		}
            
		#endregion
		#region Overrides

		/// <summary>
		/// Performs initialising when form is loaded.
		/// </summary>
		/// <param name="e">An <see cref="EventArgs"/> that contains the event data.</param>
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);

			// Starts in the no-reader state; the connect handler replaces these texts if a reader
			// is found during initialisation.
			this.labelCardReaderName.Text = Resources.CardReaderMissing;
			this.labelFirmware.Text = "";

            // Each key is an offset in half-hour units and each value its text. For example,
            // -14:00 gives key -28 and 5:30 gives key 11. The keys must match the reader's time
            // zone values, because the connect handler selects by key and linkApply writes the key
            // back.
            BindingList<KeyValuePair<int, string>> timeOffsets = new BindingList<KeyValuePair<int, string>>();
            // The list starts at -14:00. The do-while adds 30 minutes per pass and stops once
            // 13:00 is reached, so the last entry is +12:30: 54 entries with keys -28 to 25.
            TimeSpan span = new TimeSpan(-14, 0, 0);
            do
            {
                // For a negative span both Hours and Minutes are negative. The hour format adds
                // the sign, and the minute format's negative section prints only the digits. So
                // -13:30 shows as "-13:30", not "-13:-30", and zero shows as "00:00" through the
                // third section.
                string name = string.Format("{0:+00;-00;00}:{1:00;00}", span.Hours, span.Minutes);
                timeOffsets.Add(new KeyValuePair<int, string>((int)(span.TotalMinutes / 30), name));
                span += new TimeSpan(0, 30, 0);
            } while (span.TotalHours < 13);
			this.comboTimeOffset.DataSource = timeOffsets;
			this.comboTimeOffset.ValueMember= "Key";
			this.comboTimeOffset.DisplayMember = "Value";

			// Runs on the UI thread while the handle exists, so its Invoke calls run at once and
			// any reader present is bound before the worker starts.
			this.InitialiseCardReaders();

            // The loop runs for the form's lifetime; it is only left through CancellationPending.
            this.backgroundWorker.RunWorkerAsync();
		}

		/// <summary>
		/// Performs clean up when the form is clsoed.
		/// </summary>
		/// <param name="e">A <see cref="FormClosingEventArgs"/> that contains the event data.</param>
		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			// The reader is reset after the base handler runs. This happens even if a handler
			// cancelled the close.
			base.OnFormClosing(e);

			if (this.cardReader != null)
			{
				try
				{
                    // Turns the LED off and blanks the reader's display so it does not keep
                    // showing a message from this program.
                    this.cardReader.LEDColor(LEDColor.Off);
					this.cardReader.Message(0, 1, 20, 3, "");
				}
				catch
				{
					//the card reader may have been removed during a call, so ignore any exceptions
				}
			}
		}

		#endregion
		#region Clssic Event Handlers

		/// <summary>
		/// Handles the backgroundWorker_DoWork event.
		/// </summary>
		/// <param name="sender">The object raising the event.</param>
		/// <param name="e">A <see cref="DoWorkEventArgs"/> that contains the event data.</param>
		private void backgroundWorker_DoWork(object sender, DoWorkEventArgs e)
		{
			// Resource strings fetched on this thread follow CurrentUICulture, so the messages
			// sent to the reader use the configured language.
			System.Threading.Thread.CurrentThread.CurrentUICulture = Settings.Default.Language;

			// Each pass polls the reader once and then sleeps 500 ms. Cancellation is checked only
			// at the top of a pass or inside WaitForCardRemoval.
			while (true)
			{
				if (this.backgroundWorker.CancellationPending)
				{
					e.Cancel = true;
					return;
				}

				try
				{
					// With no reader bound, the pass does nothing but sleep. Any exception inside
					// the pass, including one from a reader removed mid-call, is swallowed and the
					// loop carries on.
					if (this.cardReader != null)
					{
						this.cardReader.LEDColor(LEDColor.Both);

                        // Until readyAt, the greeting written on connect stays on the display.
                        if (DateTime.Now > this.readyAt)
						    this.cardReader.Message(0, 1, 20, 3, Properties.Resources.MessageReady);

						// A percentage of -1 hides the progress bar in ProgressChanged; a string
						// sent this way also hides the show-in-folder link.
						this.backgroundWorker.ReportProgress(-1, Resources.CardReadingInsert);

						if (this.cardReader.IsCardInserted())
						{
							Valnenix.digiDevice.EquipmentType cardType = this.cardReader.GetTachographCardType();

							// Only driver and workshop cards are read. Any other card type gets a
							// status message and is waited out without being read.
							if (cardType == Valnenix.digiDevice.EquipmentType.DriverCard)
								this.ReadDriverCard();
							else if (cardType == Valnenix.digiDevice.EquipmentType.WorkshopCard)
								this.ReadWorkshopCard();
							else
							{
								this.backgroundWorker.ReportProgress(-1, Resources.CardReaderUnknownCard);
								this.WaitForCardRemoval();
							}

							// After a read, or an unknown card, the user is asked to remove the
							// card. The loop blocks until it is gone, so a card is read once per
							// insertion.
							this.cardReader.Message(0, 1, 20, 3, Properties.Resources.MessageRemoveCard);

							// For an unknown card the earlier wait has already returned, so this
							// one returns on its first check unless the card was put back.
							this.WaitForCardRemoval();

							// Sent only after removal, so the show-in-folder link from a save
							// stays visible until the card is taken out.
							this.backgroundWorker.ReportProgress(-1, Resources.CardReadingInsert);
						}

                        // Battery level is refreshed on every pass while a reader is bound.
                        this.panelBattery.BatteryLevel = this.cardReader.BatteryLevel();
					}
				}
				catch
				{
				}

				Application.DoEvents();
				System.Threading.Thread.Sleep(500);
			}
		}

		/// <summary>
		/// Handles the backgroundWorker_ProgressChanged event.
		/// </summary>
		/// <param name="sender">The object raising the event.</param>
		/// <param name="e">A <see cref="ProgressChangedEventArgs"/> that contains the event data.</param>
		private void backgroundWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
		{
			// Runs on the UI thread that started the worker. Two payload kinds arrive: a plain
			// status string, from the loop or from read progress, and a CardReadState once a card
			// read completes.
			if (e.UserState is string)
			{
				this.labelDriverCardReading.Text = (string)e.UserState;
				// A negative percentage hides the bar, and Math.Max clamps it to 0 for the panel,
				// so -1 shows an empty, hidden bar.
				this.panelCardProgress.Visible = e.ProgressPercentage >= 0;
                this.panelCardProgress.Percent = Math.Max(0, e.ProgressPercentage);
                this.linkShowInFolder.Visible = false;
			}

			if (e.UserState is CardReadState)
			{
				CardReadState state = (CardReadState)e.UserState;

				this.labelDriverCardReading.Text = state.Status;
				// ReadDriverCard and ReadWorkshopCard append "" to the status, so a missing
				// resource gives an empty string and the bar is hidden rather than failing.
				this.panelCardProgress.Visible = state.Status != "";
                this.panelCardProgress.Percent = Math.Max(0, e.ProgressPercentage);

				using (SaveAsDialog dialog = new SaveAsDialog(DateTime.UtcNow, state.FileContents))
				{
					dialog.FileDlgCaption = Resources.SaveAsDialogCaption;
                    dialog.FileDlgInitialDirectory = ApplicationSettings.Default.ArchiveFolder;
					dialog.FileDlgFilter = (state.FileType == Valnenix.Files.EquipmentType.WorkshopCard) ? Resources.SaveAsDialogWorkshopCardFilter : Resources.SaveAsDialogDriverCardFilter;
					// The filter index is 1-based, while the stored naming convention is 0-based.
					// Convention 0 selects the first filter, and the choice is stored back minus
					// one.
					dialog.FileDlgFilterIndex = ApplicationSettings.Default.NamingConvention + 1;

					if (dialog.ShowDialog(this) ==  DialogResult.OK)
					{
                        // The chosen folder and naming convention are saved before the file is
                        // written, so they are kept even if the write throws.
                        ApplicationSettings.Default.ArchiveFolder = System.IO.Path.GetDirectoryName(dialog.FileDlgFileName);
                        ApplicationSettings.Default.NamingConvention = dialog.FileDlgFilterIndex - 1;
                        ApplicationSettings.SaveSettings();

						// FileMode.Create replaces an existing file of the same name. The user has
						// already confirmed the name in the dialog.
						using (FileStream fileStream = new FileStream(dialog.FileDlgFileName, FileMode.Create, FileAccess.Write, FileShare.Read))
						{
							BinaryWriter writer = new BinaryWriter(fileStream);
							writer.Write(state.FileContents);
							writer.Close();
						}

                        this.linkShowInFolder.Visible = true;
                        // The saved path is kept in Tag for linkShowInFolder_LinkClicked.
                        this.linkShowInFolder.Tag = dialog.FileDlgFileName;
					}
				}
			}
		}

		/// <summary>
		/// Handles the cardReader_CardReadProgress event.
		/// </summary>
		/// <param name="sender">The object raising the event.</param>
		/// <param name="e">A <see cref="CardReadProgressEventArgs"/> that contains the event data.</param>
		private void cardReader_CardReadProgress(object sender, CardReadProgressEventArgs e)
		{
			// Stays 0 when the percentage cannot be computed.
			int progress = 0;
			try
			{
				// Multiplying before dividing keeps integer precision: 37 of 120 gives 3700 / 120
				// = 30, whereas 37 / 120 * 100 would give 0. A Maximum of 0 throws
				// DivideByZeroException, which the catch turns into 0%.
				progress = 100 * e.Value / e.Maximum;
			}
			catch
			{
			}

			// The status travels with the percentage so ProgressChanged shows both.
			this.backgroundWorker.ReportProgress(progress, e.Status);
		}

		/// <summary>
		/// Handles the CardReaders_CardReaderDisconnected event.
		/// </summary>
		/// <param name="sender">The object raising the event.</param>
		/// <param name="e">A <see cref="CardReaderConnectionEventArgs"/> that contains the event data.</param>
		private void CardReaders_CardReaderDisconnected(object sender, CardReaderConnectionEventArgs e)
		{
			// The device manager may raise this off the UI thread. The call is re-run through
			// Invoke and this invocation returns, so the code below always runs on the UI thread.
			if (this.InvokeRequired)
			{
				this.Invoke(new CardReaderConnectionEventHandler(CardReaders_CardReaderDisconnected), new object[] {sender, e});
				return;
			}

			// Only the bound reader's removal matters, matched by serial number. Removing any
			// other reader changes nothing.
			if (this.cardReader != null && e.CardReader.Identity.SerialNumber == this.cardReader.Identity.SerialNumber)
			{
				this.cardReader.DataReceived -= new DataEventHandler(CardReader_DataReceived);
				this.cardReader.DataSent -= new DataEventHandler(CardReader_DataSent);

				// Once null, the worker loop idles, the paint handler draws grey boxes, and a new
				// reader can be bound by the connect handler.
				this.cardReader = null;

				this.labelCardReaderName.Text = Resources.CardReaderMissing;
				this.labelFirmware.Text = "";
				this.panelIcon.BackgroundImage = Resources.digifob_missing;
                this.panelBattery.Visible = false;

                // Forces CellPaint to redraw the three areas in their no-reader colours.
                this.tableLayoutPanelAreas.Invalidate();

                this.labelDriverCardReading.Text = "";

				// Hides every configuration and upgrade control so nothing refers to a reader that
				// is gone.
				this.tableLayoutPanelConfiguration.Visible = false;
                this.labelApplication.Visible = false;
                this.labelApplicationUpgrade.Visible = false;
				this.labelFirmware2.Visible = false;
                this.labelLanguagesVersion.Visible = false;
                this.labelUpgradeAvailable.Visible = false;
				this.labelFirmwareUpgrade.Visible = false;
				this.labelLanguagesUpgrade.Visible = false;
                this.linkApplication.Visible = false;
                this.linkFirmware.Visible = false;
                this.labelServiceFailure.Visible = false;
                this.linkWebServiceError.Visible = false;
			}
		}

		/// <summary>
		/// Handles the CardReaders_CardReaderConnected event.
		/// </summary>
		/// <param name="sender">The object raising the event.</param>
		/// <param name="e">A <see cref="CardReaderConnectionEventArgs"/> that contains the event data.</param>
		private void CardReaders_CardReaderConnected(object sender, CardReaderConnectionEventArgs e)
		{
			if (this.InvokeRequired)
			{
				this.Invoke(new CardReaderConnectionEventHandler(CardReaders_CardReaderConnected), new object[] {sender, e});
				return;
			}

			// Binds only when no reader is bound. Later connections are ignored until the bound
			// one is removed.
			if (this.cardReader == null)
			{
				// Readers of any other device type are never bound.
				if (e.CardReader.Identity.DeviceType==DeviceTypes.digifob)
				{
					this.cardReader = e.CardReader;
					this.cardReader.DataReceived += new DataEventHandler(CardReader_DataReceived);
					this.cardReader.DataSent += new DataEventHandler(CardReader_DataSent);

					this.cardReader.Message(0, 1, 20, 3, string.Format(Resources.MessageConnected, ObveRix.Utilities.ApplicationInfo.Title));
                    // Gives the connected message two seconds on the display before the worker
                    // replaces it with the ready message.
                    this.readyAt = DateTime.Now.AddSeconds(2);

					// Read progress from GetTachographCardContents reaches the form through this
					// handler.
					this.cardReader.CardReadProgress+=new CardReadProgressEventHandler(cardReader_CardReadProgress);

					this.labelCardReaderName.Text = this.cardReader.Name;
					this.labelFirmware.Text = string.Format(Resources.CardReaderFirmware, this.cardReader.FirmwareVersion.ToString());
					this.panelIcon.BackgroundImage = Resources.digifob;
                    this.panelBattery.Visible = true;
                    this.panelBattery.BatteryLevel = this.cardReader.BatteryLevel();

                    // Redraws the areas with the connected gradient now that cardReader is set.
                    this.tableLayoutPanelAreas.Invalidate();
					// Lets the header update paint before the slower configuration reads below.
					Application.DoEvents();

					this.tableLayoutPanelConfiguration.Visible = true;
					this.DisplayLanguages();
					// Matches the reader's time zone against the half-hour keys built in OnLoad. A
					// value outside -28 to 25 selects nothing, and linkApply then leaves the time
					// zone unchanged.
					this.comboTimeOffset.SelectedValue = (int)cardReader.DeviceConfiguration.TimeZone;
					this.checkBoxPOAAsBreak.Checked = (bool)cardReader.DeviceConfiguration.POAIsBreak;
					// Each check box mirrors one ShowOptions bit: 0x01, 0x02, 0x04 and 0x08 in
					// order. A value of 0x05, for example, checks the first and third boxes.
					// linkApply writes the same bits back.
					this.checkBoxAnalysisInfringements.Checked = ((int)cardReader.DeviceConfiguration.ShowOptions & 0x01) == 0x01;
					this.checkBoxAnalysisSummaries.Checked = ((int)cardReader.DeviceConfiguration.ShowOptions & 0x02) == 0x02;
					this.checkBoxAnalysisInformation.Checked = ((int)cardReader.DeviceConfiguration.ShowOptions & 0x04) == 0x04;
					this.checkBoxAnalysisLatest.Checked = ((int)cardReader.DeviceConfiguration.ShowOptions & 0x08) == 0x08;

					Application.DoEvents();

					// The web calls run on their own thread so the UI is not blocked. Being a
					// background thread, it does not keep the process alive after the form closes.
					Thread thread = new Thread(new ThreadStart(CheckSoftwareUpgrades));
					thread.IsBackground = true;
					thread.Start();
				}
			}
		}

		/// <summary>
		/// Handles the CardReader_DataReceived event.
		/// </summary>
		/// <param name="sender">The object raising the event.</param>
		/// <param name="e">A <see cref="DataEventArgs"/> that contains the event data.</param>
		private void CardReader_DataReceived(object sender, DataEventArgs e)
		{
		}

		/// <summary>
		/// Handles the CardReader_DataSent event.
		/// </summary>
		/// <param name="sender">The object raising the event.</param>
		/// <param name="e">A <see cref="DataEventArgs"/> that contains the event data.</param>
		private void CardReader_DataSent(object sender, DataEventArgs e)
		{
		}

		/// <summary>
		/// Handles the linkApply_LinkClicked event.
		/// </summary>
		/// <param name="sender">The object raising the event.</param>
		/// <param name="e">A <see cref="LinkLabelLinkClickedEventArgs"/> that contains the event data.</param>
		private void linkApply_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			// Reachable only while the configuration panel is visible, which the connect handler
			// shows after binding a reader. The combo holds the reader's own Language objects, so
			// the selected item is cast back directly.
			this.cardReader.Languages.CurrentLanguage = (Valnenix.digiDevice.Language)this.comboLanguages.SelectedItem;

			// The configuration is read, changed and then assigned back through the property.
			DeviceConfiguration deviceConfiguration = this.cardReader.DeviceConfiguration;
			if (this.comboTimeOffset.SelectedIndex != -1)
				deviceConfiguration.TimeZone = Convert.ToSByte(this.comboTimeOffset.SelectedValue);
			deviceConfiguration.POAIsBreak = this.checkBoxPOAAsBreak.Checked;
			// Starting from the current value keeps any bits above the four low ones. For example,
			// 0x13 with only Summaries checked becomes 0x12, and bit 0x10 survives.
			int options = (int)deviceConfiguration.ShowOptions;
			options = this.checkBoxAnalysisInfringements.Checked ? options | 0x01 : options & ~0x01;
			options = this.checkBoxAnalysisSummaries.Checked ? options | 0x02 : options & ~0x02;
			options = this.checkBoxAnalysisInformation.Checked ? options | 0x04 : options & ~0x04;
			options = this.checkBoxAnalysisLatest.Checked ? options | 0x08 : options & ~0x08;
			deviceConfiguration.ShowOptions = (ShowOptions)options;

			this.cardReader.DeviceConfiguration = deviceConfiguration;
		}

        /// <summary>
		/// Handles the linkApplication_LinkClicked event.
		/// </summary>
		/// <param name="sender">The object raising the event.</param>
		/// <param name="e">A <see cref="LinkLabelLinkClickedEventArgs"/> that contains the event data.</param>
        private void linkApplication_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Hands the configured download address to the shell, which opens it in the default
            // handler.
            Process.Start(Settings.Default.ApplicationDownloadURL);
        }

		/// <summary>
		/// Handles the linkFirmware_LinkClicked event.
		/// </summary>
		/// <param name="sender">The object raising the event.</param>
		/// <param name="e">A <see cref="LinkLabelLinkClickedEventArgs"/> that contains the event data.</param>
		private void linkFirmware_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
            // The dialog opens only once CheckSoftwareUpgrades has saved a firmware download to
            // this path.
            if (File.Exists(ApplicationSettings.Default.FirmwareFilename))
            {
				new FirmwareUpgrade() { CardReader = this.cardReader }.ShowDialog(this);
            }
		}

		/// <summary>
		/// Handles the LinkClicked event of the linkShowInFolder control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.Windows.Forms.LinkLabelLinkClickedEventArgs"/> instance containing the event data.</param>
		private void linkShowInFolder_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			// Tag holds the path stored by the last successful save.
			string fileName = (string)linkShowInFolder.Tag;

			// Nothing happens if the file's folder has been removed since the save.
			if (Directory.Exists(Path.GetDirectoryName(fileName)))
                FileHelper.ShowInFolder(fileName);
		}

        /// <summary>
        /// Handles the LinkClicked event of the linkWebServiceError control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Forms.LinkLabelLinkClickedEventArgs"/> instance containing the event data.</param>
        private void linkWebServiceError_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Tag holds the exception stored when the upgrade check failed, so the user can see
            // its details.
            if (this.linkWebServiceError.Tag is Exception)
                ExceptionHelper.ShowExceptionInfo((Exception)this.linkWebServiceError.Tag);
        }

		/// <summary>
		/// Handles the CellPaint event of the tableLayoutPanelAreas control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.Windows.Forms.TableLayoutCellPaintEventArgs"/> instance containing the event data.</param>
		private void tableLayoutPanelAreas_CellPaint(object sender, TableLayoutCellPaintEventArgs e)
        {
            // Each cell gets a white rounded box inset 6 px with a grey border, then a 130×130
            // square centred horizontally near its top.
            Rectangle rectangle = e.CellBounds;
			rectangle.Inflate(-6, -6);
            e.Graphics.FillRoundedRectangle(Brushes.White, rectangle, 5);
            e.Graphics.DrawRoundedRectangle(Pens.LightGray, rectangle, 5);

            rectangle.Inflate(-6, -6);
            // Each Inflate(-6, -6) removes 12 px of width. A 300 px cell narrows to 276 px, so X
            // moves by (276 - 130) / 2 = 73. The height is always set to 130, whatever the cell
            // height.
            rectangle.X += (rectangle.Width - 130) / 2;
            rectangle.Width = rectangle.Height = 130;

            // Grey when no reader is bound and a teal gradient when one is; connect and disconnect
            // call Invalidate so this is redrawn.
            if (this.cardReader == null)
            {
                using (Brush brush = new SolidBrush(Color.FromArgb(239, 239, 239)))
                {
                    e.Graphics.FillRoundedRectangle(brush, rectangle, 5);
                    e.Graphics.DrawRoundedRectangle(Pens.LightGray, rectangle, 5);
                }
            }
            else
            {
                using (Brush brush = new LinearGradientBrush(rectangle, Color.FromArgb(239, 239, 239), Color.FromArgb(24, 181, 156), LinearGradientMode.Vertical))
                    e.Graphics.FillRoundedRectangle(brush, rectangle, 5);
                using (Pen pen = new Pen(Color.FromArgb(23, 172, 143)))
                    e.Graphics.DrawRoundedRectangle(pen, rectangle, 5);
            }

            // The column index picks the icon: driver card, configuration, software. The table
            // must have no more than these three columns.
            Image icon = (new Image[] { Resources.driver_card_read, Resources.configuration, Resources.software })[e.Column];

            if (icon != null)
				e.Graphics.DrawImage(icon, new Rectangle(rectangle.Location, icon.Size));
        }

		#endregion
		#region Methods

		/// <summary>
		/// Initialises the card readers.
		/// </summary>
		private void InitialiseCardReaders()
		{
            // The device manager is configured from the application settings before events are
            // hooked and readers enumerated, so each reader found uses these timeouts and
            // language.
            DeviceManager.Settings.Language = Settings.Default.Language;
            DeviceManager.Settings.HIDDefaultRequestTimeout = Settings.Default.HIDDefaultRequestTimeout;
            DeviceManager.Settings.SerialPortDefaultRequestTimeout = Settings.Default.SerialPortDefaultRequestTimeout;
            DeviceManager.Settings.SmartCardRequestTimeout = Settings.Default.SmartCardRequestTimeout;
            DeviceManager.Settings.UseSerialPort = Settings.Default.UseSerialPort;
			// Hooked before enumerating, so a reader connected from here on is still reported to
			// the form.
			DeviceManager.CardReaders.CardReaderConnected += new CardReaderConnectionEventHandler(CardReaders_CardReaderConnected);
			DeviceManager.CardReaders.CardReaderDisconnected += new CardReaderConnectionEventHandler(CardReaders_CardReaderDisconnected);

			// Only the first reader in the collection is offered to the connect handler. If it is
			// not the supported type, nothing is bound until a later connect event.
			foreach (CardReader cardReader in DeviceManager.CardReaders)
			{
				this.Invoke(new CardReaderConnectionEventHandler(CardReaders_CardReaderConnected), new object[] { this, new CardReaderConnectionEventArgs(cardReader) });
				break;
			}
		}

		/// <summary>
		/// Checks for any software upgrades.
		/// </summary>
		private void CheckSoftwareUpgrades()
		{
			// Runs on its own thread, so every control change goes through Invoke.
			Companion.digiCentral.Website.ServiceSoapClient client = null;
			try
			{
                // Clears any failure shown by an earlier check.
                this.Invoke(new MethodInvoker(delegate { this.labelServiceFailure.Visible = this.linkWebServiceError.Visible = false; } ));

				client = new Companion.digiCentral.Website.ServiceSoapClient();

				// The minor number is padded to two digits: version 2.5 shows as "2.05".
				string version = string.Format("{0}.{1:00}", ApplicationInfo.Version.Major, ApplicationInfo.Version.Minor);

                // Major and minor are sent as bytes.
                if (client.IsApplicationUpgradeAvailable(ApplicationInfo.Title, (byte)ApplicationInfo.Version.Major, (byte)ApplicationInfo.Version.Minor))
                {
                    byte newMajor;
                    byte newMinor;

                    // The new version comes back in the out parameters and is shown with the same
                    // two-digit format.
                    client.GetApplicationUpgrade(ApplicationInfo.Title, (byte)ApplicationInfo.Version.Major, (byte)ApplicationInfo.Version.Minor,
                                                out newMajor, out newMinor);

                    string newVersion = string.Format("{0}.{1:00}", newMajor, newMinor);

                    this.Invoke(new MethodInvoker(delegate
                        {
                            this.labelApplicationUpgrade.Text = string.Format(Properties.Resources.SoftwareUpgradeAvailable, newVersion);
                            this.linkApplication.Visible = true;
                            this.labelApplication.Text = string.Format("{0} - {1}", ApplicationInfo.Title, version);
                            this.labelApplication.Visible = true;
                            this.labelApplicationUpgrade.Visible = true;
                        }));
                }
                else
                    this.Invoke(new MethodInvoker(delegate
                        {
                            this.labelApplicationUpgrade.Text = Properties.Resources.ApplicationCurrentVersion;
                            this.linkApplication.Visible = false;
                            this.labelApplication.Text = string.Format("{0} - {1}", ApplicationInfo.Title, version);
                            this.labelApplication.Visible = true;
                            this.labelApplicationUpgrade.Visible = true;
                        }));


                // The firmware check is keyed by the reader's serial number, its firmware version
                // (major, minor, edition) and its languages version. If the reader is removed
                // during the check, cardReader is null, and the resulting exception is handled
                // like a service failure.
                if (client.IsFirmwareUpgradeAvailable(this.cardReader.Identity.SerialNumber, this.cardReader.FirmwareVersion.Major,
                                                        this.cardReader.FirmwareVersion.Minor, this.cardReader.FirmwareVersion.Edition,
                                                        this.cardReader.LanguagesVersion.Major, this.cardReader.LanguagesVersion.Minor))
                {
                    byte[] firmwareData = client.GetFirmwareUpgrade(this.cardReader.Identity.SerialNumber, this.cardReader.FirmwareVersion.Major,
                                                                    this.cardReader.FirmwareVersion.Minor, this.cardReader.FirmwareVersion.Edition,
                                                                    this.cardReader.LanguagesVersion.Major, this.cardReader.LanguagesVersion.Minor);
                    // The download is written to the configured firmware file. It is then reopened
                    // as a TachographFile, and the firmware and languages versions shown below
                    // come from that copy on disk.
                    SaveFirmware(firmwareData);

                    TachographFile tachographFile = new TachographFile(ApplicationSettings.Default.FirmwareFilename);
                    Valnenix.Files.Firmware firmware = tachographFile.Firmware;

                    this.Invoke(new MethodInvoker(delegate
                        {
                            this.labelUpgradeAvailable.Text = Properties.Resources.FirmwareUpgradeAvailable;
					        this.linkFirmware.Visible = true;
					        this.linkFirmware.Tag = firmwareData;
					        // The installed firmware text is copied from the header label so both
					        // places match.
					        this.labelFirmware2.Text = this.labelFirmware.Text;
					        this.labelLanguagesVersion.Text = string.Format(Properties.Resources.CardReaderLanguageVersion, this.cardReader.LanguagesVersion.ToString());
					        this.labelFirmwareUpgrade.Text = string.Format(Properties.Resources.CardReaderFirmware, firmware.FirmwareVersion.ToString());
					        this.labelLanguagesUpgrade.Text = string.Format(Properties.Resources.CardReaderLanguageVersion, firmware.LanguagesVersion.ToString());
					
					        this.labelFirmware2.Visible = true;
					        this.labelLanguagesVersion.Visible = true;
					        this.labelUpgradeAvailable.Visible = true;
					        this.labelFirmwareUpgrade.Visible = true;
					        this.labelLanguagesUpgrade.Visible = true;
                        }));
                }
                else
                    this.Invoke(new MethodInvoker(delegate
                        {
                            this.labelUpgradeAvailable.Text = Properties.Resources.FirmwareCurrentVersion;
					        this.linkFirmware.Visible = false;
					        this.labelFirmware2.Text = this.labelFirmware.Text;
					        this.labelLanguagesVersion.Text = string.Format(Properties.Resources.CardReaderLanguageVersion, this.cardReader.LanguagesVersion.ToString());
					
					        this.labelFirmware2.Visible = true;
					        this.labelLanguagesVersion.Visible = true;
					        this.labelUpgradeAvailable.Visible = true;
					        // With no upgrade there is no new version to show, so the upgrade rows
					        // are hidden.
					        this.labelFirmwareUpgrade.Visible = false;
					        this.labelLanguagesUpgrade.Visible = false;
                        }));

                // Close only on success. The catch uses Abort, because closing a faulted client
                // would itself throw.
                client.Close();
			}
			catch (Exception exception)
			{
                if (client != null)
                    client.Abort();
                try
                {
                    this.Invoke(new MethodInvoker(delegate()
                    {
                        // Any failure, whether service, download or file, hides all upgrade rows
                        // and shows the failure label. The exception is kept in the link's Tag for
                        // linkWebServiceError_LinkClicked.
                        this.labelApplication.Visible = false;
                        this.labelApplicationUpgrade.Visible = false;
                        this.labelFirmware2.Visible = false;
                        this.labelLanguagesVersion.Visible = false;
                        this.labelUpgradeAvailable.Visible = false;
                        this.labelFirmwareUpgrade.Visible = false;
                        this.labelLanguagesUpgrade.Visible = false;
                        this.linkApplication.Visible = false;
                        this.linkFirmware.Visible = false;

                        this.labelServiceFailure.Visible = this.linkWebServiceError.Visible = true;
                        this.linkWebServiceError.Tag = exception;
                    }));
                }
                catch (InvalidOperationException)
                {
                    // the form was closed while the service was asked
                }
			}
		}
		
        /// <summary>
		/// Displays the languages.
		/// </summary>
		private void DisplayLanguages()
		{
			// The items are the reader's Language objects; the combo shows each NativeName and
			// matches the current language by Name.
			this.comboLanguages.DataSource = this.cardReader.Languages;
			this.comboLanguages.DisplayMember = "NativeName";
			this.comboLanguages.ValueMember="Name";
			this.comboLanguages.SelectedValue = this.cardReader.Languages.CurrentLanguage.Name;
			this.comboLanguages.Enabled = true;
		}
		
		/// <summary>
		/// Reads the driver card.
		/// </summary>
		private void ReadDriverCard()
		{
			try
			{
				// Success hands a CardReadState to ProgressChanged for saving. On failure the
				// exception is shown and no state is sent, so no save dialog opens, but the loop
				// still asks for the card to be removed.
				this.cardReader.LEDColor(LEDColor.Both);
				this.cardReader.Message(0, 1, 20, 3, Resources.MessageReading);
				
				byte[] driverCardContents = this.cardReader.GetTachographCardContents();
				// The download date is written to the card only after its contents were read
				// without error.
				this.cardReader.WriteTachographCardDownloadDate();
				
				CardReadState state = new CardReadState(Resources.CardReadingComplete + "", Valnenix.Files.EquipmentType.DriverCard, driverCardContents);
				this.backgroundWorker.ReportProgress(100, state);
			}
			catch(Exception exception)
			{
				ExceptionHelper.ShowException(exception);
			}
		}

		/// <summary>
		/// Reads the workshop card.
		/// </summary>
		private void ReadWorkshopCard()
		{
			try
			{
				this.cardReader.LEDColor(LEDColor.Both);
				this.cardReader.Message(0, 1, 20, 3, Resources.MessageReading);
				
				byte[] workshopCardContents = this.cardReader.GetTachographCardContents();
				// The calibration counter is reset only after the contents were read without
				// error.
				this.cardReader.ResetNoOfCalibrationsSinceDownload();
				
				CardReadState state = new CardReadState(Resources.CardReadingComplete + "", Valnenix.Files.EquipmentType.WorkshopCard, workshopCardContents);
				this.backgroundWorker.ReportProgress(100, state);
			}
			catch(Exception exception)
			{
				ExceptionHelper.ShowException(exception);
			}
		}

		/// <summary>
		/// Saves the firmware.
		/// </summary>
		/// <param name="data">The data.</param>
		private void SaveFirmware(byte[] data)
		{
            // Creates the folder of the configured firmware path if it is missing. FileMode.Create
            // then replaces any earlier download.
            string directory = Path.GetDirectoryName(ApplicationSettings.Default.FirmwareFilename);
            if (!Directory.Exists(directory))
                Directory.CreateDirectory(directory);

            using (FileStream fileStream = new FileStream(ApplicationSettings.Default.FirmwareFilename, FileMode.Create, FileAccess.Write, FileShare.Read))
            {
                BinaryWriter writer = new BinaryWriter(fileStream);
                writer.Write(data);
                writer.Close();
            }
		}
		
		/// <summary>
		/// Waits for card removal.
		/// </summary>
		private void WaitForCardRemoval()
		{
			// Polls once a second. It returns when the worker is cancelled, when the card is gone,
			// or when the reader cannot be queried, for example after it was unplugged.
			while (true)
			{
				if (this.backgroundWorker.CancellationPending)
					return;
				
				try
				{
					if (!this.cardReader.IsCardInserted())
						break;
				}
				catch
				{
					break;
				}
				
				Application.DoEvents();
				System.Threading.Thread.Sleep(1000);
			}
		}
		#endregion
		#region Dispose

		/// <summary>
		/// Releases the unmanaged resources used by the <see cref="MainForm"/> and optionally releases the managed resources.
		/// </summary>
		/// <param name="disposing"><see langword="true"/> to release both managed and unmanaged resources; <see langword="false"/> to release only unmanaged resources.</param>
		protected override void Dispose(bool disposing)
		{
			if(disposing)
			{
				// components holds the ToolTip created with it in InitializeComponent, so
				// disposing it releases that tooltip too.
				if(this.components != null)
					components.Dispose();
			}
			
			base.Dispose(disposing);
		}
		#endregion
		#region Windows Generated Code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            System.Windows.Forms.TableLayoutPanel tableLayoutPanelMain;
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            System.Windows.Forms.TableLayoutPanel tableLayoutPanelTop;
            System.Windows.Forms.TableLayoutPanel tableLayoutPanelCardReader;
            System.Windows.Forms.Panel panelBorderLeft;
            System.Windows.Forms.Panel panelBorderRight;
            BufferedTableLayoutPanel tableLayoutPanelCenter;
            System.Windows.Forms.Label label2;
            System.Windows.Forms.Label label3;
            System.Windows.Forms.Label label1;
            System.Windows.Forms.TableLayoutPanel tableLayoutPanelOptions;
            System.Windows.Forms.Label label4;
            this.panelIcon = new System.Windows.Forms.Panel();
            this.labelCardReaderName = new System.Windows.Forms.Label();
            this.labelFirmware = new System.Windows.Forms.Label();
            this.panelBattery = new BatteryPanel();
            this.tableLayoutPanelBottom = new System.Windows.Forms.TableLayoutPanel();
            this.tableLayoutPanelAreas = new BufferedTableLayoutPanel();
            this.tableLayoutPanelDownload = new BufferedTableLayoutPanel();
            this.labelDriverCardTitle = new System.Windows.Forms.Label();
            this.labelDriverCardReading = new System.Windows.Forms.Label();
            this.panelCardProgress = new ProgressPanel();
            this.linkShowInFolder = new System.Windows.Forms.LinkLabel();
            this.tableLayoutPanelSoftware = new BufferedTableLayoutPanel();
            this.labelSoftwareTitle = new System.Windows.Forms.Label();
            this.labelApplication = new System.Windows.Forms.Label();
            this.labelApplicationUpgrade = new Companion.Utilities.AutoGrowLabel();
            this.linkApplication = new System.Windows.Forms.LinkLabel();
            this.labelFirmware2 = new System.Windows.Forms.Label();
            this.labelUpgradeAvailable = new Companion.Utilities.AutoGrowLabel();
            this.linkFirmware = new System.Windows.Forms.LinkLabel();
            this.labelServiceFailure = new System.Windows.Forms.Label();
            this.linkWebServiceError = new System.Windows.Forms.LinkLabel();
            this.labelLanguagesVersion = new System.Windows.Forms.Label();
            this.labelFirmwareUpgrade = new System.Windows.Forms.Label();
            this.labelLanguagesUpgrade = new System.Windows.Forms.Label();
            this.labelConfigurationTitle = new System.Windows.Forms.Label();
            this.tableLayoutPanelConfiguration = new BufferedTableLayoutPanel();
            this.comboTimeOffset = new System.Windows.Forms.ComboBox();
            this.comboLanguages = new System.Windows.Forms.ComboBox();
            this.checkBoxPOAAsBreak = new System.Windows.Forms.CheckBox();
            this.checkBoxAnalysisInfringements = new System.Windows.Forms.CheckBox();
            this.checkBoxAnalysisSummaries = new System.Windows.Forms.CheckBox();
            this.checkBoxAnalysisInformation = new System.Windows.Forms.CheckBox();
            this.checkBoxAnalysisLatest = new System.Windows.Forms.CheckBox();
            this.linkApply = new System.Windows.Forms.LinkLabel();
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.backgroundWorker = new System.ComponentModel.BackgroundWorker();
            tableLayoutPanelMain = new System.Windows.Forms.TableLayoutPanel();
            tableLayoutPanelTop = new System.Windows.Forms.TableLayoutPanel();
            tableLayoutPanelCardReader = new System.Windows.Forms.TableLayoutPanel();
            panelBorderLeft = new System.Windows.Forms.Panel();
            panelBorderRight = new System.Windows.Forms.Panel();
            tableLayoutPanelCenter = new BufferedTableLayoutPanel();
            label2 = new System.Windows.Forms.Label();
            label3 = new System.Windows.Forms.Label();
            label1 = new System.Windows.Forms.Label();
            tableLayoutPanelOptions = new System.Windows.Forms.TableLayoutPanel();
            label4 = new System.Windows.Forms.Label();
            tableLayoutPanelMain.SuspendLayout();
            tableLayoutPanelTop.SuspendLayout();
            tableLayoutPanelCardReader.SuspendLayout();
            this.tableLayoutPanelBottom.SuspendLayout();
            this.tableLayoutPanelAreas.SuspendLayout();
            this.tableLayoutPanelDownload.SuspendLayout();
            this.tableLayoutPanelSoftware.SuspendLayout();
            tableLayoutPanelCenter.SuspendLayout();
            this.tableLayoutPanelConfiguration.SuspendLayout();
            tableLayoutPanelOptions.SuspendLayout();
            this.SuspendLayout();
            // 
            // tableLayoutPanelMain
            // 
            resources.ApplyResources(tableLayoutPanelMain, "tableLayoutPanelMain");
            tableLayoutPanelMain.BackColor = System.Drawing.Color.Transparent;
            tableLayoutPanelMain.Controls.Add(tableLayoutPanelTop, 0, 0);
            tableLayoutPanelMain.Controls.Add(this.tableLayoutPanelBottom, 0, 1);
            tableLayoutPanelMain.Name = "tableLayoutPanelMain";
            this.toolTip.SetToolTip(tableLayoutPanelMain, resources.GetString("tableLayoutPanelMain.ToolTip"));
            // 
            // tableLayoutPanelTop
            // 
            resources.ApplyResources(tableLayoutPanelTop, "tableLayoutPanelTop");
            tableLayoutPanelTop.Controls.Add(this.panelIcon, 0, 0);
            tableLayoutPanelTop.Controls.Add(tableLayoutPanelCardReader, 1, 0);
            tableLayoutPanelTop.Controls.Add(this.panelBattery, 2, 0);
            tableLayoutPanelTop.Name = "tableLayoutPanelTop";
            this.toolTip.SetToolTip(tableLayoutPanelTop, resources.GetString("tableLayoutPanelTop.ToolTip"));
            // 
            // panelIcon
            // 
            resources.ApplyResources(this.panelIcon, "panelIcon");
            this.panelIcon.BackgroundImage = global::Companion.Properties.Resources.digifob_missing;
            this.panelIcon.Name = "panelIcon";
            this.toolTip.SetToolTip(this.panelIcon, resources.GetString("panelIcon.ToolTip"));
            // 
            // tableLayoutPanelCardReader
            // 
            resources.ApplyResources(tableLayoutPanelCardReader, "tableLayoutPanelCardReader");
            tableLayoutPanelCardReader.Controls.Add(this.labelCardReaderName, 0, 1);
            tableLayoutPanelCardReader.Controls.Add(this.labelFirmware, 0, 2);
            tableLayoutPanelCardReader.Name = "tableLayoutPanelCardReader";
            this.toolTip.SetToolTip(tableLayoutPanelCardReader, resources.GetString("tableLayoutPanelCardReader.ToolTip"));
            // 
            // labelCardReaderName
            // 
            resources.ApplyResources(this.labelCardReaderName, "labelCardReaderName");
            this.labelCardReaderName.ForeColor = System.Drawing.Color.DimGray;
            this.labelCardReaderName.Name = "labelCardReaderName";
            this.toolTip.SetToolTip(this.labelCardReaderName, resources.GetString("labelCardReaderName.ToolTip"));
            // 
            // labelFirmware
            // 
            resources.ApplyResources(this.labelFirmware, "labelFirmware");
            this.labelFirmware.ForeColor = System.Drawing.Color.DimGray;
            this.labelFirmware.Name = "labelFirmware";
            this.toolTip.SetToolTip(this.labelFirmware, resources.GetString("labelFirmware.ToolTip"));
            // 
            // panelBattery
            // 
            resources.ApplyResources(this.panelBattery, "panelBattery");
            this.panelBattery.BatteryLevel = 0;
            this.panelBattery.Name = "panelBattery";
            this.panelBattery.ToolTip = null;
            this.toolTip.SetToolTip(this.panelBattery, resources.GetString("panelBattery.ToolTip"));
            // 
            // tableLayoutPanelBottom
            // 
            resources.ApplyResources(this.tableLayoutPanelBottom, "tableLayoutPanelBottom");
            this.tableLayoutPanelBottom.Controls.Add(panelBorderLeft, 0, 0);
            this.tableLayoutPanelBottom.Controls.Add(panelBorderRight, 2, 0);
            this.tableLayoutPanelBottom.Controls.Add(this.tableLayoutPanelAreas, 1, 0);
            this.tableLayoutPanelBottom.Name = "tableLayoutPanelBottom";
            this.toolTip.SetToolTip(this.tableLayoutPanelBottom, resources.GetString("tableLayoutPanelBottom.ToolTip"));
            // 
            // panelBorderLeft
            // 
            resources.ApplyResources(panelBorderLeft, "panelBorderLeft");
            panelBorderLeft.Name = "panelBorderLeft";
            this.toolTip.SetToolTip(panelBorderLeft, resources.GetString("panelBorderLeft.ToolTip"));
            // 
            // panelBorderRight
            // 
            resources.ApplyResources(panelBorderRight, "panelBorderRight");
            panelBorderRight.Name = "panelBorderRight";
            this.toolTip.SetToolTip(panelBorderRight, resources.GetString("panelBorderRight.ToolTip"));
            // 
            // tableLayoutPanelAreas
            // 
            resources.ApplyResources(this.tableLayoutPanelAreas, "tableLayoutPanelAreas");
            this.tableLayoutPanelAreas.Controls.Add(this.tableLayoutPanelDownload, 0, 0);
            this.tableLayoutPanelAreas.Controls.Add(this.tableLayoutPanelSoftware, 2, 0);
            this.tableLayoutPanelAreas.Controls.Add(tableLayoutPanelCenter, 1, 0);
            this.tableLayoutPanelAreas.Name = "tableLayoutPanelAreas";
            this.toolTip.SetToolTip(this.tableLayoutPanelAreas, resources.GetString("tableLayoutPanelAreas.ToolTip"));
            this.tableLayoutPanelAreas.CellPaint += new System.Windows.Forms.TableLayoutCellPaintEventHandler(this.tableLayoutPanelAreas_CellPaint);
            // 
            // tableLayoutPanelDownload
            // 
            resources.ApplyResources(this.tableLayoutPanelDownload, "tableLayoutPanelDownload");
            this.tableLayoutPanelDownload.Controls.Add(this.labelDriverCardTitle, 0, 1);
            this.tableLayoutPanelDownload.Controls.Add(this.labelDriverCardReading, 0, 3);
            this.tableLayoutPanelDownload.Controls.Add(this.panelCardProgress, 0, 4);
            this.tableLayoutPanelDownload.Controls.Add(this.linkShowInFolder, 0, 5);
            this.tableLayoutPanelDownload.Name = "tableLayoutPanelDownload";
            this.toolTip.SetToolTip(this.tableLayoutPanelDownload, resources.GetString("tableLayoutPanelDownload.ToolTip"));
            // 
            // labelDriverCardTitle
            // 
            resources.ApplyResources(this.labelDriverCardTitle, "labelDriverCardTitle");
            this.labelDriverCardTitle.ForeColor = System.Drawing.Color.DimGray;
            this.labelDriverCardTitle.Name = "labelDriverCardTitle";
            this.toolTip.SetToolTip(this.labelDriverCardTitle, resources.GetString("labelDriverCardTitle.ToolTip"));
            // 
            // labelDriverCardReading
            // 
            resources.ApplyResources(this.labelDriverCardReading, "labelDriverCardReading");
            this.labelDriverCardReading.Name = "labelDriverCardReading";
            this.toolTip.SetToolTip(this.labelDriverCardReading, resources.GetString("labelDriverCardReading.ToolTip"));
            // 
            // panelCardProgress
            // 
            resources.ApplyResources(this.panelCardProgress, "panelCardProgress");
            this.panelCardProgress.BorderColor = System.Drawing.SystemColors.ControlDark;
            this.panelCardProgress.FillColor = System.Drawing.SystemColors.Highlight;
            this.panelCardProgress.Name = "panelCardProgress";
            this.panelCardProgress.Percent = 0;
            this.toolTip.SetToolTip(this.panelCardProgress, resources.GetString("panelCardProgress.ToolTip"));
            // 
            // linkShowInFolder
            // 
            resources.ApplyResources(this.linkShowInFolder, "linkShowInFolder");
            this.linkShowInFolder.LinkBehavior = System.Windows.Forms.LinkBehavior.HoverUnderline;
            this.linkShowInFolder.Name = "linkShowInFolder";
            this.linkShowInFolder.TabStop = true;
            this.toolTip.SetToolTip(this.linkShowInFolder, resources.GetString("linkShowInFolder.ToolTip"));
            this.linkShowInFolder.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkShowInFolder_LinkClicked);
            // 
            // tableLayoutPanelSoftware
            // 
            resources.ApplyResources(this.tableLayoutPanelSoftware, "tableLayoutPanelSoftware");
            this.tableLayoutPanelSoftware.Controls.Add(this.labelSoftwareTitle, 0, 1);
            this.tableLayoutPanelSoftware.Controls.Add(this.labelApplication, 0, 3);
            this.tableLayoutPanelSoftware.Controls.Add(this.labelApplicationUpgrade, 0, 4);
            this.tableLayoutPanelSoftware.Controls.Add(this.linkApplication, 0, 5);
            this.tableLayoutPanelSoftware.Controls.Add(this.labelFirmware2, 0, 7);
            this.tableLayoutPanelSoftware.Controls.Add(this.labelUpgradeAvailable, 0, 9);
            this.tableLayoutPanelSoftware.Controls.Add(this.linkFirmware, 0, 12);
            this.tableLayoutPanelSoftware.Controls.Add(this.labelServiceFailure, 0, 13);
            this.tableLayoutPanelSoftware.Controls.Add(this.linkWebServiceError, 0, 14);
            this.tableLayoutPanelSoftware.Controls.Add(this.labelLanguagesVersion, 0, 8);
            this.tableLayoutPanelSoftware.Controls.Add(this.labelFirmwareUpgrade, 0, 10);
            this.tableLayoutPanelSoftware.Controls.Add(this.labelLanguagesUpgrade, 0, 11);
            this.tableLayoutPanelSoftware.Name = "tableLayoutPanelSoftware";
            this.toolTip.SetToolTip(this.tableLayoutPanelSoftware, resources.GetString("tableLayoutPanelSoftware.ToolTip"));
            // 
            // labelSoftwareTitle
            // 
            resources.ApplyResources(this.labelSoftwareTitle, "labelSoftwareTitle");
            this.labelSoftwareTitle.ForeColor = System.Drawing.Color.DimGray;
            this.labelSoftwareTitle.Name = "labelSoftwareTitle";
            this.toolTip.SetToolTip(this.labelSoftwareTitle, resources.GetString("labelSoftwareTitle.ToolTip"));
            // 
            // labelApplication
            // 
            resources.ApplyResources(this.labelApplication, "labelApplication");
            this.labelApplication.Name = "labelApplication";
            this.toolTip.SetToolTip(this.labelApplication, resources.GetString("labelApplication.ToolTip"));
            // 
            // labelApplicationUpgrade
            // 
            resources.ApplyResources(this.labelApplicationUpgrade, "labelApplicationUpgrade");
            this.labelApplicationUpgrade.ForeColor = System.Drawing.Color.DimGray;
            this.labelApplicationUpgrade.Name = "labelApplicationUpgrade";
            this.toolTip.SetToolTip(this.labelApplicationUpgrade, resources.GetString("labelApplicationUpgrade.ToolTip"));
            // 
            // linkApplication
            // 
            resources.ApplyResources(this.linkApplication, "linkApplication");
            this.linkApplication.LinkBehavior = System.Windows.Forms.LinkBehavior.HoverUnderline;
            this.linkApplication.Name = "linkApplication";
            this.linkApplication.TabStop = true;
            this.toolTip.SetToolTip(this.linkApplication, resources.GetString("linkApplication.ToolTip"));
            this.linkApplication.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkApplication_LinkClicked);
            // 
            // labelFirmware2
            // 
            resources.ApplyResources(this.labelFirmware2, "labelFirmware2");
            this.labelFirmware2.Name = "labelFirmware2";
            this.toolTip.SetToolTip(this.labelFirmware2, resources.GetString("labelFirmware2.ToolTip"));
            // 
            // labelUpgradeAvailable
            // 
            resources.ApplyResources(this.labelUpgradeAvailable, "labelUpgradeAvailable");
            this.labelUpgradeAvailable.ForeColor = System.Drawing.Color.DimGray;
            this.labelUpgradeAvailable.Name = "labelUpgradeAvailable";
            this.toolTip.SetToolTip(this.labelUpgradeAvailable, resources.GetString("labelUpgradeAvailable.ToolTip"));
            // 
            // linkFirmware
            // 
            resources.ApplyResources(this.linkFirmware, "linkFirmware");
            this.linkFirmware.LinkBehavior = System.Windows.Forms.LinkBehavior.HoverUnderline;
            this.linkFirmware.Name = "linkFirmware";
            this.linkFirmware.TabStop = true;
            this.toolTip.SetToolTip(this.linkFirmware, resources.GetString("linkFirmware.ToolTip"));
            this.linkFirmware.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkFirmware_LinkClicked);
            // 
            // labelServiceFailure
            // 
            resources.ApplyResources(this.labelServiceFailure, "labelServiceFailure");
            this.labelServiceFailure.Name = "labelServiceFailure";
            this.toolTip.SetToolTip(this.labelServiceFailure, resources.GetString("labelServiceFailure.ToolTip"));
            // 
            // linkWebServiceError
            // 
            resources.ApplyResources(this.linkWebServiceError, "linkWebServiceError");
            this.linkWebServiceError.LinkBehavior = System.Windows.Forms.LinkBehavior.HoverUnderline;
            this.linkWebServiceError.Name = "linkWebServiceError";
            this.linkWebServiceError.TabStop = true;
            this.toolTip.SetToolTip(this.linkWebServiceError, resources.GetString("linkWebServiceError.ToolTip"));
            this.linkWebServiceError.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkWebServiceError_LinkClicked);
            // 
            // labelLanguagesVersion
            // 
            resources.ApplyResources(this.labelLanguagesVersion, "labelLanguagesVersion");
            this.labelLanguagesVersion.Name = "labelLanguagesVersion";
            this.toolTip.SetToolTip(this.labelLanguagesVersion, resources.GetString("labelLanguagesVersion.ToolTip"));
            // 
            // labelFirmwareUpgrade
            // 
            resources.ApplyResources(this.labelFirmwareUpgrade, "labelFirmwareUpgrade");
            this.labelFirmwareUpgrade.Name = "labelFirmwareUpgrade";
            this.toolTip.SetToolTip(this.labelFirmwareUpgrade, resources.GetString("labelFirmwareUpgrade.ToolTip"));
            // 
            // labelLanguagesUpgrade
            // 
            resources.ApplyResources(this.labelLanguagesUpgrade, "labelLanguagesUpgrade");
            this.labelLanguagesUpgrade.Name = "labelLanguagesUpgrade";
            this.toolTip.SetToolTip(this.labelLanguagesUpgrade, resources.GetString("labelLanguagesUpgrade.ToolTip"));
            // 
            // tableLayoutPanelCenter
            // 
            resources.ApplyResources(tableLayoutPanelCenter, "tableLayoutPanelCenter");
            tableLayoutPanelCenter.Controls.Add(this.labelConfigurationTitle, 0, 1);
            tableLayoutPanelCenter.Controls.Add(this.tableLayoutPanelConfiguration, 0, 2);
            tableLayoutPanelCenter.Name = "tableLayoutPanelCenter";
            this.toolTip.SetToolTip(tableLayoutPanelCenter, resources.GetString("tableLayoutPanelCenter.ToolTip"));
            // 
            // labelConfigurationTitle
            // 
            resources.ApplyResources(this.labelConfigurationTitle, "labelConfigurationTitle");
            this.labelConfigurationTitle.ForeColor = System.Drawing.Color.DimGray;
            this.labelConfigurationTitle.Name = "labelConfigurationTitle";
            this.toolTip.SetToolTip(this.labelConfigurationTitle, resources.GetString("labelConfigurationTitle.ToolTip"));
            // 
            // tableLayoutPanelConfiguration
            // 
            resources.ApplyResources(this.tableLayoutPanelConfiguration, "tableLayoutPanelConfiguration");
            this.tableLayoutPanelConfiguration.Controls.Add(label2, 0, 4);
            this.tableLayoutPanelConfiguration.Controls.Add(this.comboTimeOffset, 1, 5);
            this.tableLayoutPanelConfiguration.Controls.Add(this.comboLanguages, 0, 2);
            this.tableLayoutPanelConfiguration.Controls.Add(label3, 0, 5);
            this.tableLayoutPanelConfiguration.Controls.Add(label1, 0, 1);
            this.tableLayoutPanelConfiguration.Controls.Add(this.checkBoxPOAAsBreak, 0, 7);
            this.tableLayoutPanelConfiguration.Controls.Add(tableLayoutPanelOptions, 0, 10);
            this.tableLayoutPanelConfiguration.Controls.Add(label4, 0, 9);
            this.tableLayoutPanelConfiguration.Controls.Add(this.linkApply, 1, 11);
            this.tableLayoutPanelConfiguration.Name = "tableLayoutPanelConfiguration";
            this.toolTip.SetToolTip(this.tableLayoutPanelConfiguration, resources.GetString("tableLayoutPanelConfiguration.ToolTip"));
            // 
            // label2
            // 
            resources.ApplyResources(label2, "label2");
            this.tableLayoutPanelConfiguration.SetColumnSpan(label2, 2);
            label2.Name = "label2";
            this.toolTip.SetToolTip(label2, resources.GetString("label2.ToolTip"));
            // 
            // comboTimeOffset
            // 
            resources.ApplyResources(this.comboTimeOffset, "comboTimeOffset");
            this.comboTimeOffset.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboTimeOffset.FormattingEnabled = true;
            this.comboTimeOffset.Name = "comboTimeOffset";
            this.toolTip.SetToolTip(this.comboTimeOffset, resources.GetString("comboTimeOffset.ToolTip"));
            // 
            // comboLanguages
            // 
            resources.ApplyResources(this.comboLanguages, "comboLanguages");
            this.tableLayoutPanelConfiguration.SetColumnSpan(this.comboLanguages, 2);
            this.comboLanguages.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboLanguages.FormattingEnabled = true;
            this.comboLanguages.Name = "comboLanguages";
            this.toolTip.SetToolTip(this.comboLanguages, resources.GetString("comboLanguages.ToolTip"));
            // 
            // label3
            // 
            resources.ApplyResources(label3, "label3");
            label3.Name = "label3";
            this.toolTip.SetToolTip(label3, resources.GetString("label3.ToolTip"));
            // 
            // label1
            // 
            resources.ApplyResources(label1, "label1");
            this.tableLayoutPanelConfiguration.SetColumnSpan(label1, 2);
            label1.Name = "label1";
            this.toolTip.SetToolTip(label1, resources.GetString("label1.ToolTip"));
            // 
            // checkBoxPOAAsBreak
            // 
            resources.ApplyResources(this.checkBoxPOAAsBreak, "checkBoxPOAAsBreak");
            this.tableLayoutPanelConfiguration.SetColumnSpan(this.checkBoxPOAAsBreak, 2);
            this.checkBoxPOAAsBreak.Name = "checkBoxPOAAsBreak";
            this.toolTip.SetToolTip(this.checkBoxPOAAsBreak, resources.GetString("checkBoxPOAAsBreak.ToolTip"));
            this.checkBoxPOAAsBreak.UseVisualStyleBackColor = true;
            // 
            // tableLayoutPanelOptions
            // 
            resources.ApplyResources(tableLayoutPanelOptions, "tableLayoutPanelOptions");
            this.tableLayoutPanelConfiguration.SetColumnSpan(tableLayoutPanelOptions, 2);
            tableLayoutPanelOptions.Controls.Add(this.checkBoxAnalysisInfringements, 0, 0);
            tableLayoutPanelOptions.Controls.Add(this.checkBoxAnalysisSummaries, 1, 0);
            tableLayoutPanelOptions.Controls.Add(this.checkBoxAnalysisInformation, 0, 1);
            tableLayoutPanelOptions.Controls.Add(this.checkBoxAnalysisLatest, 1, 1);
            tableLayoutPanelOptions.Name = "tableLayoutPanelOptions";
            this.toolTip.SetToolTip(tableLayoutPanelOptions, resources.GetString("tableLayoutPanelOptions.ToolTip"));
            // 
            // checkBoxAnalysisInfringements
            // 
            resources.ApplyResources(this.checkBoxAnalysisInfringements, "checkBoxAnalysisInfringements");
            this.checkBoxAnalysisInfringements.Name = "checkBoxAnalysisInfringements";
            this.toolTip.SetToolTip(this.checkBoxAnalysisInfringements, resources.GetString("checkBoxAnalysisInfringements.ToolTip"));
            this.checkBoxAnalysisInfringements.UseVisualStyleBackColor = true;
            // 
            // checkBoxAnalysisSummaries
            // 
            resources.ApplyResources(this.checkBoxAnalysisSummaries, "checkBoxAnalysisSummaries");
            this.checkBoxAnalysisSummaries.Name = "checkBoxAnalysisSummaries";
            this.toolTip.SetToolTip(this.checkBoxAnalysisSummaries, resources.GetString("checkBoxAnalysisSummaries.ToolTip"));
            this.checkBoxAnalysisSummaries.UseVisualStyleBackColor = true;
            // 
            // checkBoxAnalysisInformation
            // 
            resources.ApplyResources(this.checkBoxAnalysisInformation, "checkBoxAnalysisInformation");
            this.checkBoxAnalysisInformation.Name = "checkBoxAnalysisInformation";
            this.toolTip.SetToolTip(this.checkBoxAnalysisInformation, resources.GetString("checkBoxAnalysisInformation.ToolTip"));
            this.checkBoxAnalysisInformation.UseVisualStyleBackColor = true;
            // 
            // checkBoxAnalysisLatest
            // 
            resources.ApplyResources(this.checkBoxAnalysisLatest, "checkBoxAnalysisLatest");
            this.checkBoxAnalysisLatest.Name = "checkBoxAnalysisLatest";
            this.toolTip.SetToolTip(this.checkBoxAnalysisLatest, resources.GetString("checkBoxAnalysisLatest.ToolTip"));
            this.checkBoxAnalysisLatest.UseVisualStyleBackColor = true;
            // 
            // label4
            // 
            resources.ApplyResources(label4, "label4");
            this.tableLayoutPanelConfiguration.SetColumnSpan(label4, 2);
            label4.Name = "label4";
            this.toolTip.SetToolTip(label4, resources.GetString("label4.ToolTip"));
            // 
            // linkApply
            // 
            resources.ApplyResources(this.linkApply, "linkApply");
            this.linkApply.LinkBehavior = System.Windows.Forms.LinkBehavior.HoverUnderline;
            this.linkApply.Name = "linkApply";
            this.linkApply.TabStop = true;
            this.toolTip.SetToolTip(this.linkApply, resources.GetString("linkApply.ToolTip"));
            this.linkApply.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkApply_LinkClicked);
            // 
            // backgroundWorker
            // 
            this.backgroundWorker.WorkerReportsProgress = true;
            this.backgroundWorker.WorkerSupportsCancellation = true;
            this.backgroundWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.backgroundWorker_DoWork);
            this.backgroundWorker.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.backgroundWorker_ProgressChanged);
            // 
            // MainForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(tableLayoutPanelMain);
            this.DoubleBuffered = true;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.Name = "MainForm";
            this.toolTip.SetToolTip(this, resources.GetString("$this.ToolTip"));
            tableLayoutPanelMain.ResumeLayout(false);
            tableLayoutPanelTop.ResumeLayout(false);
            tableLayoutPanelCardReader.ResumeLayout(false);
            tableLayoutPanelCardReader.PerformLayout();
            this.tableLayoutPanelBottom.ResumeLayout(false);
            this.tableLayoutPanelAreas.ResumeLayout(false);
            this.tableLayoutPanelDownload.ResumeLayout(false);
            this.tableLayoutPanelDownload.PerformLayout();
            this.tableLayoutPanelSoftware.ResumeLayout(false);
            this.tableLayoutPanelSoftware.PerformLayout();
            tableLayoutPanelCenter.ResumeLayout(false);
            tableLayoutPanelCenter.PerformLayout();
            this.tableLayoutPanelConfiguration.ResumeLayout(false);
            this.tableLayoutPanelConfiguration.PerformLayout();
            tableLayoutPanelOptions.ResumeLayout(false);
            tableLayoutPanelOptions.PerformLayout();
            this.ResumeLayout(false);

		}
		#endregion
	}
}
