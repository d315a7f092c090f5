/* Stand-in for Windows' ole32.dll: the two calls ROTUtilities makes, GetRunningObjectTable and
 * CreateBindCtx. Nothing registers in a Running Object Table on this machine, so the table handed
 * out is a real COM object (IUnknown vtable) whose enumeration of running objects is empty.
 * Built as libole32.so, which Mono finds for [DllImport("ole32.dll")]. */
#include <stddef.h>
#include <string.h>

typedef int HRESULT;
typedef struct { unsigned int d1; unsigned short d2, d3; unsigned char d4[8]; } GUID;
#define S_OK 0
#define S_FALSE 1
#define E_NOTIMPL ((HRESULT)0x80004001)
#define E_NOINTERFACE ((HRESULT)0x80004002)
#define E_POINTER ((HRESULT)0x80004003)

typedef struct Object { void **vtable; } Object;

/* IUnknown: the objects are static, so reference counting has nothing to free. */
static HRESULT query_interface(Object *self, const GUID *iid, void **out) { (void)iid; *out = self; return S_OK; }
static unsigned int add_ref(Object *self) { (void)self; return 1; }
static unsigned int release(Object *self) { (void)self; return 1; }

/* IEnumMoniker: Next, Skip, Reset, Clone over no monikers. */
static Object empty_enum;
static HRESULT enum_next(Object *self, unsigned int count, void **items, unsigned int *fetched)
{
    (void)self;
    if (items && count) items[0] = NULL;
    if (fetched) *fetched = 0;
    return count == 0 ? S_OK : S_FALSE;
}
static HRESULT enum_skip(Object *self, unsigned int count) { (void)self; return count == 0 ? S_OK : S_FALSE; }
static HRESULT enum_reset(Object *self) { (void)self; return S_OK; }
static HRESULT enum_clone(Object *self, Object **out) { (void)self; *out = &empty_enum; return S_OK; }
static void *enum_vtable[] = { query_interface, add_ref, release, enum_next, enum_skip, enum_reset, enum_clone };
static Object empty_enum = { enum_vtable };

/* IRunningObjectTable: Register, Revoke, IsRunning, GetObject, GetTimeOfLastChange,
 * NoteChangeTime, EnumRunning. Nothing is running and nothing may register. */
static HRESULT rot_register(Object *s, int f, void *o, void *m, int *cookie) { (void)s; (void)f; (void)o; (void)m; *cookie = 0; return E_NOTIMPL; }
static HRESULT rot_revoke(Object *s, int cookie) { (void)s; (void)cookie; return E_NOTIMPL; }
static HRESULT rot_is_running(Object *s, void *m) { (void)s; (void)m; return S_FALSE; }
static HRESULT rot_get_object(Object *s, void *m, void **o) { (void)s; (void)m; *o = NULL; return S_FALSE; }
static HRESULT rot_get_time(Object *s, void *m, void *t) { (void)s; (void)m; memset(t, 0, 8); return S_FALSE; }
static HRESULT rot_note_time(Object *s, int cookie, void *t) { (void)s; (void)cookie; (void)t; return E_NOTIMPL; }
static HRESULT rot_enum_running(Object *s, Object **out) { (void)s; *out = &empty_enum; return S_OK; }
static void *rot_vtable[] = { query_interface, add_ref, release, rot_register, rot_revoke, rot_is_running,
                              rot_get_object, rot_get_time, rot_note_time, rot_enum_running };
static Object running_object_table = { rot_vtable };

HRESULT GetRunningObjectTable(unsigned int reserved, Object **table)
{
    (void)reserved;
    if (!table) return E_POINTER;
    *table = &running_object_table;
    return S_OK;
}

/* No moniker is ever enumerated, so no bind context is needed: none is made. */
HRESULT CreateBindCtx(unsigned int reserved, Object **context)
{
    (void)reserved;
    if (!context) return E_POINTER;
    *context = NULL;
    return E_NOTIMPL;
}
