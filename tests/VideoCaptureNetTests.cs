using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using Lanrivo.VideoCaptureNet;
using Xunit;

public class VideoCaptureNetTests : Cameras
{
	[Fact]
	public void ListsPluggedCamerasInPlugOrder()
	{
		// With nothing plugged, both the default descriptor and the default device are null.
		Assert.Null(VideoCaptureDeviceDesc.GetDefaultDeviceDesc());
		Assert.Null(VideoCaptureDevice.GetDefaultDevice());
		Plug("front");
		Plug("back");

		VideoCaptureDeviceDesc[] descs = VideoCaptureDeviceDesc.GetAvailableDeviceDescs();

		Assert.Equal(new[] { "front", "back" }, new[] { descs[0].Name, descs[1].Name });
		Assert.Equal(1, descs[1].DeviceNumber);
		Assert.Equal(@"\\?\usb#back", descs[1].DevicePath);
		Assert.Equal(new[] { Small, new Size(16, 12) }, descs[1].AvailableResolutions);
		Assert.Equal("front", VideoCaptureDeviceDesc.GetDefaultDeviceDesc().ToString());
	}

	[Fact]
	public void OpensWithResolutionCapsAndProperties()
	{
		Plug("front");
		using (VideoCaptureDevice device = VideoCaptureDevice.GetDefaultDevice())
		{
			Assert.Equal("front", device.ToString());
			Assert.Equal("front", device.Desc.Name);
			Assert.Equal(Small, device.Resolution);
			Assert.Equal(new[] { Small, new Size(16, 12) }, device.GetResolutionCaps());
			// Only property 0 was declared, so Brightness is the only available property listed.
			Assert.Equal("Brightness", device.Properties.ToString());
			Assert.Equal("{Value=128 Default=128 Min=0 Max=255}", device.Properties.Brightness.ToString());
			// Gain is not among the declared properties, so it reports as unavailable.
			Assert.False(device.Properties.Gain.Available);
		}
	}

	[Fact]
	public void PropertyValuesAreClampedIgnoredWhenUnavailableAndReset()
	{
		Plug("front");
		using (VideoCaptureDevice device = VideoCaptureDevice.GetDefaultDevice())
		{
			VideoCaptureDeviceProperties properties = device.Properties;
			properties.Brightness.Value = 300;
			// Values are clamped to the declared range 0 to 255, so 300 reads back as 255 and -5
			// as 0.
			Assert.Equal(255, properties.Brightness.Value);
			properties.Brightness.Value = -5;
			Assert.Equal(0, properties.Brightness.Value);
			properties.Gain.Value = 7;
			// Setting an unavailable property has no effect, and it reads 0.
			Assert.Equal(0, properties.Gain.Value);
			properties.ResetToDefaultValues();
			// Reset restores the declared default, 128.
			Assert.Equal(128, properties.Brightness.Value);
		}
	}

	[Fact]
	public void CapturesFramesUntilDisabled()
	{
		Plug("front");
		List<VideoCaptureFrameEventArgs> frames = new List<VideoCaptureFrameEventArgs>();
		using (VideoCaptureDevice device = VideoCaptureDevice.GetDefaultDevice())
		{
			device.FrameCaptured += (sender, e) => { lock (frames) frames.Add(e); };
			device.Enabled = true;
			device.Enabled = true;
			WaitFor(() => { lock (frames) return frames.Count >= 3; });
			device.Enabled = false;
			int count = frames.Count;
			Thread.Sleep(100);

			Assert.Equal(count, frames.Count);
			Assert.Equal(8 * 6 * 3, frames[0].Bytes.Length);
			Assert.Equal(Small, frames[0].Resolution);
			Assert.True(frames[1].SampleTime > frames[0].SampleTime);
			// The third byte of every pixel is the frame number times 8, so two consecutive frames
			// differ.
			Assert.NotEqual(frames[0].Bytes, frames[1].Bytes);

			// The stand-in's blue grows with x and its green with y; the bitmap is turned by 180 degrees.
			Bitmap bitmap = frames[0].GetBitmap();
			Assert.Equal(Small, bitmap.Size);
			// The corner pixel comes from the frame's last pixel, x = 7 and y = 5, giving blue
			// 7*255/8 = 223 and green 5*255/6 = 212.
			Assert.Equal(7 * 255 / 8, bitmap.GetPixel(0, 0).B);
			Assert.Equal(5 * 255 / 6, bitmap.GetPixel(0, 0).G);
			// The opposite corner comes from the frame's first pixel, x = 0, so its blue is 0.
			Assert.Equal(0, bitmap.GetPixel(7, 5).B);
		}
	}

	[Fact]
	public void DisposeReleasesTheCamera()
	{
		Plug("front");
		VideoCaptureDevice first = VideoCaptureDevice.GetDefaultDevice();
		first.Enabled = true;
		first.Dispose();
		Assert.True(first.IsDisposed);
		// Dispose is expected to stop capture, so Enabled reads false and the second device can
		// run the camera.
		Assert.False(first.Enabled);

		using (VideoCaptureDevice second = VideoCaptureDevice.GetDefaultDevice())
		{
			second.Enabled = true;
			Assert.True(second.Enabled);
		}
	}

	[Fact]
	public void RefusedRunDisposesTheDeviceAndThrows()
	{
		Plug("front");
		using (VideoCaptureDevice running = VideoCaptureDevice.GetDefaultDevice())
		{
			running.Enabled = true;
			VideoCaptureDevice other = VideoCaptureDevice.GetDefaultDevice();

			Assert.Throws<System.InvalidOperationException>(() => other.Enabled = true);
			// FMStartGraph disposes the device before throwing, so the refused device is already
			// disposed.
			Assert.True(other.IsDisposed);
			Assert.False(other.Enabled);
		}
	}
}
