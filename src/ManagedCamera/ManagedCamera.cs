/*
 * Wraps video capture devices for managed code. GetAvailableDeviceDescs lists the cameras, and a
 * VideoCaptureDevice built from one of those descriptions sets up a native resource block through
 * Module. That block holds the capture graph and a handle back to the device. Setting Enabled to
 * true starts the graph, and each sample then reaches OnSample, which checks the buffer length
 * against the current resolution and raises the byte and bitmap events, each with its own
 * event-args object. The finalizer, or __dtor, stops capture and frees the handles and the block.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Reflection;
using System.ComponentModel.Design;
using System.Drawing;
using Microsoft.VisualC;

namespace ManagedCamera
{
	/// <summary>
	/// Handlers receive a copy of each frame as raw bytes, three per pixel.
	/// </summary>
	public delegate void VideoCaptureFrameBytesEventHandler(
			 object sender,
			 VideoCaptureFrameBytesEventArgs e);

	public delegate void VideoCaptureFrameBitmapEventHandler(
			 object sender,
			 VideoCaptureFrameBitmapEventArgs e);

	/// <summary>
	/// Holds one frame copied out of the native buffer, so handlers may keep Bytes after the
	/// capture callback returns.
	/// </summary>
	public class VideoCaptureFrameBytesEventArgs : EventArgs
	{
		/* Metadata Definitions */
		private byte[] BytesRep;
		private double SampleTimeRep;
		private Size ResolutionRep;

		/* Methods */
		public unsafe VideoCaptureFrameBytesEventArgs(
			double dblSampleTime,
			byte* pBuffer,
			Size resolution,
			int lBufferSize) : base()
		{
			byte[] buffer;
			IntPtr source;

			buffer = new byte[lBufferSize];
			buffer.Initialize();
			BytesRep = buffer;

			source = (IntPtr)pBuffer;
			// Copies exactly lBufferSize bytes. OnSample builds this object only after checking
			// that the size equals width times height times 3.
			Marshal.Copy(source, BytesRep, 0, lBufferSize);

			SampleTimeRep = dblSampleTime;
			ResolutionRep = resolution;
		}

		public byte[] Bytes
		{
			get
			{
				return BytesRep;
			}
		}

		public Size Resolution
		{
			get
			{
				return ResolutionRep;
			}
		}

		public double SampleTime
		{
			get
			{
				return SampleTimeRep;
			}
		}
	}

	/// <summary>
	/// Carries one frame converted to a Bitmap, with the same sample time and resolution as the
	/// byte form.
	/// </summary>
	public class VideoCaptureFrameBitmapEventArgs : EventArgs
	{
		/* Metadata Definitions */
		private Bitmap BitmapRep;
		private double SampleTimeRep;
		private Size ResolutionRep;

		/* Methods */
		public unsafe VideoCaptureFrameBitmapEventArgs(
			double dblSampleTime,
			byte* pBuffer,
			Size resolution,
			int lBufferSize) : base()
		{
			// The picture is built as VideoCaptureNet's GetBitmap builds it.
			BitmapRep = new Lanrivo.VideoCaptureNet.VideoCaptureFrameEventArgs(
				dblSampleTime,pBuffer,resolution,lBufferSize).GetBitmap();
			SampleTimeRep = dblSampleTime;
			ResolutionRep = resolution;
		}

		public Bitmap Bitmap
		{
			get
			{
				return BitmapRep;
			}
		}

		public Size Resolution
		{
			get
			{
				return ResolutionRep;
			}
		}

		public double SampleTime
		{
			get
			{
				return SampleTimeRep;
			}
		}
	}

	/// <summary>
	/// Describes one camera found during enumeration. DeviceNumber is its index in the returned
	/// array, and DevPath is what the device constructor uses to find the camera again.
	/// </summary>
	public class VideoCaptureDeviceDesc
	{
		/* Metadata Definitions */
		private int DeviceNumberRep;
		private String NameRep;
		private String DevPathRep;
		private Size[] AvailableResolutionsRep;

		/* Methods */
		internal VideoCaptureDeviceDesc(
			int deviceNumber,
			String name,
			String devPath,
			Size[] availableResolutions) : base()
		{
			NameRep = name;
			DevPathRep = devPath;
			DeviceNumberRep = deviceNumber;
			AvailableResolutionsRep = availableResolutions;
		}

		public Size[] AvailableResolutions
		{
			get
			{
				return AvailableResolutionsRep;
			}
		}

		public int DeviceNumber
		{
			get
			{
				return DeviceNumberRep;
			}
		}

		public String Name
		{
			get
			{
				return NameRep;
			}
		}

		internal String DevPath
		{
			get
			{
				return DevPathRep;
			}
		}

		/// <summary>
		/// One desc a plugged camera, in plug order.
		/// </summary>
		public static VideoCaptureDeviceDesc[] GetAvailableDeviceDescs()
		{
			DirectShow.VideoInputDevice[] cameras;
			VideoCaptureDeviceDesc[] descs;

			cameras = DirectShow.VideoInputDevice.Devices;
			descs = new VideoCaptureDeviceDesc[cameras.Length];
			for (int i = 0; i < cameras.Length; i++)
			{
				descs[i] = new VideoCaptureDeviceDesc(i, cameras[i].FriendlyName,
					cameras[i].DevicePath, cameras[i].Formats);
			}
			return descs;
		}
	}

	public partial class VideoCaptureDevice
	{
		/* Metadata Definitions */
		public event VideoCaptureFrameBytesEventHandler
				 FrameCapturedBytes;
		public event VideoCaptureFrameBitmapEventHandler
				 FrameCapturedBitmap;

		private VideoCaptureDeviceDesc DescRep;
		private bool EnabledRep;

		/// <summary>
		/// Set true by the constructor so that the first read of Resolution queries the graph.
		/// </summary>
		private bool ResolutionHasChanged;
		private Size ResolutionCached;
		private String ErrorString;
		/// <summary>
		/// Points to the native block from Module.@new. It is null again after the finalizer has
		/// run.
		/// </summary>
		private unsafe UnmanagedVideoResources *VideoResources;

		public unsafe VideoCaptureDevice(VideoCaptureDeviceDesc vcdd) 
				: base()
		{
			UnmanagedVideoResources* uvr;

			DescRep = vcdd;
			// Allocates the 44-byte native resource block. If Module.ConstructVideoResources throws,
			// constructed stays false and the finally block frees the block.
			uvr = (UnmanagedVideoResources *)Module.@new(44);
			bool constructed = false;

			try
			{
				if (uvr != null)
				{
					uvr = Module.ConstructVideoResources(uvr,vcdd.DevPath,this);
					constructed=true;
				}
				else
				{
					uvr=null;
					constructed=true;
				}
			}
			finally
			{
				if (!constructed)
				{
					Module.delete(uvr);
				}
			}

			VideoResources = uvr;
			ResolutionHasChanged = true;
		}

		internal unsafe void OnSample(double dblSampleTime,
				byte* pBuffer, int lBufferSize)
		{
			Size resolution;

			resolution = Resolution;

			// Frames whose length does not match three bytes per pixel at the cached resolution
			// are dropped. At 640 by 480 only a 921600-byte buffer passes.
			if (resolution.Width * resolution.Height * 3 == lBufferSize)
			{
				// Each event gets its own args object, so bytes are copied, or a bitmap is built,
				// only when that event has handlers.
				if (FrameCapturedBytes != null)
				{
					this.raise_FrameCapturedBytes(this,
						new VideoCaptureFrameBytesEventArgs(
							dblSampleTime,pBuffer,resolution,lBufferSize));
				}

				if (FrameCapturedBitmap != null)
				{
					this.raise_FrameCapturedBitmap(this,
						new VideoCaptureFrameBitmapEventArgs(
							dblSampleTime,pBuffer,resolution,lBufferSize));
				}
			}
		}

		public String Name
		{
			get
			{
				return DescRep.Name;
			}
		}

		public unsafe Size Resolution
		{
			get
			{
				// The native resolution is read again only after a change was flagged.
				if (ResolutionHasChanged)
				{
					ResolutionCached = Module.CurrentResolution(VideoResources);
					ResolutionHasChanged = false;
				}
				return ResolutionCached;
			}
		}

		public unsafe bool Enabled
		{
			// Marshals the bool as a single byte.
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return EnabledRep;
			}
			[param: MarshalAs(UnmanagedType.U1)]
			set
			{
				// Only a change of state reaches the graph; setting the current value again does
				// nothing.
				if (value != EnabledRep)
				{
					if (value)
					{
						Module.StartGraph(VideoResources);
						EnabledRep=true;
					}
					else
					{
						Module.StopGraph(VideoResources);
						EnabledRep=false;
					}
				}
			}
		}

		public unsafe Size[] GetResolutionCaps()
		{
			return Module.GetResolutionCaps(VideoResources);
		}

		/// <summary>
		/// Synchronized locks the instance, so raises from several threads run this device's
		/// handlers one at a time.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized), SpecialName]
		protected void raise_FrameCapturedBytes(object sender,
				 VideoCaptureFrameBytesEventArgs e)
		{
			if (this.FrameCapturedBytes != null)
			 this.FrameCapturedBytes(sender,e);
		}
 
		[MethodImpl(MethodImplOptions.Synchronized), SpecialName]
		protected void raise_FrameCapturedBitmap(object sender,
				 VideoCaptureFrameBitmapEventArgs e)
		{
			if (this.FrameCapturedBitmap != null)
			 this.FrameCapturedBitmap(sender,e);
		}

		/* Destructors */
		unsafe ~VideoCaptureDevice()
		{
			// Capture stops before the callback's root, the graph and the block are freed. A
			// device whose constructor threw has no block.
			if (VideoResources != null)
			{
				Enabled = false;
				Module.SampleGrabberDestroy((CSampleGrabberCB *)VideoResources);
				Module.GraphDestroy((int *)((byte *)VideoResources + 16));
				Module.delete(VideoResources);
				VideoResources = null;
			}
		}

		/// <summary>
		/// Suppresses the later finalizer run and invokes Finalize through reflection, so the
		/// destructor's cleanup runs now. The null check there makes a second call do nothing.
		/// </summary>
		public void __dtor()
		{
			GC.SuppressFinalize(this);
			typeof(object).GetMethod("Finalize",
				BindingFlags.Instance | BindingFlags.NonPublic).Invoke(this, null);
		}
	}

	/// <summary>
	/// The sample grabber's callback object: 16 bytes, its GCHandle slot at byte 12.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Size = 16)]
	internal struct CSampleGrabberCB { }

	/// <summary>
	/// A device's 44-byte native block: its CSampleGrabberCB at byte 0 and the graph's GCHandle slot
	/// at byte 16.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Size = 44)]
	internal struct UnmanagedVideoResources { }
}
