using System;
using System.Drawing;
using System.Threading;
using DirectShow;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test plugs its own cameras into the stand-in and unplugs them afterwards.
/// </summary>
public abstract class Cameras : IDisposable
{
	protected static readonly Size Small = new Size(8, 6);

	protected VideoInputDevice Plug(string name)
	{
		VideoInputDevice camera = VideoInputDevice.Plug(name, @"\\?\usb#" + name, Small, new Size(16, 12));
		camera.SupportProcAmp(0, 0, 255, 1, 128, 3);
		return camera;
	}

	public void Dispose()
	{
		foreach (VideoInputDevice camera in VideoInputDevice.Devices)
			camera.Unplug();
	}

	protected static void WaitFor(Func<bool> condition)
	{
		// Polls every 10 ms for at most 200 tries, about two seconds, then asserts once more so
		// that a condition never met fails the test.
		for (int i = 0; i < 200 && !condition(); i++)
			Thread.Sleep(10);
		Assert.True(condition());
	}
}
