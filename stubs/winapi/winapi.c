/*
 * Stand-in for the Windows DLLs that the project calls through P/Invoke: hid.dll, setupapi.dll, kernel32.dll
 * (CreateFile, CancelIo, CloseHandle), user32.dll (RegisterDeviceNotification), winscard.dll (SCard*) and
 * shell32.dll (SHGetFolderPath). stubs/mono.config maps those DLL names to this library.
 *
 * Each export has the Windows signature as Mono marshals it on 64-bit Linux and only forwards the call to the
 * managed stand-in (StandIn.WinApi in StandIn.exe, found beside this library). On the first call from an
 * application domain the assembly is loaded into that domain through Mono's embedding API (exported by the mono
 * executable) and StandIn.WinApi.Register(IntPtr table) fills the table with function pointers. The managed side
 * reports a Win32 error code through slot 0; it becomes errno, which Mono hands to Marshal.GetLastWin32Error.
 *
 * One more entry stands in for a serial port's modem lines (standin_set_signal, below).
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/ioctl.h>

/* Slots of the table; StandIn/WinApi.cs uses the same numbers. */
enum {
    S_SETERROR = 0,
    S_HIDGUID, S_HIDATTRIBUTES, S_HIDSTRING, S_HIDFLUSH,
    S_CLASSDEVS, S_ENUMINTERFACES, S_INTERFACEDETAIL, S_DESTROYLIST,
    S_CREATEFILE, S_CANCELIO, S_CLOSEHANDLE,
    S_REGISTERNOTIFICATION,
    S_ESTABLISHCONTEXT, S_RELEASECONTEXT, S_LISTREADERS, S_CONNECT, S_DISCONNECT, S_STATUS, S_TRANSMIT,
    S_FOLDERPATH,
    S_COUNT
};

/* Which exported name was called: the plain name, the A or the W variant. */
enum { V_PLAIN = 0, V_A = 1, V_W = 2 };

typedef struct _MonoDomain MonoDomain;
typedef struct _MonoAssembly MonoAssembly;
typedef struct _MonoImage MonoImage;
typedef struct _MonoClass MonoClass;
typedef struct _MonoMethod MonoMethod;
typedef struct _MonoObject MonoObject;

static MonoDomain *(*p_domain_get)(void);
static int32_t (*p_domain_get_id)(MonoDomain *);
static MonoAssembly *(*p_domain_assembly_open)(MonoDomain *, const char *);
static MonoImage *(*p_assembly_get_image)(MonoAssembly *);
static MonoClass *(*p_class_from_name)(MonoImage *, const char *, const char *);
static MonoMethod *(*p_class_get_method_from_name)(MonoClass *, const char *, int);
static MonoObject *(*p_runtime_invoke)(MonoMethod *, void *, void **, MonoObject **);
static void *(*p_object_to_string)(MonoObject *, MonoObject **);
static char *(*p_string_to_utf8)(void *);

static __thread int last_error;

static void set_error(int32_t code)
{
    last_error = code;
}

/* One table per application domain (by domain id); a domain that is unloaded just leaves its entry unused. */
#define MAX_DOMAINS 32
static struct { int32_t id; void *fn[S_COUNT]; } domains[MAX_DOMAINS];
static int domain_count;
static pthread_mutex_t load_lock = PTHREAD_MUTEX_INITIALIZER;

static void fail(const char *what)
{
    fprintf(stderr, "libwinapi: %s\n", what);
    abort();
}

static void resolve(void **p, const char *name)
{
    *p = dlsym(RTLD_DEFAULT, name);
    if (!*p)
        fail(name);
}

