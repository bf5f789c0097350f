/*
 * Exposes a native PDF library to .NET by keeping one native instance handle and forwarding each
 * public call to a matching P/Invoke entry point, with that handle as the first argument.
 * LoadLibrary must succeed first: it creates the instance, unlocks it with the key constant, and
 * only then sets the loaded flag that every forwarding method checks. While the flag is false,
 * methods skip the native call and return 0, 0.0 or an empty string, so those values alone cannot
 * tell an unloaded wrapper from a real native result. Text goes in through WideStringParam as
 * terminated character arrays and comes back as pointers that WideStringResult or AnsiStringResult
 * walk to their terminator. The enums at the end supply the integer codes that the option
 * parameters are cast to.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace WelvaZo.Core
{
	public class QuickPDF
	{

		/// <summary>
		/// Sent once, through WideStringParam, to _UnlockKey in LoadLibrary; the instance counts as
		/// loaded only when that call returns 1.
		/// </summary>
		private const string licKey = "YOUR_LICENSE_KEY";


		/// <summary>
		/// Shared by every DllImport below; the runtime resolves it on the first extern call, which
		/// is _CreateLibrary inside LoadLibrary, so a missing library surfaces there as
		/// DllNotFoundException rather than at construction.
		/// </summary>
		private const string dllName = "libQuickPDF";

	
		/// <summary>
		/// Zero means no instance: _CreateLibrary returning it means creation failed, and
		/// ReleaseLibrary resets the handle to it so a second release skips the native call.
		/// </summary>
		private const int instanceInvalid = 0;

		/// <summary>
		/// Native handle prepended to every extern call except _CreateLibrary; it is nonzero from a
		/// successful _CreateLibrary until the next ReleaseLibrary.
		/// </summary>
		private int mInstanceID;
		/// <summary>
		/// Public wrappers test this flag rather than the handle, so an instance that was created
		/// but whose unlock failed is never forwarded to; ReleaseLibrary clears it.
		/// </summary>
		private bool mLoaded;

		public QuickPDF()
		{
			// Constructor, set the instance to 0 and loaded state to false
			mInstanceID = instanceInvalid;
			mLoaded = false;
		}

		/// <summary>
		/// Returns true only when both creation and unlocking succeed. Any earlier instance is
		/// released first, so a second call replaces the handle instead of leaving the previous one
		/// open.
		/// </summary>
		public bool LoadLibrary()
		{
			// Attempt to load the library and return true or false according to the result
			ReleaseLibrary();
			// On failure this stores instanceInvalid, which skips the unlock branch and falls
			// through to return false.
			mInstanceID = _CreateLibrary();
			if (mInstanceID != instanceInvalid)
			{
				// if the instance was loaded correctly, try to unlock with the passed key
				if (_UnlockKey(mInstanceID, WideStringParam(licKey)) == 1)
				{
					// The only place mLoaded becomes true, so it is the single gate that opens
					// every forwarding method.
					mLoaded = true;
					return true;
				}
				else
				{
					// otherwise, free the instance and return false
					ReleaseLibrary();
				}
			}
			// Reached after a creation failure or a failed unlock; in both cases the handle is
			// already instanceInvalid and mLoaded is false.
			return false;
		}
		/// <summary>
		/// LoadLibrary calls this both before creating and after a failed unlock, so it has to
		/// accept an invalid handle and simply reset the fields.
		/// </summary>
		public void ReleaseLibrary()
		{
			// If the library instance of open then release it and set the instance to 0 and the loading state to false
			if (mInstanceID != instanceInvalid)
			{
				// The native return value is ignored, so the fields are reset even if the release
				// reports failure.
				_ReleaseLibrary(mInstanceID);
			}
			mInstanceID = instanceInvalid;
			mLoaded = false;
		}
		/// <summary>
		/// False before LoadLibrary, after ReleaseLibrary, and after a failed unlock, even though
		/// an instance was briefly created in that last case.
		/// </summary>
		public bool IsLibraryLoaded()
		{
			return mLoaded;
		}

		// functions for wrapped library members for QuickPDF Library

		[DllImport(dllName, EntryPoint = "DPLAddLinkToLocalFile", CharSet = CharSet.Unicode)]
		extern static int _AddLinkToLocalFile(
			int aInstanceID,
			System.Double aLeft,
			System.Double aTop,
			System.Double aWidth,
			System.Double aHeight,
			char[] aFileName,
			int aOptions
			);

		/// <summary>
		/// Externs that take text declare CharSet.Unicode and receive char arrays built by
		/// WideStringParam, never .NET strings directly.
		/// </summary>
		[DllImport(dllName, EntryPoint = "DPLAddLinkToWeb", CharSet = CharSet.Unicode)]
		extern static int _AddLinkToWeb(
			int aInstanceID,
			System.Double aLeft,
			System.Double aTop,
			System.Double aWidth,
			System.Double aHeight,
			char[] aLink,
			int aOptions
			);

		/// <summary>
		/// No CharSet is declared where every parameter and the result are numeric, since nothing
		/// needs string marshalling.
		/// </summary>
		[DllImport(dllName, EntryPoint = "DPLGetOptionalContentConfigOrderCount")]
		extern static int _GetOptionalContentConfigOrderCount(
			int aInstanceID,
			int aOptionalContentConfigID
			);

		[DllImport(dllName, EntryPoint = "DPLGetOptionalContentConfigOrderItemID")]
		extern static int _GetOptionalContentConfigOrderItemID(
			int aInstanceID,
			int aOptionalContentConfigID,
			int aItemIndex
			);

		/// <summary>
		/// The IntPtr result points at a terminated string that the public wrapper reads with
		/// WideStringResult; CharSet does not change how a returned IntPtr is handled.
		/// </summary>
		[DllImport(dllName, EntryPoint = "DPLGetOptionalContentConfigOrderItemLabel", CharSet = CharSet.Unicode)]
		extern static System.IntPtr _GetOptionalContentConfigOrderItemLabel(
			int aInstanceID,
			int aOptionalContentConfigID,
			int aItemIndex
			);

		[DllImport(dllName, EntryPoint = "DPLGetOptionalContentConfigOrderItemLevel")]
		extern static int _GetOptionalContentConfigOrderItemLevel(
			int aInstanceID,
			int aOptionalContentConfigID,
			int aItemIndex
			);

		/// <summary>
		/// Both IDs are forwarded unchanged; the int result is returned to the caller without
		/// interpretation.
		/// </summary>
		[DllImport(dllName, EntryPoint = "DPLGetOptionalContentConfigState")]
		extern static int _GetOptionalContentConfigState(
			int mInstanceID,
			int aOptionalContentConfigID,
			int aOptionalContentGroupID
			);

		[DllImport(dllName, EntryPoint = "DPLGetOptionalContentGroupID")]
		extern static int _GetOptionalContentGroupID(
			int aInstanceID,
			int aIndex
			);

		[DllImport(dllName, EntryPoint = "DPLGetOptionalContentGroupName", CharSet = CharSet.Unicode)]
		extern static System.IntPtr _GetOptionalContentGroupName(
			int aInstanceID,
			int aOptionalContentGroupID
			);

		[DllImport(dllName, EntryPoint = "DPLNewContentStream")]
		extern static int _NewContentStream(
			int aInstanceID
			);

		[DllImport(dllName, EntryPoint = "DPLNewOptionalContentGroup", CharSet = CharSet.Unicode)]
		extern static int _NewOptionalContentGroup(
			int aInstanceID,
			char[] aGroupName
			);

		[DllImport(dllName, EntryPoint = "DPLOptionalContentGroupCount")]
		extern static int _OptionalContentGroupCount(
			int aInstanceID
			);

		[DllImport(dllName, EntryPoint = "DPLSelectContentStream")]
		extern static int _SelectContentStream(
			int aInstanceID,
			int aNewIndex
			);

		[DllImport(dllName, EntryPoint = "DPLSetContentStreamOptional")]
		extern static int _SetContentStreamOptional(
			int aInstanceID,
			int aOptionalContentGroupID
			);

		[DllImport(dllName, EntryPoint = "DPLSetOptionalContentConfigState")]
		extern static int _SetOptionalContentConfigState(
			int aInstanceID,
			int aOptionalContentConfigID,
			int aOptionalContentGroupID,
			int aNewState
			);

		[DllImport(dllName, EntryPoint = "DPLSetOptionalContentGroupVisible")]
		extern static int _SetOptionalContentGroupVisible(
			int aInstanceID,
			int aOptionalContentGroupID,
			int aVisible
			);

		[DllImport(dllName, EntryPoint = "DPLDecrypt")]
		extern static int _Decrypt(
			int aInstanceID
			);

		/// <summary>
		/// Both the file name and the password arrive as WideStringParam arrays, so the password
		/// slot always receives at least the two terminating zero chars.
		/// </summary>
		[DllImport(dllName, EntryPoint = "DPLLoadFromFile", CharSet = CharSet.Unicode)]
		extern static int _LoadFromFile(
			int aInstanceID,
			char[] aFileName,
			char[] aPassword
			);

		[DllImport(dllName, EntryPoint = "DPLSaveToFile", CharSet = CharSet.Unicode)]
		extern static int _SaveToFile(
			int mInstanceID,
			char[] aFileName
			);

		[DllImport(dllName, EntryPoint = "DPLCompressContent")]
		extern static int _CompressContent(
			int mInstanceID
			);

		/// <summary>
		/// The key is an InformationKey member cast to int by GetInformation.
		/// </summary>
		[DllImport(dllName, EntryPoint = "DPLGetInformation", CharSet = CharSet.Unicode)]
		extern static System.IntPtr _GetInformation(
			int mInstanceID,
			int /* InformationKey */ aKey
			);

		[DllImport(dllName, EntryPoint = "DPLPageCount")]
		extern static int _PageCount(
			int aInstanceID
			);

		/// <summary>
		/// Uses the same integer key codes as _GetInformation, so one InformationKey member
		/// addresses the same entry for reading and writing.
		/// </summary>
		[DllImport(dllName, EntryPoint = "DPLSetInformation", CharSet = CharSet.Unicode)]
		extern static int _SetInformation(
			int mInstanceID,
			int /* InformationKey */ aKey,
			char[] aNewValue
			);

		[DllImport(dllName, EntryPoint = "DPLAddImageFromFile", CharSet = CharSet.Unicode)]
		extern static int _AddImageFromFile(
			int mInstanceID,
			char[] aFileName,
			int /* AddImageOptions */ aOptions
			);

		[DllImport(dllName, EntryPoint = "DPLDrawImage")]
		extern static int _DrawImage(
			int mInstanceID,
			System.Double aLeft,
			System.Double aTop,
			System.Double aWidth,
			System.Double aHeight
			);

		[DllImport(dllName, EntryPoint = "DPLSelectImage")]
		extern static int _SelectImage(
			int aInstanceID,
			int aImageID
			);

		[DllImport(dllName, EntryPoint = "DPLSetImageMask")]
		extern static int _SetImageMask(
			int aInstanceID,
			System.Double aFromRed,
			System.Double aFromGreen,
			System.Double aFromBlue,
			System.Double aToRed,
			System.Double aToGreen,
			System.Double aToBlue
			);

		[DllImport(dllName, EntryPoint = "DPLSetImageOptional")]
		extern static int _SetImageOptional(
			int mInstanceID,
			int aOptionalContentGroupID
			);

		[DllImport(dllName, EntryPoint = "DPLGetCSDictEPSG")]
		extern static int _GetCSDictEPSG(
			int aInstanceID,
			int aCSDictID
			);

		[DllImport(dllName, EntryPoint = "DPLGetCSDictWKT", CharSet = CharSet.Unicode)]
		extern static System.IntPtr _GetCSDictWKT(
			int mInstanceID,
			int aCSDictID
			);

		[DllImport(dllName, EntryPoint = "DPLGetMeasureDictDCSDict")]
		extern static int _GetMeasureDictDCSDict(
			int mInstanceID,
			int aMeasureDictID
			);

		[DllImport(dllName, EntryPoint = "DPLGetMeasureDictGCSDict")]
		extern static int _GetMeasureDictGCSDict(
			int mInstanceID,
			int aMeasureDictID
			);

		[DllImport(dllName, EntryPoint = "DPLGetMeasureDictGPTSCount")]
		extern static int _GetMeasureDictGPTSCount(
			int mInstanceID,
			int aMeasureDictID
			);

		/// <summary>
		/// Returns a double directly; the public wrapper's not-loaded fallback literal 0 converts
		/// to 0.0.
		/// </summary>
		[DllImport(dllName, EntryPoint = "DPLGetMeasureDictGPTSItem")]
		extern static System.Double _GetMeasureDictGPTSItem(
			int aInstanceID,
			int aMeasureDictID,
			int aItemIndex
			);

		[DllImport(dllName, EntryPoint = "DPLGetMeasureDictLPTSCount")]
		extern static int _GetMeasureDictLPTSCount(
			int aInstanceID,
			int aMeasureDictID
			);

		[DllImport(dllName, EntryPoint = "DPLGetMeasureDictLPTSItem")]
		extern static System.Double _GetMeasureDictLPTSItem(
			int aInstanceID,
			int aMeasureDictID,
			int aItemIndex
			);

		/// <summary>
		/// Takes no handle; its result becomes mInstanceID, and 0 is treated as failure.
		/// </summary>
		[DllImport(dllName, EntryPoint = "DPLCreateLibrary")]
		extern static int _CreateLibrary(
			);

		[DllImport(dllName, EntryPoint = "DPLGetObjectCount")]
		extern static int _GetObjectCount(
			int aInstanceID
			);

		/// <summary>
		/// The only string-returning extern read as single-byte text; GetObjectToString pairs it
		/// with AnsiStringResult instead of the UTF-32 reader.
		/// </summary>
		[DllImport(dllName, EntryPoint = "DPLGetObjectToString", CharSet = CharSet.Ansi)]
		extern static System.IntPtr _GetObjectToString(
			int aInstanceID,
			int aIndex
			);

		[DllImport(dllName, EntryPoint = "DPLLastErrorCode")]
		extern static int _LastErrorCode(
			int aInstanceID
			);

		/// <summary>
		/// Called only from ReleaseLibrary, and only when the handle is not instanceInvalid.
		/// </summary>
		[DllImport(dllName, EntryPoint = "DPLReleaseLibrary")]
		extern static int _ReleaseLibrary(
			int aInstanceID
			);

		/// <summary>
		/// Forwarded unchanged by SetAnsiMode; the wrapper still builds every text argument with
		/// WideStringParam and reads each result with its fixed reader, whatever mode is set.
		/// </summary>
		[DllImport(dllName, EntryPoint = "DPLSetAnsiMode")]
		extern static int _SetAnsiMode(
			int aInstanceID,
			int aNewAnsiMode
			);

		/// <summary>
		/// Called only from LoadLibrary before mLoaded is set, so it bypasses the flag check used
		/// by the public wrappers.
		/// </summary>
		[DllImport(dllName, EntryPoint = "DPLUnlockKey", CharSet = CharSet.Unicode)]
		extern static int _UnlockKey(
			int aInstanceID,
			char[] aKey
			);

		[DllImport(dllName, EntryPoint = "DPLSelectPage")]
		extern static int _SelectPage(
			int aInstanceID,
			int aPageNumber
			);

		[DllImport(dllName, EntryPoint = "DPLSetPageDimensions")]
		extern static int _SetPageDimensions(
			int mInstanceID,
			System.Double aNewPageWidth,
			System.Double aNewPageHeight
			);

		[DllImport(dllName, EntryPoint = "DPLSetPageSize", CharSet = CharSet.Unicode)]
		extern static int _SetPageSize(
			int mInstanceID,
			char[] aPaperName
			);

		[DllImport(dllName, EntryPoint = "DPLSetTransparency")]
		extern static int _SetTransparency(
			int mInstanceID,
			int aTransparency
			);

		[DllImport(dllName, EntryPoint = "DPLAddLGIDictToPage", CharSet = CharSet.Unicode)]
		extern static int _AddLGIDictToPage(
			int aInstanceID,
			char[] aDictContent
			);

		/// <summary>
		/// Both selectors are plain ints here, and the public GetPageBox passes them through
		/// without an enum cast.
		/// </summary>
		[DllImport(dllName, EntryPoint = "DPLGetPageBox")]
		extern static System.Double _GetPageBox(
			int aInstanceID,
			int /* BoxType */ aBoxType,
			int /* BBoxDimension */ aDimension
			);

		[DllImport(dllName, EntryPoint = "DPLGetPageLGIDictContent", CharSet = CharSet.Unicode)]
		extern static System.IntPtr _GetPageLGIDictContent(
			int aInstanceID,
			int aDictIndex
			);

		[DllImport(dllName, EntryPoint = "DPLGetPageLGIDictCount")]
		extern static int _GetPageLGIDictCount(
			int aInstanceID
			);

		[DllImport(dllName, EntryPoint = "DPLGetPageViewPortCount")]
		extern static int _GetPageViewPortCount(
			int aInstanceID
			);

		[DllImport(dllName, EntryPoint = "DPLPageHeight")]
		extern static System.Double _PageHeight(
			int aInstanceID
			);

		[DllImport(dllName, EntryPoint = "DPLPageRotation")]
		extern static int _PageRotation(
			int aInstanceID
			);

		[DllImport(dllName, EntryPoint = "DPLGetPageViewPortID")]
		extern static int _GetPageViewPortID(
			int aInstanceID,
			int aIndex
			);

		[DllImport(dllName, EntryPoint = "DPLGetViewPortBBox")]
		extern static System.Double _GetViewPortBBox(
			int aInstanceID,
			int aViewPortID,
			int /* BBoxDimension */ aDimension
			);

		[DllImport(dllName, EntryPoint = "DPLGetViewPortMeasureDict")]
		extern static int _GetViewPortMeasureDict(
			int aInstanceID,
			int aViewPortID
			);

		[DllImport(dllName, EntryPoint = "DPLGetViewPortName", CharSet = CharSet.Unicode)]
		extern static System.IntPtr _GetViewPortName(
			int aInstanceID,
			int aViewPortID
			);

		[DllImport(dllName, EntryPoint = "DPLGetViewPortPtDataDict")]
		extern static int _GetViewPortPtDataDict(
			int aInstanceID,
			int aViewPortID
			);

		[DllImport(dllName, EntryPoint = "DPLPageWidth")]
		extern static System.Double _PageWidth(
			int aInstanceID
			);

		/// <summary>
		/// The page number travels as an explicit argument next to the DPI, and the options code
		/// selects a RenderToFileOptions format.
		/// </summary>
		[DllImport(dllName, EntryPoint = "DPLRenderPageToFile", CharSet = CharSet.Unicode)]
		extern static int _RenderPageToFile(
			int aInstanceID,
			System.Double aDPI,
			int aPage,
			int /* RenderToFileOptions */ aOptions,
			char[] aFilename
			);

		[DllImport(dllName, EntryPoint = "DPLSetRenderCropType")]
		extern static int _SetRenderCropType(
			int aInstanceID,
			int /* CropType */ aNewCropType
			);

		[DllImport(dllName, EntryPoint = "DPLAddLineToPath")]
		extern static int _AddLineToPath(
			int aInstanceID,
			System.Double aEndX,
			System.Double aEndY
			);

		[DllImport(dllName, EntryPoint = "DPLDrawBox")]
		extern static int _DrawBox(
			int aInstanceID,
			System.Double aLeft,
			System.Double aTop,
			System.Double aWidth,
			System.Double aHeight,
			int /* DrawOptions */ aDrawOptions
			);

		[DllImport(dllName, EntryPoint = "DPLDrawPath")]
		extern static int _DrawPath(
			int aInstanceID,
			int /* DrawOptions */ aPathOptions
			);

		[DllImport(dllName, EntryPoint = "DPLSetFillColor")]
		extern static int _SetFillColor(
			int aInstanceID,
			System.Double aRed,
			System.Double aGreen,
			System.Double aBlue
			);

		[DllImport(dllName, EntryPoint = "DPLSetLineColor")]
		extern static int _SetLineColor(
			int aInstanceID,
			System.Double aRed,
			System.Double aGreen,
			System.Double aBlue
			);

		[DllImport(dllName, EntryPoint = "DPLSetLineDash")]
		extern static int _SetLineDash(
			int aInstanceID,
			System.Double aDashOn,
			System.Double aDashOff
			);

		[DllImport(dllName, EntryPoint = "DPLSetLineWidth")]
		extern static int _SetLineWidth(
			int aInstanceID,
			System.Double aLineWidth
			);

		/// <summary>
		/// With _AddLineToPath and _DrawPath, these form the path calls; the wrapper forwards them
		/// in whatever order the caller makes them.
		/// </summary>
		[DllImport(dllName, EntryPoint = "DPLStartPath")]
		extern static int _StartPath(
			int aInstanceID,
			System.Double aStartX,
			System.Double aStartY
			);

		/// <summary>
		/// Pattern shared by every public method below: when mLoaded is false the native call is
		/// skipped and a zero value is returned; otherwise the handle is prepended, strings go
		/// through WideStringParam, and enums are cast to int. Here aOptions sends a
		/// FileLinkOptions code from 0 to 3.
		/// </summary>
		public int AddLinkToLocalFile(
			System.Double aLeft,
			System.Double aTop,
			System.Double aWidth,
			System.Double aHeight,
			string aFileName,
			FileLinkOptions aOptions
			)
		{
			if (mLoaded)
			{
				return _AddLinkToLocalFile(
					mInstanceID,
					aLeft,
					aTop,
					aWidth,
					aHeight,
					WideStringParam(aFileName),
					(int)aOptions
					);
			}
			// The same 0 a native call might return, so callers that must tell the two apart
			// should check IsLibraryLoaded.
			return 0;
		}

		/// <summary>
		/// Same shape as AddLinkToLocalFile, but the options come from WebLinkOptions, whose codes
		/// are only 0 and 1.
		/// </summary>
		public int AddLinkToWeb(
			System.Double aLeft,
			System.Double aTop,
			System.Double aWidth,
			System.Double aHeight,
			string aLink,
			WebLinkOptions aOptions
			)
		{
			if (mLoaded)
			{
				return _AddLinkToWeb(
					mInstanceID,
					aLeft,
					aTop,
					aWidth,
					aHeight,
					WideStringParam(aLink),
					(int)aOptions
					);
			}
			return 0;
		}
		/// <summary>
		/// Returns 0 when not loaded, so a loop from 0 to this count over the OrderItem methods
		/// runs no iterations in that state.
		/// </summary>
		public int GetOptionalContentConfigOrderCount(int aOptionalContentConfigID)
		{
			if (mLoaded)
			{
				return _GetOptionalContentConfigOrderCount(
					mInstanceID,
					aOptionalContentConfigID
					);
			}
			return 0;
		}

		public int GetOptionalContentConfigOrderItemID(
			int aOptionalContentConfigID,
			int aItemIndex
			)
		{
			if (mLoaded)
			{
				return _GetOptionalContentConfigOrderItemID(
					mInstanceID,
					aOptionalContentConfigID,
					aItemIndex
					);
			}
			return 0;
		}

	

		/// <summary>
		/// The native pointer is walked by WideStringResult; when not loaded the result is an empty
		/// string, never null.
		/// </summary>
		public string GetOptionalContentConfigOrderItemLabel(
			int aOptionalContentConfigID,
			int aItemIndex
			)
		{
			if (mLoaded)
			{
				System.IntPtr _result = _GetOptionalContentConfigOrderItemLabel(
					mInstanceID,
					aOptionalContentConfigID,
					aItemIndex
					);
				return WideStringResult(_result);
			}
			return "";
		}


		/// <summary>
		/// Forwards the config ID and item index unchanged and returns the native int as it comes.
		/// </summary>
		public int GetOptionalContentConfigOrderItemLevel(
			int aOptionalContentConfigID,
			int aItemIndex
			)
		{
			if (mLoaded)
			{
				return _GetOptionalContentConfigOrderItemLevel(
					mInstanceID,
					aOptionalContentConfigID,
					aItemIndex
					);
			}
			return 0;
		}

		public int GetOptionalContentConfigState(
			int aOptionalContentConfigID,
			int aOptionalContentGroupID
			)
		{
			if (mLoaded)
			{
				return _GetOptionalContentConfigState(
					mInstanceID,
					aOptionalContentConfigID,
					aOptionalContentGroupID
					);
			}
			return 0;
		}

		/// <summary>
		/// Maps a position to a group ID; when not loaded both this and OptionalContentGroupCount
		/// return 0, which keeps an index loop from running.
		/// </summary>
		public int GetOptionalContentGroupID(
			int aIndex
			)
		{
			if (mLoaded)
			{
				return _GetOptionalContentGroupID(
					mInstanceID,
					aIndex
					);
			}
			return 0;
		}
		/// <summary>
		/// Takes no arguments beyond the handle; the native int result is returned unchanged.
		/// </summary>
		public int NewContentStream()
		{
			if (mLoaded)
			{
				return _NewContentStream(
					mInstanceID
					);
			}
			return 0;
		}

		/// <summary>
		/// The name goes through WideStringParam, and the returned int is passed back without
		/// checking.
		/// </summary>
		public int NewOptionalContentGroup(
			string aGroupName
			)
		{
			if (mLoaded)
			{
				return _NewOptionalContentGroup(
					mInstanceID,
					WideStringParam(aGroupName)
					);
			}
			return 0;
		}

		public string GetOptionalContentGroupName(
			int aOptionalContentGroupID
			)
		{
			if (mLoaded)
			{
				System.IntPtr _result = _GetOptionalContentGroupName(
					mInstanceID,
					aOptionalContentGroupID
					);
				return WideStringResult(_result);
			}
			return "";
		}

		/// <summary>
		/// Returns 0 when not loaded, the same value as a document with no groups.
		/// </summary>
		public int OptionalContentGroupCount()
		{
			if (mLoaded)
			{
				return _OptionalContentGroupCount(
					mInstanceID
					);
			}
			return 0;
		}
		/// <summary>
		/// The wrapper stores nothing but the handle and the flag, so the selected stream, like the
		/// page from SelectPage and the image from SelectImage, is not tracked on this side.
		/// </summary>
		public int SelectContentStream(
			int aNewIndex
			)
		{
			if (mLoaded)
			{
				return _SelectContentStream(
					mInstanceID,
					aNewIndex
					);
			}
			return 0;
		}

		/// <summary>
		/// Takes a group ID as an int and forwards it unchanged with the handle.
		/// </summary>
		public int SetContentStreamOptional(
			int aOptionalContentGroupID
			)
		{
			if (mLoaded)
			{
				return _SetContentStreamOptional(
					mInstanceID,
					aOptionalContentGroupID
					);
			}
			return 0;
		}

		/// <summary>
		/// The new state is an untyped int forwarded as is; no enum constrains its range here.
		/// </summary>
		public int SetOptionalContentConfigState(
			int aOptionalContentConfigID,
			int aOptionalContentGroupID,
			int aNewState
			)
		{
			if (mLoaded)
			{
				return _SetOptionalContentConfigState(
					mInstanceID,
					aOptionalContentConfigID,
					aOptionalContentGroupID,
					aNewState
					);
			}
			return 0;
		}

		/// <summary>
		/// Visibility is an int rather than a bool, so the caller supplies the numeric value the
		/// native call expects.
		/// </summary>
		public int SetOptionalContentGroupVisible(
			int aOptionalContentGroupID,
			int aVisible
			)
		{
			if (mLoaded)
			{
				return _SetOptionalContentGroupVisible(
					mInstanceID,
					aOptionalContentGroupID,
					aVisible
					);
			}
			return 0;
		}
		/// <summary>
		/// Acts on the instance as a whole, since no document or file argument is passed.
		/// </summary>
		public int Decrypt()
		{
			if (mLoaded)
			{
				return _Decrypt(
					mInstanceID
					);
			}
			return 0;
		}

		/// <summary>
		/// Both strings are converted before the native call, so an empty password still reaches
		/// the native side as a terminated array.
		/// </summary>
		public int LoadFromFile(
			string aFileName,
			string aPassword
			)
		{
			if (mLoaded)
			{
				return _LoadFromFile(
					mInstanceID,
					WideStringParam(aFileName),
					WideStringParam(aPassword)
					);
			}
			return 0;
		}

		/// <summary>
		/// The path is converted with WideStringParam; the native int result is returned unchanged.
		/// </summary>
		public int SaveToFile(
			string aFileName
			)
		{
			if (mLoaded)
			{
				return _SaveToFile(
					mInstanceID,
					WideStringParam(aFileName)
					);
			}
			return 0;
		}

		/// <summary>
		/// Like Decrypt, this passes only the handle.
		/// </summary>
		public int CompressContent()
		{
			if (mLoaded)
			{
				return _CompressContent(
					mInstanceID
					);
			}
			return 0;
		}

		/// <summary>
		/// Reads text with WideStringResult, and yields "" when not loaded.
		/// </summary>
		public string GetInformation(
			InformationKey aKey
			)
		{
			if (mLoaded)
			{
				System.IntPtr _result = _GetInformation(
					mInstanceID,
					(int)aKey
					);
				return WideStringResult(_result);
			}
			return "";
		}

		public int PageCount()
		{
			if (mLoaded)
			{
				return _PageCount(
					mInstanceID
					);
			}
			return 0;
		}

		/// <summary>
		/// The key is cast to int and the value converted with WideStringParam, matching the codes
		/// GetInformation sends.
		/// </summary>
		public int SetInformation(
			InformationKey aKey,
			string aNewValue
			)
		{
			if (mLoaded)
			{
				return _SetInformation(
					mInstanceID,
					(int)aKey,
					WideStringParam(aNewValue)
					);
			}
			return 0;
		}

		/// <summary>
		/// The AddImageOptions member is cast to its int code, for example LoadImageICC becomes 7.
		/// </summary>
		public int AddImageFromFile(
			string aFileName,
			AddImageOptions aOptions
			)
		{
			if (mLoaded)
			{
				return _AddImageFromFile(
					mInstanceID,
					WideStringParam(aFileName),
					(int)aOptions
					);
			}
			return 0;
		}

		/// <summary>
		/// Forwards the four coordinates in left, top, width, height order, the same order DrawBox
		/// and the link methods use.
		/// </summary>
		public int DrawImage(
			System.Double aLeft,
			System.Double aTop,
			System.Double aWidth,
			System.Double aHeight
			)
		{
			if (mLoaded)
			{
				return _DrawImage(
					mInstanceID,
					aLeft,
					aTop,
					aWidth,
					aHeight
					);
			}
			return 0;
		}

		/// <summary>
		/// Forwards the ID unchanged; the selection itself is not recorded in the wrapper.
		/// </summary>
		public int SelectImage(
			int aImageID
			)
		{
			if (mLoaded)
			{
				return _SelectImage(
					mInstanceID,
					aImageID
					);
			}
			return 0;
		}

		/// <summary>
		/// Six doubles are forwarded in order: the three From components, then the three To
		/// components.
		/// </summary>
		public int SetImageMask(
			System.Double aFromRed,
			System.Double aFromGreen,
			System.Double aFromBlue,
			System.Double aToRed,
			System.Double aToGreen,
			System.Double aToBlue
			)
		{
			if (mLoaded)
			{
				return _SetImageMask(
					mInstanceID,
					aFromRed,
					aFromGreen,
					aFromBlue,
					aToRed,
					aToGreen,
					aToBlue
					);
			}
			return 0;
		}

		/// <summary>
		/// Takes a group ID, like SetContentStreamOptional, and forwards it unchanged.
		/// </summary>
		public int SetImageOptional(
			int aOptionalContentGroupID
			)
		{
			if (mLoaded)
			{
				return _SetImageOptional(
					mInstanceID,
					aOptionalContentGroupID
					);
			}
			return 0;
		}

	

		/// <summary>
		/// Returns the native int unchanged, or 0 when not loaded.
		/// </summary>
		public int GetCSDictEPSG(
			int aCSDictID
			)
		{
			if (mLoaded)
			{
				return _GetCSDictEPSG(
					mInstanceID,
					aCSDictID
					);
			}
			return 0;
		}

		/// <summary>
		/// Text result read through WideStringResult; "" when not loaded.
		/// </summary>
		public string GetCSDictWKT(
			int aCSDictID
			)
		{
			if (mLoaded)
			{
				System.IntPtr _result = _GetCSDictWKT(
					mInstanceID,
					aCSDictID
					);
				return WideStringResult(_result);
			}
			return "";
		}

		/// <summary>
		/// This and GetMeasureDictGCSDict return an int from the native call, which the caller can
		/// pass to GetCSDictEPSG or GetCSDictWKT as their aCSDictID.
		/// </summary>
		public int GetMeasureDictDCSDict(
			int aMeasureDictID
			)
		{
			if (mLoaded)
			{
				return _GetMeasureDictDCSDict(
					mInstanceID,
					aMeasureDictID
					);
			}
			return 0;
		}

		public int GetMeasureDictGCSDict(
			int aMeasureDictID
			)
		{
			if (mLoaded)
			{
				return _GetMeasureDictGCSDict(
					mInstanceID,
					aMeasureDictID
					);
			}
			return 0;
		}

		/// <summary>
		/// Count companion to GetMeasureDictGPTSItem; 0 when not loaded, so an index loop over the
		/// items then does nothing.
		/// </summary>
		public int GetMeasureDictGPTSCount(
			int aMeasureDictID
			)
		{
			if (mLoaded)
			{
				return _GetMeasureDictGPTSCount(
					mInstanceID,
					aMeasureDictID
					);
			}
			return 0;
		}

		/// <summary>
		/// Returns a double; the fallback literal 0 converts to 0.0.
		/// </summary>
		public System.Double GetMeasureDictGPTSItem(
			int aMeasureDictID,
			int aItemIndex
			)
		{
			if (mLoaded)
			{
				return _GetMeasureDictGPTSItem(
					mInstanceID,
					aMeasureDictID,
					aItemIndex
					);
			}
			return 0;
		}

		/// <summary>
		/// Count companion to GetMeasureDictLPTSItem, with the same 0 fallback.
		/// </summary>
		public int GetMeasureDictLPTSCount(
			int aMeasureDictID
			)
		{
			if (mLoaded)
			{
				return _GetMeasureDictLPTSCount(
					mInstanceID,
					aMeasureDictID
					);
			}
			return 0;
		}

		/// <summary>
		/// Same double-returning shape as GetMeasureDictGPTSItem.
		/// </summary>
		public System.Double GetMeasureDictLPTSItem(
			int aMeasureDictID,
			int aItemIndex
			)
		{
			if (mLoaded)
			{
				return _GetMeasureDictLPTSItem(
					mInstanceID,
					aMeasureDictID,
					aItemIndex
					);
			}
			return 0;
		}
		/// <summary>
		/// Returns 0 when not loaded.
		/// </summary>
		public int GetObjectCount()
		{
			if (mLoaded)
			{
				return _GetObjectCount(
					mInstanceID
					);
			}
			return 0;
		}

		/// <summary>
		/// The one public method that reads its result with AnsiStringResult rather than
		/// WideStringResult.
		/// </summary>
		public string GetObjectToString(
			int aIndex
			)
		{
			if (mLoaded)
			{
				System.IntPtr _result = _GetObjectToString(
					mInstanceID,
					aIndex
					);
				return AnsiStringResult(_result);
			}
			return "";
		}

		/// <summary>
		/// Returns 0 once mLoaded is false, so after a failed LoadLibrary, which has already
		/// cleared the flag, no native error code can be read through this.
		/// </summary>
		public int LastErrorCode()
		{
			if (mLoaded)
			{
				return _LastErrorCode(
					mInstanceID
					);
			}
			return 0;
		}



		/// <summary>
		/// Forwards the mode as an int; the wrapper's own string conversion is not switched by it.
		/// </summary>
		public int SetAnsiMode(
			int aNewAnsiMode
			)
		{
			if (mLoaded)
			{
				return _SetAnsiMode(
					mInstanceID,
					aNewAnsiMode
					);
			}
			return 0;
		}
		/// <summary>
		/// Forwards the page number unchanged; the wrapper keeps no current-page field.
		/// </summary>
		public int SelectPage(
			int aPageNumber
			)
		{
			if (mLoaded)
			{
				return _SelectPage(
					mInstanceID,
					aPageNumber
					);
			}
			return 0;
		}

		/// <summary>
		/// Width and height doubles are forwarded unchanged.
		/// </summary>
		public int SetPageDimensions(
			System.Double aNewPageWidth,
			System.Double aNewPageHeight
			)
		{
			if (mLoaded)
			{
				return _SetPageDimensions(
					mInstanceID,
					aNewPageWidth,
					aNewPageHeight
					);
			}
			return 0;
		}

		/// <summary>
		/// The paper name goes through WideStringParam.
		/// </summary>
		public int SetPageSize(
			string aPaperName
			)
		{
			if (mLoaded)
			{
				return _SetPageSize(
					mInstanceID,
					WideStringParam(aPaperName)
					);
			}
			return 0;
		}

		/// <summary>
		/// The transparency value is an int forwarded as is.
		/// </summary>
		public int SetTransparency(
			int aTransparency
			)
		{
			if (mLoaded)
			{
				return _SetTransparency(
					mInstanceID,
					aTransparency
					);
			}
			return 0;
		}
		/// <summary>
		/// The dictionary content string goes through WideStringParam like every other text
		/// argument.
		/// </summary>
		public int AddLGIDictToPage(
			string aDictContent
			)
		{
			if (mLoaded)
			{
				return _AddLGIDictToPage(
					mInstanceID,
					WideStringParam(aDictContent)
					);
			}
			return 0;
		}

		/// <summary>
		/// Unlike GetViewPortBBox, both arguments are plain ints, so a BBoxDimension must be cast
		/// by the caller, for example (int)BBoxDimension.Width gives 2.
		/// </summary>
		public System.Double GetPageBox(
			int aBoxType,
			int aDimension
			)
		{
			if (mLoaded)
			{
				return _GetPageBox(
					mInstanceID,
					aBoxType,
					aDimension
					);
			}
			return 0;
		}

	

		/// <summary>
		/// Reads with WideStringResult; "" when not loaded.
		/// </summary>
		public string GetPageLGIDictContent(
			int aDictIndex
			)
		{
			if (mLoaded)
			{
				System.IntPtr _result = _GetPageLGIDictContent(
					mInstanceID,
					aDictIndex
					);
				return WideStringResult(_result);
			}
			return "";
		}

		/// <summary>
		/// Returns 0 when not loaded, so an index loop over GetPageLGIDictContent then does
		/// nothing.
		/// </summary>
		public int GetPageLGIDictCount()
		{
			if (mLoaded)
			{
				return _GetPageLGIDictCount(
					mInstanceID
					);
			}
			return 0;
		}

		/// <summary>
		/// Returns 0 when not loaded, so an index loop over GetPageViewPortID then does nothing.
		/// </summary>
		public int GetPageViewPortCount()
		{
			if (mLoaded)
			{
				return _GetPageViewPortCount(
					mInstanceID
					);
			}
			return 0;
		}

		/// <summary>
		/// Double result; 0.0 when not loaded.
		/// </summary>
		public System.Double PageHeight()
		{
			if (mLoaded)
			{
				return _PageHeight(
					mInstanceID
					);
			}
			return 0;
		}

		/// <summary>
		/// Returns the native int unchanged, or 0 when not loaded.
		/// </summary>
		public int PageRotation()
		{
			if (mLoaded)
			{
				return _PageRotation(
					mInstanceID
					);
			}
			return 0;
		}
		/// <summary>
		/// Returns an int that GetMeasureDictDCSDict and the other measure methods accept as
		/// aMeasureDictID.
		/// </summary>
		public int GetViewPortMeasureDict(
			int aViewPortID
			)
		{
			if (mLoaded)
			{
				return _GetViewPortMeasureDict(
					mInstanceID,
					aViewPortID
					);
			}
			return 0;
		}

		/// <summary>
		/// Reads with WideStringResult; "" when not loaded.
		/// </summary>
		public string GetViewPortName(
			int aViewPortID
			)
		{
			if (mLoaded)
			{
				System.IntPtr _result = _GetViewPortName(
					mInstanceID,
					aViewPortID
					);
				return WideStringResult(_result);
			}
			return "";
		}

		/// <summary>
		/// Index-to-ID lookup; the ID it returns is what the GetViewPort methods take.
		/// </summary>
		public int GetPageViewPortID(int aIndex)
		{
			if (mLoaded)
			{
				return _GetPageViewPortID(mInstanceID, aIndex);
			}
			return 0;
		}

		/// <summary>
		/// The enum is cast to int, for example BBoxDimension.Bottom sends 5; the fallback is 0.0.
		/// </summary>
		public System.Double GetViewPortBBox(
			int aViewPortID,
			BBoxDimension aDimension
			)
		{
			if (mLoaded)
			{
				return _GetViewPortBBox(
					mInstanceID,
					aViewPortID,
					(int)aDimension
					);
			}
			return 0;
		}
		/// <summary>
		/// Forwards the viewport ID and returns the native int unchanged.
		/// </summary>
		public int GetViewPortPtDataDict(
			int aViewPortID
			)
		{
			if (mLoaded)
			{
				return _GetViewPortPtDataDict(
					mInstanceID,
					aViewPortID
					);
			}
			return 0;
		}

		/// <summary>
		/// Double result; 0.0 when not loaded.
		/// </summary>
		public System.Double PageWidth()
		{
			if (mLoaded)
			{
				return _PageWidth(
					mInstanceID
					);
			}
			return 0;
		}

		/// <summary>
		/// The options are cast from RenderToFileOptions, for example PNG sends 5, and the file
		/// name goes through WideStringParam.
		/// </summary>
		public int RenderPageToFile(
			System.Double aDPI,
			int aPage,
			RenderToFileOptions aOptions,
			string aFilename
			)
		{
			if (mLoaded)
			{
				return _RenderPageToFile(
					mInstanceID,
					aDPI,
					aPage,
					(int)aOptions,
					WideStringParam(aFilename)
					);
			}
			return 0;
		}

		/// <summary>
		/// CropType codes start at 1, so default(CropType), which is 0, names no member.
		/// </summary>
		public int SetRenderCropType(
			CropType aNewCropType
			)
		{
			if (mLoaded)
			{
				return _SetRenderCropType(
					mInstanceID,
					(int)aNewCropType
					);
			}
			return 0;
		}
		/// <summary>
		/// Forwards the end point only; no start point is passed with it.
		/// </summary>
		public int AddLineToPath(
			System.Double aEndX,
			System.Double aEndY
			)
		{
			if (mLoaded)
			{
				return _AddLineToPath(
					mInstanceID,
					aEndX,
					aEndY
					);
			}
			return 0;
		}

		/// <summary>
		/// The DrawOptions member is cast to 0, 1 or 2.
		/// </summary>
		public int DrawBox(
			System.Double aLeft,
			System.Double aTop,
			System.Double aWidth,
			System.Double aHeight,
			DrawOptions aDrawOptions
			)
		{
			if (mLoaded)
			{
				return _DrawBox(
					mInstanceID,
					aLeft,
					aTop,
					aWidth,
					aHeight,
					(int)aDrawOptions
					);
			}
			return 0;
		}

		/// <summary>
		/// Forwards only the DrawOptions code with the handle.
		/// </summary>
		public int DrawPath(
			DrawOptions aDrawOptions
			)
		{
			if (mLoaded)
			{
				return _DrawPath(
					mInstanceID,
					(int)aDrawOptions
					);
			}
			return 0;
		}

		/// <summary>
		/// Three colour components are forwarded unchanged, in red, green, blue order.
		/// </summary>
		public int SetFillColor(
			System.Double aRed,
			System.Double aGreen,
			System.Double aBlue
			)
		{
			if (mLoaded)
			{
				return _SetFillColor(
					mInstanceID,
					aRed,
					aGreen,
					aBlue
					);
			}
			return 0;
		}

		/// <summary>
		/// Same argument shape as SetFillColor.
		/// </summary>
		public int SetLineColor(
			System.Double aRed,
			System.Double aGreen,
			System.Double aBlue
			)
		{
			if (mLoaded)
			{
				return _SetLineColor(
					mInstanceID,
					aRed,
					aGreen,
					aBlue
					);
			}
			return 0;
		}

		/// <summary>
		/// The on and off lengths are forwarded unchanged.
		/// </summary>
		public int SetLineDash(
			System.Double aDashOn,
			System.Double aDashOff
			)
		{
			if (mLoaded)
			{
				return _SetLineDash(
					mInstanceID,
					aDashOn,
					aDashOff
					);
			}
			return 0;
		}

		/// <summary>
		/// Forwards one double unchanged.
		/// </summary>
		public int SetLineWidth(
			System.Double aLineWidth
			)
		{
			if (mLoaded)
			{
				return _SetLineWidth(
					mInstanceID,
					aLineWidth
					);
			}
			return 0;
		}

		/// <summary>
		/// Forwards the start coordinates; AddLineToPath and DrawPath take no start point.
		/// </summary>
		public int StartPath(
			System.Double aStartX,
			System.Double aStartY
			)
		{
			if (mLoaded)
			{
				return _StartPath(
					mInstanceID,
					aStartX,
					aStartY
					);
			}
			return 0;
		}




		/// <summary>
		/// Builds the character array passed to every native call that takes text. Each pair of bytes
		/// of the UTF-32 encoding becomes one char element, followed by two zero chars. For example,
		/// "AB" encodes to 8 bytes, so the array holds 6 chars: 4 packed byte pairs and 2 zeros. A null
		/// aParam makes GetBytes throw ArgumentNullException before any native call, so callers
		/// must pass "" rather than null, including for an empty password.
		/// </summary>
		private static unsafe char[] WideStringParam(string aParam)
		{
			// Convert a string into a NULL terminated WIDE string
			byte[] _result = UTF32Encoding.UTF32.GetBytes(aParam);
			// The array length is counted in byte pairs, not characters, plus the two trailing zero
			// elements.
			char[] _cResult = new char[_result.Length / 2 + 2];
			// Each iteration consumes two bytes, so a string of n code points fills 2n elements.
			for (int i = 0; i < _result.Length / 2; i++)
			{
				// Bytes are little-endian, low byte first. For "A", UTF-32 gives 41 00 00 00,
				// producing chars 0x0041 and 0x0000 before the two terminators.
				_cResult[i] = (char)(_result[2 * i] | (_result[2 * i + 1] << 8));
			}
			// Two zero chars close the array, so the native side sees a terminator even for "",
			// whose array is just these two zeros.
			_cResult[_result.Length / 2] = '\0';
			_cResult[_result.Length / 2 + 1] = '\0';
			return _cResult;
		}

		/// <summary>
		/// Reads a UTF-32 string from native memory four bytes at a time until it meets a unit that
		/// decodes to '\0'. For bytes 41 00 00 00 00 00 00 00 the first unit appends 'A' and the
		/// second ends the loop, giving "A".
		/// </summary>
		private static unsafe string WideStringResult(System.IntPtr aResult)
		{
			// Convert a NULL termianted WIDE string to a .NET string
			Encoding _encoder = UTF32Encoding.UTF32;
			StringBuilder _sResult = new StringBuilder();
			byte* _pResult = (byte*)aResult.ToPointer();
			while (true)
			{
				// A new four-byte buffer is made for every unit, so one decode never sees bytes
				// left over from the previous one.
				byte[] _bBytes = new byte[4];

				_bBytes[0] = *(_pResult++);
				_bBytes[1] = *(_pResult++);
				_bBytes[2] = *(_pResult++);
				_bBytes[3] = *(_pResult++);

				// Decodes exactly one UTF-32 unit, which yields one char for a code point in the
				// Basic Multilingual Plane.
				char[] _cResult = _encoder.GetChars(_bBytes);
				// Stops on the terminator, or if decoding yields no char at all.
				if (_cResult.Length < 1 || _cResult[0] == '\0')
				{
					break;
				}
				// Only the first decoded char is appended.
				_sResult.Append(_cResult[0]);
			}
			return _sResult.ToString();
		}

		/// <summary>
		/// Walks single bytes until a zero byte and returns what came before it; the pointer is
		/// read in place with no length limit.
		/// </summary>
		private static unsafe string AnsiStringResult(System.IntPtr aResult)
		{
			// Convert a ANSI NULL termianted string to a .NET string
			StringBuilder _sResult = new StringBuilder();

			byte* _pResult = (byte*)aResult.ToPointer();

			while(true)
			{
				byte _cResult = *(_pResult++);
				if (_cResult == 0)
				{
					break;
				}
				// Each byte is cast straight to char, so values 0x80 to 0xFF become U+0080 to
				// U+00FF rather than being decoded through a code page.
				_sResult.Append((char)(_cResult));
			}
			return _sResult.ToString();
		}



		// Enumerations for wrapper
		public enum AddImageOptions : int
		{
			/// <summary>
			/// Codes 0 to 7 are consecutive, one per load mode; AddImageFromFile casts the chosen
			/// member to int unchanged.
			/// </summary>
			LoadImage = 0,
			LoadAlphaAsGreyscale = 1,
			LoadImageAlphaLimitAlpha8Bit = 2,
			LoadImageLimit8Bit = 3,
			LoadAphaLimit8Bit = 4,
			LoadImageAlphaLimit8Bit = 5,
			LoadImageAlpha = 6,
			LoadImageICC = 7,
			// Flags used by GeoPDF; library values unknown, so the next free bits
			DefaultNoColorMode = LoadImage,
			/// <summary>
			/// These three are single bits (8, 16, 32) above 0 to 7, so in C# OR-ing one with a
			/// mode code does not overlap it, for example LoadImageAlpha | CreateMask gives 6 + 8 =
			/// 14.
			/// </summary>
			CreateMask = 8,
			UseAlphaChannel = 16,
			ForceAlphaChannel = 32
		}
		/// <summary>
		/// Used by GetViewPortBBox through an int cast; GetPageBox takes the same codes as a plain
		/// int.
		/// </summary>
		public enum BBoxDimension : int
		{
			Left = 0,
			Top = 1,
			Width = 2,
			Height = 3,
			Right = 4,
			Bottom = 5
		}
		/// <summary>
		/// Cast to int by SetRenderCropType; values run 1 to 5 with no zero member.
		/// </summary>
		public enum CropType : int
		{
			MediaBox = 1,
			CropBox = 2,
			BleedBox = 3,
			TrimBox = 4,
			ArtBox = 5
		}
		/// <summary>
		/// Shared by DrawBox and DrawPath, both of which send the member's int code.
		/// </summary>
		public enum DrawOptions : int
		{
			Outline = 0,
			Fill = 1,
			FillAndOutline = 2
		}
		/// <summary>
		/// Used only by AddLinkToLocalFile; codes 0 to 3.
		/// </summary>
		public enum FileLinkOptions : int
		{
			NoBorderSameWindow = 0,
			DrawBorderSameWindow = 1,
			NoBorderNewWindow = 2,
			BorderNewWindow = 3
		}
		/// <summary>
		/// Codes run from 400 to 407 rather than from 0.
		/// </summary>
		public enum ImageProperty : int
		{
			Type = 400,
			Width = 401,
			Height = 402,
			Bits = 403,
			ColorSpaceType = 404,
			ID = 405,
			ConstID = 406,
			ObjectNumber = 407
		}
		/// <summary>
		/// Sent as an int by both GetInformation and SetInformation, so one member selects the same
		/// key in both directions.
		/// </summary>
		public enum InformationKey : int
		{
			Version = 0,
			Author = 1,
			Title = 2,
			Subject = 3,
			Keywords = 4,
			Creator = 5,
			Producer = 6,
			CreationDate = 7,
			ModDate = 8,
			XmpDcSubject = 9,
			XmpMmSubject = 10
		}
		/// <summary>
		/// Sent by RenderPageToFile as the options argument that follows DPI and page number.
		/// </summary>
		public enum RenderToFileOptions : int
		{
			BMP = 0,
			JPEG = 1,
			WMF = 2,
			EMP = 3,
			EPS = 4,
			PNG = 5,
			GIF = 6,
			TIFF = 7,
			EMPPlus = 8,
			HTML5 = 9,
			TIFFG4 = 10
		}
		/// <summary>
		/// Used only by AddLinkToWeb; codes 0 and 1, the same values as the first two
		/// FileLinkOptions.
		/// </summary>
		public enum WebLinkOptions : int
		{
			NoBorder = 0,
			DrawBorder = 1
		}
	} // End of QuickPDF
} //End of namespace
