// Stand-in for the Win32Types part of the outside Windows-only library FileDialogExtenders: only the enum members
// that SaveAsDialog sets (001 SaveAsDialog.Designer.cs). They have no effect on the dialog shown here.
namespace Win32Types
{
    public enum FolderViewMode
    {
        List
    }

    public enum FileDialogType
    {
        SaveFileDlg
    }
}