static void load_into(MonoDomain *domain, void **table)
{
    Dl_info info;
    char path[4096];
    char *slash;
    MonoAssembly *assembly;
    MonoClass *klass;
    MonoMethod *method;
    MonoObject *exc = NULL;
    void *args[1];

    if (!dladdr((void *)set_error, &info) || !info.dli_fname)
        fail("dladdr found no path for libwinapi.so");
    snprintf(path, sizeof path, "%s", info.dli_fname);
    slash = strrchr(path, '/');
    snprintf(slash ? slash + 1 : path, sizeof path - (slash ? (size_t)(slash + 1 - path) : 0), "StandIn.exe");

    assembly = p_domain_assembly_open(domain, path);
    if (!assembly)
        fail("cannot load StandIn.exe beside libwinapi.so");
    klass = p_class_from_name(p_assembly_get_image(assembly), "StandIn", "WinApi");
    method = klass ? p_class_get_method_from_name(klass, "Register", 1) : NULL;
    if (!method)
        fail("StandIn.WinApi.Register(IntPtr) not found");

    table[S_SETERROR] = (void *)set_error;
    args[0] = &table;
    p_runtime_invoke(method, NULL, args, &exc);
    if (exc) {
        void *text = p_object_to_string(exc, NULL);
        fprintf(stderr, "libwinapi: StandIn.WinApi.Register threw: %s\n", text ? p_string_to_utf8(text) : "?");
        abort();
    }
}

static void **table(void)
{
    MonoDomain *domain;
    int32_t id;
    int i, n;

    if (!__atomic_load_n(&p_domain_get, __ATOMIC_ACQUIRE)) {
        pthread_mutex_lock(&load_lock);
        if (!p_runtime_invoke) {
            resolve((void **)&p_domain_get_id, "mono_domain_get_id");
            resolve((void **)&p_domain_assembly_open, "mono_domain_assembly_open");
            resolve((void **)&p_assembly_get_image, "mono_assembly_get_image");
            resolve((void **)&p_class_from_name, "mono_class_from_name");
            resolve((void **)&p_class_get_method_from_name, "mono_class_get_method_from_name");
            resolve((void **)&p_object_to_string, "mono_object_to_string");
            resolve((void **)&p_string_to_utf8, "mono_string_to_utf8");
            resolve((void **)&p_runtime_invoke, "mono_runtime_invoke");
            __atomic_store_n(&p_domain_get, (MonoDomain * (*)(void)) dlsym(RTLD_DEFAULT, "mono_domain_get"),
                             __ATOMIC_RELEASE);
            if (!p_domain_get)
                fail("mono_domain_get");
        }
        pthread_mutex_unlock(&load_lock);
    }

    domain = p_domain_get();
    id = p_domain_get_id(domain);
    n = __atomic_load_n(&domain_count, __ATOMIC_ACQUIRE);
    for (i = 0; i < n; i++)
        if (domains[i].id == id)
            return domains[i].fn;

    pthread_mutex_lock(&load_lock);
    for (i = 0; i < domain_count; i++)
        if (domains[i].id == id)
            break;
    if (i == domain_count) {
        if (i == MAX_DOMAINS)
            fail("too many application domains");
        domains[i].id = id;
        load_into(domain, domains[i].fn);
        __atomic_store_n(&domain_count, i + 1, __ATOMIC_RELEASE);
    }
    pthread_mutex_unlock(&load_lock);
    return domains[i].fn;
}

/* Calls slot S with the given arguments and turns the managed side's error code into errno. */
#define FORWARD(RET, S, TYPES, ...)                                                                                    \
    do {                                                                                                               \
        RET (*fn_) TYPES = (RET(*) TYPES)table()[S];                                                                   \
        RET result_;                                                                                                   \
        last_error = 0;                                                                                                \
        result_ = fn_(__VA_ARGS__);                                                                                    \
        errno = last_error;                                                                                            \
        return result_;                                                                                                \
    } while (0)

#define EXPORT __attribute__((visibility("default")))

/* hid.dll */

EXPORT void HidD_GetHidGuid(void *guid)
{
    void (*fn)(void *) = (void (*)(void *))table()[S_HIDGUID];
    last_error = 0;
    fn(guid);
    errno = last_error;
}

