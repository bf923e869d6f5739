/* Stand-in for the Windows calls that brivatro.MYSQL makes through DllImport: user32's
 * FindWindow, PostMessage and AnimateWindow on X11, and winInet's InternetGetConnectedState on
 * the machine's network interfaces. Built as libuser32.so and libwinInet.so, which Mono loads for
 * DllImport("user32"), ("user32.dll") and ("winInet.dll"). A window handle here is an X11 window id.
 * Also built as libole32.so for the CoCreateInstance that Mono calls when the export creates Excel
 * by class id: no Excel is installed, but Mono 6.8 aborts on a failing HRESULT there, so the class
 * is handed back as an object with no interface but IUnknown, and the cast to Excel fails instead. */
#include <X11/Xlib.h>
#include <ifaddrs.h>
#include <net/if.h>
#include <string.h>

#define WM_CLOSE 0x0010
#define AW_HIDE 0x00010000
#define INTERNET_CONNECTION_LAN 2

static Display *display;

static Display *open_display(void)
{
    if (!display)
        display = XOpenDisplay(NULL);
    return display;
}

/* The window under the root whose _NET_WM_NAME (UTF-8) equals caption; 0 when none. */
void *FindWindow(const char *class_name, const char *caption)
{
    Display *d = open_display();
    Window root, parent, *children = NULL, found = 0;
    unsigned int count, i;
    (void)class_name;
    if (!d || !caption || !XQueryTree(d, DefaultRootWindow(d), &root, &parent, &children, &count))
        return 0;
    Atom name_atom = XInternAtom(d, "_NET_WM_NAME", False);
    for (i = 0; i < count && !found; i++) {
        Atom type;
        int format;
        unsigned long items, after;
        unsigned char *name = NULL;
        if (XGetWindowProperty(d, children[i], name_atom, 0, 1024, False, AnyPropertyType,
                               &type, &format, &items, &after, &name) == Success && name) {
            if (format == 8 && strlen(caption) == items && memcmp(name, caption, items) == 0)
                found = children[i];
            XFree(name);
        }
    }
    if (children)
        XFree(children);
    return (void *)found;
}

/* WM_CLOSE becomes a WM_PROTOCOLS / WM_DELETE_WINDOW client message; nonzero when sent. */
int PostMessage(void *hwnd, int msg, void *wparam, void *lparam)
{
    Display *d = open_display();
    XEvent ev;
    (void)wparam;
    (void)lparam;
    if (!d || !hwnd || msg != WM_CLOSE)
        return 0;
    memset(&ev, 0, sizeof ev);
    ev.xclient.type = ClientMessage;
    ev.xclient.window = (Window)hwnd;
    ev.xclient.message_type = XInternAtom(d, "WM_PROTOCOLS", False);
    ev.xclient.format = 32;
    ev.xclient.data.l[0] = XInternAtom(d, "WM_DELETE_WINDOW", False);
    ev.xclient.data.l[1] = CurrentTime;
    int sent = XSendEvent(d, (Window)hwnd, False, NoEventMask, &ev);
    XFlush(d);
    return sent != 0;
}

/* Unmaps (AW_HIDE) or maps the top-level window that holds hwnd, without animation. */
int AnimateWindow(void *hwnd, int time, int flags)
{
    Display *d = open_display();
    Window window = (Window)hwnd, root, parent, *children;
    unsigned int count;
    (void)time;
    if (!d || !hwnd)
        return 0;
    while (XQueryTree(d, window, &root, &parent, &children, &count)) {
        if (children)
            XFree(children);
        if (parent == root)
            break;
        window = parent;
    }
    if (flags & AW_HIDE)
        XUnmapWindow(d, window);
    else
        XMapRaised(d, window);
    XSync(d, False);
    return 1;
}

/* True with flag INTERNET_CONNECTION_LAN when an interface other than loopback is up and running. */
int InternetGetConnectedState(int *flag, int reserved)
{
    struct ifaddrs *list, *item;
    int connected = 0;
    (void)reserved;
    if (getifaddrs(&list) != 0)
        return 0;
    for (item = list; item; item = item->ifa_next)
        if ((item->ifa_flags & IFF_UP) && (item->ifa_flags & IFF_RUNNING) && !(item->ifa_flags & IFF_LOOPBACK))
            connected = 1;
    freeifaddrs(list);
    if (connected && flag)
        *flag = INTERNET_CONNECTION_LAN;
    return connected;
}

static const unsigned char IID_IUnknown[16] = {0, 0, 0, 0, 0, 0, 0, 0, 0xC0, 0, 0, 0, 0, 0, 0, 0x46};

typedef struct unknown { void **vtable; } unknown;

static int query_interface(unknown *self, const unsigned char *iid, void **object)
{
    *object = memcmp(iid, IID_IUnknown, 16) == 0 ? self : NULL;
    return *object ? 0 : (int)0x80004002; /* E_NOINTERFACE */
}

static unsigned int add_ref_or_release(unknown *self)
{
    (void)self;
    return 1;
}

static void *unknown_vtable[] = {(void *)query_interface, (void *)add_ref_or_release, (void *)add_ref_or_release};
static unknown no_excel = {unknown_vtable};

int CoCreateInstance(const void *clsid, void *outer, unsigned int context, const void *iid, void **object)
{
    (void)clsid;
    (void)outer;
    (void)context;
    (void)iid;
    *object = &no_excel;
    return 0;
}
