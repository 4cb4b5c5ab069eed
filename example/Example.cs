// A short example of both parts of the library. It first does the host's part: this machine has no
// camera, so it plugs one into the DirectShow stand-in.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Threading;
using DirectShow;
using Lanrivo.VideoCaptureNet;
using Managed = ManagedCamera;

class Example
{
	static void Main(string[] args)
	{
		VideoInputDevice camera = VideoInputDevice.Plug("USB Camera", @"\\?\usb#vid_0001&pid_0001#1", new Size(320, 240), new Size(640, 480));
		// Declares properties 0, 1 and 9, and each one starts at its default, so Brightness,
		// property 0, reads 128 until it is set to 200 below.
		camera.SupportProcAmp(0, 0, 255, 1, 128, 3);
		camera.SupportProcAmp(1, 0, 100, 1, 50, 3);
		camera.SupportProcAmp(9, 0, 10, 1, 0, 3);

		foreach (VideoCaptureDeviceDesc desc in VideoCaptureDeviceDesc.GetAvailableDeviceDescs())
			Console.WriteLine("VideoCaptureNet camera {0}: {1}", desc.DeviceNumber, desc.Name);
		// GetDefaultDevice returns null when no camera is plugged, as the tests show. Here the
		// camera plugged above is the default.
		using (VideoCaptureDevice device = VideoCaptureDevice.GetDefaultDevice())
		{
			Console.WriteLine("Resolution: {0}", device.Resolution);
			Console.WriteLine("Caps: {0}", string.Join<Size>(", ", device.GetResolutionCaps()));
			Console.WriteLine("Properties: {0}", device.Properties);
			device.Properties.Brightness.Value = 200;
			Console.WriteLine("Brightness: {0}", device.Properties.Brightness);
			Bitmap picture = null;
			device.FrameCaptured += (sender, e) =>
			{
				Console.WriteLine("Frame at {0:F3} s: {1} bytes", e.SampleTime, e.Bytes.Length);
				if (picture == null)
					picture = e.GetBitmap();
			};
			device.Enabled = true;
			Thread.Sleep(200);
			device.Enabled = false;
			picture.Save(args[0], ImageFormat.Png);
			Console.WriteLine("Saved {0}", args[0]);
		}

		// The second library opens the same camera. It can run it because disabling the first
		// device stopped that graph, which cleared the camera's running graph.
		Managed.VideoCaptureDeviceDesc[] descs = Managed.VideoCaptureDeviceDesc.GetAvailableDeviceDescs();
		foreach (Managed.VideoCaptureDeviceDesc desc in descs)
			Console.WriteLine("ManagedCamera camera {0}: {1}", desc.DeviceNumber, desc.Name);
		Managed.VideoCaptureDevice managed = new Managed.VideoCaptureDevice(descs[0]);
		Console.WriteLine("Opened {0} at {1}", managed.Name, managed.Resolution);
		managed.FrameCapturedBytes += (sender, e) => Console.WriteLine("Bytes at {0:F3} s: {1}", e.SampleTime, e.Bytes.Length);
		managed.FrameCapturedBitmap += (sender, e) => Console.WriteLine("Bitmap at {0:F3} s: {1}", e.SampleTime, e.Bitmap.Size);
		managed.Enabled = true;
		Thread.Sleep(100);
		managed.Enabled = false;
		managed.__dtor();
	}
}
