/*
 * Enumerates capture devices, opens one into a native resource pointer, exposes ten camera image
 * properties with clamped reads and writes, and delivers captured frames as events carrying a
 * managed copy of the pixel bytes. A caller picks a VideoCaptureDeviceDesc, constructs a
 * VideoCaptureDevice from it, sets Enabled to start the graph, and receives FrameCaptured calls
 * raised from OnSample. The device's UnmanagedVideoResources pointer is shared state: every
 * property reads it through GetVideoResources, and it becomes null once the device is destroyed.
 * On Dispose or finalization the graph is stopped before the native resources are destroyed.
 */
using System;
using System.Runtime.InteropServices;
using System.Drawing.Imaging;
using System.Drawing;
using System.ComponentModel;


namespace Lanrivo.VideoCaptureNet
{
	public class VideoCaptureFrameEventArgs : EventArgs
	{

		/// <summary>
		/// Copies lBufferSize bytes out of pBuffer into a new managed array, so Bytes no longer
		/// depends on pBuffer once the constructor returns.
		/// </summary>
		unsafe public VideoCaptureFrameEventArgs(double dblSampleTime, byte *pBuffer, Size resolution, int lBufferSize)
		{
			byte[] managedBuffer = new byte[lBufferSize];
			managedBuffer.Initialize();
			BytesRep =  managedBuffer;
			IntPtr ptr = new IntPtr(pBuffer);
			Marshal.Copy(ptr, BytesRep, 0, lBufferSize);
			SampleTimeRep = dblSampleTime;
			ResolutionRep = resolution;
		} // public VideoCaptureFrameEventArgs


		public byte [] Bytes
		{
			get {return BytesRep;}
		} // Bytes

		public Size Resolution
		{
			get {return ResolutionRep;}
		} // Resolution

		public double SampleTime
		{
			get {return SampleTimeRep;}
		} // SampleTime

		/// <summary>
		/// Builds a 24-bit bitmap from Bytes, which hold width*3 packed bytes per row with no
		/// padding, by writing each row at its stride offset.
		/// </summary>
		unsafe public Bitmap GetBitmap()
		{
			Bitmap result = new Bitmap(ResolutionRep.Width, ResolutionRep.Height, PixelFormat.Format24bppRgb);
			int bytesCount =  ResolutionRep.Width * ResolutionRep.Height * 3;
			BitmapData data = result.LockBits(new Rectangle(0, 0, result.Width, result.Height), ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);
			IntPtr ptr = data.Scan0;

			byte *bytePtr = (byte*)ptr.ToPointer();

			// With width 3, a row holds 9 bytes and the stride is 12, so i=10 (row 1, column 1) is
			// written at 1*12+1 = 13.
			for (int i = 0; i < bytesCount; i++)
			{
				// Each row starts at a multiple of the bitmap's stride, which pads rows to 4 bytes.
				bytePtr[i / (ResolutionRep.Width * 3) * data.Stride + i % (ResolutionRep.Width * 3)] = BytesRep[i];
			} // for i

			result.UnlockBits(data);

			// The rotation turns the copied image upside down and mirrors it, so the first buffer
			// byte ends up in the bottom-right pixel.
			result.RotateFlip(RotateFlipType.Rotate180FlipNone);

			return result;
		} // GetBitmap


		/// <summary>
		/// Holds Resolution.Width*Resolution.Height*3 bytes when raised from OnSample, which drops
		/// buffers of any other size.
		/// </summary>
		private  byte [] BytesRep;
		private  double SampleTimeRep;
		private Size ResolutionRep;
	} // class VideoCaptureFrameEventArgs



	public delegate void VideoCaptureFrameEventHandler(Object sender, VideoCaptureFrameEventArgs e);




	public partial class VideoCaptureDeviceDesc
	{


		internal VideoCaptureDeviceDesc(int deviceNumber, String name, String devPath, Size [] availableResolutions)
		{
			NameRep = name;
			DevPathRep = devPath;
			DeviceNumberRep = deviceNumber;
			AvailableResolutionsRep = availableResolutions;
		} // VideoCaptureDeviceDesc


		public Size [] AvailableResolutions
		{
			get {return AvailableResolutionsRep;}
		} // AvailableResolutions


		public int DeviceNumber
		{
			get {return DeviceNumberRep;}
		} // DeviceNumber


