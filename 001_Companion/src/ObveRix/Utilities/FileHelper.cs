/*
 * Wraps shell actions on a file: selecting it in Explorer, checking whether a program is
 * registered to open it, and opening it. The two launch methods report failures through
 * ExceptionHelper instead of throwing.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;

namespace ObveRix.Utilities
{
    internal sealed class FileHelper
    {
        #region P/Invoke

		[DllImport("shell32.dll", EntryPoint = "FindExecutable")]
		private static extern IntPtr FindExecutableA(string lpFile, string lpDirectory, StringBuilder lpResult);

        #endregion

        #region Public methods

        public static void ShowInFolder(string filename)
        {
            try
            {
                // /select makes Explorer open the containing folder with the file highlighted. The
                // quotes keep a path that contains spaces as one argument.
                ProcessStartInfo psi = new ProcessStartInfo("explorer.exe", string.Format("/select,\"{0}\"", filename));
                Process.Start(psi);
            }
            catch (Exception ex)
            {
                ExceptionHelper.ShowException(ex);
            }
        }

        public static bool IsViewable(string filename)
        {
            StringBuilder execFilename = new StringBuilder(1024);
            IntPtr hInstance = FindExecutableA(filename, string.Empty, execFilename);
            // A return of 32 or more counts as viewable, and lower values are FindExecutable error
            // codes.
            return (hInstance.ToInt64() >= 32);
        }

        public static void View(string filename)
        {
            try
            {
                // Opens the file with its associated program through the shell.
                Process.Start(filename);
            }
            catch (Exception ex)
            {
                ExceptionHelper.ShowException(ex);
            }
        }

        #endregion
    }
}
