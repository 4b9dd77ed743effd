/*
 * Loads the settings file as shipped and checks the values the clock reads from it, a display
 * power-on in the call log, and the six digit places holding the current time as HHmmss. It then
 * paints the clock and checks that the hours' ones and minutes' tens digits appear on the face
 * bitmap.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using RalsaLio;
using Xunit;
using Clock = RalsaLio.RalsaLio;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RalsaLioTests
{
	public class StartTests : ClockTest
	{
		[Fact]
		public void ClockStartsFromShippedSettingsShowingTheTime()
		{
			File.Copy(Path.Combine(Harness.Dir, "shipped.xml"), Path.Combine(Harness.Dir, "RalsaLio.xml"), true);
			// Time is sampled before and after start, so a second turning during start still
			// matches one sample.
			DateTime before = DateTime.Now;
			clock = Harness.Start();
			DateTime after = DateTime.Now;

			NCProperties settings = Harness.Get<NCProperties>(clock, "NCProp");
			Assert.False(settings.alarmOn);
			Assert.Equal("07:00", settings.alarmTime.ToString("HH:mm"));
			Assert.Equal(8, settings.alarmVolume);
			Assert.Equal("\\", settings.path2wav);
			Assert.Contains("display power 1 (on)", Harness.Log());

			string shown = "";
			foreach (string place in new string[] { "tH1", "tH2", "tM1", "tM2", "tS1", "tS2" })
				shown += Harness.Get<string>(clock, place);
			Assert.True(shown == before.ToString("HHmmss") || shown == after.ToString("HHmmss"), shown);

			Harness.Paint(clock);
			Bitmap face = Harness.Get<Bitmap>(clock, "bmp");
			// The hours' ones digit is expected at (55, 65) and the minutes' tens at (125, 65).
			Assert.True(Harness.Shows(face, 55, 65, Harness.Resource("Resources." + shown[1] + ".gif")));
			Assert.True(Harness.Shows(face, 125, 65, Harness.Resource("Resources." + shown[2] + ".gif")));
		}
	}
}
