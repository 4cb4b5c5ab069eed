/*
 * Declares the native functions the program calls and implements the helpers behind the camera
 * wrapper and some ATL-style objects, each of which reads or writes fields of a native block at
 * fixed byte offsets. For a device, ConstructVideoResources fills a block with a graph handle and
 * a device handle. StartGraph, StopGraph, GetResolutionCaps and CurrentResolution reach the graph
 * through its slot, and SampleGrabberBufferCB forwards each sample to the device through the other
 * slot. SampleGrabberDestroy and GraphDestroy free the two handles. The remaining helpers handle
 * registry keys, strings, variants, critical sections, GUID comparison, error codes and path
 * parsing.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Reflection;

[System.Security.SuppressUnmanagedCodeSecurity()]
internal partial class Module
{
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe int memcmp(
				void * p0,
				void * p1,
				uint p2);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe void * malloc(
			 uint p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe void free(
			  void * p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern int _resetstkoflw();

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe int InterlockedExchange(
			 int * p0,
			 int p1);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern uint GetACP();

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe int GetLocaleInfoA(
			  uint p0,
			  uint p1,
			  sbyte * p2,
			  int p3);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern uint GetThreadLocale();

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe int GetVersionExA(
			  _OSVERSIONINFOA * p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe int MultiByteToWideChar(
			  uint p0,
			  uint p1,
			  sbyte * p2,
			  int p3,
			  ushort * p4,
			  int p5);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe int WideCharToMultiByte(
			  uint p0,
			  uint p1,
			  ushort * p2,
			  int p3,
			  sbyte * p4,
			  int p5,
			  sbyte * p6,
			  int * p7);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe int lstrlenW(
			  ushort * p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe void * NewArray(
			 uint p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe void RaiseException(
			  uint p0,
			  uint p1,
			  uint p2,
			  uint * p3);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe void EnterCriticalSection(
			  _RTL_CRITICAL_SECTION * p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe void LeaveCriticalSection(
			  _RTL_CRITICAL_SECTION * p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe void InitializeCriticalSection(
			  _RTL_CRITICAL_SECTION * p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe void SysFreeString(
			  ushort * p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern void CoUninitialize();

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe int CoCreateInstance(
			  _GUID * p0,
			  IUnknown * p1,
			  uint p2,
			  _GUID * p3,
			  void ** p4);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe void DeleteCriticalSection(
			  _RTL_CRITICAL_SECTION * p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern uint GetLastError();

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe void VariantInit(
			  tagVARIANT * p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe int VariantClear(
			  tagVARIANT * p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe int RegDeleteKeyA(
			 HKEY__ * p0,
			 sbyte * p1);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe int RegCloseKey(
			 HKEY__ * p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe int RegOpenKeyExA(
			 HKEY__ * p0,
			 sbyte * p1,
			 uint p2,
			 uint p3,
			 HKEY__ ** p4);

	[DllImport("libc", EntryPoint = "free")]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe void delete(
			  void * p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe void FreeMediaType(
			  _AMMediaType * p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe void MediaTypeDestroy(
			  CMediaType * p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe void MediaTypeSetType(
			  CMediaType * p0,
			  _GUID * p1);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe void MediaTypeSetSubtype(
			  CMediaType * p0,
			  _GUID * p1);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SpecialName]
	public static extern unsafe CMediaType * MediaTypeCreate(
			 CMediaType * p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe void DeleteMediaType(
			  _AMMediaType * p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe ushort* SysAllocString(
			  ushort* p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe int LoadTypeLib(
			  ushort* p0,
			  ITypeLib** p1);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe sbyte* lstrcpyA(
			  sbyte* p0,
			  sbyte* p1);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe int lstrlenA(
			  sbyte* p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe sbyte* PathFindExtensionA(
			  sbyte* p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe uint GetModuleFileNameA(
			  HINSTANCE__ * p0,
			  sbyte* p1,
			  uint p2);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe int UnRegisterTypeLib(
			  _GUID * p0,
			  ushort p1,
			  ushort p2,
			  uint p3,
			  int p4);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe int RegisterTypeLib(
			  ITypeLib * p0,
			  ushort* p1,
			  ushort* p2);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe ushort* wcsncpy(
			  ushort* p0,
			  ushort* p1,
			  uint p2);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe int RegQueryInfoKeyA(
			  HKEY__ * p0,
			  sbyte* p1,
			  uint * p2,
			  uint * p3,
			  uint * p4,
			  uint * p5,
			  uint * p6,
			  uint * p7,
			  uint * p8,
			  uint * p9,
			  uint * p10,
			  _FILETIME * p11);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe sbyte* lstrcatA(
			  sbyte* p0,
			  sbyte* p1);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe int StringFromGUID2(
			  _GUID * p0,
			  ushort* p1,
			  int p2);

	[DllImport("libc", EntryPoint = "malloc")]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe void * @new(
			 uint p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe int InterlockedIncrement(
			 int * p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe int InterlockedDecrement(
			 int * p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe void DeleteArray(
			  void * p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern void Terminate();

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe int NativeDllMain(
			 void * p0,
			 uint p1,
			 void * p2);

	/// <summary>
	/// Read by DllMain when the process attaches.
	/// </summary>
	public static bool AtlBaseModuleInitFailed;

	/// <summary>
	/// Neither callback changes a count; both return fixed values. The callback object's handle is
	/// released only through SampleGrabberDestroy.
	/// </summary>
	public static unsafe uint SampleGrabberAddRef(ManagedCamera.CSampleGrabberCB* callback)
	{
		return 2;
	}

	public static unsafe uint SampleGrabberRelease(ManagedCamera.CSampleGrabberCB* callback)
	{
		return 1;
	}

	/// <summary>
	/// Frees the GCHandle stored 12 bytes into the callback object, which roots the managed device.
	/// It then zeroes that slot, so the device can be collected.
	/// </summary>
	public static unsafe void SampleGrabberDestroy(ManagedCamera.CSampleGrabberCB* callback)
	{
		int* handleSlot;

		handleSlot = (int *)((byte*)callback + 12);
		GCHandle handle;

		handle=(GCHandle) new IntPtr(*handleSlot);
		handle.Free();
		*handleSlot = 0;
	}

	public static unsafe int DllMain(
			 HINSTANCE__ * hInstance,
			 uint dwReason,
			 void * lpReserved)
	{
		int result;

		// A reason of 1 is process attach. When the ATL base module's initialisation failed,
		// returning 0 fails the load. Every other case reports success.
		if (dwReason==1 && Module.AtlBaseModuleInitFailed)
			result = 0;
		else
			result = 1;

		return result;
	}

	/// <summary>
	/// The lock count is the 32-bit integer 8 bytes into the module object. AtlModuleLock and
	/// AtlModuleUnlock change it atomically and return the new count.
	/// </summary>
	public static unsafe int AtlModuleGetLockCount(ATL.CAtlModule* module)
	{
		return *((int *)((byte*)module + 8));
	}

	public static unsafe int AtlModuleUnlock(ATL.CAtlModule* module)
	{
		return Module.InterlockedDecrement((int *)((byte*)module + 8));
	}

	public static unsafe int AtlModuleLock(ATL.CAtlModule* module)
	{
		return Module.InterlockedIncrement((int *)((byte*)module + 8));
	}

	/// <summary>
	/// Compares the two GUIDs as four 32-bit words, 16 bytes in all. Returns 1 only when every word
	/// matches, otherwise 0.
	/// </summary>
	public static unsafe int InlineIsEqualGUID(
			 _GUID* rguid1,
			 _GUID* rguid2)
	{
		int result;

		if (*((int *)rguid1)==*((int *)rguid2) &&
			*((int *)((byte*)rguid1+4))==*((int *)((byte*)rguid2+4)) &&
			*((int *)((byte*)rguid1+8))==*((int *)((byte*)rguid2+8)) &&
			*((int *)((byte*)rguid1+12))==*((int *)((byte*)rguid2+12)))
			result = 1;
		else
			result = 0;

		return result;
	}

	public static uint GetDefaultFlags()
	{
		return 3;
	}

	/// <summary>
	/// Each allocation carries an 8-byte header holding the previous head of the manager's list;
	/// that head is the manager's first 32-bit field. A request for 100 bytes mallocs 108 and
	/// returns the address 8 bytes past the node. On failure null comes back and the list is
	/// untouched.
	/// </summary>
	public static unsafe void * SafeAllocBufferAllocate(
			 ATL._ATL_SAFE_ALLOCA_IMPL.CAtlSafeAllocBufferManager* manager,
			 uint nRequestedSize)
	{
		ATL._ATL_SAFE_ALLOCA_IMPL.CAtlSafeAllocBufferManager.CAtlSafeAllocBufferNode* node;

		node = (ATL._ATL_SAFE_ALLOCA_IMPL.CAtlSafeAllocBufferManager.CAtlSafeAllocBufferNode *)
				Module.malloc(nRequestedSize + 8);

		if (node == null)
			return null;

		*((int *)node) = *((int *)manager);
		*((int *)manager) = (int)node;

		return (byte*)node + 8;
	}

	/// <summary>
	/// The key handle is the object's first 32-bit field. It is closed only when nonzero and then
	/// zeroed, so destroying twice closes the key once.
	/// </summary>
	public static unsafe void RegKeyDestroy(ATL.CRegKey* regKey)
	{
		uint key;

		key = *((uint *)regKey);
		if (key != 0)
		{
			Module.RegCloseKey((HKEY__*)key);
			*((int *)regKey) = 0;
		}
	}

	/// <summary>
	/// Returns 0 when no key was open, otherwise RegCloseKey's result. After a close the handle is
	/// zeroed.
	/// </summary>
	public static unsafe int RegKeyClose(ATL.CRegKey* regKey)
	{
		int result;
		uint key;

		result = 0;

		key = *((uint *)regKey);
		if (key != 0)
		{
			result = Module.RegCloseKey((HKEY__*)key);
			*((int *)regKey) = 0;
		}
		return result;
	}

	/// <summary>
	/// Frees the string whose pointer is the object's first field.
	/// </summary>
	public static unsafe void ComBstrDestroy(ATL.CComBSTR* bstr)
	{
		Module.SysFreeString(*((ushort **)bstr));
	}

	/// <summary>
	/// A positive error code becomes a failure HRESULT by keeping its low 16 bits under 0x80070000,
	/// so error 5 becomes 0x80070005. Zero returns 0, and a value that is negative as an int passes
	/// through unchanged.
	/// </summary>
	public static int HresultFromLastError()
	{
		uint error;

		error = Module.GetLastError();

		if ((int)error > 0)
			return (int)((error & 0xFFFF) |
			  0x80070000);
		else
			return (int)error;
	}

	/// <summary>
	/// Returns the character offset where the file name starts, just past the last backslash, slash
	/// or colon. For C:\dir\a.txt the result is 7, and a path with no separator, or a null pointer,
	/// gives 0.
	/// </summary>
	public static unsafe uint GetFileNamePosition(ushort* lpszPathName)
	{
		if (lpszPathName == null)
			return 0;

		ushort* next;
		ushort ch;
		ushort* current;
		ushort* fileName;

		fileName = lpszPathName;
		for(current = lpszPathName; *current!=0; current = next)
		{
			ch = *current;
			if (ch != 0)
				next = current + 1;
			else
				next = current;

			switch (ch)
			{
			case '\\':
				fileName = next;
				break;
			case '/':
				fileName = next;
				break;
			case ':':
				fileName = next;
				break;
			}
		}

		return (uint)(fileName - lpszPathName);
	}

	/// <summary>
	/// Returns 0 when initialisation succeeds. If it throws, the exception code selects the result:
	/// one code maps to E_OUTOFMEMORY and every other code maps to a fixed generic failure value.
	/// </summary>
	public static unsafe int CriticalSectionInit(ATL.CComCriticalSection* section)
	{
		int result;
		result = 0;

		try
		{
			Module.InitializeCriticalSection((_RTL_CRITICAL_SECTION*)section);
		}
		catch
		{
			int error;

			if (-1073741801!=Marshal.GetExceptionCode())
				error = -2147467259;
			else
				error = E_OUTOFMEMORY;


			result = error;
		}

		return result;
	}

	/// <summary>
	/// The section pointer is the first field, and the byte 4 bytes in records whether the lock is
	/// held. The section is left only while that flag is set, and the flag is then cleared, so
	/// repeated unlocks do nothing.
	/// </summary>
	public static unsafe void CritSecLockUnlock(ATL.CComCritSecLock* lockPtr)
	{
		if (*((byte *)lockPtr+4) != 0)
		{
			Module.LeaveCriticalSection(*((_RTL_CRITICAL_SECTION **)lockPtr));
			*((sbyte *)lockPtr+4) = 0;
		}
	}

	public static unsafe void ComVariantDestroy(ATL.CComVariant* variant)
	{
		Module.VariantClear((tagVARIANT*)variant);
	}

	/// <summary>
	/// Builds the graph for the camera at devPath and returns its GCHandle as a 32-bit value, which
	/// the caller keeps in its native block. Both parts build their graphs here.
	/// </summary>
	public static int GraphCreate(String devPath, DirectShow.BufferCB callback)
	{
		// Devices are enumerated again and matched by exact device path. A camera gone since
		// GetAvailableDeviceDescs reaches the throw, and the device constructor's finally then
		// frees its block.
		foreach (DirectShow.VideoInputDevice camera in DirectShow.VideoInputDevice.Devices)
		{
			if (camera.DevicePath == devPath)
				return ((IntPtr)GCHandle.Alloc(
					new DirectShow.CaptureGraph(camera, callback))).ToInt32();
		}
		throw new InvalidOperationException("No video input device at " + devPath);
	}

	/// <summary>
	/// Turns the 32-bit handle stored in the slot back into the graph it roots.
	/// </summary>
	public static unsafe DirectShow.CaptureGraph GraphGet(int * slot)
	{
		return (DirectShow.CaptureGraph)((GCHandle) new IntPtr(*slot)).Target;
	}

	public static unsafe void GraphDestroy(int * slot)
	{
		GCHandle handle;

		// The graph is stopped before its handle is freed, so no callback runs afterwards.
		handle = (GCHandle) new IntPtr(*slot);
		((DirectShow.CaptureGraph)handle.Target).Stop();
		// The slot is zeroed after the free, so the old handle value does not stay in the block.
		handle.Free();
		*slot = 0;
	}

	public static unsafe ManagedCamera.UnmanagedVideoResources* ConstructVideoResources(
			 ManagedCamera.UnmanagedVideoResources* resources,
			 String devPath,
			 ManagedCamera.VideoCaptureDevice device)
	{
		// The lambda captures the block's address as an IntPtr, so every sample passes the same
		// callback object to SampleGrabberBufferCB.
		IntPtr callback;

		// The block starts with the CSampleGrabberCB, whose GCHandle slot 12 bytes in roots the
		// managed device; the graph's handle follows at byte 16. The graph is built first, so when
		// that throws nothing is rooted yet.
		callback = (IntPtr)resources;
		*((int *)((byte*)resources + 16)) = Module.GraphCreate(devPath,
			(sampleTime, buffer, length) => Module.SampleGrabberBufferCB(
				(ManagedCamera.CSampleGrabberCB*)callback, sampleTime, (byte*)buffer, length));
		*((int *)((byte*)resources + 12)) = ((IntPtr)GCHandle.Alloc(device)).ToInt32();
		// Returns the same pointer it was given.
		return resources;
	}

	public static unsafe void StartGraph(ManagedCamera.UnmanagedVideoResources* resources)
	{
		int hr;

		// A refused Run, as for a camera that another graph runs, throws, so the caller's state
		// stays unchanged.
		hr = Module.GraphGet((int *)((byte*)resources + 16)).Run();
		// A negative result is a failure HRESULT; the message reports it as eight hex digits.
		if (hr < 0)
			throw new InvalidOperationException(
				"The capture graph could not be run (0x" + hr.ToString("X8") + ").");
	}

	public static unsafe void StopGraph(ManagedCamera.UnmanagedVideoResources* resources)
	{
		Module.GraphGet((int *)((byte*)resources + 16)).Stop();
	}

	public static unsafe System.Drawing.Size[] GetResolutionCaps(ManagedCamera.UnmanagedVideoResources* resources)
	{
		// Both this and CurrentResolution read the camera through the graph, so they need a block
		// that ConstructVideoResources has filled.
		return Module.GraphGet((int *)((byte*)resources + 16)).Camera.Formats;
	}

	public static unsafe System.Drawing.Size CurrentResolution(
			 ManagedCamera.UnmanagedVideoResources* resources)
	{
		return Module.GraphGet((int *)((byte*)resources + 16)).Camera.CurrentFormat;
	}

	/// <summary>
	/// Runs once per sample the graph delivers and returns 0 once OnSample has returned.
	/// </summary>
	public static unsafe int SampleGrabberBufferCB(
			 ManagedCamera.CSampleGrabberCB* callback,
			 double dblSampleTime,
			 byte* pBuffer,
			 int lBufferSize)
	{
		GCHandle handle;

		// The GCHandle 12 bytes into the callback object resolves to the managed device.
		handle = (GCHandle) new IntPtr(*((int *)((byte*)callback + 12)));
		((ManagedCamera.VideoCaptureDevice)handle.Target).OnSample(dblSampleTime, pBuffer, lBufferSize);
		return 0;
	}
}
