// The native half of VideoCaptureNet: CUSBCamera builds one camera's capture graph on DirectShow
// (on these machines its stand-in in stubs/DirectShow) and hands the frames to the managed device.
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Text;


namespace Lanrivo.VideoCaptureNet
{
	/// <summary>
	/// The sample grabber's callback object: 16 bytes, its ManagedDeviceRoot at byte 12.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Size = 16)]
	internal struct CSampleGrabberCB { }

	/// <summary>
	/// A device's native block: its CSampleGrabberCB at byte 0, the device's ManagedDeviceRoot at
	/// byte 16 and the graph's GCHandle slot at byte 20.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Size = 24)]
	internal struct UnmanagedVideoResources { }



	unsafe internal class CUSBCamera
	{
		public static VideoCaptureDeviceDesc[] FMGetAvailableDeviceDescs()
		{
			DirectShow.VideoInputDevice[] cameras = DirectShow.VideoInputDevice.Devices;
			VideoCaptureDeviceDesc[] descs = new VideoCaptureDeviceDesc[cameras.Length];
			for (int i = 0; i < cameras.Length; i++)
				descs[i] = new VideoCaptureDeviceDesc(i, cameras[i].FriendlyName, cameras[i].DevicePath, cameras[i].Formats);
			return descs;
		} // FMGetAvailableDeviceDescs


		/// <summary>
		/// The graph is built before the block, so a camera that is not there leaves nothing behind.
		/// Both roots then hold the device: the callback's for frames, the block's for errors.
		/// </summary>
		public static UnmanagedVideoResources *FMCreateDevice(String devPath, VideoCaptureDevice device)
		{
			IntPtr callback = IntPtr.Zero;
			int graph = Module.GraphCreate(devPath, (sampleTime, buffer, length) =>
				Module.SampleGrabberCallbackBufferCB((CSampleGrabberCB *)callback, sampleTime, (byte *)buffer, length));
			UnmanagedVideoResources *resources = (UnmanagedVideoResources *)Module.@new((uint)sizeof(UnmanagedVideoResources));
			callback = (IntPtr)resources;
			Module.AssignManagedRoot(Module.ConstructManagedRoot((ManagedDeviceRoot *)((byte *)resources + 12)), device);
			Module.AssignManagedRoot(Module.ConstructManagedRoot((ManagedDeviceRoot *)((byte *)resources + 16)), device);
			*(int *)((byte *)resources + 20) = graph;
			return resources;
		} // FMCreateDevice


		public static Size FMGetResolution(UnmanagedVideoResources *resources)
		{
			return Graph(resources).Camera.CurrentFormat;
		} // FMGetResolution


		public static Size [] FMGetResolutionCaps(UnmanagedVideoResources *resources)
		{
			return Graph(resources).Camera.Formats;
		} // FMGetResolutionCaps


		/// <summary>
		/// A refused Run, as for a camera that runs in another graph, disposes the device and throws.
		/// </summary>
		public static void FMStartGraph(UnmanagedVideoResources *resources)
		{
			if (Graph(resources).Run() < 0)
			{
				fixed (byte *message = Encoding.ASCII.GetBytes("The capture graph could not be run.\0"))
					Module.DisposeAndThrowException(resources, (sbyte *)message);
			}
		} // FMStartGraph


		public static void FMStopGraph(UnmanagedVideoResources *resources)
		{
			Graph(resources).Stop();
		} // FMStopGraph


		/// <summary>
		/// Returns false for a property that the camera lacks.
		/// </summary>
		public static bool FMGetVCDPropertyRange(UnmanagedVideoResources *resources, int property, out int min, out int max, out int step, out int defaultValue, out int flags)
		{
			return Graph(resources).Camera.GetRange(property, out min, out max, out step, out defaultValue, out flags) >= 0;
		} // FMGetVCDPropertyRange


		public static int FMGetVCDProperty(UnmanagedVideoResources *resources, int property)
		{
			int value, flags;
			Graph(resources).Camera.Get(property, out value, out flags);
			return value;
		} // FMGetVCDProperty


		public static void FMSetVCDProperty(UnmanagedVideoResources *resources, int property, int value, int flags)
		{
			Graph(resources).Camera.Set(property, value, flags);
		} // FMSetVCDProperty


		public static void FMDestroyDevice(UnmanagedVideoResources *resources)
		{
			Module.DestroyVideoResources(resources);
		} // FMDestroyDevice


		static DirectShow.CaptureGraph Graph(UnmanagedVideoResources *resources)
		{
			return Module.GraphGet((int *)((byte *)resources + 20));
		} // Graph
	} // class CUSBCamera

} // namespace
