/*
 * Keeps the save dialog's suggested file name in line with the selected filter. The name comes
 * from the tachograph file and download date, and it is rebuilt when the dialog is prepared and
 * again whenever the filter changes.
 */
using System;
using System.Windows.Forms;
using Valnenix.Files;

namespace Companion
{
    public partial class SaveAsDialog : FileDialogExtenders.FileDialogControlBase
    {
        private DateTime downloadDate;
        private TachographFile tachoFile;

        public SaveAsDialog(DateTime downloadDate, byte[] fileContents)
            : base()
        {
            InitializeComponent();

            this.downloadDate = downloadDate;
            this.tachoFile = new TachographFile(fileContents);
        }

        protected override void OnPrepareMSDialog()
        {
            construct(FileDlgFilterIndex);

            base.OnPrepareMSDialog();
        }

        private void construct(int index)
        {
            // The filter index is 1-based, so subtracting 1 maps the first filter (*.ddd) to 0.
            FileDlgFileName = tachoFile.GetFileName(downloadDate, index - 1);
        }

        private void SaveAsDialog_EventFilterChanged(IWin32Window sender, int index)
        {
            construct(index);
        }
    }
}
