using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Clock = RalsaLio.RalsaLio;

namespace RalsaLioTests
{
	/// <summary>
	/// Starts the clock as Main does, from the settings file beside RalsaLio.exe, and reaches its
	/// private handlers the way their events do.
	/// </summary>
	static class Harness
	{
		public static readonly string Dir = Path.GetDirectoryName(typeof(Clock).Assembly.Location);
		public static readonly string LogFile = Path.Combine(Dir, "coredll.log");

		public static void Settings(string alarm, string time, int mode, string wav = "nyxalarm.wav",
			string path = "\\", bool fullscreen = false)
		{
			File.WriteAllText(Path.Combine(Dir, "RalsaLio.xml"), "<properties><alarm>" + alarm
				+ "</alarm><time>" + time + "</time><alarmmode>" + mode
				+ "</alarmmode><alarmvolume>8</alarmvolume><wavfile>" + wav + "</wavfile><path2wav>"
				+ path + "</path2wav><showdate>true</showdate><showalarm>true</showalarm><fullscreen>"
				+ (fullscreen ? "true" : "false") + "</fullscreen></properties>");
		}

		public static string Saved(string element)
		{
			string xml = File.ReadAllText(Path.Combine(Dir, "RalsaLio.xml"));
			int start = xml.IndexOf("<" + element + ">") + element.Length + 2;
			return xml.Substring(start, xml.IndexOf("</" + element + ">") - start);
		}

		public static void ClearLog()
		{
			Environment.SetEnvironmentVariable("COREDLL_LOG", LogFile);
			File.WriteAllText(LogFile, "");
		}

		public static Clock Start()
		{
			ClearLog();
			Clock clock = new Clock();
			clock.Show();
			return clock;
		}

		/// <summary>Stops the clock's timers, which outlive its Dispose, and disposes it.</summary>
		public static void Stop(Clock clock)
		{
			foreach (string timer in new string[] { "secondTimer", "animateTimer", "alarmTimer" })
				Get<System.Windows.Forms.Timer>(clock, timer).Enabled = false;
			clock.Dispose();
		}

		public static string Log()
		{
			return File.ReadAllText(LogFile);
		}

		public static T Get<T>(object owner, string field)
		{
			return (T)owner.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
		}

		public static void Set(object owner, string field, object value)
		{
			owner.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(owner, value);
		}

		/// <summary>Calls a control's protected OnXxx method, which raises the event.</summary>
		public static void Raise(object control, string method, EventArgs e)
		{
			control.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance, null,
				new Type[] { e.GetType() }, null).Invoke(control, new object[] { e });
		}

		public static void Tick(Clock clock, string timer)
		{
			Raise(Get<System.Windows.Forms.Timer>(clock, timer), "OnTick", EventArgs.Empty);
		}

		public static void Tap(Control control, int x, int y)
		{
			Raise(control, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, x, y, 0));
		}

		public static void ToolBarButton(Clock clock, int index)
		{
			ToolBar toolBar = Get<ToolBar>(clock, "toolBar");
			Raise(toolBar, "OnButtonClick", new ToolBarButtonClickEventArgs(toolBar.Buttons[index]));
		}

		/// <summary>
		/// Runs act on the dialog of type T once its modal loop shows it, then closes it if act
		/// has not.
		/// </summary>
		public static void WhenShown<T>(Action<T> act) where T : Form
		{
			System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
			timer.Interval = 50;
			timer.Tick += delegate
			{
				foreach (Form form in Application.OpenForms)
				{
					if (form is T && form.Visible)
					{
						timer.Stop();
						try { act((T)form); }
						finally { if (form.Visible) form.Close(); }
						return;
					}
				}
			};
			timer.Start();
		}

		/// <summary>Waits out the last seconds of a minute, so that a test keeps to one minute.</summary>
		public static void StartOfMinute()
		{
			if (DateTime.Now.Second > 50)
				Thread.Sleep((61 - DateTime.Now.Second) * 1000);
		}

		/// <summary>Paints the window as a paint message does, into a bitmap of its client size.</summary>
		public static Bitmap Paint(Clock clock)
		{
			Bitmap screen = new Bitmap(clock.ClientSize.Width, clock.ClientSize.Height);
			using (Graphics g = Graphics.FromImage(screen))
				Raise(clock, "OnPaintBackground", new PaintEventArgs(g, clock.ClientRectangle));
			return screen;
		}

		public static Bitmap Resource(string name)
		{
			return new Bitmap(typeof(Clock).Assembly.GetManifestResourceStream("RalsaLio." + name));
		}

		/// <summary>Whether every opaque pixel of image is drawn at (x, y) in bmp.</summary>
		public static bool Shows(Bitmap bmp, int x, int y, Bitmap image)
		{
			for (int i = 0; i < image.Width; i++)
				for (int j = 0; j < image.Height; j++)
					if (image.GetPixel(i, j).A == 255 && image.GetPixel(i, j) != bmp.GetPixel(x + i, y + j))
						return false;
			return true;
		}
	}

	/// <summary>A test that starts a clock, stopped when the test ends.</summary>
	public abstract class ClockTest : IDisposable
	{
		protected Clock clock;

		public void Dispose()
		{
			if (clock != null)
				Harness.Stop(clock);
		}
	}
}