EXPORT int32_t HidD_GetAttributes(intptr_t handle, void *attributes)
{
    FORWARD(int32_t, S_HIDATTRIBUTES, (intptr_t, void *), handle, attributes);
}

/* which: 0 product, 1 manufacturer, 2 serial number */
#define HID_STRING(NAME, WHICH)                                                                                        \
    EXPORT int32_t NAME(intptr_t handle, void *buffer, uint32_t length)                                                \
    {                                                                                                                  \
        FORWARD(int32_t, S_HIDSTRING, (int32_t, intptr_t, void *, uint32_t), WHICH, handle, buffer, length);           \
    }                                                                                                                  \
    EXPORT int32_t NAME##A(intptr_t handle, void *buffer, uint32_t length) { return NAME(handle, buffer, length); }    \
    EXPORT int32_t NAME##W(intptr_t handle, void *buffer, uint32_t length) { return NAME(handle, buffer, length); }

HID_STRING(HidD_GetProductString, 0)
HID_STRING(HidD_GetManufacturerString, 1)
HID_STRING(HidD_GetSerialNumberString, 2)

EXPORT int32_t HidD_FlushQueue(intptr_t handle)
{
    FORWARD(int32_t, S_HIDFLUSH, (intptr_t), handle);
}

/* setupapi.dll */

static intptr_t class_devs(int32_t variant, void *guid, void *enumerator, intptr_t parent, uint32_t flags)
{
    FORWARD(intptr_t, S_CLASSDEVS, (int32_t, void *, void *, intptr_t, uint32_t), variant, guid, enumerator, parent,
            flags);
}
EXPORT intptr_t SetupDiGetClassDevs(void *g, void *e, intptr_t p, uint32_t f) { return class_devs(V_PLAIN, g, e, p, f); }
EXPORT intptr_t SetupDiGetClassDevsA(void *g, void *e, intptr_t p, uint32_t f) { return class_devs(V_A, g, e, p, f); }
EXPORT intptr_t SetupDiGetClassDevsW(void *g, void *e, intptr_t p, uint32_t f) { return class_devs(V_W, g, e, p, f); }

EXPORT int32_t SetupDiEnumDeviceInterfaces(intptr_t set, void *devinfo, void *guid, uint32_t index, void *data)
{
    FORWARD(int32_t, S_ENUMINTERFACES, (intptr_t, void *, void *, uint32_t, void *), set, devinfo, guid, index, data);
}

static int32_t interface_detail(int32_t variant, intptr_t set, void *data, void *detail, uint32_t size,
                                uint32_t *required, void *devinfo)
{
    FORWARD(int32_t, S_INTERFACEDETAIL, (int32_t, intptr_t, void *, void *, uint32_t, uint32_t *, void *), variant, set,
            data, detail, size, required, devinfo);
}
EXPORT int32_t SetupDiGetDeviceInterfaceDetail(intptr_t s, void *d, void *o, uint32_t n, uint32_t *r, void *i)
{
    return interface_detail(V_PLAIN, s, d, o, n, r, i);
}
EXPORT int32_t SetupDiGetDeviceInterfaceDetailA(intptr_t s, void *d, void *o, uint32_t n, uint32_t *r, void *i)
{
    return interface_detail(V_A, s, d, o, n, r, i);
}
EXPORT int32_t SetupDiGetDeviceInterfaceDetailW(intptr_t s, void *d, void *o, uint32_t n, uint32_t *r, void *i)
{
    return interface_detail(V_W, s, d, o, n, r, i);
}

EXPORT int32_t SetupDiDestroyDeviceInfoList(intptr_t set)
{
    FORWARD(int32_t, S_DESTROYLIST, (intptr_t), set);
}

/* kernel32.dll */

