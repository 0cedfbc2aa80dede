/*
 * Turns a shell special folder, chosen by its CSIDL number, into a path by calling SHGetFolderPath
 * in shell32. A failing result becomes an exception.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace ObveRix.Utilities
{
    #region CSIDL enumeration

    public enum CSIDL
    {
        CSIDL_COMMON_DOCUMENTS = 0x2e
    }

    #endregion

    internal sealed class EnvironmentHelper
    {
        #region P/Invoke

        [DllImport("shell32.dll", EntryPoint = "SHGetFolderPath")]
        private static extern int SHGetFolderPath(IntPtr hwndOwner, int nFolder, IntPtr hToken, int dwFlags, StringBuilder pszPath);
        private const int SHGFP_TYPE_CURRENT = 0;
        private const int S_OK = 0;

        #endregion

        #region Public methods

        public static string GetFolderPath(CSIDL folder)
        {
            // 300 characters is more than MAX_PATH (260), the buffer size that SHGetFolderPath
            // writes into.
            StringBuilder path = new StringBuilder(300);
            // SHGFP_TYPE_CURRENT asks for the folder's current location. Any HRESULT other than
            // S_OK throws DirectoryNotFoundException.
            int result = SHGetFolderPath(IntPtr.Zero, (int)folder, IntPtr.Zero, SHGFP_TYPE_CURRENT, path);
            if (result != S_OK)
                throw new DirectoryNotFoundException();
            return path.ToString();
        }

        #endregion
    }
}
