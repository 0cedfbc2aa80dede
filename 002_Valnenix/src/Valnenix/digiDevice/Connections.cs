/*
 * Turns Windows device-change messages into two parameterless static events. The static
 * constructor runs on first use of the class. It registers the MessageEvents window for
 * device-interface notifications of two interface classes, asks MessageEvents to watch
 * WM_DEVICECHANGE and hooks its MessageReceived event. After that, each arrival or removal whose
 * broadcast header names an OEM, devnode, port or device-interface type raises ConnectionAdded or
 * ConnectionRemoved, with a null sender.
 */
using System;
using System.Runtime.InteropServices;
using ObveRix.Utilities;

namespace Valnenix.digiDevice
{
    internal static class Connections
    {
        // Define the structure to be sent to DeviceNotification.
        private struct DEV_BROADCAST_DEVICEINTERFACE
        {
            public int dbcc_size;
            public int dbcc_devicetype;
            public int dbcc_reserved;
            public Guid dbcc_classguid;
            /// <summary>
            /// The name is marshalled inline as a fixed 255-character field, which Marshal.SizeOf
            /// includes when dbcc_size is computed.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = DBT_DEVTYPE_NAME_ARRAY_SIZE)]
            public string dbcc_name;
        }
        /// <summary>
        /// Common leading fields of every device broadcast. Reading only these from LParam is
        /// enough to learn the device type before any type-specific layout is used.
        /// </summary>
        private struct DEV_BROADCAST_HDR
        {
            public uint dbch_size;
            public uint dbch_devicetype;
            public uint dbch_reserved;
        }

        const int DBT_DEVTYPE_NAME_ARRAY_SIZE = 255;

        const int WM_DEVICECHANGE = 0x0219;

        const int DBT_DEVICEARRIVAL = 0x8000;
        const int DBT_DEVICEREMOVECOMPLETE = 0x8004;

        const int DBT_DEVTYP_OEM = 0x00;
        const int DBT_DEVTYP_DEVNODE = 0x01;
        const int DBT_DEVTYP_VOLUME = 0x02;
        const int DBT_DEVTYP_PORT = 0x03;
        const int DBT_DEVTYP_NET = 0x04;
        const int DBT_DEVTYP_DEVICEINTERFACE = 0x05;
        const int DBT_DEVTYP_HANDLE = 0x06;

        const int DEVICE_NOTIFY_WINDOW_HANDLE = 0;
        /// <summary>
        /// Handles returned by RegisterDeviceNotification; a handle is zero if its registration
        /// failed.
        /// </summary>
        static IntPtr handleHIDDeviceNotification;
        static IntPtr handleSCDeviceNotification;
        static Connections()
        {
            Guid guid;
            guid = new Guid("{4d1e55b2-f16f-11cf-88cb-001111000030}");
            handleHIDDeviceNotification = RegisterDevice(guid);

            guid = new Guid("{50dd5230-ba8a-11d1-bf5d-0000f805f530}");
            handleSCDeviceNotification = RegisterDevice(guid);

            MessageEvents.WatchMessage(WM_DEVICECHANGE);

            MessageEvents.MessageReceived += new EventHandler<MessageReceivedEventArgs>(MessageEvents_MessageReceived);
        }

        public static event EventHandler ConnectionAdded;
        public static event EventHandler ConnectionRemoved;

        static void OnConnectionAdded()
        {
            if (ConnectionAdded != null)
            {
                // The events carry no device details, so handlers must rescan to learn what
                // changed.
                ConnectionAdded(null, new EventArgs());
            }
        }
        static void OnConnectionRemoved()
        {
            if (ConnectionRemoved != null)
            {
                ConnectionRemoved(null, new EventArgs());
            }
        }

        static void MessageEvents_MessageReceived(object sender, MessageReceivedEventArgs e)
        {
            if (e.Message.Msg == WM_DEVICECHANGE)
            {
                // Only arrival and remove-complete are handled, and for these LParam points to a
                // broadcast header; other WM_DEVICECHANGE codes are ignored before LParam is read.
                if (e.Message.WParam.ToInt32() == DBT_DEVICEARRIVAL)
                {
                    DEV_BROADCAST_HDR header = (DEV_BROADCAST_HDR)Marshal.PtrToStructure(e.Message.LParam, typeof(DEV_BROADCAST_HDR));
                    // Volume, network and handle broadcasts fall to default and raise nothing.
                    switch (header.dbch_devicetype)
                    {
                        case DBT_DEVTYP_OEM:
                        case DBT_DEVTYP_DEVNODE:
                        case DBT_DEVTYP_PORT:
                        case DBT_DEVTYP_DEVICEINTERFACE:
                            OnConnectionAdded();
                            break;
                        default:
                            break;
                    }
                }
                else if (e.Message.WParam.ToInt32() == DBT_DEVICEREMOVECOMPLETE)
                {
                    DEV_BROADCAST_HDR header = (DEV_BROADCAST_HDR)Marshal.PtrToStructure(e.Message.LParam, typeof(DEV_BROADCAST_HDR));
                    switch (header.dbch_devicetype)
                    {
                        case DBT_DEVTYP_OEM:
                        case DBT_DEVTYP_DEVNODE:
                        case DBT_DEVTYP_PORT:
                        case DBT_DEVTYP_DEVICEINTERFACE:
                            OnConnectionRemoved();
                            break;
                        default:
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// SetLastError lets Marshal.GetLastWin32Error report why a registration returned zero.
        /// </summary>
        [DllImport(@"user32.dll", SetLastError = true)]
        private static extern IntPtr RegisterDeviceNotification(
           IntPtr hRecipient,
           IntPtr NotificationFilter,
           uint Flags);

        /// <summary>
        /// Builds a device-interface filter for the given class GUID and registers the
        /// MessageEvents window for it; the returned handle is zero on failure.
        /// </summary>
        static IntPtr RegisterDevice(Guid guid)
        {
            DEV_BROADCAST_DEVICEINTERFACE devBroadcastDeviceInterface = new DEV_BROADCAST_DEVICEINTERFACE();
            // dbcc_size must match the marshalled size of the whole structure, including the fixed
            // name buffer.
            int size = Marshal.SizeOf(devBroadcastDeviceInterface);
            devBroadcastDeviceInterface.dbcc_size = size;
            devBroadcastDeviceInterface.dbcc_devicetype = DBT_DEVTYP_DEVICEINTERFACE;
            devBroadcastDeviceInterface.dbcc_classguid = guid;

            // The filter is only read during the call, so the buffer is freed after it.
            IntPtr devBroadcastDeviceInterfaceBuffer = Marshal.AllocHGlobal(size);
            Marshal.StructureToPtr(devBroadcastDeviceInterface, devBroadcastDeviceInterfaceBuffer, true);

            // DEVICE_NOTIFY_WINDOW_HANDLE means notifications arrive as WM_DEVICECHANGE messages
            // to that window.
            IntPtr handle = RegisterDeviceNotification(MessageEvents.WindowHandle, devBroadcastDeviceInterfaceBuffer, DEVICE_NOTIFY_WINDOW_HANDLE);
            Marshal.FreeHGlobal(devBroadcastDeviceInterfaceBuffer);
            return handle;
        }
    }
}
