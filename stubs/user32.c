/*
 * Stand-in for the Windows user32.dll functions that BZComponent imports, for Mono on X11.
 * Loaded through the dllmap in BZComponent.dll.config. Under Mono a control's Handle is its
 * X window.
 * - BeginPaint/EndPaint: a libgdiplus graphics for the window (Graphics.FromHdc accepts it as an
 *   HDC), the window's rectangle as the paint rectangle, and the window marked painted through
 *   Mono's embedding API (Hwnd.expose_pending = false, ClearInvalidArea()).
 * - SendMessage: DTM_GETDATETIMEPICKERINFO gives the drop-down button's rectangle at the right.
 * - ShowWindow/SetForegroundWindow: map and raise the window.
 * - SetWindowsHookEx/CallNextHookEx/UnhookWindowsHookEx: keep the low-level keyboard hook's
 *   procedure; user32stub_feed_key() hands it a key event as the Win32 hook record, and a run
 *   can feed it lines "down VK" / "up VK" through the file or FIFO named by USER32_STUB_KEYS, 30 ms apart.
 */
#include <X11/Xlib.h>
#include <dlfcn.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <time.h>
#include <unistd.h>

typedef struct { int left, top, right, bottom; } RECT;
typedef struct { void *hdc; int fErase; RECT rcPaint; int fRestore, fIncUpdate; int reserved[8]; } PAINTSTRUCT;
typedef struct { int cbSize; RECT rcCheck; int stateCheck; RECT rcButton; int stateButton; void *hwndEdit, *hwndUD, *hwndDropDown; } DATETIMEPICKERINFO;
typedef struct { uint32_t vkCode, scanCode, flags, time; uintptr_t dwExtraInfo; } KBDLLHOOKSTRUCT;
typedef intptr_t (*HOOKPROC)(int, intptr_t, KBDLLHOOKSTRUCT *);

/* Mono's embedding API, found in the running mono process. */
typedef struct _MonoObject MonoObject;
extern void *mono_image_loaded(const char *name) __attribute__((weak));
extern void *mono_class_from_name(void *image, const char *ns, const char *name) __attribute__((weak));
extern void *mono_class_get_method_from_name(void *klass, const char *name, int argc) __attribute__((weak));
extern void *mono_class_get_field_from_name(void *klass, const char *name) __attribute__((weak));
extern MonoObject *mono_runtime_invoke(void *method, void *obj, void **params, MonoObject **exc) __attribute__((weak));
extern void mono_field_set_value(MonoObject *obj, void *field, void *value) __attribute__((weak));

static Display *display;
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static HOOKPROC keyboard_proc;

static Display *get_display(void)
{
	pthread_mutex_lock(&lock);
	if (!display) {
		XInitThreads();
		display = XOpenDisplay(NULL);
	}
	pthread_mutex_unlock(&lock);
	return display;
}

/* What Mono's own PaintEventStart does for a window: it is no longer waiting for a paint. */
static void validate(void *hwnd)
{
	void *image, *klass;
	if (!mono_image_loaded || !(image = mono_image_loaded("System.Windows.Forms")))
		return;
	klass = mono_class_from_name(image, "System.Windows.Forms", "Hwnd");
	void *args[] = { &hwnd };
	MonoObject *obj = mono_runtime_invoke(mono_class_get_method_from_name(klass, "ObjectFromHandle", 1), NULL, args, NULL);
	if (!obj)
		return;
	unsigned char no = 0;
	mono_field_set_value(obj, mono_class_get_field_from_name(klass, "expose_pending"), &no);
	mono_runtime_invoke(mono_class_get_method_from_name(klass, "ClearInvalidArea", 0), obj, NULL, NULL);
}

static int window_size(void *hwnd, unsigned *width, unsigned *height)
{
	Window root;
	int x, y;
	unsigned border, depth;
	Display *d = get_display();
	*width = *height = 0;
	return d && hwnd && XGetGeometry(d, (Window)hwnd, &root, &x, &y, width, height, &border, &depth);
}

