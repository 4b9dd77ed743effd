/*
 * Drives the clock form through Harness. Each test writes a settings file and starts the clock. It
 * then fires the clock's timers, taps and toolbar clicks by reflection and checks private fields,
 * the settings file saved back, a painted bitmap and the call log in Harness.LogFile. Fields and
 * handlers are reached by name, so renaming a private member of the clock breaks these tests at
 * run time, not at compile time. Each test keeps its clock in the inherited field so that
 * ClockTest.Dispose stops its timers.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using Clock = RalsaLio.RalsaLio;

namespace RalsaLioTests
{
	public class ClockTests : ClockTest
	{
		/// <summary>
		/// Prefix of each wake-up line in the log, naming the assembly's CodeBase. The asserts
		/// below expect "at" and a time after it when a wake-up is scheduled, or "cleared" when it
		/// is removed.
		/// </summary>
		static readonly string WakeUp = "CeRunAppAtTime " + typeof(Clock).Assembly.GetName().CodeBase + " wake-up ";

		[Fact]
		public void ChangedSecondRollsThroughFiveFramesAndStops()
		{
			Harness.Settings("off", "07:00", 0);
			clock = Harness.Start();
			string second = Harness.Get<string>(clock, "tS2");
			// Waits until the seconds' ones digit differs from the one stored, so the following
			// secondTimer tick sees a changed second.
			while (DateTime.Now.ToString("ss")[1].ToString() == second)
				Thread.Sleep(20);
			Harness.Tick(clock, "secondTimer");

			Assert.NotEqual(second, Harness.Get<string>(clock, "tS2"));
			Assert.True(Harness.Get<System.Windows.Forms.Timer>(clock, "animateTimer").Enabled);
			// Each animateTimer tick must raise animateStep by one from 1 to 5. A sixth tick
			// resets it to 0 and disables the timer, so a roll lasts five frames.
			for (int step = 1; step <= 5; step++)
			{
				Harness.Tick(clock, "animateTimer");
				Assert.Equal(step, Harness.Get<int>(clock, "animateStep"));
			}
			Harness.Tick(clock, "animateTimer");
			Assert.Equal(0, Harness.Get<int>(clock, "animateStep"));
			Assert.False(Harness.Get<System.Windows.Forms.Timer>(clock, "animateTimer").Enabled);
		}

		[Theory]
		[InlineData("otM1", "M1", true)]
		[InlineData("otS1", "S1", false)]
		public void RollStartsAtTheLeftmostChangedPlaceAndLaterPlacesRoll(string changed, string start, bool minuteRolls)
		{
			// Keeping to one minute stops a real minute change from rolling more places than the
			// ones forced here.
			Harness.StartOfMinute();
			Harness.Settings("off", "07:00", 0);
			clock = Harness.Start();
			Harness.Paint(clock);
			// "x" matches no digit, so this place counts as changed. otS2 is forced as well, so
			// the seconds' ones place changes in both cases.
			Harness.Set(clock, changed, "x");
			Harness.Set(clock, "otS2", "x");
			Harness.Tick(clock, "secondTimer");
			Harness.Tick(clock, "animateTimer");

			// startDigit is the leftmost changed place: M1 when the minutes' tens was forced, S1
			// when only seconds were.
			Assert.Equal(start, Harness.Get<string>(clock, "startDigit"));
			// The minutes' ones place is the last one drawn into bmpDigit: a frame of the roll
			// into its digit, or the digit itself.
			int digit = int.Parse(Harness.Get<string>(clock, "tM2"));
			// A rolling place shows the first frame named after the previous digit. For tM2 = 3,
			// (3 + 9) % 10 = 2 gives 2_1; for 0 it wraps to 9_1.
			string image = minuteRolls ? (digit + 9) % 10 + "_1" : digit.ToString();
			Assert.True(Harness.Shows(Harness.Get<System.Drawing.Bitmap>(clock, "bmpDigit"), 0, 0,
				Harness.Resource("Resources." + image + ".gif")), image);
		}

		[Fact]
		public void TappingTheAlarmIconTurnsTheAlarmOnAndOff()
		{
			Harness.Settings("off", "07:00", 0);
			clock = Harness.Start();
			// The tap lands 8 pixels right of and below the corner where the alarm icon is drawn,
			// (6, 252).
			Harness.Tap(clock, 14, 260);

			Assert.Equal("on", Harness.Saved("alarm"));
			Assert.Contains(WakeUp + "at ", Harness.Log());
			Assert.True(Harness.Shows(Harness.Paint(clock), 6, 252, Harness.Resource("alarm_on.gif")));

			Harness.Tap(clock, 14, 260);
			Assert.Equal("off", Harness.Saved("alarm"));
			Assert.Contains(WakeUp + "cleared", Harness.Log());
			Assert.True(Harness.Shows(Harness.Paint(clock), 6, 252, Harness.Resource("alarm_off.gif")));
			// A tap on the icon must not switch to full screen, unlike a tap elsewhere.
			Assert.Equal(FormBorderStyle.FixedSingle, clock.FormBorderStyle);
		}

		[Fact]
		public void TappingElsewhereSwitchesFullScreenAndBack()
		{
			Harness.Settings("off", "07:00", 0);
			clock = Harness.Start();
			Harness.Tap(clock, 120, 120);

			Assert.Equal(FormBorderStyle.None, clock.FormBorderStyle);
			// Full screen drops the border and leaves the toolbar field null.
			Assert.Null(Harness.Get<ToolBar>(clock, "toolBar"));

			Harness.Tap(clock, 120, 120);
			Assert.Equal(FormBorderStyle.FixedSingle, clock.FormBorderStyle);
			Assert.Contains(Harness.Get<ToolBar>(clock, "toolBar"), clock.Controls.Cast<Control>());
			// Leaving full screen must put a toolbar back among the controls and restore the 240
			// by 275 client area.
			Assert.Equal(new System.Drawing.Size(240, 275), clock.ClientSize);
		}

		[Fact]
		public void ClockStartsInFullScreenWhenTheSettingsSaySo()
		{
			Harness.Settings("off", "07:00", 0, "nyxalarm.wav", "\\", true);
			clock = Harness.Start();

			Assert.Equal(FormBorderStyle.None, clock.FormBorderStyle);
		}

		[Fact]
		public void DailyAlarmRingsUntilOffAlarmThenStaysQuietForThatMinute()
		{
			Harness.StartOfMinute();
			DateTime now = DateTime.Now;
			// Alarm set to the current minute with mode 1, so offAlarm shows as soon as the clock
			// starts.
			Harness.Settings("on", now.ToString("HH:mm"), 1);
			clock = Harness.Start();
			Button offAlarm = Harness.Get<Button>(clock, "offAlarm");
			Assert.True(offAlarm.Visible);

			Harness.Tick(clock, "alarmTimer");
			// Settings store volume 8, which the log must show as 0x88888888.
			Assert.Matches("PlaySound \\S*nyxalarm.wav \\(\\w+\\) at volume 0x88888888", Harness.Log());
			offAlarm.PerformClick();
			Harness.Tick(clock, "secondTimer");

			Assert.False(offAlarm.Visible);
			Assert.False(Harness.Get<System.Windows.Forms.Timer>(clock, "alarmTimer").Enabled);
			Assert.Equal("on", Harness.Saved("alarm"));
			// The alarm stays on and the next wake-up is the same minute tomorrow.
			Assert.Contains(WakeUp + "at " + now.AddDays(1).ToString("yyyy-MM-dd HH:mm"), Harness.Log());
		}

		[Fact]
		public void OnceAlarmTurnsItselfOffAndRingsAtMostSixtyTimes()
		{
			Harness.StartOfMinute();
			Harness.Settings("on", DateTime.Now.ToString("HH:mm"), 0);
			clock = Harness.Start();
			// Mode 0 is a single alarm: starting within its minute already saves it off.
			Assert.Equal("off", Harness.Saved("alarm"));

			// 61 ticks, one more than the 60 plays allowed. The extra tick must end the ringing,
			// hide offAlarm and close the wave output last.
			for (int tick = 0; tick <= 60; tick++)
				Harness.Tick(clock, "alarmTimer");
			Assert.Equal(60, Regex.Matches(Harness.Log(), "PlaySound").Count);
			Assert.False(Harness.Get<Button>(clock, "offAlarm").Visible);
			Assert.EndsWith("waveOutClose\n", Harness.Log());
		}

		[Theory]
		[InlineData(1, 0)]
		[InlineData(0, 1)]
		public void AlarmNeedsBothItsHourAndMinute(int hours, int minutes)
		{
			Harness.StartOfMinute();
			DateTime now = DateTime.Now;
			// Shifts only the hour or only the minute by one, wrapping at 24 and 60. For example,
			// 23:59 with hours = 1 gives 00:59, and either mismatch must keep offAlarm hidden.
			Harness.Settings("on", ((now.Hour + hours) % 24).ToString("00") + ":" + ((now.Minute + minutes) % 60).ToString("00"), 1);
			clock = Harness.Start();

			Assert.False(Harness.Get<Button>(clock, "offAlarm").Visible);
		}

		[Fact]
		public void WakeUpIsTheNextAlarmTimeAndIsSetAgainOnClose()
		{
			Harness.StartOfMinute();
			DateTime next = DateTime.Now.AddMinutes(2);
			Harness.Settings("on", next.ToString("HH:mm"), 0);
			clock = Harness.Start();
			// The expected line is the date and time with ":00" seconds, then DayOfWeek as a
			// number with Sunday as 0. The date comes from next itself, so it holds across
			// midnight.
			string line = WakeUp + "at " + next.ToString("yyyy-MM-dd HH:mm") + ":00 weekday " + (int)next.DayOfWeek + "\n";
			Assert.EndsWith(line, Harness.Log());

			// Emptying the log shows that Close writes the line again rather than leaving the one
			// from start.
			File.WriteAllText(Harness.LogFile, "");
			clock.Close();
			Assert.EndsWith(line, Harness.Log());
		}

		[Fact]
		public void WakeUpForAPassedTimeIsTomorrowAndIsClearedWhenTheAlarmIsOff()
		{
			Harness.StartOfMinute();
			DateTime passed = DateTime.Now.AddMinutes(-1);
			Harness.Settings("on", passed.ToString("HH:mm"), 0);
			clock = Harness.Start();
			Assert.Contains(WakeUp + "at " + passed.AddDays(1).ToString("yyyy-MM-dd HH:mm"), Harness.Log());

			Harness.Tap(clock, 14, 260);
			// The cleared line must end the log and come after the earlier "at" line.
			Assert.Matches(Regex.Escape(WakeUp) + "at .*\n.*" + Regex.Escape(WakeUp) + "cleared\n$", Harness.Log());
		}

		[Fact]
		public void ExitButtonEndsTheProgram()
		{
			Harness.Settings("off", "07:00", 0);
			Harness.ClearLog();
			Exception failure = null;
			// Main's message loop, on a thread of its own, which Application.Exit ends.
			Thread program = new Thread(() =>
			{
				try
				{
					clock = new Clock();
					// Once the clock is shown, toolbar button 1 is clicked, which must make
					// Application.Run return.
					Harness.WhenShown<Clock>(shown => Harness.ToolBarButton(shown, 1));
					Application.Run(clock);
				}
				catch (Exception e)
				{
					failure = e;
				}
			});
			program.Start();

			// Twenty seconds bound the wait, so a loop that never ends fails the test instead of
			// hanging it.
			Assert.True(program.Join(20000));
			Assert.Null(failure);
			Assert.True(clock.IsDisposed);
			Assert.Contains(WakeUp, Harness.Log());
		}
	}
}
