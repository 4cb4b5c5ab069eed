// The native types that both Module halves use through pointers: plain structs. The code reads and
// writes them at byte offsets, so those whose offsets it relies on carry their native size.
using System.Runtime.InteropServices;

/// <summary>
/// The sizes here match the offsets CUSBCamera uses. A 4-byte ManagedDeviceRoot at byte 12 fills
/// the 16-byte CSampleGrabberCB to its end. The one at byte 16 ends at 20, and the 4-byte graph
/// slot at 20 ends at 24, the size of UnmanagedVideoResources. _GUID takes the 16 bytes of a
/// 128-bit GUID.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 16)]
internal struct _GUID { }

/// <summary>
/// A GCHandle slot: the handle's value, kept as a 32-bit integer.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct ManagedDeviceRoot { }

/// <summary>
/// These declare no Size. An empty C# struct takes the runtime's minimum of one byte, so sizeof or
/// pointer arithmetic over one of them matches no native size.
/// </summary>
internal struct HKEY__ { }
internal struct tagVARIANT { }
internal struct _RTL_CRITICAL_SECTION { }
internal struct HINSTANCE__ { }
internal struct _OSVERSIONINFOA { }
internal struct _FILETIME { }
internal struct ITypeLib { }
internal struct IUnknown { }
internal struct CMediaType { }
internal struct _AMMediaType { }
internal struct IGraphBuilder { }
internal struct ICaptureGraphBuilder2 { }
internal struct IBaseFilter { }
internal struct ISampleGrabber { }
internal struct ISampleGrabberCB { }
internal struct IMediaSample { }
internal struct IMediaControl { }
internal struct IVideoWindow { }

namespace ATL
{
	/// <summary>
	/// Sequential layout with an explicit Size makes sizeof return exactly that byte count, here
	/// and in the two structs below, even though none of them declares a field.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Size = 24)]
	internal struct CComCriticalSection { }

	[StructLayout(LayoutKind.Sequential, Size = 44)]
	internal struct _ATL_WIN_MODULE70 { }

	[StructLayout(LayoutKind.Sequential, Size = 12)]
	internal struct AtomArray { }

	/// <summary>
	/// These ATL types declare no Size either, so they have the same one-byte size as the plain
	/// types above.
	/// </summary>
	internal struct CComBSTR { }
	internal struct CComVariant { }
	internal struct CRegKey { }
	internal struct CHandle { }
	internal struct CAtlModule { }
	internal struct CAtlBaseModule { }
	internal struct CAtlException { }
	internal struct CTrace { }
	internal struct CTraceCategory { }
	internal struct CTraceFileAndLineInfo { }
	internal struct CComCritSecLock { }
	internal struct UnknownPtr { }
	internal struct UnknownPtrBase { }
	internal struct UnknownQIPtr { }
	internal struct InterfacePtrF { }
	internal struct InterfaceQIPtrF { }
	internal struct GraphBuilderPtr { }
	internal struct GraphBuilderPtrBase { }
	internal struct SampleGrabberPtr { }
	internal struct SampleGrabberPtrBase { }
	internal struct BaseFilterPtr { }
	internal struct BaseFilterPtrBase { }
	internal struct BaseFilterQIPtr { }
	internal struct CaptureGraphBuilderPtr { }
	internal struct CaptureGraphBuilderPtrBase { }
	internal struct MediaControlPtr { }
	internal struct MediaControlPtrBase { }
	internal struct MediaControlQIPtr { }
	internal struct VideoWindowPtr { }
	internal struct VideoWindowPtrBase { }
	internal struct VideoWindowQIPtr { }
	internal struct InterfacePtrA { }
	internal struct InterfacePtrBaseA { }
	internal struct InterfacePtrB { }
	internal struct InterfacePtrBaseB { }
	internal struct InterfacePtrC { }
	internal struct InterfacePtrBaseC { }
	internal struct InterfacePtrD { }
	internal struct InterfacePtrBaseD { }
	internal struct InterfacePtrE { }
	internal struct InterfacePtrBaseE { }

	namespace _ATL_SAFE_ALLOCA_IMPL
	{
		/// <summary>
		/// The node type nests inside its manager, so code outside names it
		/// CAtlSafeAllocBufferManager.CAtlSafeAllocBufferNode.
		/// </summary>
		internal struct CAtlSafeAllocBufferManager
		{
			internal struct CAtlSafeAllocBufferNode { }
		}
	}
}
