/*
 * Tests the settings, folder chooser and about dialogs that the clock's toolbar opens. These
 * dialogs run modal loops, so each test queues its actions with Harness.WhenShown before clicking
 * the toolbar button. It checks the saved settings file and the call log after the dialog closes.
 * A static constructor fills a temporary folder with two copies of the built-in sound for the
 * sound tests.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using RalsaLio;
using Xunit;
using Clock = RalsaLio.RalsaLio;

namespace RalsaLioTests
{
	public class DialogTests : ClockTest
	{
		/// <summary>
		/// Shared by all sound tests. It holds the built-in sound copied as Bell.wav and chime.wav,
		/// overwritten each run.
		/// </summary>
		static readonly string Sounds = Path.Combine(Path.GetTempPath(), "ralsalio-sounds");

		static DialogTests()
		{
			Directory.CreateDirectory(Sounds);
			File.Copy(Path.Combine(Harness.Dir, "nyxalarm.wav"), Path.Combine(Sounds, "Bell.wav"), true);
			File.Copy(Path.Combine(Harness.Dir, "nyxalarm.wav"), Path.Combine(Sounds, "chime.wav"), true);
		}

		void OpenSettings(Action<alarmProperties> act)
		{
			// WhenShown has to be queued first, because the settings dialog opened by toolbar
			// button 2 is modal. By the time the click returns, act has run and the dialog has
			// closed.
			Harness.WhenShown(act);
			Harness.ToolBarButton(clock, 2);
		}

		[Fact]
		public void AlarmSettingsAreSavedAndTheWakeUpRescheduled()
		{
			Harness.Settings("off", "07:00", 0);
			clock = Harness.Start();
			OpenSettings(dialog =>
			{
				Harness.Get<CheckBox>(dialog, "turnedOn").Checked = true;
				Harness.Get<NumericUpDown>(dialog, "numericUpDown1").Value = 6;
				Harness.Get<NumericUpDown>(dialog, "numericUpDown2").Value = 45;
				Harness.Get<RadioButton>(dialog, "everyDay").Checked = true;
				Harness.Get<CheckBox>(dialog, "showDateBox").Checked = false;
			});

			Assert.Equal("on", Harness.Saved("alarm"));
			Assert.Equal("06:45", Harness.Saved("time"));
			Assert.Equal("1", Harness.Saved("alarmmode"));
			Assert.Equal("false", Harness.Saved("showdate"));
			// Hour 6 and minute 45 must save as 06:45 and reschedule the wake-up for 06:45:00. The
			// every-day choice saves mode 1.
			Assert.Contains(" 06:45:00 weekday ", Harness.Log());
		}

		[Theory]
		[InlineData(0, "once", "everyDay")]
		[InlineData(1, "everyDay", "once")]
		public void AlarmModeOpensCheckedAndClosesAsChosen(int mode, string shown, string chosen)
		{
			Harness.Settings("on", "07:00", mode);
			clock = Harness.Start();
			bool shownChecked = false;
			OpenSettings(dialog =>
			{
				shownChecked = Harness.Get<RadioButton>(dialog, shown).Checked;
				Harness.Get<RadioButton>(dialog, chosen).Checked = true;
			});

			Assert.True(shownChecked);
			// Choosing the other button flips the mode, so 1 - mode gives 1 for every day and 0
			// for once.
			Assert.Equal((1 - mode).ToString(), Harness.Saved("alarmmode"));
		}

		[Fact]
		public void HourAndMinuteAreEditableOnlyWithTheAlarmOn()
		{
			Harness.Settings("off", "07:00", 0);
			clock = Harness.Start();
			bool[] enabled = new bool[3];
			OpenSettings(dialog =>
			{
				CheckBox turnedOn = Harness.Get<CheckBox>(dialog, "turnedOn");
				enabled[0] = Harness.Get<NumericUpDown>(dialog, "numericUpDown1").Enabled;
				// A click changes the check state, as the user's does.
				Harness.Raise(turnedOn, "OnClick", EventArgs.Empty);
				enabled[1] = Harness.Get<NumericUpDown>(dialog, "numericUpDown2").Enabled;
				Harness.Raise(turnedOn, "OnClick", EventArgs.Empty);
				enabled[2] = Harness.Get<NumericUpDown>(dialog, "numericUpDown1").Enabled;
			});

			// The hour and minute boxes start disabled with the alarm off, are enabled after one
			// click and are disabled again after the second.
			Assert.Equal(new bool[] { false, true, false }, enabled);
		}

		[Fact]
		public void ChosenSoundIsKeptAndReopensSelected()
		{
			Harness.Settings("off", "07:00", 0, "nyxalarm.wav", Sounds);
			clock = Harness.Start();
			OpenSettings(dialog => Harness.Get<ComboBox>(dialog, "soundCombo").SelectedItem = "chime.wav");
			object selected = null;
			OpenSettings(dialog => selected = Harness.Get<ComboBox>(dialog, "soundCombo").SelectedItem);

			// The saved path joins the folder and the name with a backslash. Reopening the dialog
			// selects the name again.
			Assert.Equal(Sounds + "\\chime.wav", Harness.Saved("wavfile"));
			Assert.Equal("chime.wav", selected);
		}

		[Theory]
		[InlineData("\\gone.wav", "")]
		[InlineData("\\chime.wav", "\\gone")]
		public void SoundMissingFromTheFolderFallsBackToTheBuiltInAlarm(string wav, string folder)
		{
			// The first case names a file missing from an existing folder, the second a folder
			// that does not exist. Both must select index 0 and save the built-in sound beside the
			// program.
			Harness.Settings("off", "07:00", 0, Sounds + wav, Sounds + folder);
			clock = Harness.Start();
			int index = -1;
			OpenSettings(dialog => index = Harness.Get<ComboBox>(dialog, "soundCombo").SelectedIndex);

			Assert.Equal(0, index);
			Assert.Equal(Harness.Dir + "\\nyxalarm.wav", Harness.Saved("wavfile"));
		}

		[Fact]
		public void FolderChooserSetsTheSoundFolder()
		{
			Harness.Settings("off", "07:00", 0);
			clock = Harness.Start();
			string shown = null;
			object[] sounds = null;
			OpenSettings(dialog =>
			{
				Harness.WhenShown<sdir>(chooser =>
				{
					TreeView tree = Harness.Get<TreeView>(chooser, "treeView1");
					// Selects the tmp root node and then its ralsalio-sounds child. The path
					// expected below is these two node names joined with backslashes.
					foreach (TreeNode root in tree.Nodes)
						if (root.Text == "tmp")
							tree.SelectedNode = root;
					foreach (TreeNode child in tree.SelectedNode.Nodes)
						if (child.Text == "ralsalio-sounds")
							tree.SelectedNode = child;
				});
				Harness.Get<Button>(dialog, "setWavFolder").PerformClick();
				shown = Harness.Get<TextBox>(dialog, "pathToWavFiles").Text;
				ComboBox soundCombo = Harness.Get<ComboBox>(dialog, "soundCombo");
				sounds = new object[soundCombo.Items.Count];
				soundCombo.Items.CopyTo(sounds, 0);
			});

			Assert.Equal("\\tmp\\ralsalio-sounds", shown);
			Assert.Equal("\\tmp\\ralsalio-sounds", Harness.Saved("path2wav"));
			// The list is expected to show the file copied as Bell.wav in lower case.
			Assert.Contains("bell.wav", sounds);
		}

		[Fact]
		public void FolderChooserClosedWithNothingSelectedKeepsTheFolder()
		{
			Harness.Settings("off", "07:00", 0, "nyxalarm.wav", Sounds);
			clock = Harness.Start();
			OpenSettings(dialog =>
			{
				// Clearing the selection before the chooser closes must leave path2wav as it was.
				Harness.WhenShown<sdir>(chooser => Harness.Get<TreeView>(chooser, "treeView1").SelectedNode = null);
				Harness.Get<Button>(dialog, "setWavFolder").PerformClick();
			});

			Assert.Equal(Sounds, Harness.Saved("path2wav"));
		}

		[Fact]
		public void TestSoundPlaysAtTheChosenVolumeThenRestoresIt()
		{
			Harness.Settings("off", "07:00", 0);
			clock = Harness.Start();
			bool enabledAfter = false;
			OpenSettings(dialog =>
			{
				Harness.Get<ComboBox>(dialog, "volumeCombo").SelectedItem = "5";
				Button testSound = Harness.Get<Button>(dialog, "button1");
				testSound.PerformClick();
				enabledAfter = testSound.Enabled;
			});

			// Captures the volume read before the test play. The log must show volume 5 set as
			// 0x55555555, the play at that volume, then the captured volume set back, with the
			// button enabled again.
			string old = Regex.Match(Harness.Log(), "waveOutGetVolume (0x\\w+)").Groups[1].Value;
			Assert.Matches("waveOutSetVolume 0x55555555\n.*PlaySound " + Harness.Dir
				+ "/nyxalarm.wav \\(exists\\) at volume 0x55555555\n.*waveOutSetVolume " + old + "\n", Harness.Log());
			Assert.True(enabledAfter);
		}

		[Fact]
		public void AboutLinkStartsTheBrowserOnlyWhenClickedInside()
		{
			Harness.Settings("off", "07:00", 0);
			clock = Harness.Start();
			Harness.WhenShown<About>(about =>
			{
				// The label tap falls inside the link and the dialog tap falls outside it, so
				// exactly one process start may be logged.
				Harness.Tap(Harness.Get<Label>(about, "linkLabel"), 120, 15);
				Harness.Tap(about, 120, 100);
				Harness.Get<Button>(about, "ok").PerformClick();
			});
			Harness.ToolBarButton(clock, 3);

			MatchCollection started = Regex.Matches(Harness.Log(), "CreateProcess .*");
			Assert.Single(started);
			Assert.Equal("CreateProcess \\Windows\\iexplore.exe http://www.sample-software.example/mobile", started[0].Value);
		}
	}
}