		public String Name
		{
			get {return NameRep;}
		} // Name


		public String DevicePath
		{
			get {return DevPathRep;}
		} // DevicePath



		/// <summary>
		/// One desc a plugged camera, in plug order.
		/// </summary>
		public static VideoCaptureDeviceDesc [] GetAvailableDeviceDescs()
		{
			return CUSBCamera.FMGetAvailableDeviceDescs();
		} // GetAvailableDeviceDescs


		/// <summary>
		/// Returns the first desc in the list, or null when no camera is found.
		/// </summary>
		public static VideoCaptureDeviceDesc GetDefaultDeviceDesc()
		{
			VideoCaptureDeviceDesc [] descs = VideoCaptureDeviceDesc.GetAvailableDeviceDescs();
			if (descs.Length == 0)
				return null;
			else
				return descs[0];
		} // GetDefaultDeviceDesc



		public override string ToString()
		{
			return NameRep;
		} // ToString


		private int                DeviceNumberRep;
		private String             NameRep;
		private String             DevPathRep;
		private Size []            AvailableResolutionsRep;
	} // class VideoCaptureDeviceDesc




	public class VideoCaptureDeviceProperty
	{

		/// <summary>
		/// The range is asked once, here; a property that the camera lacks is not Available.
		/// </summary>
		unsafe internal VideoCaptureDeviceProperty(VideoCaptureDevice vcd, int videoProcAmpProperty)
		{
			VCD = vcd;
			MyVideoProcAmpProperty = videoProcAmpProperty;
			AvailableRep = CUSBCamera.FMGetVCDPropertyRange(vcd.GetVideoResources(), videoProcAmpProperty,
				out MinRep, out MaxRep, out StepRep, out DefaultValueRep, out FlagsRep);
		} // VideoCaptureDeviceProperty


		public bool Available
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get {return AvailableRep;}
		} // Available


		public int Max
		{
			get {return MaxRep;}
		} // Max


		public int Min
		{
			get {return MinRep;}
		} // Min


		public int Step
		{
			get {return StepRep;}
		} // Step


		public int Default
		{
			get {return DefaultValueRep;}
		} // Default



		unsafe public int Value
		{
			get
			{
				UnmanagedVideoResources *ptr = VCD.GetVideoResources();
				return CUSBCamera.FMGetVCDProperty(ptr, MyVideoProcAmpProperty);
			} // get

			set
			{
				// Writes to an unavailable property are ignored; others are clamped first, e.g.
				// with Min 0 and Max 255 a value of 300 is sent as 255 and -5 as 0.
				if (!AvailableRep)
					return;

				if (value < MinRep)
					value = MinRep;

				if (value > MaxRep)
					value = MaxRep;

				UnmanagedVideoResources *ptr = VCD.GetVideoResources();
				// FlagsRep comes from the range query in the constructor and is passed back
				// unchanged on every write.
				CUSBCamera.FMSetVCDProperty(ptr, MyVideoProcAmpProperty, value, FlagsRep);
			} // set		
		} // Value



		public override string ToString()
		{
			int max = this.Max;
			int min = this.Min;
			int def = this.Default;
			// Value is read live from the camera, so each ToString call queries the device.
			int val = this.Value;
			return "{Value=" + val + " Default=" + def + " Min=" + min + " Max=" + max + "}";
		} // ToString



