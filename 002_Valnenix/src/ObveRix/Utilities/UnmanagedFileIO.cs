/*
 * Declares kernel32 file calls and their flag enums so device paths can be opened as
 * SafeFileHandles. The enum values match the Win32 GENERIC_*, FILE_SHARE_*, creation-disposition
 * and FILE_FLAG_OVERLAPPED constants. The two CreateFile overloads supply a null security
 * descriptor and template, so callers give only path, access, sharing, mode and optionally flags.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using Microsoft.Win32.SafeHandles;

namespace ObveRix.Utilities
{
    internal sealed class UnmanagedFileIO
    {
        #region Winbase.H

        #region CreateFile()

        /// <summary>
        /// Combine with |; None (0) opens a device only to query it, as the HID helpers do.
        /// </summary>
        [Flags]
        public enum FileAccess : uint
        {
            None = 0,
            GenericRead = 0x80000000,
            GenericWrite = 0x40000000,
            GenericExecute = 0x20000000,
            GenericAll = 0x10000000
        }

        /// <summary>
        /// The HID code passes Read | Write so its open can succeed while other handles to the
        /// device are open for reading or writing.
        /// </summary>
        [Flags]
        public enum FileShare : uint
        {
            None = 0,
            Read = 0x00000001,
            Write = 0x00000002,
            Delete = 0x00000004
        }

        /// <summary>
        /// Not flags: pass exactly one value per call; device paths are opened with OpenExisting.
        /// </summary>
        public enum FileMode : uint
        {
            CreateNew = 1,
            CreateAlways = 2,
            OpenExisting = 3,
            OpenAlways = 4,
            TruncateExisting = 5
        }

        [Flags]
        public enum FileFlags : uint
        {
            /// <summary>
            /// Requests overlapped I/O, so reads and writes on the handle must then supply
            /// overlapped structures.
            /// </summary>
            Overlapped = 0x40000000,
        }

        /// <summary>
        /// MarshalAs U4 passes each enum as a 32-bit DWORD, and CharSet.Auto selects the Unicode
        /// entry point on Windows. A failed open returns an invalid handle rather than throwing, so
        /// callers check IsInvalid.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern SafeFileHandle CreateFile(
            string fileName,                        // Filename
            [MarshalAs(UnmanagedType.U4)]FileAccess fileAccess,// read/write
            [MarshalAs(UnmanagedType.U4)]FileShare fileShare,   // sharing mode
            IntPtr securityAttributes,              // Security Attr.
            [MarshalAs(UnmanagedType.U4)]FileMode creationDisposition,  // file mode
            [MarshalAs(UnmanagedType.U4)]FileFlags flags,          // file flags
            IntPtr template);                       // template file

        /// <summary>
        /// Passes flags 0, which gives a synchronous handle.
        /// </summary>
        public static SafeFileHandle CreateFile(
            string filename,
            FileAccess fileAccess,
            FileShare fileShare,
            FileMode creationDisposition)
        {
            return CreateFile(filename, fileAccess, fileShare,
                IntPtr.Zero, creationDisposition, 0, IntPtr.Zero);
        }

        public static SafeFileHandle CreateFile(
            string filename,
            FileAccess fileAccess,
            FileShare fileShare,
            FileMode creationDisposition,
            FileFlags flags)
        {
            return CreateFile(filename, fileAccess, fileShare,
                IntPtr.Zero, creationDisposition, flags, IntPtr.Zero);
        }

        #endregion

        #region CloseHandle()

        /// <summary>
        /// Returns false on failure; SetLastError lets Marshal.GetLastWin32Error report why.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool CloseHandle(SafeFileHandle hObject);

        #endregion

        #region CancelIo()

        /// <summary>
        /// Cancels I/O that the calling thread started on this handle; returns false on failure.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool CancelIo(SafeFileHandle hFile);

        #endregion

        #endregion
    }
}
