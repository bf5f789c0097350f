/*
 * Stand-in for libQuickPDF (Debenu/Foxit Quick PDF Library, DPL* C API) as bound by
 * src/Core/QuickPDF.cs. The real library is not available here. Instances can be created and
 * released, but DPLUnlockKey refuses every key, as the real library refuses the placeholder
 * key in QuickPDF.cs, so QuickPDF.LoadLibrary returns false and GeoPDF import/export end in
 * the app's own failure message. Every other export only returns 0, 0.0 or an empty string.
 * Strings are wchar_t (UTF-32 on Linux), as QuickPDF.cs passes and reads them.
 */
#include <wchar.h>

#define EXPORT __attribute__((visibility("default")))

static const wchar_t mEmpty[] = L"";
static int mLastInstance = 0;

EXPORT int DPLCreateLibrary(void) { return ++mLastInstance; }
EXPORT int DPLReleaseLibrary(int aInstanceID) { return aInstanceID != 0; }
EXPORT int DPLUnlockKey(int aInstanceID, const wchar_t *aKey) { return 0; }
EXPORT const char *DPLGetObjectToString(int aInstanceID, int aIndex) { return ""; }

EXPORT int DPLAddLinkToLocalFile(int aInstanceID, double aLeft, double aTop, double aWidth, double aHeight, const wchar_t * aFileName, int aOptions) { return 0; }
EXPORT int DPLAddLinkToWeb(int aInstanceID, double aLeft, double aTop, double aWidth, double aHeight, const wchar_t * aLink, int aOptions) { return 0; }
EXPORT int DPLGetOptionalContentConfigOrderCount(int aInstanceID, int aOptionalContentConfigID) { return 0; }
EXPORT int DPLGetOptionalContentConfigOrderItemID(int aInstanceID, int aOptionalContentConfigID, int aItemIndex) { return 0; }
EXPORT const wchar_t * DPLGetOptionalContentConfigOrderItemLabel(int aInstanceID, int aOptionalContentConfigID, int aItemIndex) { return mEmpty; }
EXPORT int DPLGetOptionalContentConfigOrderItemLevel(int aInstanceID, int aOptionalContentConfigID, int aItemIndex) { return 0; }
EXPORT int DPLGetOptionalContentConfigState(int mInstanceID, int aOptionalContentConfigID, int aOptionalContentGroupID) { return 0; }
EXPORT int DPLGetOptionalContentGroupID(int aInstanceID, int aIndex) { return 0; }
EXPORT const wchar_t * DPLGetOptionalContentGroupName(int aInstanceID, int aOptionalContentGroupID) { return mEmpty; }
EXPORT int DPLNewContentStream(int aInstanceID) { return 0; }
EXPORT int DPLNewOptionalContentGroup(int aInstanceID, const wchar_t * aGroupName) { return 0; }
EXPORT int DPLOptionalContentGroupCount(int aInstanceID) { return 0; }
EXPORT int DPLSelectContentStream(int aInstanceID, int aNewIndex) { return 0; }
EXPORT int DPLSetContentStreamOptional(int aInstanceID, int aOptionalContentGroupID) { return 0; }
EXPORT int DPLSetOptionalContentConfigState(int aInstanceID, int aOptionalContentConfigID, int aOptionalContentGroupID, int aNewState) { return 0; }
EXPORT int DPLSetOptionalContentGroupVisible(int aInstanceID, int aOptionalContentGroupID, int aVisible) { return 0; }
EXPORT int DPLDecrypt(int aInstanceID) { return 0; }
EXPORT int DPLLoadFromFile(int aInstanceID, const wchar_t * aFileName, const wchar_t * aPassword) { return 0; }
EXPORT int DPLSaveToFile(int mInstanceID, const wchar_t * aFileName) { return 0; }
EXPORT int DPLCompressContent(int mInstanceID) { return 0; }
EXPORT const wchar_t * DPLGetInformation(int mInstanceID, int aKey) { return mEmpty; }
EXPORT int DPLPageCount(int aInstanceID) { return 0; }
EXPORT int DPLSetInformation(int mInstanceID, int aKey, const wchar_t * aNewValue) { return 0; }
EXPORT int DPLAddImageFromFile(int mInstanceID, const wchar_t * aFileName, int aOptions) { return 0; }
EXPORT int DPLDrawImage(int mInstanceID, double aLeft, double aTop, double aWidth, double aHeight) { return 0; }
EXPORT int DPLSelectImage(int aInstanceID, int aImageID) { return 0; }
EXPORT int DPLSetImageMask(int aInstanceID, double aFromRed, double aFromGreen, double aFromBlue, double aToRed, double aToGreen, double aToBlue) { return 0; }
EXPORT int DPLSetImageOptional(int mInstanceID, int aOptionalContentGroupID) { return 0; }
EXPORT int DPLGetCSDictEPSG(int aInstanceID, int aCSDictID) { return 0; }
EXPORT const wchar_t * DPLGetCSDictWKT(int mInstanceID, int aCSDictID) { return mEmpty; }
EXPORT int DPLGetMeasureDictDCSDict(int mInstanceID, int aMeasureDictID) { return 0; }
EXPORT int DPLGetMeasureDictGCSDict(int mInstanceID, int aMeasureDictID) { return 0; }
EXPORT int DPLGetMeasureDictGPTSCount(int mInstanceID, int aMeasureDictID) { return 0; }
EXPORT double DPLGetMeasureDictGPTSItem(int aInstanceID, int aMeasureDictID, int aItemIndex) { return 0.0; }
EXPORT int DPLGetMeasureDictLPTSCount(int aInstanceID, int aMeasureDictID) { return 0; }
EXPORT double DPLGetMeasureDictLPTSItem(int aInstanceID, int aMeasureDictID, int aItemIndex) { return 0.0; }
EXPORT int DPLGetObjectCount(int aInstanceID) { return 0; }
EXPORT int DPLLastErrorCode(int aInstanceID) { return 0; }
EXPORT int DPLSetAnsiMode(int aInstanceID, int aNewAnsiMode) { return 0; }
EXPORT int DPLSelectPage(int aInstanceID, int aPageNumber) { return 0; }
EXPORT int DPLSetPageDimensions(int mInstanceID, double aNewPageWidth, double aNewPageHeight) { return 0; }
EXPORT int DPLSetPageSize(int mInstanceID, const wchar_t * aPaperName) { return 0; }
EXPORT int DPLSetTransparency(int mInstanceID, int aTransparency) { return 0; }
EXPORT int DPLAddLGIDictToPage(int aInstanceID, const wchar_t * aDictContent) { return 0; }
EXPORT double DPLGetPageBox(int aInstanceID, int aBoxType, int aDimension) { return 0.0; }
EXPORT const wchar_t * DPLGetPageLGIDictContent(int aInstanceID, int aDictIndex) { return mEmpty; }
EXPORT int DPLGetPageLGIDictCount(int aInstanceID) { return 0; }
EXPORT int DPLGetPageViewPortCount(int aInstanceID) { return 0; }
EXPORT double DPLPageHeight(int aInstanceID) { return 0.0; }
EXPORT int DPLPageRotation(int aInstanceID) { return 0; }
EXPORT int DPLGetPageViewPortID(int aInstanceID, int aIndex) { return 0; }
EXPORT double DPLGetViewPortBBox(int aInstanceID, int aViewPortID, int aDimension) { return 0.0; }
EXPORT int DPLGetViewPortMeasureDict(int aInstanceID, int aViewPortID) { return 0; }
EXPORT const wchar_t * DPLGetViewPortName(int aInstanceID, int aViewPortID) { return mEmpty; }
EXPORT int DPLGetViewPortPtDataDict(int aInstanceID, int aViewPortID) { return 0; }
EXPORT double DPLPageWidth(int aInstanceID) { return 0.0; }
EXPORT int DPLRenderPageToFile(int aInstanceID, double aDPI, int aPage, int aOptions, const wchar_t * aFilename) { return 0; }
EXPORT int DPLSetRenderCropType(int aInstanceID, int aNewCropType) { return 0; }
EXPORT int DPLAddLineToPath(int aInstanceID, double aEndX, double aEndY) { return 0; }
EXPORT int DPLDrawBox(int aInstanceID, double aLeft, double aTop, double aWidth, double aHeight, int aDrawOptions) { return 0; }
EXPORT int DPLDrawPath(int aInstanceID, int aPathOptions) { return 0; }
EXPORT int DPLSetFillColor(int aInstanceID, double aRed, double aGreen, double aBlue) { return 0; }
EXPORT int DPLSetLineColor(int aInstanceID, double aRed, double aGreen, double aBlue) { return 0; }
EXPORT int DPLSetLineDash(int aInstanceID, double aDashOn, double aDashOff) { return 0; }
EXPORT int DPLSetLineWidth(int aInstanceID, double aLineWidth) { return 0; }
EXPORT int DPLStartPath(int aInstanceID, double aStartX, double aStartY) { return 0; }
