// Stand-in for a DirectShow capture graph: one camera's capture filter feeding a sample grabber in
// buffer mode, run and stopped as its media control would. The host is not here, so it is not
// rebuilt: its frames are RGB24 pictures computed from pixel position and frame number.
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Threading;

namespace DirectShow
{
	/// <summary>
	/// The sample grabber's buffer callback: sample time in seconds, the frame and its byte count.
	/// </summary>
	public delegate int BufferCB(double sampleTime, IntPtr buffer, int bufferLength);

	public class CaptureGraph
	{
		private readonly BufferCB Callback;
		private Thread Runner;
		private volatile bool Running;

		public CaptureGraph(VideoInputDevice camera, BufferCB callback)
		{
			Camera = camera;
			Callback = callback;
		}

		public VideoInputDevice Camera { get; private set; }

		/// <summary>
		/// Starts about 30 frames a second on the graph's own thread. Fails when the camera was
		/// unplugged or runs in another graph.
		/// </summary>
		public int Run()
		{
			lock (VideoInputDevice.Plugged)
			{
				if (Running)
					return 0;
				if (!VideoInputDevice.Plugged.Contains(Camera) || Camera.RunningGraph != null)
					return VideoInputDevice.E_FAIL;
				Camera.RunningGraph = this;
				Running = true;
			}
			Runner = new Thread(Deliver) { IsBackground = true };
			Runner.Start();
			return 0;
		}

		/// <summary>
		/// Returns only when no callback is running.
		/// </summary>
		public int Stop()
		{
			if (!Running)
				return 0;
			Running = false;
			Runner.Join();
			lock (VideoInputDevice.Plugged)
				Camera.RunningGraph = null;
			return 0;
		}

		private void Deliver()
		{
			Size format = Camera.CurrentFormat;
			byte[] frame = new byte[format.Width * format.Height * 3];
			IntPtr buffer = Marshal.AllocHGlobal(frame.Length);
			try
			{
				for (int number = 0; Running; number++)
				{
					for (int i = 0; i < frame.Length; i += 3)
					{
						int pixel = i / 3;
						frame[i] = (byte)(pixel % format.Width * 255 / format.Width);
						frame[i + 1] = (byte)(pixel / format.Width * 255 / format.Height);
						frame[i + 2] = (byte)(number * 8);
					}
					Marshal.Copy(frame, 0, buffer, frame.Length);
					Callback(number / 30.0, buffer, frame.Length);
					Thread.Sleep(33);
				}
			}
			finally
			{
				Marshal.FreeHGlobal(buffer);
			}
		}
	}
}