static intptr_t create_file(int32_t variant, void *name, uint32_t access, uint32_t share, void *security,
                            uint32_t disposition, uint32_t flags, intptr_t template_file)
{
    FORWARD(intptr_t, S_CREATEFILE, (int32_t, void *, uint32_t, uint32_t, void *, uint32_t, uint32_t, intptr_t), variant,
            name, access, share, security, disposition, flags, template_file);
}
EXPORT intptr_t CreateFile(void *n, uint32_t a, uint32_t s, void *sa, uint32_t d, uint32_t f, intptr_t t)
{
    return create_file(V_PLAIN, n, a, s, sa, d, f, t);
}
EXPORT intptr_t CreateFileA(void *n, uint32_t a, uint32_t s, void *sa, uint32_t d, uint32_t f, intptr_t t)
{
    return create_file(V_A, n, a, s, sa, d, f, t);
}
EXPORT intptr_t CreateFileW(void *n, uint32_t a, uint32_t s, void *sa, uint32_t d, uint32_t f, intptr_t t)
{
    return create_file(V_W, n, a, s, sa, d, f, t);
}

EXPORT int32_t CancelIo(intptr_t handle)
{
    FORWARD(int32_t, S_CANCELIO, (intptr_t), handle);
}

EXPORT int32_t CloseHandle(intptr_t handle)
{
    FORWARD(int32_t, S_CLOSEHANDLE, (intptr_t), handle);
}

/* user32.dll */

EXPORT intptr_t RegisterDeviceNotification(intptr_t recipient, void *filter, uint32_t flags)
{
    FORWARD(intptr_t, S_REGISTERNOTIFICATION, (intptr_t, void *, uint32_t), recipient, filter, flags);
}
EXPORT intptr_t RegisterDeviceNotificationA(intptr_t r, void *f, uint32_t l) { return RegisterDeviceNotification(r, f, l); }
EXPORT intptr_t RegisterDeviceNotificationW(intptr_t r, void *f, uint32_t l) { return RegisterDeviceNotification(r, f, l); }

/* winscard.dll, as 002 ObveRix/Utilities/SmartCard.cs declares it: handles and DWORDs in 32-bit ints */

EXPORT int32_t SCardEstablishContext(int32_t scope, void *reserved1, void *reserved2, int32_t *context)
{
    FORWARD(int32_t, S_ESTABLISHCONTEXT, (int32_t, void *, void *, int32_t *), scope, reserved1, reserved2, context);
}

EXPORT int32_t SCardReleaseContext(int32_t context)
{
    FORWARD(int32_t, S_RELEASECONTEXT, (int32_t), context);
}

static int32_t list_readers(int32_t variant, int32_t context, void *groups, void *readers, int32_t *length)
{
    FORWARD(int32_t, S_LISTREADERS, (int32_t, int32_t, void *, void *, int32_t *), variant, context, groups, readers,
            length);
}
EXPORT int32_t SCardListReaders(int32_t c, void *g, void *r, int32_t *n) { return list_readers(V_PLAIN, c, g, r, n); }
EXPORT int32_t SCardListReadersA(int32_t c, void *g, void *r, int32_t *n) { return list_readers(V_A, c, g, r, n); }
EXPORT int32_t SCardListReadersW(int32_t c, void *g, void *r, int32_t *n) { return list_readers(V_W, c, g, r, n); }

static int32_t connect_card(int32_t variant, int32_t context, void *reader, int32_t share, int32_t protocols,
                            int32_t *card, int32_t *protocol)
{
    FORWARD(int32_t, S_CONNECT, (int32_t, int32_t, void *, int32_t, int32_t, int32_t *, int32_t *), variant, context,
            reader, share, protocols, card, protocol);
}
EXPORT int32_t SCardConnect(int32_t c, void *r, int32_t s, int32_t p, int32_t *h, int32_t *a)
{
    return connect_card(V_PLAIN, c, r, s, p, h, a);
}
EXPORT int32_t SCardConnectA(int32_t c, void *r, int32_t s, int32_t p, int32_t *h, int32_t *a)
{
    return connect_card(V_A, c, r, s, p, h, a);
}
EXPORT int32_t SCardConnectW(int32_t c, void *r, int32_t s, int32_t p, int32_t *h, int32_t *a)
{
    return connect_card(V_W, c, r, s, p, h, a);
}

