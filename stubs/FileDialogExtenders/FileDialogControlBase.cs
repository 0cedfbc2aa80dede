// Stand-in for FileDialogControlBase and AddonWindowLocation of the outside Windows-only library FileDialogExtenders,
// which embeds a control in the native Save dialog. Here ShowDialog shows a real Windows Forms SaveFileDialog (Mono's
// own dialog). Mono's FileDialog has no public filter-changed event, so the stand-in listens to its private
// "fileTypeComboBox" (found by reflection), raises EventFilterChanged with the new 1-based index and puts the file
// name that the handler sets back into the dialog's private "fileNameComboBox".
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace FileDialogExtenders
{
    public enum AddonWindowLocation
    {
        Bottom
    }

    public class FileDialogControlBase : UserControl
    {
        public delegate void FilterChangedEventHandler(IWin32Window sender, int index);

        public event FilterChangedEventHandler EventFilterChanged;

        private int filterIndex = 1;

        public string FileDlgCaption { get; set; }
        public string FileDlgDefaultExt { get; set; }
        public string FileDlgFilter { get; set; }
        public string FileDlgInitialDirectory { get; set; }
        public bool FileDlgCheckFileExists { get; set; }
        public Win32Types.FolderViewMode FileDlgDefaultViewMode { get; set; }
        public AddonWindowLocation FileDlgStartLocation { get; set; }
        public Win32Types.FileDialogType FileDlgType { get; set; }

        /// <summary>Gets or sets the 1-based filter index.</summary>
        public int FileDlgFilterIndex
        {
            get { return filterIndex; }
            set { filterIndex = value; }
        }

        /// <summary>Before the dialog: the suggested name; after OK: the chosen full path.</summary>
        public string FileDlgFileName { get; set; }

        /// <summary>Called just before the dialog opens.</summary>
        protected virtual void OnPrepareMSDialog()
        {
        }

        public DialogResult ShowDialog(IWin32Window owner)
        {
            OnPrepareMSDialog();

            using (SaveFileDialog dialog = new SaveFileDialog())
            {
                dialog.Title = FileDlgCaption;
                dialog.Filter = FileDlgFilter;
                dialog.FilterIndex = filterIndex;
                dialog.InitialDirectory = FileDlgInitialDirectory;
                dialog.DefaultExt = FileDlgDefaultExt;
                dialog.CheckFileExists = FileDlgCheckFileExists;
                dialog.FileName = FileDlgFileName;

                ComboBox fileTypes = GetMonoControl(dialog, "fileTypeComboBox");
                ComboBox fileNames = GetMonoControl(dialog, "fileNameComboBox");
                if (fileTypes != null)
                {
                    fileTypes.SelectedIndexChanged += delegate
                    {
                        int index = fileTypes.SelectedIndex + 1;
                        if (index < 1 || index == filterIndex)
                            return;
                        filterIndex = index;
                        if (EventFilterChanged != null)
                            EventFilterChanged(this, index);
                        if (fileNames != null && !string.IsNullOrEmpty(FileDlgFileName))
                            fileNames.Text = Path.GetFileName(FileDlgFileName);
                    };
                }

                DialogResult result = dialog.ShowDialog(owner);
                if (result == DialogResult.OK)
                {
                    FileDlgFileName = dialog.FileName;
                    filterIndex = dialog.FilterIndex;
                }
                return result;
            }
        }

        private static ComboBox GetMonoControl(FileDialog dialog, string fieldName)
        {
            FieldInfo field = typeof(FileDialog).GetField(fieldName, BindingFlags.Instance | BindingFlags.NonPublic);
            return (field == null) ? null : field.GetValue(dialog) as ComboBox;
        }
    }
}