void *BeginPaint(void *hwnd, PAINTSTRUCT *ps)
{
	static int (*create)(Drawable, Display *, void **);
	unsigned width, height;
	void *graphics = NULL;
	memset(ps, 0, sizeof *ps);
	if (!create)
		create = (int (*)(Drawable, Display *, void **))dlsym(RTLD_DEFAULT, "GdipCreateFromXDrawable_linux");
	if (!create || !window_size(hwnd, &width, &height))
		return NULL;
	create((Drawable)hwnd, display, &graphics);
	ps->hdc = graphics;
	ps->rcPaint.right = (int)width;
	ps->rcPaint.bottom = (int)height;
	validate(hwnd);
	return graphics;
}

int EndPaint(void *hwnd, PAINTSTRUCT *ps)
{
	static int (*destroy)(void *);
	if (!destroy)
		destroy = (int (*)(void *))dlsym(RTLD_DEFAULT, "GdipDeleteGraphics");
	if (ps->hdc && destroy)
		destroy(ps->hdc);
	ps->hdc = NULL;
	if (display)
		XSync(display, False);
	return 1;
}

intptr_t SendMessage(void *hwnd, int msg, intptr_t wparam, void *lparam)
{
	unsigned width, height;
	if (msg == 0x100E && lparam && window_size(hwnd, &width, &height)) { /* DTM_GETDATETIMEPICKERINFO */
		DATETIMEPICKERINFO *info = lparam;
		int button = (int)height + 14;
		info->rcButton.left = (int)width - 1 - button;
		info->rcButton.top = 1;
		info->rcButton.right = (int)width - 1;
		info->rcButton.bottom = (int)height - 1;
	}
	return 0;
}
intptr_t SendMessageW(void *hwnd, int msg, intptr_t wparam, void *lparam) { return SendMessage(hwnd, msg, wparam, lparam); }

int ShowWindow(void *hwnd, int cmd)
{
	Display *d = get_display();
	if (!d || !hwnd)
		return 0;
	if (cmd)
		XMapWindow(d, (Window)hwnd);
	else
		XUnmapWindow(d, (Window)hwnd);
	XFlush(d);
	return 1;
}

int SetForegroundWindow(void *hwnd)
{
	Display *d = get_display();
	if (!d || !hwnd)
		return 0;
	XRaiseWindow(d, (Window)hwnd);
	XFlush(d);
	return 1;
}

/* Hands the hook one key event, as Windows does: wParam WM_KEYDOWN (0x100) or WM_KEYUP (0x101). */
intptr_t user32stub_feed_key(int msg, int vk)
{
	KBDLLHOOKSTRUCT rec = { (uint32_t)vk, 0, msg == 0x101 || msg == 0x105 ? 0x80u : 0u, (uint32_t)(clock() / (CLOCKS_PER_SEC / 1000)), 0 };
	HOOKPROC proc = keyboard_proc;
	return proc ? proc(0, msg, &rec) : 0;
}

static void *feed_from_file(void *path)
{
	char word[16];
	int vk;
	for (;;) {
		FILE *f = fopen(path, "r");
		if (!f)
			return NULL;
		while (fscanf(f, "%15s %d", word, &vk) == 2) {
			user32stub_feed_key(strcmp(word, "up") ? 0x100 : 0x101, vk);
			usleep(30000); /* typing pace: one key event a packet */
		}
		fclose(f);
		struct stat st;
		if (stat(path, &st) != 0 || !S_ISFIFO(st.st_mode))
			return NULL; /* a plain file plays once; a FIFO waits for its next writer */
	}
}

void *SetWindowsHookEx(int id, HOOKPROC proc, void *module, int thread)
{
	static pthread_t feeder;
	const char *keys = getenv("USER32_STUB_KEYS");
	if (id != 13) /* WH_KEYBOARD_LL */
		return NULL;
	if (keys && !keyboard_proc && !feeder)
		pthread_create(&feeder, NULL, feed_from_file, (void *)keys);
	keyboard_proc = proc;
	return (void *)1;
}
void *SetWindowsHookExW(int id, HOOKPROC proc, void *module, int thread) { return SetWindowsHookEx(id, proc, module, thread); }

intptr_t CallNextHookEx(void *hook, int code, intptr_t wparam, void *lparam) { return 0; }

int UnhookWindowsHookEx(void *hook)
{
	keyboard_proc = NULL;
	return 1;
}
