/*
 * Holds the lifetime rules of ATL-style wrappers as static helpers over raw memory: COM smart
 * pointers, BSTR, VARIANT, handle and registry-key owners, a window module's class-atom table, and
 * the native sample-grabber callback that forwards frames to a managed VideoCaptureDevice. Each
 * wrapper keeps its value as a 32-bit word at offset 0, and the other fields sit at fixed byte
 * offsets, so every layout assumes 4-byte pointers. A smart pointer is zeroed by its Construct
 * helper, filled by an Assign helper, and released by a Destroy helper; every typed Destroy path
 * ends in DestroyUnknownPtrBase. The managed device is reached through a GCHandle stored in the
 * native block, which must be allocated by ConstructManagedRoot before AssignManagedRoot or
 * GetManagedRoot and ended once by FreeManagedRoot.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[assembly: AssemblyVersion("1.0.1741.31832")]

internal unsafe partial class Module
{
	private const int E_INVALIDARG = -2147024809;
	private const int E_OUTOFMEMORY = -2147024882;
	private const int E_POINTER = -2147467261;
	private const short VT_EMPTY = 0;
	private const short VT_ERROR = 10;
	/// <summary>
	/// Expected value of the module's size field at offset 0; AtlWinModuleTerm refuses any other
	/// non-zero size. The critical section at 4 takes 24 bytes, and the atom array's three words at
	/// 32 end exactly at byte 44.
	/// </summary>
	private const int WinModuleSize = 44;
	/// <summary>
	/// Conversions follow the calling thread's ANSI code page rather than the system one.
	/// </summary>
	private const uint CP_THREAD_ACP = 3;

	/// <summary>
	/// These externs bind to native entry points, and PreserveSig keeps their results as plain
	/// return values.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe void * memset(
			 void * p0,
			 int p1,
			 uint p2);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe void AtlTraceVA(
			  uint p0,
			  sbyte * p1,
			  int p2,
			  uint p3,
			  uint p4,
			  sbyte * p5,
			  sbyte * p6);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern void AtlThrow(
			  int p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe int VariantCopy(
			  tagVARIANT * p0,
			  tagVARIANT * p1);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe int UnregisterClassA(
			  sbyte * p0,
			  HINSTANCE__ * p1);

	public static int IsEqualGUID(_GUID* rguid1, _GUID* rguid2)
	{
		// Compares all 16 bytes and reports the result as 1 or 0, as a Win32 BOOL would.
		return memcmp(rguid1, rguid2, 16u) == 0 ? 1 : 0;
	}

	public static int GuidEquals(_GUID* guidOne, _GUID* guidOther)
	{
		return IsEqualGUID(guidOne, guidOther);
	}

	public static void* InterlockedExchangePointer(void** pp, void* pNew)
	{
		// Swaps the slot as a 32-bit integer, matching the 4-byte pointer layout used throughout.
		return (void*)InterlockedExchange((int*)pp, (int)pNew);
	}

	public static uint GetConversionCodePage()
	{
		return CP_THREAD_ACP;
	}

	public static void TraceV(ATL.CTrace* trace, sbyte* pszFileName, int nLine, uint dwCategory, uint nLevel, sbyte* pszFmt, sbyte* args)
	{
		// The word at offset 4 of the trace object goes to AtlTraceVA as its first argument;
		// everything else is passed through unchanged.
		AtlTraceVA(*(uint*)((byte*)trace + 4), pszFileName, nLine, dwCategory, nLevel, pszFmt, args);
	}

	public static ATL.CTraceFileAndLineInfo* ConstructTraceFileAndLineInfo(ATL.CTraceFileAndLineInfo* info, sbyte* pszFileName, int nLineNo)
	{
		*(int*)info = (int)pszFileName;
		*(int*)((byte*)info + 4) = nLineNo;
		// Layout is the file-name pointer at offset 0 followed by the line number at offset 4.
		return info;
	}

	public static uint GetTraceCategoryLevel(ATL.CTraceCategory* category)
	{
		// The category's level is its first 32-bit word.
		return *(uint*)category;
	}

	public static void AtlRaiseException(uint dwExceptionCode, uint dwExceptionFlags)
	{
		// Raises with no extra arguments, so the argument count is zero and the array is null.
		RaiseException(dwExceptionCode, dwExceptionFlags, 0u, null);
	}

	public static ATL.CAtlException* AssignAtlException(ATL.CAtlException* exception, int hr)
	{
		*(int*)exception = hr;
		// The HRESULT is the exception object's only field.
		return exception;
	}

	public static ATL.CComCriticalSection* ConstructCriticalSection(ATL.CComCriticalSection* section)
	{
		// Zeroes the 24-byte section; no OS call is made here.
		memset((void*)section, 0, 24u);
		return section;
	}

	public static int TermCriticalSection(ATL.CComCriticalSection* section)
	{
		DeleteCriticalSection((_RTL_CRITICAL_SECTION*)section);
		// Always reports success, whatever DeleteCriticalSection does.
		return 0;
	}

	public static HINSTANCE__* GetModuleInstance(ATL.CAtlBaseModule* module)
	{
		// The module's instance handle is the word at offset 4.
		return (HINSTANCE__*)*(int*)((byte*)module + 4);
	}

	public static ATL.InterfaceQIPtrF* AssignInterfaceQIPtrF(ATL.InterfaceQIPtrF* ptr, ATL.InterfaceQIPtrF* lp)
	{
		// Copies from another smart pointer by reading its raw interface; that source keeps its
		// own reference.
		AssignInterfacePtrF((ATL.InterfacePtrF*)ptr, (IUnknown*)*(int*)lp);
		return ptr;
	}

	public static ATL.UnknownQIPtr* AssignUnknownQIPtr(ATL.UnknownQIPtr* ptr, ATL.UnknownQIPtr* lp)
	{
		AssignUnknownPtr((ATL.UnknownPtr*)ptr, (IUnknown*)*(int*)lp);
		return ptr;
	}

	public static void DestroyUnknownPtr(ATL.UnknownPtr* ptr)
	{
		DestroyUnknownPtrBase((ATL.UnknownPtrBase*)ptr);
	}

	/// <summary>
	/// The new interface is AddRef'd before the held one is released, so assigning a pointer to
	/// itself keeps it alive.
	/// </summary>
	public static IUnknown* AssignUnknownPtrBase(ATL.UnknownPtrBase* ptr, IUnknown* lp)
	{
		// A null interface needs no AddRef, and the slot simply ends up null.
		if (lp != null)
		{
			Marshal.AddRef((IntPtr)lp);
		}
		// Releasing leaves the old value in the slot until the next statement overwrites it.
		DestroyUnknownPtrBase(ptr);
		*(int*)ptr = (int)lp;
		return lp;
	}

	public static ATL.InterfacePtrF* AssignInterfacePtrF(ATL.InterfacePtrF* ptr, IUnknown* lp)
	{
		AssignUnknownPtrBase((ATL.UnknownPtrBase*)ptr, lp);
		return ptr;
	}

	/// <summary>
	/// Releases the held interface, if any. Every other smart pointer base is destroyed the same way.
	/// </summary>
	public static void DestroyUnknownPtrBase(ATL.UnknownPtrBase* ptr)
	{
		if (*(int*)ptr != 0)
		{
			Marshal.Release(new IntPtr(*(int*)ptr));
		}
	}

	/// <summary>
	/// Every typed Destroy*PtrBase below only forwards to DestroyUnknownPtrBase, because each smart
	/// pointer is a single interface word at offset 0.
	/// </summary>
	public static void DestroyGraphBuilderPtrBase(ATL.GraphBuilderPtrBase* ptr)
	{
		DestroyUnknownPtrBase((ATL.UnknownPtrBase*)ptr);
	}

	public static void DestroySampleGrabberPtrBase(ATL.SampleGrabberPtrBase* ptr)
	{
		DestroyUnknownPtrBase((ATL.UnknownPtrBase*)ptr);
	}

	public static void DestroyBaseFilterPtrBase(ATL.BaseFilterPtrBase* ptr)
	{
		DestroyUnknownPtrBase((ATL.UnknownPtrBase*)ptr);
	}

	public static void DestroyCaptureGraphBuilderPtrBase(ATL.CaptureGraphBuilderPtrBase* ptr)
	{
		DestroyUnknownPtrBase((ATL.UnknownPtrBase*)ptr);
	}

	public static void DestroyInterfacePtrBaseA(ATL.InterfacePtrBaseA* ptr)
	{
		DestroyUnknownPtrBase((ATL.UnknownPtrBase*)ptr);
	}

	public static void DestroyInterfacePtrBaseB(ATL.InterfacePtrBaseB* ptr)
	{
		DestroyUnknownPtrBase((ATL.UnknownPtrBase*)ptr);
	}

	public static void DestroyInterfacePtrBaseC(ATL.InterfacePtrBaseC* ptr)
	{
		DestroyUnknownPtrBase((ATL.UnknownPtrBase*)ptr);
	}

	public static void DestroyInterfacePtrBaseD(ATL.InterfacePtrBaseD* ptr)
	{
		DestroyUnknownPtrBase((ATL.UnknownPtrBase*)ptr);
	}

	public static void DestroyInterfacePtrBaseE(ATL.InterfacePtrBaseE* ptr)
	{
		DestroyUnknownPtrBase((ATL.UnknownPtrBase*)ptr);
	}

	public static void DestroyMediaControlPtrBase(ATL.MediaControlPtrBase* ptr)
	{
		DestroyUnknownPtrBase((ATL.UnknownPtrBase*)ptr);
	}

	public static void DestroyVideoWindowPtrBase(ATL.VideoWindowPtrBase* ptr)
	{
		DestroyUnknownPtrBase((ATL.UnknownPtrBase*)ptr);
	}

	public static ushort* CopyBstr(ATL.CComBSTR* bstr)
	{
		// SysAllocString returns null for a null source, so an empty BSTR copies to an empty one.
		return SysAllocString((ushort*)*(int*)bstr);
	}

	public static ATL.CComBSTR* CopyConstructBstr(ATL.CComBSTR* bstr, ATL.CComBSTR* src)
	{
		*(int*)bstr = (int)CopyBstr(src);
		// Out of memory is raised only when the source held a string and the copy came back null;
		// a null source yields a null copy without error.
		if (!BstrIsNull(src) && *(int*)bstr == 0)
		{
			AtlThrow(E_OUTOFMEMORY);
		}
		return bstr;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	public static bool BstrIsNull(ATL.CComBSTR* bstr)
	{
		// MarshalAs U1 makes this and the other IsNull checks return a one-byte native bool.
		return *(int*)bstr == 0;
	}

	public static ATL.CComVariant* ConstructVariant(ATL.CComVariant* variant)
	{
		VariantInit((tagVARIANT*)variant);
		return variant;
	}

	public static void DestroyVariant(ATL.CComVariant* variant)
	{
		ClearVariant(variant);
	}

	public static ATL.CComVariant* ConstructVariant(ATL.CComVariant* variant, ATL.CComVariant* varSrc)
	{
		*(short*)variant = VT_EMPTY;
		InternalCopyVariant(variant, (tagVARIANT*)varSrc);
		return variant;
	}

	public static int ClearVariant(ATL.CComVariant* variant)
	{
		return VariantClear((tagVARIANT*)variant);
	}

	public static int CopyVariant(ATL.CComVariant* variant, tagVARIANT* pSrc)
	{
		return VariantCopy((tagVARIANT*)variant, pSrc);
	}

	public static void InternalCopyVariant(ATL.CComVariant* variant, tagVARIANT* pSrc)
	{
		int hr = CopyVariant(variant, pSrc);
		// On failure the variant becomes VT_ERROR with the HRESULT in its scode field at offset 8.
		// For example, a failed copy with E_OUTOFMEMORY leaves vt 10 and that code in the variant.
		if (hr < 0)
		{
			*(short*)variant = VT_ERROR;
			*(int*)((byte*)variant + 8) = hr;
		}
	}

	public static ATL.CHandle* CopyConstructHandle(ATL.CHandle* handle, ATL.CHandle* source)
	{
		*(int*)handle = 0;
		AttachHandle(handle, DetachHandle(source));
		return handle;
	}

	/// <summary>
	/// Overwrites the slot without closing whatever it held before.
	/// </summary>
	public static void AttachHandle(ATL.CHandle* handle, void* h)
	{
		*(int*)handle = (int)h;
	}

	public static void* DetachHandle(ATL.CHandle* handle)
	{
		void* detached = (void*)*(int*)handle;
		*(int*)handle = 0;
		return detached;
	}

	public static ATL._ATL_WIN_MODULE70* ConstructWinModule(ATL._ATL_WIN_MODULE70* winModule)
	{
		// Only the critical section and the atom array are set up; the size field at offset 0 is
		// not written here.
		ConstructCriticalSection((ATL.CComCriticalSection*)((byte*)winModule + 4));
		ConstructAtomArray((ATL.AtomArray*)((byte*)winModule + 32));
		return winModule;
	}

	public static void DestroyWinModule(ATL._ATL_WIN_MODULE70* winModule)
	{
		// Frees only the atom buffer; the critical section is torn down by AtlWinModuleTerm.
		DestroyAtomArray((ATL.AtomArray*)((byte*)winModule + 32));
	}

	public static ATL.CRegKey* AssignRegKey(ATL.CRegKey* regKey, ATL.CRegKey* key)
	{
		*(int*)regKey = 0;
		// The key moves the same way as CopyConstructHandle: the source is zeroed and the
		// destination takes the HKEY, without closing any key it held.
		AttachRegKey(regKey, DetachRegKey(key));
		return regKey;
	}

	public static void AttachRegKey(ATL.CRegKey* regKey, HKEY__* hKey)
	{
		*(int*)regKey = (int)hKey;
	}

	public static HKEY__* DetachRegKey(ATL.CRegKey* regKey)
	{
		HKEY__* hKey = (HKEY__*)*(int*)regKey;
		*(int*)regKey = 0;
		return hKey;
	}

	public static IUnknown* ConstructUnknown(IUnknown* unknown)
	{
		return unknown;
	}

	public static int AtlWinModuleTerm(ATL._ATL_WIN_MODULE70* pWinModule, HINSTANCE__* hInst)
	{
		if (pWinModule == null)
		{
			return E_INVALIDARG;
		}
		// A zero size marks a module that is already terminated, so a second call returns S_OK and
		// does nothing.
		if (*(int*)pWinModule == 0)
		{
			return 0;
		}
		if (*(int*)pWinModule != WinModuleSize)
		{
			return E_INVALIDARG;
		}
		ATL.AtomArray* atoms = (ATL.AtomArray*)((byte*)pWinModule + 32);
		for (int i = 0; i < GetAtomCount(atoms); i++)
		{
			// Each stored atom is passed in the class-name argument in integer-atom form, which
			// UnregisterClassA accepts in place of a string.
			UnregisterClassA((sbyte*)*GetAtomAt(atoms, i), hInst);
		}
		RemoveAllAtoms(atoms);
		TermCriticalSection((ATL.CComCriticalSection*)((byte*)pWinModule + 4));
		*(int*)pWinModule = 0;
		return 0;
	}

	public static uint AddRefSampleGrabberCallback(Lanrivo.VideoCaptureNet.CSampleGrabberCB* callback)
	{
		// Fixed counts with no state change, so no COM caller can free the callback through
		// Release; its memory goes away with the resources block in DestructVideoResources.
		return 2;
	}

	public static uint ReleaseSampleGrabberCallback(Lanrivo.VideoCaptureNet.CSampleGrabberCB* callback)
	{
		return 1;
	}

	public static int SampleGrabberCallbackSampleCB(Lanrivo.VideoCaptureNet.CSampleGrabberCB* callback, double SampleTime, IMediaSample* pSample)
	{
		// Per-sample delivery is ignored; frames reach the device only through
		// SampleGrabberCallbackBufferCB.
		return 0;
	}

	public static ISampleGrabberCB* ConstructSampleGrabberCallbackInterface(ISampleGrabberCB* callback)
	{
		ConstructUnknown((IUnknown*)callback);
		return callback;
	}

	public static void DestroyVideoResources(Lanrivo.VideoCaptureNet.UnmanagedVideoResources* resources)
	{
		DestructVideoResources(resources);
	}

	/// <summary>
	/// The graph is stopped and released first, so that no buffer callback runs while the roots are
	/// freed; then the callback's root and the device's root go, and last the block itself.
	/// </summary>
	public static void DestructVideoResources(Lanrivo.VideoCaptureNet.UnmanagedVideoResources* resources)
	{
		GraphDestroy((int*)((byte*)resources + 20));
		// The callback lives at offset 0 of the resources block, so its root at callback+12 is
		// resources+12, next to the device root at +16 and the graph at +20.
		ClearSampleGrabberCallbackInstance((Lanrivo.VideoCaptureNet.CSampleGrabberCB*)resources);
		FreeManagedRoot((ManagedDeviceRoot*)((byte*)resources + 16));
		delete(resources);
	}

	public static void ClearSampleGrabberCallbackInstance(Lanrivo.VideoCaptureNet.CSampleGrabberCB* callback)
	{
		// Frees the GCHandle at offset 12 of the callback object.
		FreeManagedRoot((ManagedDeviceRoot*)((byte*)callback + 12));
	}

	public static void DestroyGraphBuilderPtr(ATL.GraphBuilderPtr* ptr)
	{
		DestroyGraphBuilderPtrBase((ATL.GraphBuilderPtrBase*)ptr);
	}

	public static void DestroySampleGrabberPtr(ATL.SampleGrabberPtr* ptr)
	{
		DestroySampleGrabberPtrBase((ATL.SampleGrabberPtrBase*)ptr);
	}

	public static void DestroyBaseFilterPtr(ATL.BaseFilterPtr* ptr)
	{
		DestroyBaseFilterPtrBase((ATL.BaseFilterPtrBase*)ptr);
	}

	public static void DestroyCaptureGraphBuilderPtr(ATL.CaptureGraphBuilderPtr* ptr)
	{
		DestroyCaptureGraphBuilderPtrBase((ATL.CaptureGraphBuilderPtrBase*)ptr);
	}

	public static void DestroyInterfacePtrA(ATL.InterfacePtrA* ptr)
	{
		DestroyInterfacePtrBaseA((ATL.InterfacePtrBaseA*)ptr);
	}

	public static void DestroyInterfacePtrB(ATL.InterfacePtrB* ptr)
	{
		DestroyInterfacePtrBaseB((ATL.InterfacePtrBaseB*)ptr);
	}

	public static void DestroyInterfacePtrC(ATL.InterfacePtrC* ptr)
	{
		DestroyInterfacePtrBaseC((ATL.InterfacePtrBaseC*)ptr);
	}

	public static void DestroyInterfacePtrD(ATL.InterfacePtrD* ptr)
	{
		DestroyInterfacePtrBaseD((ATL.InterfacePtrBaseD*)ptr);
	}

	public static void DestroyBaseFilterQIPtr(ATL.BaseFilterQIPtr* ptr)
	{
		// QI wrappers hold the same single word as their plain pointer, so destruction just
		// forwards to it.
		DestroyBaseFilterPtr((ATL.BaseFilterPtr*)ptr);
	}

	public static void DestroyInterfacePtrE(ATL.InterfacePtrE* ptr)
	{
		DestroyInterfacePtrBaseE((ATL.InterfacePtrBaseE*)ptr);
	}

	public static void DestroyMediaControlQIPtr(ATL.MediaControlQIPtr* ptr)
	{
		DestroyMediaControlPtr((ATL.MediaControlPtr*)ptr);
	}

	public static void DestroyVideoWindowQIPtr(ATL.VideoWindowQIPtr* ptr)
	{
		DestroyVideoWindowPtr((ATL.VideoWindowPtr*)ptr);
	}

	public static void DestroyMediaControlPtr(ATL.MediaControlPtr* ptr)
	{
		DestroyMediaControlPtrBase((ATL.MediaControlPtrBase*)ptr);
	}

	public static void DestroyVideoWindowPtr(ATL.VideoWindowPtr* ptr)
	{
		DestroyVideoWindowPtrBase((ATL.VideoWindowPtrBase*)ptr);
	}

	public static int SampleGrabberCallbackBufferCB(Lanrivo.VideoCaptureNet.CSampleGrabberCB* callback, double dblSampleTime, byte* pBuffer, int lBufferSize)
	{
		if (pBuffer == null)
		{
			// A null buffer is rejected with E_POINTER before any managed code runs.
			return E_POINTER;
		}
		// Resolves the device through the GCHandle at callback+12 and calls OnSample on the
		// calling thread before returning S_OK.
		GetManagedRoot((ManagedDeviceRoot*)((byte*)callback + 12)).OnSample(dblSampleTime, pBuffer, lBufferSize);
		return 0;
	}

	public static void DisposeAndThrowException(Lanrivo.VideoCaptureNet.UnmanagedVideoResources* resources, sbyte* errorMessage)
	{
		// The native message is turned into a managed string, and the device stored at
		// resources+16 handles disposal and the throw.
		GetManagedRoot((ManagedDeviceRoot*)((byte*)resources + 16)).DisposeAndThrowException(new string(errorMessage));
	}

	public static ATL.UnknownPtr* AssignUnknownPtr(ATL.UnknownPtr* ptr, IUnknown* lp)
	{
		AssignUnknownPtrBase((ATL.UnknownPtrBase*)ptr, lp);
		return ptr;
	}

	public static ATL.AtomArray* ConstructAtomArray(ATL.AtomArray* atoms)
	{
		*(int*)atoms = 0;
		*(int*)((byte*)atoms + 4) = 0;
		*(int*)((byte*)atoms + 8) = 0;
		return atoms;
	}

	public static void DestroyAtomArray(ATL.AtomArray* atoms)
	{
		RemoveAllAtoms(atoms);
	}

	public static int GetAtomCount(ATL.AtomArray* atoms)
	{
		return *(int*)((byte*)atoms + 4);
	}

	public static ushort* GetAtomAt(ATL.AtomArray* atoms, int i)
	{
		// Pointer arithmetic is on 16-bit atoms, so for example index 3 reads at byte offset 6 of
		// the buffer.
		return (ushort*)*(int*)atoms + i;
	}

	public static void RemoveAllAtoms(ATL.AtomArray* atoms)
	{
		// An empty array has a null buffer, so only the counters are reset.
		if (*(int*)atoms != 0)
		{
			free((void*)*(int*)atoms);
			*(int*)atoms = 0;
		}
		*(int*)((byte*)atoms + 4) = 0;
		*(int*)((byte*)atoms + 8) = 0;
	}

	public static ManagedDeviceRoot* ConstructManagedRoot(ManagedDeviceRoot* root)
	{
		// The handle is strong and starts with a null target, so the device stays reachable from
		// native code from AssignManagedRoot until FreeManagedRoot.
		GCHandle handle = GCHandle.Alloc(null);
		*(int*)root = ((IntPtr)handle).ToInt32();
		return root;
	}

	public static void FreeManagedRoot(ManagedDeviceRoot* root)
	{
		GCHandle handle = (GCHandle)new IntPtr(*(int*)root);
		// Must run once per constructed root; the slot is zeroed afterwards, and a second call
		// would try to free handle 0.
		handle.Free();
		*(int*)root = 0;
	}

	public static ManagedDeviceRoot* AssignManagedRoot(ManagedDeviceRoot* root, Lanrivo.VideoCaptureNet.VideoCaptureDevice device)
	{
		GCHandle handle = (GCHandle)new IntPtr(*(int*)root);
		// Replaces the target of the existing handle rather than allocating a new one.
		handle.Target = device;
		return root;
	}

	public static Lanrivo.VideoCaptureNet.VideoCaptureDevice GetManagedRoot(ManagedDeviceRoot* root)
	{
		GCHandle handle = (GCHandle)new IntPtr(*(int*)root);
		// Returns null until AssignManagedRoot has set a device.
		return (Lanrivo.VideoCaptureNet.VideoCaptureDevice)handle.Target;
	}

	public static ATL.GraphBuilderPtr* ConstructGraphBuilderPtr(ATL.GraphBuilderPtr* ptr)
	{
		ConstructGraphBuilderPtrBase((ATL.GraphBuilderPtrBase*)ptr);
		return ptr;
	}

	public static IGraphBuilder* GetGraphBuilder(ATL.GraphBuilderPtrBase* ptr)
	{
		// Returns the raw interface without AddRef, so callers must not Release it; the other Get*
		// helpers behave the same way.
		return (IGraphBuilder*)*(int*)ptr;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	public static bool GraphBuilderIsNull(ATL.GraphBuilderPtrBase* ptr)
	{
		return *(int*)ptr == 0;
	}

	public static ATL.SampleGrabberPtr* ConstructSampleGrabberPtr(ATL.SampleGrabberPtr* ptr)
	{
		ConstructSampleGrabberPtrBase((ATL.SampleGrabberPtrBase*)ptr);
		return ptr;
	}

	public static ISampleGrabber* GetSampleGrabber(ATL.SampleGrabberPtrBase* ptr)
	{
		return (ISampleGrabber*)*(int*)ptr;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	public static bool SampleGrabberIsNull(ATL.SampleGrabberPtrBase* ptr)
	{
		return *(int*)ptr == 0;
	}

	public static ATL.BaseFilterPtr* ConstructBaseFilterPtr(ATL.BaseFilterPtr* ptr)
	{
		ConstructBaseFilterPtrBase((ATL.BaseFilterPtrBase*)ptr);
		return ptr;
	}

	public static IBaseFilter* GetBaseFilter(ATL.BaseFilterPtrBase* ptr)
	{
		return (IBaseFilter*)*(int*)ptr;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	public static bool BaseFilterIsNull(ATL.BaseFilterPtrBase* ptr)
	{
		return *(int*)ptr == 0;
	}

	public static ATL.CaptureGraphBuilderPtr* ConstructCaptureGraphBuilderPtr(ATL.CaptureGraphBuilderPtr* ptr)
	{
		ConstructCaptureGraphBuilderPtrBase((ATL.CaptureGraphBuilderPtrBase*)ptr);
		return ptr;
	}

	public static ICaptureGraphBuilder2* GetCaptureGraphBuilder(ATL.CaptureGraphBuilderPtrBase* ptr)
	{
		return (ICaptureGraphBuilder2*)*(int*)ptr;
	}

	public static ATL.InterfacePtrA* ConstructInterfacePtrA(ATL.InterfacePtrA* ptr)
	{
		ConstructInterfacePtrBaseA((ATL.InterfacePtrBaseA*)ptr);
		return ptr;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	public static bool InterfacePtrAIsNull(ATL.InterfacePtrBaseA* ptr)
	{
		return *(int*)ptr == 0;
	}

	public static ATL.InterfacePtrB* ConstructInterfacePtrB(ATL.InterfacePtrB* ptr)
	{
		ConstructInterfacePtrBaseB((ATL.InterfacePtrBaseB*)ptr);
		return ptr;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	public static bool InterfacePtrBIsNull(ATL.InterfacePtrBaseB* ptr)
	{
		return *(int*)ptr == 0;
	}

	public static ATL.InterfacePtrC* ConstructInterfacePtrC(ATL.InterfacePtrC* ptr)
	{
		ConstructInterfacePtrBaseC((ATL.InterfacePtrBaseC*)ptr);
		return ptr;
	}

	public static ATL.InterfacePtrD* ConstructInterfacePtrD(ATL.InterfacePtrD* ptr)
	{
		ConstructInterfacePtrBaseD((ATL.InterfacePtrBaseD*)ptr);
		return ptr;
	}

	public static ATL.InterfacePtrE* ConstructInterfacePtrE(ATL.InterfacePtrE* ptr)
	{
		ConstructInterfacePtrBaseE((ATL.InterfacePtrBaseE*)ptr);
		return ptr;
	}

	public static IMediaControl* GetMediaControl(ATL.MediaControlPtrBase* ptr)
	{
		return (IMediaControl*)*(int*)ptr;
	}

	public static IVideoWindow* GetVideoWindow(ATL.VideoWindowPtrBase* ptr)
	{
		return (IVideoWindow*)*(int*)ptr;
	}

	public static ATL.GraphBuilderPtrBase* ConstructGraphBuilderPtrBase(ATL.GraphBuilderPtrBase* ptr)
	{
		*(int*)ptr = 0;
		return ptr;
	}

	public static ATL.SampleGrabberPtrBase* ConstructSampleGrabberPtrBase(ATL.SampleGrabberPtrBase* ptr)
	{
		*(int*)ptr = 0;
		return ptr;
	}

	public static ATL.BaseFilterPtrBase* ConstructBaseFilterPtrBase(ATL.BaseFilterPtrBase* ptr)
	{
		*(int*)ptr = 0;
		return ptr;
	}

	public static ATL.CaptureGraphBuilderPtrBase* ConstructCaptureGraphBuilderPtrBase(ATL.CaptureGraphBuilderPtrBase* ptr)
	{
		*(int*)ptr = 0;
		return ptr;
	}

	public static ATL.InterfacePtrBaseA* ConstructInterfacePtrBaseA(ATL.InterfacePtrBaseA* ptr)
	{
		*(int*)ptr = 0;
		return ptr;
	}

	public static ATL.InterfacePtrBaseB* ConstructInterfacePtrBaseB(ATL.InterfacePtrBaseB* ptr)
	{
		*(int*)ptr = 0;
		return ptr;
	}

	public static ATL.InterfacePtrBaseC* ConstructInterfacePtrBaseC(ATL.InterfacePtrBaseC* ptr)
	{
		*(int*)ptr = 0;
		return ptr;
	}

	public static ATL.InterfacePtrBaseD* ConstructInterfacePtrBaseD(ATL.InterfacePtrBaseD* ptr)
	{
		*(int*)ptr = 0;
		return ptr;
	}

	public static ATL.InterfacePtrBaseE* ConstructInterfacePtrBaseE(ATL.InterfacePtrBaseE* ptr)
	{
		*(int*)ptr = 0;
		return ptr;
	}

	public static ATL.MediaControlPtr* ConstructMediaControlPtr(ATL.MediaControlPtr* ptr)
	{
		ConstructMediaControlPtrBase((ATL.MediaControlPtrBase*)ptr);
		return ptr;
	}

	public static ATL.VideoWindowPtr* ConstructVideoWindowPtr(ATL.VideoWindowPtr* ptr)
	{
		ConstructVideoWindowPtrBase((ATL.VideoWindowPtrBase*)ptr);
		return ptr;
	}

	public static ATL.MediaControlPtrBase* ConstructMediaControlPtrBase(ATL.MediaControlPtrBase* ptr)
	{
		*(int*)ptr = 0;
		return ptr;
	}

	public static ATL.VideoWindowPtrBase* ConstructVideoWindowPtrBase(ATL.VideoWindowPtrBase* ptr)
	{
		*(int*)ptr = 0;
		return ptr;
	}
}
