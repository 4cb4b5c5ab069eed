using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using ManagedCamera;
using Xunit;

public class ManagedCameraTests : Cameras
{
	[Fact]
	public void ListsPluggedCamerasInPlugOrder()
	{
		// Empty only because the base class unplugged the cameras of the previous test.
		Assert.Empty(VideoCaptureDeviceDesc.GetAvailableDeviceDescs());
		Plug("front");
		Plug("back");

		VideoCaptureDeviceDesc[] descs = VideoCaptureDeviceDesc.GetAvailableDeviceDescs();

		Assert.Equal(new[] { "front", "back" }, new[] { descs[0].Name, descs[1].Name });
		Assert.Equal(1, descs[1].DeviceNumber);
		Assert.Equal(new[] { Small, new Size(16, 12) }, descs[1].AvailableResolutions);
	}

	[Fact]
	public void OpensWithNameResolutionAndCaps()
	{
		Plug("front");
		VideoCaptureDevice device = new VideoCaptureDevice(VideoCaptureDeviceDesc.GetAvailableDeviceDescs()[0]);

		Assert.Equal("front", device.Name);
		Assert.Equal(Small, device.Resolution);
		Assert.Equal(new[] { Small, new Size(16, 12) }, device.GetResolutionCaps());
		device.__dtor();
	}

	[Fact]
	public void CapturesBytesAndBitmapsUntilDisabled()
	{
		Plug("front");
		List<VideoCaptureFrameBytesEventArgs> bytes = new List<VideoCaptureFrameBytesEventArgs>();
		List<VideoCaptureFrameBitmapEventArgs> bitmaps = new List<VideoCaptureFrameBitmapEventArgs>();
		VideoCaptureDevice device = new VideoCaptureDevice(VideoCaptureDeviceDesc.GetAvailableDeviceDescs()[0]);
		device.FrameCapturedBytes += (sender, e) => { lock (bytes) bytes.Add(e); };
		device.FrameCapturedBitmap += (sender, e) => { lock (bitmaps) bitmaps.Add(e); };

		device.Enabled = true;
		device.Enabled = true;
		WaitFor(() => { lock (bitmaps) return bitmaps.Count >= 2; });
		device.Enabled = false;
		int count = bytes.Count;
		Thread.Sleep(100);

		Assert.Equal(count, bytes.Count);
		// 8x6 pixels at 3 bytes each gives 144 bytes.
		Assert.Equal(8 * 6 * 3, bytes[0].Bytes.Length);
		Assert.True(bytes[1].SampleTime > bytes[0].SampleTime);
		Assert.Equal(Small, bitmaps[0].Bitmap.Size);
		Assert.Equal(Small, bitmaps[0].Resolution);
		Assert.Equal(bytes[0].SampleTime, bitmaps[0].SampleTime);
		// The bitmap's corner shows the frame's last pixel, x = 7, whose first byte is 7*255/8 =
		// 223.
		Assert.Equal(7 * 255 / 8, bitmaps[0].Bitmap.GetPixel(0, 0).B);
		device.__dtor();
	}

	[Fact]
	public void RefusedRunThrowsAndLeavesEnabledFalse()
	{
		Plug("front");
		VideoCaptureDeviceDesc desc = VideoCaptureDeviceDesc.GetAvailableDeviceDescs()[0];
		VideoCaptureDevice running = new VideoCaptureDevice(desc);
		VideoCaptureDevice other = new VideoCaptureDevice(desc);
		running.Enabled = true;

		Assert.Throws<System.InvalidOperationException>(() => other.Enabled = true);
		Assert.False(other.Enabled);
		running.__dtor();
		other.__dtor();
	}

	[Fact]
	public void DtorStopsCaptureAndReleasesTheCamera()
	{
		Plug("front");
		VideoCaptureDeviceDesc desc = VideoCaptureDeviceDesc.GetAvailableDeviceDescs()[0];
		VideoCaptureDevice first = new VideoCaptureDevice(desc);
		first.Enabled = true;
		first.__dtor();

		VideoCaptureDevice second = new VideoCaptureDevice(desc);
		second.Enabled = true;
		Assert.True(second.Enabled);
		second.__dtor();
	}
}
