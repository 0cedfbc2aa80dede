using System;
using System.Runtime.InteropServices;
using System.Security;
using Microsoft.Win32.SafeHandles;

namespace ObveRix.Utilities
{
    /// <summary>
    /// Snapshot of one device's IDs taken in the constructor; the values never change afterwards.
    /// </summary>
    internal sealed class HidAttributes
    {
        #region Properties

        public string DevicePath { get; private set; }

        public ushort VendorID { get; private set; }

        public ushort ProductID { get; private set; }

        public ushort VersionNumber { get; private set; }

        #endregion

        #region Constructors

        /// <summary>
        /// If the device cannot be opened, or the query leaves the struct untouched, VendorID,
        /// ProductID and VersionNumber stay 0.
        /// </summary>
        public HidAttributes(string devicePath)
        {
            DevicePath = devicePath;
            SafeFileHandle handle = UnmanagedFileIO.CreateFile(devicePath,
                                                               UnmanagedFileIO.FileAccess.None,
                                                               UnmanagedFileIO.FileShare.Read | UnmanagedFileIO.FileShare.Write,
                                                               UnmanagedFileIO.FileMode.OpenExisting);
            if (!handle.IsInvalid)
            {
                // A struct cannot be initialized, but the default constructor sets all its fields to zero
                HIDD_ATTRIBUTES attributes = new HIDD_ATTRIBUTES();

                // Specifies the size, in bytes, of a HIDD_ATTRIBUTES structure
                attributes.Size = Marshal.SizeOf(attributes);

                // Retrieves the attributes for a specified top-level collection
                HidD_GetAttributes(handle, ref attributes);
                // Copied from the struct even when HidD_GetAttributes returns false, so the zeros
                // from initialization then come through.
                VendorID = attributes.VendorID;
                ProductID = attributes.ProductID;
                VersionNumber = attributes.VersionNumber;
            }
            handle.Close();
        }

        #endregion

        #region Winapi

        /// <summary>
        /// Field order and sizes must match the native layout, since Size is sent to hid.dll as the
        /// struct's byte count.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct HIDD_ATTRIBUTES
        {
            // The size of this structure, in bytes
            public Int32 Size;
            // Vendor ID for the HID device
            public UInt16 VendorID;
            // Product ID for the HID device
            public UInt16 ProductID;
            // Version number for the HID device
            public UInt16 VersionNumber;
        }

        [DllImport("hid.dll", SetLastError = true)]
        private static extern bool HidD_GetAttributes(SafeFileHandle HidDeviceObject, ref HIDD_ATTRIBUTES Attributes);

        #endregion
    }
}