EXPORT int32_t SCardDisconnect(int32_t card, int32_t disposition)
{
    FORWARD(int32_t, S_DISCONNECT, (int32_t, int32_t), card, disposition);
}

static int32_t card_status(int32_t variant, int32_t card, void *name, int32_t *name_length, int32_t *state,
                           int32_t *protocol, uint8_t *atr, int32_t *atr_length)
{
    FORWARD(int32_t, S_STATUS, (int32_t, int32_t, void *, int32_t *, int32_t *, int32_t *, uint8_t *, int32_t *), variant,
            card, name, name_length, state, protocol, atr, atr_length);
}
EXPORT int32_t SCardStatus(int32_t c, void *n, int32_t *l, int32_t *s, int32_t *p, uint8_t *a, int32_t *al)
{
    return card_status(V_PLAIN, c, n, l, s, p, a, al);
}
EXPORT int32_t SCardStatusA(int32_t c, void *n, int32_t *l, int32_t *s, int32_t *p, uint8_t *a, int32_t *al)
{
    return card_status(V_A, c, n, l, s, p, a, al);
}
EXPORT int32_t SCardStatusW(int32_t c, void *n, int32_t *l, int32_t *s, int32_t *p, uint8_t *a, int32_t *al)
{
    return card_status(V_W, c, n, l, s, p, a, al);
}

EXPORT int32_t SCardTransmit(int32_t card, void *send_pci, uint8_t *send, int32_t send_length, void *recv_pci,
                             uint8_t *recv, int32_t *recv_length)
{
    FORWARD(int32_t, S_TRANSMIT, (int32_t, void *, uint8_t *, int32_t, void *, uint8_t *, int32_t *), card, send_pci,
            send, send_length, recv_pci, recv, recv_length);
}

/* shell32.dll */

static int32_t folder_path(int32_t variant, intptr_t owner, int32_t folder, intptr_t token, uint32_t flags, void *path)
{
    FORWARD(int32_t, S_FOLDERPATH, (int32_t, intptr_t, int32_t, intptr_t, uint32_t, void *), variant, owner, folder,
            token, flags, path);
}
EXPORT int32_t SHGetFolderPath(intptr_t o, int32_t f, intptr_t t, uint32_t l, void *p) { return folder_path(V_PLAIN, o, f, t, l, p); }
EXPORT int32_t SHGetFolderPathA(intptr_t o, int32_t f, intptr_t t, uint32_t l, void *p) { return folder_path(V_A, o, f, t, l, p); }
EXPORT int32_t SHGetFolderPathW(intptr_t o, int32_t f, intptr_t t, uint32_t l, void *p) { return folder_path(V_W, o, f, t, l, p); }

/*
 * Serial port modem lines. Mono's SerialPort (System.dll -> MonoPosixHelper set_signal) sets RTS (and DTR) when it
 * opens a port; the serial download device stand-in is a pseudo-terminal, which has no modem lines, and this Mono's
 * set_signal then fails with ENOTTY ("Inappropriate ioctl for device") instead of succeeding as later Mono versions
 * do for pseudo-terminals. stubs/mono.config maps MonoPosixHelper's set_signal here: success for a terminal without
 * modem lines, Mono's own set_signal for anything else.
 */
EXPORT int32_t standin_set_signal(int32_t fd, int32_t signal, int32_t value)
{
    static int32_t (*real)(int32_t, int32_t, int32_t);
    int bits;

    if (ioctl(fd, TIOCMGET, &bits) == -1 && (errno == ENOTTY || errno == EINVAL))
        return 1;
    if (!real) {
        void *helper = dlopen("libMonoPosixHelper.so", RTLD_LAZY | RTLD_NOLOAD);
        real = helper ? (int32_t(*)(int32_t, int32_t, int32_t))dlsym(helper, "set_signal") : NULL;
        if (!real)
            return -1;
    }
    return real(fd, signal, value);
}
