// Stand-in for the Windows DLLs the project calls (hid.dll, setupapi.dll, kernel32.dll CreateFile/CancelIo/CloseHandle,
// user32.dll RegisterDeviceNotification, winscard.dll SCard*, shell32.dll SHGetFolderPath): the managed half behind
// stubs/winapi/winapi.c, which calls Register once per application domain and then forwards every call here.
// Values follow the Windows documentation; strings that the project reads back with PtrToStringAuto are written in
// the platform's Auto encoding (UTF-8 under Mono on Linux).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32.SafeHandles;

namespace StandIn
{
    /// <summary>
    /// Implements, in managed code, the Win32 entry points that the native side forwards to.
    /// Register writes one function pointer per Slot into the table the native side passes, and
    /// keeps each delegate in a list so it is not collected. HID and SetupAPI calls resolve handles
    /// and device paths through the shared Bus, whose Sync lock also guards the device-set, context
    /// and card tables kept here. Smart card calls hand out integer context and card handles. A
    /// card handle records the reader's Generation at Connect, so later Status and Transmit calls
    /// can detect a card that was removed. Failures set the last error through the native SetError
    /// callback read from slot 0.
    /// </summary>
    internal static class WinApi
    {
        // Slots of the table (stubs/winapi/winapi.c uses the same numbers).
        private enum Slot
        {
            SetError, HidGuid, HidAttributes, HidString, HidFlush, ClassDevs, EnumInterfaces, InterfaceDetail,
            DestroyList, CreateFile, CancelIo, CloseHandle, RegisterNotification, EstablishContext, ReleaseContext,
            ListReaders, Connect, Disconnect, Status, Transmit, FolderPath
        }

        // Which exported name was called.
        private const int Plain = 0, AnsiName = 1, WideName = 2;

        private const int ERROR_FILE_NOT_FOUND = 2, ERROR_INVALID_HANDLE = 6, ERROR_INVALID_DATA = 13, ERROR_GEN_FAILURE = 31,
            ERROR_INVALID_PARAMETER = 87, ERROR_INSUFFICIENT_BUFFER = 122, ERROR_NO_MORE_ITEMS = 259,
            ERROR_DEVICE_NOT_CONNECTED = 1167, ERROR_INVALID_USER_BUFFER = 1784;
        private static readonly IntPtr INVALID_HANDLE_VALUE = (IntPtr)(-1);
        private const uint DIGCF_ALLCLASSES = 0x04, DIGCF_DEVICEINTERFACE = 0x10;
        private static readonly Guid HidSetupClass = new Guid("745a17a0-74d3-11d0-b6fe-00a0c90f57da");

