/*
 * Stand-in for libQuickPDF (Debenu/Foxit Quick PDF Library, DPL* C API) as bound by
 * src/Core/QuickPDF.cs. The real library is not available here. Instances can be created and
 * released, but DPLUnlockKey refuses every key, as the real library refuses the placeholder
 * key in QuickPDF.cs, so QuickPDF.LoadLibrary returns false and GeoPDF import/export end in
 * the app's own failure message. QuickPDF.cs calls every other DPL* function only on an
 * unlocked instance, and .NET resolves each DllImport on its first call, so only these three
 * are exported. Strings are wchar_t (UTF-32 on Linux), as QuickPDF.cs passes them.
 */
#include <wchar.h>

#define EXPORT __attribute__((visibility("default")))

static int mLastInstance = 0;

EXPORT int DPLCreateLibrary(void) { return ++mLastInstance; }
EXPORT int DPLReleaseLibrary(int aInstanceID) { return aInstanceID != 0; }
EXPORT int DPLUnlockKey(int aInstanceID, const wchar_t *aKey) { return 0; }