		private int MyVideoProcAmpProperty;
		private VideoCaptureDevice VCD;
		private int MaxRep;
		private int MinRep;
		private int StepRep;
		private int DefaultValueRep;
		private int FlagsRep;
		private bool AvailableRep;
	} // class VideoCaptureDeviceProperty




	[TypeConverter(typeof(ExpandableObjectConverter))]
	public class VideoCaptureDeviceProperties
	{
		/// <summary>
		/// Builds the ten VideoProcAmp properties by their ids; ToString names the available ones.
		/// </summary>
		internal VideoCaptureDeviceProperties(VideoCaptureDevice vcd)
		{
			VideoCaptureDeviceProperty [] all = new VideoCaptureDeviceProperty[10];
			string [] names = {"Brightness", "Contrast", "Hue", "Saturation", "Sharpness", "Gamma", "ColorEnable", "WhiteBalance", "BacklightCompensation", "Gain"};
			ToStringRep = "";
			// Index i serves both as the property id passed to the camera and as the index into
			// names, so the names order must follow the ids.
			for (int i = 0; i < all.Length; i++)
			{
				all[i] = new VideoCaptureDeviceProperty(vcd, i);
				if (all[i].Available)
					ToStringRep += (ToStringRep.Length == 0 ? "" : ", ") + names[i];
			} // for i
			BrightnessRep = all[0];
			ContrastRep = all[1];
			HueRep = all[2];
			SaturationRep = all[3];
			SharpnessRep = all[4];
			GammaRep = all[5];
			ColorEnableRep = all[6];
			WhiteBalanceRep = all[7];
			BacklightCompensationRep = all[8];
			GainRep = all[9];
		} // VideoCaptureDeviceProperties

		public VideoCaptureDeviceProperty Brightness
		{
			get {return BrightnessRep;}
		}
		public VideoCaptureDeviceProperty BacklightCompensation
		{
			get {return BacklightCompensationRep;}
		}
		public VideoCaptureDeviceProperty ColorEnable
		{
			get {return ColorEnableRep;}
		}
		public VideoCaptureDeviceProperty Contrast
		{
			get {return ContrastRep;}
		}
		public VideoCaptureDeviceProperty Gain
		{
			get {return GainRep;}
		}
		public VideoCaptureDeviceProperty Gamma
		{
			get {return GammaRep;}
		}
		public VideoCaptureDeviceProperty Hue
		{
			get {return HueRep;}
		}
		public VideoCaptureDeviceProperty Saturation
		{
			get {return SaturationRep;}
		}
		public VideoCaptureDeviceProperty Sharpness
		{
			get {return SharpnessRep;}
		}
		public VideoCaptureDeviceProperty WhiteBalance
		{
			get {return WhiteBalanceRep;}
		}


		/// <summary>
		/// Writes each available property's Default back to the camera, one native call per
		/// property.
		/// </summary>
		public void ResetToDefaultValues()
		{
			if (Brightness.Available)
				Brightness.Value = Brightness.Default;

			if (BacklightCompensation.Available)
				BacklightCompensation.Value = BacklightCompensation.Default;

			if (ColorEnable.Available)
				ColorEnable.Value = ColorEnable.Default;

			if (Contrast.Available)
				Contrast.Value = Contrast.Default;

			if (Gain.Available)
				Gain.Value = Gain.Default;

			if (Gamma.Available)
				Gamma.Value = Gamma.Default;

			if (Hue.Available)
				Hue.Value = Hue.Default;

			if (Saturation.Available)
				Saturation.Value = Saturation.Default;

			if (Sharpness.Available)
				Sharpness.Value = Sharpness.Default;

			if (WhiteBalance.Available)
				WhiteBalance.Value = WhiteBalance.Default;
		} // ResetToDefaultValues


		public override string ToString()
		{
			return this.ToStringRep;
		} // ToString

		private VideoCaptureDeviceProperty BrightnessRep;
		private VideoCaptureDeviceProperty BacklightCompensationRep;
		private VideoCaptureDeviceProperty ColorEnableRep;
		private VideoCaptureDeviceProperty ContrastRep;
		private VideoCaptureDeviceProperty GainRep;
		private VideoCaptureDeviceProperty GammaRep;
		private VideoCaptureDeviceProperty HueRep;
		private VideoCaptureDeviceProperty SaturationRep;
		private VideoCaptureDeviceProperty SharpnessRep;
		private VideoCaptureDeviceProperty WhiteBalanceRep;
		private string                     ToStringRep;
	} // VideoCaptureDeviceProperties



	public partial class VideoCaptureDevice : IDisposable
	{

		/// <summary>
		/// Roots the device to its native resources; the resolution is stored once, here, from the
		/// camera's current format.
		/// </summary>
		unsafe public VideoCaptureDevice(VideoCaptureDeviceDesc desc)
		{
			DescRep = desc;
			// VideoResources must be set before the properties are built, because each property
			// constructor queries its range through GetVideoResources.
			VideoResources = CUSBCamera.FMCreateDevice(desc.DevicePath, this);
			ResolutionCached = CUSBCamera.FMGetResolution(VideoResources);
			PropertiesRep = new VideoCaptureDeviceProperties(this);
			// Set last; until then OnSample drops every incoming buffer.
			ReadyForNext = true;
		} // VideoCaptureDevice


		public virtual void Dispose()
		{
			DestroyUnmanagedResources();
		} // Dispose


		~VideoCaptureDevice()
		{
			DestroyUnmanagedResources();
		} // ~VideoCaptureDevice



		unsafe void DestroyUnmanagedResources()
		{
			// Stops the graph before destroying the native resources; the null check makes a
			// second call, such as the finalizer after Dispose, do nothing.
			if (Enabled)
				Enabled = false;

			if (VideoResources != null)
			{
				CUSBCamera.FMDestroyDevice(VideoResources);
				VideoResources = null;
				DisposedRep = true;
			} // if VideoResources
		} // DestroyUnmanagedResources



		unsafe internal UnmanagedVideoResources *GetVideoResources()
		{
			return VideoResources;
		} // GetVideoResources





		internal void DisposeAndThrowException(String exceptionText)
		{
			// Marks the device disposed and disabled, releases native resources through Dispose,
			// then throws so the caller sees the error.
			DisposedRep = true;
			Enabled = false;
			Dispose();
			throw new System.InvalidOperationException(exceptionText);
		} // DisposeAndThrowException



		unsafe internal void OnSample(double dblSampleTime, byte *pBuffer, int lBufferSize)
		{

			// Frames arriving while a previous FrameCaptured call is still running are dropped
			// rather than queued.
			if (!ReadyForNext)
				return;

			Size res = this.Resolution;

			//
			// Buffers of size<> size*3 coming from the client app are probably
			// placed in memory during reinitializing
			//
			if (res.Height*res.Width*3 != lBufferSize)
				return;


			ReadyForNext = false;
			try {
			    if (FrameCaptured != null) {
					FrameCaptured (this, new VideoCaptureFrameEventArgs(dblSampleTime, pBuffer, res, lBufferSize));
				}
			}
			finally {
				// Set again even when a handler throws, so later frames still arrive.
				ReadyForNext = true;
			}
		} // OnSample





		public VideoCaptureDeviceDesc Desc
		{
			get {return DescRep;}
		}


		unsafe public bool Enabled
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get {return EnabledRep;}

			[param: MarshalAs(UnmanagedType.U1)]
			set
			{
				// Setting the current state again makes no native call, so the graph is never
				// started or stopped twice in a row.
				if (value == EnabledRep)
					return;

				if (value)
				{
					CUSBCamera.FMStartGraph(VideoResources);
					EnabledRep = true;
				}
				else
				{
					CUSBCamera.FMStopGraph(VideoResources);
					EnabledRep = false;
				}
			} // set
		} // Enabled



		public bool IsDisposed
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get {return DisposedRep;}
		} // IsDisposed




		public Size Resolution
		{
			get 
			{
				return ResolutionCached;
			} // get Resolution
		} // Resolution


		public VideoCaptureDeviceProperties Properties
		{
			get {return PropertiesRep;}
		} // Properties


		/// <summary>
		/// Queries the native side on each call, unlike Resolution, which holds the format read in
		/// the constructor.
		/// </summary>
		unsafe public Size [] GetResolutionCaps()
		{
			return CUSBCamera.FMGetResolutionCaps(VideoResources);
		} // GetResolutionCaps


		public override string ToString()
		{
			return DescRep.Name;
		} // ToString


		/// <summary>
		/// Opens the first camera found, or returns null when none; the caller owns the returned
		/// device and must dispose it.
		/// </summary>
		public static VideoCaptureDevice GetDefaultDevice()
		{
			VideoCaptureDeviceDesc[] descs = VideoCaptureDeviceDesc.GetAvailableDeviceDescs();
			if (descs.Length == 0)
				return null;
			else
				return new VideoCaptureDevice(descs[0]);
		} // GetDefaultDevice

		public event VideoCaptureFrameEventHandler FrameCaptured;

		private VideoCaptureDeviceDesc		 DescRep;
		private bool                         EnabledRep;
		private bool                         DisposedRep;
		private Size                         ResolutionCached;
		private String                       ErrorString;
		private VideoCaptureDeviceProperties PropertiesRep;
		/// <summary>
		/// Shared with every VideoCaptureDeviceProperty through GetVideoResources; null after
		/// DestroyUnmanagedResources.
		/// </summary>
		unsafe private UnmanagedVideoResources *VideoResources;
		private bool                         ReadyForNext;
	} // class VideoCaptureDevice

} // namespace