        private const int SCARD_S_SUCCESS = 0;
        private const uint SCARD_E_INVALID_HANDLE = 0x80100003, SCARD_E_INVALID_PARAMETER = 0x80100004,
            SCARD_E_INSUFFICIENT_BUFFER = 0x80100008, SCARD_E_UNKNOWN_READER = 0x80100009, SCARD_E_INVALID_VALUE = 0x80100011,
            SCARD_F_COMM_ERROR = 0x80100013, SCARD_E_NO_READERS_AVAILABLE = 0x8010002E, SCARD_W_UNRESPONSIVE_CARD = 0x80100066,
            SCARD_W_REMOVED_CARD = 0x80100069;
        private const int SCARD_SHARE_DIRECT = 3, SCARD_PROTOCOL_T0 = 1, SCARD_PROTOCOL_T1 = 2, SCARD_SPECIFIC = 6;
        private const int CSIDL_COMMON_DOCUMENTS = 0x2E, MAX_PATH = 260;
        private const uint E_FAIL = 0x80004005, E_INVALIDARG = 0x80070057;

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] private delegate void SetErrorFn(int code);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] private delegate void HidGuidFn(IntPtr guid);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] private delegate int HandlePtrFn(IntPtr handle, IntPtr data);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] private delegate int HidStringFn(int which, IntPtr handle, IntPtr buffer, uint length);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] private delegate int HandleFn(IntPtr handle);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] private delegate IntPtr ClassDevsFn(int variant, IntPtr guid, IntPtr enumerator, IntPtr parent, uint flags);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] private delegate int EnumInterfacesFn(IntPtr set, IntPtr devInfo, IntPtr guid, uint index, IntPtr data);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] private delegate int InterfaceDetailFn(int variant, IntPtr set, IntPtr data, IntPtr detail, uint size, IntPtr required, IntPtr devInfo);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] private delegate IntPtr CreateFileFn(int variant, IntPtr name, uint access, uint share, IntPtr security, uint disposition, uint flags, IntPtr template);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] private delegate IntPtr RegisterNotificationFn(IntPtr recipient, IntPtr filter, uint flags);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] private delegate int EstablishContextFn(int scope, IntPtr reserved1, IntPtr reserved2, IntPtr context);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] private delegate int IntFn(int handle);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] private delegate int ListReadersFn(int variant, int context, IntPtr groups, IntPtr readers, IntPtr length);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] private delegate int ConnectFn(int variant, int context, IntPtr reader, int share, int protocols, IntPtr card, IntPtr protocol);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] private delegate int DisconnectFn(int card, int disposition);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] private delegate int StatusFn(int variant, int card, IntPtr name, IntPtr nameLength, IntPtr state, IntPtr protocol, IntPtr atr, IntPtr atrLength);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] private delegate int TransmitFn(int card, IntPtr sendPci, IntPtr send, int sendLength, IntPtr recvPci, IntPtr recv, IntPtr recvLength);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] private delegate int FolderPathFn(int variant, IntPtr owner, int folder, IntPtr token, uint flags, IntPtr path);

        // The delegates handed out as function pointers live as long as the domain.
        private static readonly List<Delegate> registered = new List<Delegate>();
        private static SetErrorFn setError;

        private static readonly Dictionary<long, List<string>> deviceSets = new Dictionary<long, List<string>>();
        private static readonly HashSet<int> contexts = new HashSet<int>();
        private static readonly Dictionary<int, CardHandle> cards = new Dictionary<int, CardHandle>();
        private static long nextSet = 0x5E700000;
        private static int nextNotification = 0x4E000000, nextSCard = 0x00CA0000;

        private sealed class CardHandle
        {
            public PcscReader Reader;
            public int Generation, Protocol;
            public byte[] Atr;
        }

        public static void Register(IntPtr table)
        {
            setError = (SetErrorFn)Marshal.GetDelegateForFunctionPointer(Marshal.ReadIntPtr(table), typeof(SetErrorFn));
            Put(table, Slot.HidGuid, new HidGuidFn(HidD_GetHidGuid));
            Put(table, Slot.HidAttributes, new HandlePtrFn(HidD_GetAttributes));
            Put(table, Slot.HidString, new HidStringFn(HidD_GetString));
            Put(table, Slot.HidFlush, new HandleFn(HidD_FlushQueue));
            Put(table, Slot.ClassDevs, new ClassDevsFn(SetupDiGetClassDevs));
            Put(table, Slot.EnumInterfaces, new EnumInterfacesFn(SetupDiEnumDeviceInterfaces));
            Put(table, Slot.InterfaceDetail, new InterfaceDetailFn(SetupDiGetDeviceInterfaceDetail));
            Put(table, Slot.DestroyList, new HandleFn(SetupDiDestroyDeviceInfoList));
            Put(table, Slot.CreateFile, new CreateFileFn(CreateFile));
            Put(table, Slot.CancelIo, new HandleFn(CancelIo));
            Put(table, Slot.CloseHandle, new HandleFn(CloseHandle));
            Put(table, Slot.RegisterNotification, new RegisterNotificationFn(RegisterDeviceNotification));
            Put(table, Slot.EstablishContext, new EstablishContextFn(SCardEstablishContext));
            Put(table, Slot.ReleaseContext, new IntFn(SCardReleaseContext));
            Put(table, Slot.ListReaders, new ListReadersFn(SCardListReaders));
            Put(table, Slot.Connect, new ConnectFn(SCardConnect));
            Put(table, Slot.Disconnect, new DisconnectFn(SCardDisconnect));
            Put(table, Slot.Status, new StatusFn(SCardStatus));
            Put(table, Slot.Transmit, new TransmitFn(SCardTransmit));
            Put(table, Slot.FolderPath, new FolderPathFn(SHGetFolderPath));
        }

        private static void Put(IntPtr table, Slot slot, Delegate function)
        {
            registered.Add(function);
            Marshal.WriteIntPtr(table, (int)slot * IntPtr.Size, Marshal.GetFunctionPointerForDelegate(function));
        }

        // Win32 BOOL result with a last error for FALSE.
        private static int Fail(int error)
        {
            setError(error);
            return 0;
        }

        private static int Failed(Exception ex)
        {
            Bus.Log(ex.ToString());
            return Fail(ERROR_GEN_FAILURE);
        }

        // The string in the platform's Auto encoding, NUL-terminated.
        public static byte[] AutoString(string text)
        {
            return Marshal.SystemDefaultCharSize == 2 ? Encoding.Unicode.GetBytes(text + "\0") : Encoding.UTF8.GetBytes(text + "\0");
        }

        // A string argument: W names take UTF-16, A names the Ansi encoding (UTF-8 under Mono); the plain name is
        // reached for any CharSet, so there the (ASCII) text tells which.
        private static string ReadString(int variant, IntPtr p)
        {
            if (p == IntPtr.Zero)
                return null;
            bool wide = variant == WideName || (variant == Plain && Marshal.ReadByte(p) != 0 && Marshal.ReadByte(p, 1) == 0);
            return wide ? Marshal.PtrToStringUni(p) : Marshal.PtrToStringAnsi(p);
        }

        private static Bus Bus { get { return Bus.Instance; } }

        // The stand-in device behind a handle from CreateFile (its descriptor names the pseudo-terminal).
        private static HidPort PortOf(IntPtr handle, out int error)
        {
            string target = Libc.FdTarget((long)handle);
            HidPort port = Bus.FindBySlave(target);
            error = port != null ? 0 : target != null && target.StartsWith("/dev/pts/") ? ERROR_DEVICE_NOT_CONNECTED : ERROR_INVALID_HANDLE;
            return port;
        }

        #region hid.dll

        private static void HidD_GetHidGuid(IntPtr guid)
        {
            Marshal.Copy(Bus.HidInterface.ToByteArray(), 0, guid, 16);
        }

        private static int HidD_GetAttributes(IntPtr handle, IntPtr attributes)
        {
            try
            {
                int error;
                lock (Bus.Sync)
                {
                    HidPort port = PortOf(handle, out error);
                    if (port == null)
                        return Fail(error);
                    if (attributes == IntPtr.Zero)
                        return Fail(ERROR_INVALID_PARAMETER);
                    // HIDD_ATTRIBUTES { ULONG Size; USHORT VendorID, ProductID, VersionNumber; }
                    Marshal.WriteInt16(attributes, 4, unchecked((short)HidPort.VendorId));
                    Marshal.WriteInt16(attributes, 6, unchecked((short)port.ProductId));
                    Marshal.WriteInt16(attributes, 8, 0x0100);
                    return 1;
                }
            }
            catch (Exception ex) { return Failed(ex); }
        }

        private static int HidD_GetString(int which, IntPtr handle, IntPtr buffer, uint length)
        {
            try
            {
                int error;
                string text;
                lock (Bus.Sync)
                {
                    HidPort port = PortOf(handle, out error);
                    if (port == null)
                        return Fail(error);
                    text = which == 0 ? port.Product : which == 1 ? "Stand-in" : port.Serial;
                }
                byte[] bytes = AutoString(text);
                if (buffer == IntPtr.Zero || bytes.Length > length)
                    return Fail(ERROR_INSUFFICIENT_BUFFER);
                Marshal.Copy(bytes, 0, buffer, bytes.Length);
                return 1;
            }
            catch (Exception ex) { return Failed(ex); }
        }

        private static int HidD_FlushQueue(IntPtr handle)
        {
            try
            {
                int error;
                lock (Bus.Sync)
                {
                    if (PortOf(handle, out error) == null)
                        return Fail(error);
                }
                return Libc.tcflush((int)handle, Libc.TCIFLUSH) == 0 ? 1 : Fail(ERROR_INVALID_HANDLE);
            }
            catch (Exception ex) { return Failed(ex); }
        }

        #endregion

        #region setupapi.dll

        private static IntPtr SetupDiGetClassDevs(int variant, IntPtr guid, IntPtr enumerator, IntPtr parent, uint flags)
        {
            try
            {
                if (guid == IntPtr.Zero && (flags & DIGCF_ALLCLASSES) == 0)
                {
                    Fail(ERROR_INVALID_PARAMETER);
                    return INVALID_HANDLE_VALUE;
                }
                Bus.Scan();
                List<string> paths = new List<string>();
                // Any class other than the HID interface class, or a call without
                // DIGCF_DEVICEINTERFACE, still succeeds but gives an empty set, where Windows
                // would list that class's devices. The enumerator and parent arguments are
                // ignored.
                bool hid = (flags & DIGCF_DEVICEINTERFACE) != 0 && (guid == IntPtr.Zero || ReadGuid(guid) == Bus.HidInterface);
                lock (Bus.Sync)
                {
                    if (hid)
                        paths.AddRange(Bus.PresentHid().Select(p => p.DevicePath));
                    long set = nextSet++;
                    deviceSets.Add(set, paths);
                    return (IntPtr)set;
                }
            }
            catch (Exception ex)
            {
                Failed(ex);
                return INVALID_HANDLE_VALUE;
            }
        }

        private static Guid ReadGuid(IntPtr p)
        {
            byte[] bytes = new byte[16];
            Marshal.Copy(p, bytes, 0, 16);
            return new Guid(bytes);
        }

        // SP_DEVICE_INTERFACE_DATA { DWORD cbSize; GUID InterfaceClassGuid; DWORD Flags; ULONG_PTR Reserved; }
        private static int InterfaceDataSize { get { return 24 + IntPtr.Size; } }

        /// <summary>
        /// The devInfo argument is ignored, so every interface of the set is enumerated. On
        /// Windows, a devInfo element restricts the enumeration to that one device.
        /// </summary>
        private static int SetupDiEnumDeviceInterfaces(IntPtr set, IntPtr devInfo, IntPtr guid, uint index, IntPtr data)
        {
            try
            {
                lock (Bus.Sync)
                {
                    List<string> paths;
                    if (!deviceSets.TryGetValue((long)set, out paths))
                        return Fail(ERROR_INVALID_HANDLE);
                    if (guid == IntPtr.Zero || data == IntPtr.Zero)
                        return Fail(ERROR_INVALID_PARAMETER);
                    if (Marshal.ReadInt32(data) != InterfaceDataSize)
                        return Fail(ERROR_INVALID_USER_BUFFER);
                    if (ReadGuid(guid) != Bus.HidInterface || index >= paths.Count)
                        return Fail(ERROR_NO_MORE_ITEMS);
                    Marshal.Copy(Bus.HidInterface.ToByteArray(), 0, data + 4, 16);
                    Marshal.WriteInt32(data, 20, 1); // SPINT_ACTIVE
                    // The Reserved field carries index + 1, which SetupDiGetDeviceInterfaceDetail
                    // reads back to find the path. On Windows this field is opaque to callers.
                    Marshal.WriteIntPtr(data, 24, (IntPtr)(index + 1));
                    return 1;
                }
            }
            catch (Exception ex) { return Failed(ex); }
        }

        private static int SetupDiGetDeviceInterfaceDetail(int variant, IntPtr set, IntPtr data, IntPtr detail, uint size, IntPtr required, IntPtr devInfo)
        {
            try
            {
                string path;
                long index;
                lock (Bus.Sync)
                {
                    List<string> paths;
                    if (!deviceSets.TryGetValue((long)set, out paths))
                        return Fail(ERROR_INVALID_HANDLE);
                    if (data == IntPtr.Zero || Marshal.ReadInt32(data) != InterfaceDataSize)
                        return Fail(ERROR_INVALID_PARAMETER);
                    index = (long)Marshal.ReadIntPtr(data, 24) - 1;
                    if (index < 0 || index >= paths.Count)
                        return Fail(ERROR_INVALID_PARAMETER);
                    path = paths[(int)index];
                }
                // SP_DEVICE_INTERFACE_DETAIL_DATA { DWORD cbSize; TCHAR DevicePath[]; }, the path in the Auto encoding.
                byte[] text = AutoString(path);
                int needed = 4 + text.Length;
                if (required != IntPtr.Zero)
                    Marshal.WriteInt32(required, needed);
                if (detail == IntPtr.Zero)
                    return Fail(size == 0 ? ERROR_INSUFFICIENT_BUFFER : ERROR_INVALID_USER_BUFFER);
                int detailSize = IntPtr.Size == 8 ? 8 : 4 + Marshal.SystemDefaultCharSize;
                if (Marshal.ReadInt32(detail) != detailSize)
                    return Fail(ERROR_INVALID_USER_BUFFER);
                if (size < needed)
                    return Fail(ERROR_INSUFFICIENT_BUFFER);
                Marshal.Copy(text, 0, detail + 4, text.Length);
                if (devInfo != IntPtr.Zero)
                {
                    // SP_DEVINFO_DATA { DWORD cbSize; GUID ClassGuid; DWORD DevInst; ULONG_PTR Reserved; }
                    if (Marshal.ReadInt32(devInfo) != 24 + IntPtr.Size)
                        return Fail(ERROR_INVALID_USER_BUFFER);
                    Marshal.Copy(HidSetupClass.ToByteArray(), 0, devInfo + 4, 16);
                    // DevInst is set to index + 1, not to a configuration manager device instance
                    // as on Windows.
                    Marshal.WriteInt32(devInfo, 20, (int)index + 1);
                }
                return 1;
            }
            catch (Exception ex) { return Failed(ex); }
        }

        private static int SetupDiDestroyDeviceInfoList(IntPtr set)
        {
            lock (Bus.Sync)
                return deviceSets.Remove((long)set) ? 1 : Fail(ERROR_INVALID_HANDLE);
        }

        #endregion

        #region kernel32.dll

        // Opens the device's pseudo-terminal with a managed FileStream (Mono's FileStream accepts only handles that
        // Mono opened), and hands its handle over: the stream gives it up and is never finalized.
        private static IntPtr CreateFile(int variant, IntPtr name, uint access, uint share, IntPtr security, uint disposition, uint flags, IntPtr template)
        {
            try
            {
                string path = ReadString(variant, name);
                lock (Bus.Sync)
                {
                    HidPort port = path == null ? null : Bus.FindByPath(path);
                    if (port == null)
                    {
                        Fail(ERROR_FILE_NOT_FOUND);
                        return INVALID_HANDLE_VALUE;
                    }
                    FileStream stream = new FileStream(port.SlaveName, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite | FileShare.Delete, 1);
                    GC.SuppressFinalize(stream);
                    SafeFileHandle handle = stream.SafeFileHandle;
                    IntPtr value = handle.DangerousGetHandle();
                    handle.SetHandleAsInvalid();
                    return value;
                }
            }
            catch (Exception ex)
            {
                Failed(ex);
                return INVALID_HANDLE_VALUE;
            }
        }

        // CancelIo cancels what the calling thread started on the handle; under Mono a FileStream's asynchronous
        // reads run on pool threads, so there is never any, as on Windows when nothing is pending.
        private static int CancelIo(IntPtr handle)
        {
            return 1;
        }

        private static int CloseHandle(IntPtr handle)
        {
            try
            {
                new SafeFileHandle(handle, true).Dispose();
                return 1;
            }
            catch (Exception ex) { return Failed(ex); }
        }

        #endregion

        #region user32.dll

        private static IntPtr RegisterDeviceNotification(IntPtr recipient, IntPtr filter, uint flags)
        {
            try
            {
                if (filter == IntPtr.Zero)
                {
                    Fail(ERROR_INVALID_DATA);
                    return IntPtr.Zero;
                }
                // Only window recipients (DEVICE_NOTIFY_WINDOW_HANDLE) and device interface filters are served here.
                if ((flags & 1) == 0 && Marshal.ReadInt32(filter, 4) == 5)
                {
                    Guid? interfaceClass = (flags & 4) != 0 ? (Guid?)null : ReadGuid(filter + 12);
                    Bus.AddWindow(recipient, interfaceClass);
                }
                // A handle is returned for every recipient and filter type, but only window
                // recipients with device interface filters were recorded above. Other
                // registrations therefore succeed and never receive a notification.
                lock (Bus.Sync)
                    return (IntPtr)nextNotification++;
            }
            catch (Exception ex)
            {
                Failed(ex);
                return IntPtr.Zero;
            }
        }

        #endregion

        #region winscard.dll (handles in 32-bit ints, as 002 ObveRix/Utilities/SmartCard.cs declares them)

        private static int Code(uint code)
        {
            return unchecked((int)code);
        }

        private static int CommError(Exception ex)
        {
            Bus.Log(ex.ToString());
            return Code(SCARD_F_COMM_ERROR);
        }

        private static int SCardEstablishContext(int scope, IntPtr reserved1, IntPtr reserved2, IntPtr context)
        {
            if (scope != 0 && scope != 2)
                return Code(SCARD_E_INVALID_VALUE);
            if (context == IntPtr.Zero)
                return Code(SCARD_E_INVALID_PARAMETER);
            lock (Bus.Sync)
            {
                int id = ++nextSCard;
                contexts.Add(id);
                Marshal.WriteInt32(context, id);
            }
            return SCARD_S_SUCCESS;
        }

        private static int SCardReleaseContext(int context)
        {
            lock (Bus.Sync)
                return contexts.Remove(context) ? SCARD_S_SUCCESS : Code(SCARD_E_INVALID_HANDLE);
        }

        // Writes a list of names as a multi-string (W: UTF-16, A: the Ansi encoding); length in characters.
        private static int WriteMultiString(int variant, IEnumerable<string> names, IntPtr buffer, IntPtr length)
        {
            string multi = string.Concat(names.Select(n => n + "\0")) + "\0";
            byte[] bytes = variant == AnsiName ? Encoding.UTF8.GetBytes(multi) : Encoding.Unicode.GetBytes(multi);
            int needed = variant == AnsiName ? bytes.Length : multi.Length;
            if (length == IntPtr.Zero)
                return Code(SCARD_E_INVALID_PARAMETER);
            if (buffer == IntPtr.Zero)
            {
                Marshal.WriteInt32(length, needed);
                return SCARD_S_SUCCESS;
            }
            if (Marshal.ReadInt32(length) < needed)
            {
                Marshal.WriteInt32(length, needed);
                return Code(SCARD_E_INSUFFICIENT_BUFFER);
            }
            Marshal.Copy(bytes, 0, buffer, bytes.Length);
            Marshal.WriteInt32(length, needed);
            return SCARD_S_SUCCESS;
        }

        private static int SCardListReaders(int variant, int context, IntPtr groups, IntPtr readers, IntPtr length)
        {
            try
            {
                Bus.Scan();
                lock (Bus.Sync)
                {
                    if (!contexts.Contains(context))
                        return Code(SCARD_E_INVALID_HANDLE);
                    List<string> names = Bus.Readers().Select(r => r.Name).ToList();
                    if (names.Count == 0)
                        return Code(SCARD_E_NO_READERS_AVAILABLE);
                    return WriteMultiString(variant, names, readers, length);
                }
            }
            catch (Exception ex) { return CommError(ex); }
        }

        private static int SCardConnect(int variant, int context, IntPtr reader, int share, int protocols, IntPtr card, IntPtr protocol)
        {
            try
            {
                string name = ReadString(variant, reader);
                Bus.Scan();
                lock (Bus.Sync)
                {
                    if (!contexts.Contains(context))
                        return Code(SCARD_E_INVALID_HANDLE);
                    if (card == IntPtr.Zero || protocol == IntPtr.Zero || name == null)
                        return Code(SCARD_E_INVALID_PARAMETER);
                    PcscReader found = Bus.Readers().FirstOrDefault(r => r.Name == name);
                    if (found == null)
                        return Code(SCARD_E_UNKNOWN_READER);
                    // Share modes other than direct are not enforced: unlike winscard, an
                    // exclusive connection does not block a second one. When both protocols are
                    // offered, T0 is chosen.
                    if (share != SCARD_SHARE_DIRECT && (protocols & (SCARD_PROTOCOL_T0 | SCARD_PROTOCOL_T1)) == 0)
                        return Code(SCARD_E_INVALID_VALUE);
                    if (found.Card == null)
                        return Code(SCARD_W_REMOVED_CARD);
                    CardHandle handle = new CardHandle { Reader = found, Generation = found.Generation };
                    handle.Protocol = (protocols & SCARD_PROTOCOL_T0) != 0 ? SCARD_PROTOCOL_T0 : SCARD_PROTOCOL_T1;
                    try { handle.Atr = found.Card.Atr(); }
                    catch (Exception ex)
                    {
                        Bus.Log("pcsc-" + name + ": " + ex.Message);
                        return Code(SCARD_W_UNRESPONSIVE_CARD);
                    }
                    int id = ++nextSCard;
                    cards.Add(id, handle);
                    Marshal.WriteInt32(card, id);
                    Marshal.WriteInt32(protocol, handle.Protocol);
                    return SCARD_S_SUCCESS;
                }
            }
            catch (Exception ex) { return CommError(ex); }
        }

        private static int SCardDisconnect(int card, int disposition)
        {
            lock (Bus.Sync)
                return cards.Remove(card) ? SCARD_S_SUCCESS : Code(SCARD_E_INVALID_HANDLE);
        }

        // The card behind a handle, or the error: gone when its reader went or its card was taken out since Connect.
        private static CardHandle CardOf(int card, out int error)
        {
            CardHandle handle;
            error = 0;
            if (!cards.TryGetValue(card, out handle))
                error = Code(SCARD_E_INVALID_HANDLE);
            else if (!Bus.Readers().Contains(handle.Reader) || handle.Reader.Generation != handle.Generation || handle.Reader.Card == null)
                error = Code(SCARD_W_REMOVED_CARD);
            return error == 0 ? handle : null;
        }

        private static int SCardStatus(int variant, int card, IntPtr name, IntPtr nameLength, IntPtr state, IntPtr protocol, IntPtr atr, IntPtr atrLength)
        {
            try
            {
                lock (Bus.Sync)
                {
                    int error;
                    CardHandle handle = CardOf(card, out error);
                    if (handle == null)
                        return error;
                    if (nameLength != IntPtr.Zero)
                    {
                        error = WriteMultiString(variant, new[] { handle.Reader.Name }, name, nameLength);
                        if (error != 0)
                            return error;
                    }
                    // The state is always reported as SCARD_SPECIFIC, whatever the card is doing.
                    if (state != IntPtr.Zero)
                        Marshal.WriteInt32(state, SCARD_SPECIFIC);
                    if (protocol != IntPtr.Zero)
                        Marshal.WriteInt32(protocol, handle.Protocol);
                    if (atrLength != IntPtr.Zero)
                    {
                        if (atr != IntPtr.Zero && Marshal.ReadInt32(atrLength) < handle.Atr.Length)
                            return Code(SCARD_E_INSUFFICIENT_BUFFER);
                        if (atr != IntPtr.Zero)
                            Marshal.Copy(handle.Atr, 0, atr, handle.Atr.Length);
                        Marshal.WriteInt32(atrLength, handle.Atr.Length);
                    }
                    return SCARD_S_SUCCESS;
                }
            }
            catch (Exception ex) { return CommError(ex); }
        }

        private static int SCardTransmit(int card, IntPtr sendPci, IntPtr send, int sendLength, IntPtr recvPci, IntPtr recv, IntPtr recvLength)
        {
            try
            {
                lock (Bus.Sync)
                {
                    int error;
                    CardHandle handle = CardOf(card, out error);
                    if (handle == null)
                        return error;
                    // The PCI structures are only checked for null. Their protocol is not compared
                    // with the connection's, and recvPci is never written.
                    if (sendPci == IntPtr.Zero || send == IntPtr.Zero || sendLength <= 0 || recv == IntPtr.Zero || recvLength == IntPtr.Zero)
                        return Code(SCARD_E_INVALID_PARAMETER);
                    byte[] apdu = new byte[sendLength];
                    Marshal.Copy(send, apdu, 0, sendLength);
                    byte[] response = handle.Reader.Card.Transmit(apdu);
                    if (response.Length > Marshal.ReadInt32(recvLength))
                        return Code(SCARD_E_INSUFFICIENT_BUFFER);
                    Marshal.Copy(response, 0, recv, response.Length);
                    Marshal.WriteInt32(recvLength, response.Length);
                    return SCARD_S_SUCCESS;
                }
            }
            catch (Exception ex) { return CommError(ex); }
        }

        #endregion

        #region shell32.dll

        // CSIDL_COMMON_DOCUMENTS is the folder CommonDocuments under STANDIN_DIR (created here).
        private static int SHGetFolderPath(int variant, IntPtr owner, int folder, IntPtr token, uint flags, IntPtr path)
        {
            try
            {
                // Flag bits above the low byte, such as CSIDL_FLAG_CREATE, are masked off. Any
                // folder but CSIDL_COMMON_DOCUMENTS fails with E_INVALIDARG, whereas Windows also
                // resolves the other CSIDL folders.
                if ((folder & 0xFF) != CSIDL_COMMON_DOCUMENTS || path == IntPtr.Zero)
                    return Code(E_INVALIDARG);
                string root = Environment.GetEnvironmentVariable("STANDIN_DIR");
                if (string.IsNullOrEmpty(root))
                    return Code(E_FAIL);
                string documents = Path.Combine(Path.GetFullPath(root), "CommonDocuments");
                Directory.CreateDirectory(documents);
                byte[] text = variant == WideName ? Encoding.Unicode.GetBytes(documents + "\0") : Encoding.UTF8.GetBytes(documents + "\0");
                if (documents.Length >= MAX_PATH)
                    return Code(E_FAIL);
                Marshal.Copy(text, 0, path, text.Length);
                return 0;
            }
            catch (Exception ex)
            {
                Bus.Log(ex.ToString());
                return Code(E_FAIL);
            }
        }

        #endregion
    }
}
