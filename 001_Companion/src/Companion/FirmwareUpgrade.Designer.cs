namespace Companion
{
    partial class FirmwareUpgrade
    {
        /// <summary>
        /// Designervariable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Komponenente auf diesem Formular.
        /// </summary>
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.Label labelStatus;
        private System.Windows.Forms.Label labelUpgrade;
        private System.Windows.Forms.Label labelLanguageFile;
        private ProgressPanel panelProgress;
        private System.Windows.Forms.Button buttonClose;
        private System.Windows.Forms.Label labelTitle;
        private System.Windows.Forms.Label labelCaption;
        private System.Windows.Forms.Label labelComplete;
        private System.ComponentModel.BackgroundWorker backgroundWorker;

        /// <summary>
        /// Verwendete Ressourcen bereinigen.
        /// </summary>
        /// <param name="disposing">True, wenn verwaltete Ressourcen gelöscht werden sollen; andernfalls False.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Vom Windows Form-Designer generierter Code

        /// <summary>
        /// Erforderliche Methode für die Designerunterstützung.
        /// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FirmwareUpgrade));
            this.labelTitle = new System.Windows.Forms.Label();
            this.labelCaption = new System.Windows.Forms.Label();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.labelStatus = new System.Windows.Forms.Label();
            this.labelUpgrade = new System.Windows.Forms.Label();
            this.labelLanguageFile = new System.Windows.Forms.Label();
            this.panelProgress = new Companion.ProgressPanel();
            this.buttonClose = new System.Windows.Forms.Button();
            this.labelComplete = new System.Windows.Forms.Label();
            this.backgroundWorker = new System.ComponentModel.BackgroundWorker();
            this.tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // labelTitle
            // 
            resources.ApplyResources(this.labelTitle, "labelTitle");
            this.labelTitle.ForeColor = System.Drawing.Color.DimGray;
            this.labelTitle.Name = "labelTitle";
            // 
            // labelCaption
            // 
            resources.ApplyResources(this.labelCaption, "labelCaption");
            this.labelCaption.ForeColor = System.Drawing.Color.DimGray;
            this.labelCaption.Name = "labelCaption";
            // 
            // tableLayoutPanel1
            // 
            resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
            this.tableLayoutPanel1.BackColor = System.Drawing.Color.Transparent;
            this.tableLayoutPanel1.Controls.Add(this.labelTitle, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.labelCaption, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.labelStatus, 0, 3);
            this.tableLayoutPanel1.Controls.Add(this.labelUpgrade, 0, 4);
            this.tableLayoutPanel1.Controls.Add(this.labelLanguageFile, 0, 5);
            this.tableLayoutPanel1.Controls.Add(this.panelProgress, 0, 8);
            this.tableLayoutPanel1.Controls.Add(this.buttonClose, 0, 9);
            this.tableLayoutPanel1.Controls.Add(this.labelComplete, 0, 6);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            // 
            // labelStatus
            // 
            resources.ApplyResources(this.labelStatus, "labelStatus");
            this.labelStatus.Name = "labelStatus";
            // 
            // labelUpgrade
            // 
            resources.ApplyResources(this.labelUpgrade, "labelUpgrade");
            this.labelUpgrade.Name = "labelUpgrade";
            // 
            // labelLanguageFile
            // 
            resources.ApplyResources(this.labelLanguageFile, "labelLanguageFile");
            this.labelLanguageFile.Name = "labelLanguageFile";
            // 
            // panelProgress
            // 
            resources.ApplyResources(this.panelProgress, "panelProgress");
            this.panelProgress.BorderColor = System.Drawing.SystemColors.ControlText;
            this.panelProgress.FillColor = System.Drawing.SystemColors.Highlight;
            this.panelProgress.Name = "panelProgress";
            this.panelProgress.Percent = 0;
            // 
            // buttonClose
            // 
            resources.ApplyResources(this.buttonClose, "buttonClose");
            this.buttonClose.Name = "buttonClose";
            this.buttonClose.UseVisualStyleBackColor = true;
            this.buttonClose.Click += new System.EventHandler(this.buttonClose_Click);
            // 
            // labelComplete
            // 
            resources.ApplyResources(this.labelComplete, "labelComplete");
            this.labelComplete.Name = "labelComplete";
            // 
            // backgroundWorker
            // 
            this.backgroundWorker.WorkerReportsProgress = true;
            this.backgroundWorker.WorkerSupportsCancellation = true;
            this.backgroundWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.backgroundWorker_DoWork);
            this.backgroundWorker.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.backgroundWorker_ProgressChanged);
            this.backgroundWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.backgroundWorker_RunWorkerCompleted);
            // 
            // FirmwareUpgrade
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tableLayoutPanel1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FirmwareUpgrade";
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion
    }
}
