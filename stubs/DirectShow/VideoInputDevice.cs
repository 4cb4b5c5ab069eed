// Stand-in for DirectShow's video input devices, the USB cameras of this machine: a device that is
// not here, so not rebuilt. The list is empty until a caller (the example, a test) plugs a camera,
// with its formats and the VideoProcAmp properties it has.
using System.Collections.Generic;
using System.Drawing;

namespace DirectShow
{
	public class VideoInputDevice
	{
		internal const int E_FAIL = unchecked((int)0x80004005);

		internal static readonly List<VideoInputDevice> Plugged = new List<VideoInputDevice>();

		private readonly Dictionary<int, ProcAmpProperty> ProcAmp = new Dictionary<int, ProcAmpProperty>();
		private Size[] FormatsRep;

		public string FriendlyName { get; private set; }
		public string DevicePath { get; private set; }

		public Size[] Formats
		{
			get { return (Size[])FormatsRep.Clone(); }
		}

		public Size CurrentFormat
		{
			get { return FormatsRep[0]; }
		}

		/// <summary>
		/// The graph that runs this camera, or null: a camera serves one graph at a time.
		/// </summary>
		internal CaptureGraph RunningGraph;

		/// <summary>
		/// The machine's cameras in plug order.
		/// </summary>
		public static VideoInputDevice[] Devices
		{
			get { lock (Plugged) return Plugged.ToArray(); }
		}

		/// <summary>
		/// The first format is the camera's current one.
		/// </summary>
		public static VideoInputDevice Plug(string friendlyName, string devicePath, params Size[] formats)
		{
			VideoInputDevice camera = new VideoInputDevice { FriendlyName = friendlyName, DevicePath = devicePath, FormatsRep = formats };
			lock (Plugged) Plugged.Add(camera);
			return camera;
		}

		public void Unplug()
		{
			lock (Plugged) Plugged.Remove(this);
		}

		/// <summary>
		/// Declares one VideoProcAmp property (Brightness 0 ... Gain 9); its value starts at the default.
		/// </summary>
		public void SupportProcAmp(int property, int min, int max, int step, int defaultValue, int capsFlags)
		{
			ProcAmp[property] = new ProcAmpProperty { Min = min, Max = max, Step = step, Default = defaultValue, CapsFlags = capsFlags, Value = defaultValue, Flags = capsFlags };
		}

		/// <summary>
		/// IAMVideoProcAmp.GetRange: fails for a property that the camera lacks.
		/// </summary>
		public int GetRange(int property, out int min, out int max, out int step, out int defaultValue, out int capsFlags)
		{
			ProcAmpProperty p = Find(property);
			min = p.Min;
			max = p.Max;
			step = p.Step;
			defaultValue = p.Default;
			capsFlags = p.CapsFlags;
			return ProcAmp.ContainsKey(property) ? 0 : E_FAIL;
		}

		public int Get(int property, out int value, out int flags)
		{
			ProcAmpProperty p = Find(property);
			value = p.Value;
			flags = p.Flags;
			return ProcAmp.ContainsKey(property) ? 0 : E_FAIL;
		}

		public int Set(int property, int value, int flags)
		{
			if (!ProcAmp.ContainsKey(property))
				return E_FAIL;
			ProcAmp[property].Value = value;
			ProcAmp[property].Flags = flags;
			return 0;
		}

		private ProcAmpProperty Find(int property)
		{
			ProcAmpProperty p;
			return ProcAmp.TryGetValue(property, out p) ? p : new ProcAmpProperty();
		}

		private class ProcAmpProperty
		{
			public int Min, Max, Step, Default, CapsFlags, Value, Flags;
		}
	}
}
