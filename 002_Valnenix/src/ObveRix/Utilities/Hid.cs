/*
 * Finds HID devices by vendor and product ID and reads their descriptive strings through hid.dll.
 * GetDevices asks for interfaces of the HID class GUID from the Guid property. It opens each one
 * through HidAttributes to compare IDs and returns the matching paths. The three string readers
 * each open a path with no read or write rights, copy one string into a 128-byte unmanaged buffer,
 * then free the buffer and close the handle. No state is kept between calls, so callers pass only
 * path strings and get back null or an empty array when something fails.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Collections;
using Microsoft.Win32.SafeHandles;

namespace ObveRix.Utilities
{
    internal sealed class Hid
    {
        #region Winapi.H

        #region Win32.HID

        /// <summary>
        /// Writes the HID interface class GUID into hidGuid; it returns nothing, so the Guid
        /// property has no failure to report.
        /// </summary>
        [DllImport("hid.dll", SetLastError = true)]
        private static extern void HidD_GetHidGuid(ref Guid hidGuid);

        /// <summary>
        /// The three string imports share one shape: they fill a caller buffer of BufferLength
        /// bytes with a UTF-16 string and return false on failure. SetLastError lets
        /// Marshal.GetLastWin32Error report why.
        /// </summary>
        [DllImport("hid.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool HidD_GetProductString(SafeFileHandle HidDeviceObject, IntPtr Buffer, UInt32 BufferLength);

        [DllImport("hid.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool HidD_GetManufacturerString(SafeFileHandle HidDeviceObject, IntPtr Buffer, UInt32 BufferLength);

        [DllImport("hid.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool HidD_GetSerialNumberString(SafeFileHandle HidDeviceObject, IntPtr Buffer, UInt32 BufferLength);

        /// <summary>
        /// Discards input reports already queued for the device's top-level collection.
        /// </summary>
        [DllImport("hid.dll", SetLastError = true)]
        private static extern bool HidD_FlushQueue(SafeFileHandle HidDeviceObject);

        #endregion

        #endregion

        #region Public Properties

        /// <summary>
        /// Asked of the OS on every read rather than cached; GetDevices passes it to the searcher
        /// so only HID interfaces are listed.
        /// </summary>
        public static Guid Guid
        {
            get
            {
                Guid guid = Guid.Empty;
                HidD_GetHidGuid(ref guid);

                return guid;
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Needs a handle the caller already opened, unlike the string methods, which open and
        /// close their own; the result is the raw success flag.
        /// </summary>
        public static bool FlushQueue(SafeFileHandle handle)
        {
            return HidD_FlushQueue(handle);
        }

        /// <summary>
        /// Returns null when the open fails or the driver supplies no product string. Asking for no
        /// read or write rights is enough for this query.
        /// </summary>
        public static string ProductString(string devicePath)
        {
            string productString = null;
            SafeFileHandle handle = UnmanagedFileIO.CreateFile(devicePath,
                                                               UnmanagedFileIO.FileAccess.None,
                                                               UnmanagedFileIO.FileShare.Read | UnmanagedFileIO.FileShare.Write,
                                                               UnmanagedFileIO.FileMode.OpenExisting);
            if (!handle.IsInvalid)
            {
                // HID strings are UTF-16, so 126 bytes hold at most 63 characters; PtrToStringAuto
                // stops at the first NUL, and the two zero bytes past them end a string that fills
                // all 126.
                IntPtr buffer = Marshal.AllocHGlobal(128);
                // Offset 126 is the last two bytes of the 128 allocated; passing 126 as the length
                // keeps the driver from overwriting them.
                Marshal.WriteInt16(buffer, 126, 0);
                if (HidD_GetProductString(handle, buffer, 126))
                    productString = Marshal.PtrToStringAuto(buffer);
                Marshal.FreeHGlobal(buffer);
            }
            // Runs whether or not the open succeeded.
            handle.Close();
            return productString;
        }

        /// <summary>
        /// Same steps and buffer layout as ProductString, reading the manufacturer string; any
        /// failure yields null.
        /// </summary>
        public static string ManufacturerString(string devicePath)
        {
            string manufacturerString = null;
            SafeFileHandle handle = UnmanagedFileIO.CreateFile(devicePath,
                                                               UnmanagedFileIO.FileAccess.None,
                                                               UnmanagedFileIO.FileShare.Read | UnmanagedFileIO.FileShare.Write,
                                                               UnmanagedFileIO.FileMode.OpenExisting);
            if (!handle.IsInvalid)
            {
                IntPtr buffer = Marshal.AllocHGlobal(128);
                Marshal.WriteInt16(buffer, 126, 0);
                if (HidD_GetManufacturerString(handle, buffer, 126))
                    manufacturerString = Marshal.PtrToStringAuto(buffer);
                Marshal.FreeHGlobal(buffer);
            }
            handle.Close();
            return manufacturerString;
        }

        /// <summary>
        /// Same steps and buffer layout as ProductString, reading the serial number string; a
        /// device that reports none yields null.
        /// </summary>
        public static string SerialNumberString(string devicePath)
        {
            string serialNumber = null;
            SafeFileHandle handle = UnmanagedFileIO.CreateFile(devicePath,
                                                               UnmanagedFileIO.FileAccess.None,
                                                               UnmanagedFileIO.FileShare.Read | UnmanagedFileIO.FileShare.Write,
                                                               UnmanagedFileIO.FileMode.OpenExisting);
            if (!handle.IsInvalid)
            {
                IntPtr buffer = Marshal.AllocHGlobal(128);
                Marshal.WriteInt16(buffer, 126, 0);
                if (HidD_GetSerialNumberString(handle, buffer, 126))
                    serialNumber = Marshal.PtrToStringAuto(buffer);
                Marshal.FreeHGlobal(buffer);
            }
            handle.Close();
            return serialNumber;
        }

        /// <summary>
        /// Returns every HID interface path whose vendor and product IDs both equal the arguments;
        /// GetDevices(0x1234, 0x5678) skips a device reporting 0x1234/0x9999. Each candidate is
        /// opened once by HidAttributes, and one that cannot be opened keeps both IDs at zero, so
        /// it matches only a 0/0 query.
        /// </summary>
        public static string[] GetDevices(int vendorID, int productID)
        {
            string[] devicePaths;
            // Any exception during the search or an attribute read discards matches already found
            // and yields an empty array, so callers never receive null.
            try
            {
                DeviceInterfaceSearcher searcher = new DeviceInterfaceSearcher(Hid.Guid);
                DeviceInterfaceCollection collection = searcher.Get();
                ArrayList tempCollection = new ArrayList();
                foreach (DeviceInterfacePath interfacePath in collection)
                {
                    HidAttributes hidAttributes = new HidAttributes(interfacePath.DevicePath);
                    if (hidAttributes.VendorID == vendorID && hidAttributes.ProductID == productID)
                        tempCollection.Add(interfacePath.DevicePath);
                }
                // With no matches this is an empty string array, not null.
                devicePaths = (string[])tempCollection.ToArray(typeof(string));
            }
            catch { devicePaths = new string[0]; }
            return devicePaths;
        }

        #endregion
    }
}
