namespace Companion
{
    partial class SaveAsDialog
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // SaveAsDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.FileDlgCaption = "Save card file as:";
            this.FileDlgCheckFileExists = false;
            this.FileDlgDefaultExt = "ddd";
            this.FileDlgDefaultViewMode = Win32Types.FolderViewMode.List;
            this.FileDlgFilter = "Standard European (*.ddd)|*.ddd|France (*.c1b)|*.c1b|Spain (*.tgd)|*.tgd";
            this.FileDlgStartLocation = FileDialogExtenders.AddonWindowLocation.Bottom;
            this.FileDlgType = Win32Types.FileDialogType.SaveFileDlg;
            this.Name = "SaveAsDialog";
            this.Size = new System.Drawing.Size(640, 0);
            this.EventFilterChanged += new FileDialogExtenders.FileDialogControlBase.FilterChangedEventHandler(this.SaveAsDialog_EventFilterChanged);
            this.ResumeLayout(false);
        }
    }
}
