/*
 * A settings dialog that edits the alarm and display options held in NCProp. On load it copies
 * alarm state, time, display flags, wav folder, mode and volume into the controls. Volume, sound
 * file and wav folder are written to NCProp as soon as the user changes them; the remaining values
 * are copied back when the form is closing. The sound list is rebuilt from the folder's .wav
 * files, with a built-in entry at index 0 that maps to nyxalarm.wav beside the executable.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using System.Security.Permissions;
using System.Reflection;


namespace RalsaLio
{
    #pragma warning disable 0169
    public partial class alarmProperties : System.Windows.Forms.Form
    {
        private System.Windows.Forms.NumericUpDown numericUpDown2;
        private System.Windows.Forms.NumericUpDown numericUpDown1;
        private System.Windows.Forms.CheckBox turnedOn;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ComboBox soundCombo;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.CheckBox fullscreenBox;
        private System.Windows.Forms.CheckBox showDateBox;
        private System.Windows.Forms.CheckBox showAlarmBox;
        private System.Windows.Forms.TextBox pathToWavFiles;
        private System.Windows.Forms.Button setWavFolder;
        private NCProperties NCProp;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.ComboBox volumeCombo;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.RadioButton everyDay;
        private System.Windows.Forms.RadioButton once;
        private string appPath;
        private int prevM;
        /// <summary>
        /// appPath is the folder of the executing assembly's first module, used to build the
        /// built-in alarm's path.
        /// </summary>
        public alarmProperties(ref NCProperties ncp)
        {
            InitializeComponent();
            NCProp = ncp;
            appPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName);

        }
        protected override void Dispose(bool disposing)
        {
            base.Dispose( disposing );
        }
        private void InitializeComponent()
        {
            this.numericUpDown2 = new System.Windows.Forms.NumericUpDown();
            this.turnedOn = new System.Windows.Forms.CheckBox();
            this.numericUpDown1 = new System.Windows.Forms.NumericUpDown();
            this.fullscreenBox = new System.Windows.Forms.CheckBox();
            this.showDateBox = new System.Windows.Forms.CheckBox();
            this.showAlarmBox = new System.Windows.Forms.CheckBox();
            this.pathToWavFiles = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.setWavFolder = new System.Windows.Forms.Button();
            this.soundCombo = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.button1 = new System.Windows.Forms.Button();
            this.label3 = new System.Windows.Forms.Label();
            this.volumeCombo = new System.Windows.Forms.ComboBox();
            this.everyDay = new System.Windows.Forms.RadioButton();
            this.once = new System.Windows.Forms.RadioButton();
            this.label4 = new System.Windows.Forms.Label();
            // 
            // numericUpDown2
            // 
            this.numericUpDown2.Location = new System.Drawing.Point(152, 41);
            this.numericUpDown2.Maximum = new System.Decimal(new int[] {
                                                                           59,
                                                                           0,
                                                                           0,
                                                                           0});
            this.numericUpDown2.ReadOnly = true;
            this.numericUpDown2.Size = new System.Drawing.Size(56, 22);
            this.numericUpDown2.ValueChanged += new System.EventHandler(this.numericUpDown2_ValueChanged);
            // 
            // turnedOn
            // 
            this.turnedOn.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
            this.turnedOn.Location = new System.Drawing.Point(8, 42);
            this.turnedOn.Size = new System.Drawing.Size(88, 20);
            this.turnedOn.Text = "Alarm ON";
            this.turnedOn.CheckStateChanged += new System.EventHandler(this.turnedOn_CheckStateChanged);
            // 
            // numericUpDown1
            // 
            this.numericUpDown1.Location = new System.Drawing.Point(96, 41);
            this.numericUpDown1.Maximum = new System.Decimal(new int[] {
                                                                           23,
                                                                           0,
                                                                           0,
                                                                           0});
            this.numericUpDown1.ReadOnly = true;
            this.numericUpDown1.Size = new System.Drawing.Size(56, 22);
            this.numericUpDown1.ValueChanged += new System.EventHandler(this.numericUpDown1_ValueChanged);
            // 
            // fullscreenBox
            // 
            this.fullscreenBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
            this.fullscreenBox.Location = new System.Drawing.Point(8, 83);
            this.fullscreenBox.Size = new System.Drawing.Size(224, 20);
            this.fullscreenBox.Text = "Start clock in fullscreen mode";
            // 
            // showDateBox
            // 
            this.showDateBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
            this.showDateBox.Location = new System.Drawing.Point(8, 105);
            this.showDateBox.Size = new System.Drawing.Size(224, 20);
            this.showDateBox.Text = "Show date on the clock screen";
            // 
            // showAlarmBox
            // 
            this.showAlarmBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
            this.showAlarmBox.Location = new System.Drawing.Point(8, 127);
            this.showAlarmBox.Size = new System.Drawing.Size(224, 20);
            this.showAlarmBox.Text = "Show alarm on the clock screen";
            // 
            // pathToWavFiles
            // 
            this.pathToWavFiles.Location = new System.Drawing.Point(8, 172);
            this.pathToWavFiles.ReadOnly = true;
            this.pathToWavFiles.Size = new System.Drawing.Size(192, 22);
            this.pathToWavFiles.Text = "";
            // 
            // label1
            // 
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
            this.label1.Location = new System.Drawing.Point(8, 152);
            this.label1.Size = new System.Drawing.Size(224, 20);
            this.label1.Text = "Current directory for \'.wav\' files";
            // 
            // setWavFolder
            // 
            this.setWavFolder.Location = new System.Drawing.Point(200, 172);
            this.setWavFolder.Size = new System.Drawing.Size(32, 22);
            this.setWavFolder.Text = "...";
            this.setWavFolder.Click += new System.EventHandler(this.setWavFolder_Click);
            // 
            // soundCombo
            // 
            this.soundCombo.Location = new System.Drawing.Point(8, 221);
            this.soundCombo.Size = new System.Drawing.Size(224, 24);
            this.soundCombo.SelectedIndexChanged += new System.EventHandler(this.soundCombo_SelectedIndexChanged);
            // 
            // label2
            // 
            this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
            this.label2.Location = new System.Drawing.Point(8, 200);
            this.label2.Size = new System.Drawing.Size(224, 20);
            this.label2.Text = "Current sound for alarm";
            // 
            // button1
            // 
            this.button1.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
            this.button1.Location = new System.Drawing.Point(8, 250);
            this.button1.Size = new System.Drawing.Size(96, 20);
            this.button1.Text = "Test sound";
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // label3
            // 
            this.label3.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
            this.label3.Location = new System.Drawing.Point(118, 251);
            this.label3.Size = new System.Drawing.Size(59, 20);
            this.label3.Text = "Volume";
            // 
            // volumeCombo
            // 
            this.volumeCombo.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
            this.volumeCombo.Items.Add("15");
            this.volumeCombo.Items.Add("14");
            this.volumeCombo.Items.Add("13");
            this.volumeCombo.Items.Add("12");
            this.volumeCombo.Items.Add("11");
            this.volumeCombo.Items.Add("10");
            this.volumeCombo.Items.Add("9");
            this.volumeCombo.Items.Add("8");
            this.volumeCombo.Items.Add("7");
            this.volumeCombo.Items.Add("6");
            this.volumeCombo.Items.Add("5");
            this.volumeCombo.Items.Add("4");
            this.volumeCombo.Items.Add("3");
            this.volumeCombo.Items.Add("2");
            this.volumeCombo.Items.Add("1");
            this.volumeCombo.Location = new System.Drawing.Point(176, 248);
            this.volumeCombo.Size = new System.Drawing.Size(56, 24);
            this.volumeCombo.SelectedIndexChanged += new System.EventHandler(this.volumeCombo_SelectedIndexChanged);
            // 
            // everyDay
            // 
            this.everyDay.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
            this.everyDay.Location = new System.Drawing.Point(96, 18);
            this.everyDay.Size = new System.Drawing.Size(88, 20);
            this.everyDay.Text = "Every day";
            // 
            // once
            // 
            this.once.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
            this.once.Location = new System.Drawing.Point(96, 0);
            this.once.Size = new System.Drawing.Size(64, 20);
            this.once.Text = "Once";
            // 
            // label4
            // 
            this.label4.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
            this.label4.Location = new System.Drawing.Point(8, 11);
            this.label4.Size = new System.Drawing.Size(80, 20);
            this.label4.Text = "Alarm mode";
            // 
            // alarmProperties
            // 
            this.BackColor = System.Drawing.Color.LightSteelBlue;
            this.ClientSize = new System.Drawing.Size(240, 274);
            this.Controls.Add(this.once);
            this.Controls.Add(this.everyDay);
            this.Controls.Add(this.volumeCombo);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.soundCombo);
            this.Controls.Add(this.setWavFolder);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.pathToWavFiles);
            this.Controls.Add(this.showAlarmBox);
            this.Controls.Add(this.showDateBox);
            this.Controls.Add(this.fullscreenBox);
            this.Controls.Add(this.turnedOn);
            this.Controls.Add(this.numericUpDown2);
            this.Controls.Add(this.numericUpDown1);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label4);
            this.Text = "alarmProperties";
            this.Closing += new System.ComponentModel.CancelEventHandler(this.onClose);
            this.Load += new System.EventHandler(this.alarmProperties_Load);
        }
        private void numericUpDown1_ValueChanged(object sender, System.EventArgs e)
        {

        }
        private void alarmProperties_Load(object sender, System.EventArgs e)
        {
            turnedOn.Checked = NCProp.alarmOn;
            // Hour (0 to 23) and Minute (0 to 59) fit the Maximum values set in
            // InitializeComponent.
            numericUpDown1.Value = NCProp.alarmTime.Hour;
            numericUpDown2.Value = NCProp.alarmTime.Minute;
            fullscreenBox.Checked = NCProp.fullscreen;
            showDateBox.Checked = NCProp.showDate;
            showAlarmBox.Checked = NCProp.showAlarm;
            pathToWavFiles.Text = NCProp.path2wav;
            // Only 0 means once; any other stored mode shows as every day.
            if (NCProp.alarmMode == 0)
            {
                once.Checked = true;
            }
            else
            {
                everyDay.Checked = true;
            }
            // Items are the strings "1" to "15", so the volume is matched as text; a change of
            // selection runs volumeCombo_SelectedIndexChanged, which writes the same value back.
            volumeCombo.SelectedItem = NCProp.alarmVolume.ToString();
            // This may replace NCProp.wavFile with the built-in path when the stored file is not
            // in the folder.
            fillSoundCombo();
            if (turnedOn.Checked)
            {
                numericUpDown1.Enabled = true;
                numericUpDown2.Enabled = true;
            }
            else
            {
                numericUpDown1.Enabled = false;
                numericUpDown2.Enabled = false;
            }

        }
        private void onClose(object sender, CancelEventArgs e)
        {
            // Volume, sound and folder are already in NCProp; the rest is copied back here.
            NCProp.alarmOn = turnedOn.Checked;
            // Only hour and minute are kept, on a fixed date with zero seconds; for example 7 and
            // 30 give 0001-01-01 07:30:00.
            NCProp.alarmTime = new DateTime(1, 1, 1, (int)numericUpDown1.Value, (int)numericUpDown2.Value, 0);
            NCProp.fullscreen = fullscreenBox.Checked;
            NCProp.showDate = showDateBox.Checked;
            NCProp.showAlarm = showAlarmBox.Checked;
            if (once.Checked)
            {
                NCProp.alarmMode = 0;
            }
            else
            {
                NCProp.alarmMode = 1;
            }
        }
        /// <summary>
        /// Each Add or selection change below can run soundCombo_SelectedIndexChanged, which
        /// rewrites NCProp.wavFile from the selected entry.
        /// </summary>
        private void fillSoundCombo()
        {
            soundCombo.Items.Clear();
            soundCombo.Items.Add("Standard RalsaLio Alarm");
            // A path2wav that is missing or invalid lists no files, so the built-in alarm is
            // chosen below.
            string[] fileList;
            try
            {
                fileList = Directory.GetFiles(NCProp.path2wav, "*.wav");
            }
            catch (Exception)
            {
                fileList = new string[0];
            }
            if (fileList != null)
            {
                foreach (string f in fileList)
                {
                    // nyxalarm.wav is left out because entry 0 already stands for it; names are
                    // lowercased, so later matches against them also use lowercase.
                    if (Path.GetFileName(f).ToLower() != "nyxalarm.wav")
                    {
                        soundCombo.Items.Add(Path.GetFileName(f).ToLower());

                    }
                }
            }
            // The comparison uses the file name only, so the built-in sound is recognised whatever
            // folder or case wavFile holds.
            if (Path.GetFileName(NCProp.wavFile).ToLower() == "nyxalarm.wav")
            {
                soundCombo.SelectedIndex = 0;
            }
            else
            {
                bool found = false;
                foreach (string f in fileList)
                {
                    if (Path.GetFileName(f).ToLower() == Path.GetFileName(NCProp.wavFile).ToLower())
                    {
                        found = true;
                        break;
                    }

                }
                if (found)
                {
                    soundCombo.SelectedItem = Path.GetFileName(NCProp.wavFile).ToLower();

                }
                else
                {
                    // Fallback example: wavFile ends in bell.wav but the folder has no bell.wav,
                    // so entry 0 is chosen and wavFile points to nyxalarm.wav in appPath.
                    soundCombo.SelectedIndex = 0;
                    NCProp.wavFile =  appPath+"\\nyxalarm.wav";
                }
            }
        }

        private void numericUpDown2_ValueChanged(object sender, System.EventArgs e)
        {

        }

        /// <summary>
        /// The time pickers are usable only while the alarm is on, matching the state set on load.
        /// </summary>
        private void turnedOn_CheckStateChanged(object sender, System.EventArgs e)
        {
            if (turnedOn.Checked)
            {
                numericUpDown1.Enabled = true;
                numericUpDown2.Enabled = true;
            }
            else
            {
                numericUpDown1.Enabled = false;
                numericUpDown2.Enabled = false;
            }
        }

        private void setWavFolder_Click(object sender, System.EventArgs e)
        {
            sdir selectdir = new sdir();
            selectdir.ShowDialog();
            // An empty Path leaves the folder unchanged, but the list is still rebuilt below.
            if (selectdir.Path != "")
            {
                NCProp.path2wav = selectdir.Path;
                pathToWavFiles.Text = selectdir.Path;
            }
            selectdir.Dispose();
            fillSoundCombo();
        }

        private void soundCombo_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            // Entry 0 is matched without regard to case; any other entry is taken as a file inside
            // path2wav.
            if (NCProp.wavFile == "Standard RalsaLio Alarm" || soundCombo.SelectedItem.ToString().ToLower() == "Standard RalsaLio Alarm".ToLower())
            {
                NCProp.wavFile = appPath+"\\nyxalarm.wav";
            }
            else
            {
                // For example, path2wav "C:\Sounds" and entry "bell.wav" give
                // "C:\Sounds\bell.wav".
                NCProp.wavFile = NCProp.path2wav + "\\" + soundCombo.SelectedItem;
            }
        }

        private void button1_Click(object sender, System.EventArgs e)
        {
            // Rebuilding first makes wavFile agree with the folder's current contents before it is
            // played.
            fillSoundCombo();
            UInt32 oldVolume = 0;
            // The button stays disabled until every call below has returned.
            button1.Enabled = false;
            byte[] mybytes = new byte[18];
            IntPtr device;
            RalsaLio.waveOutOpen(out device, 0, mybytes, IntPtr.Zero, 0, 0);
            // The current volume is saved so it can be restored once playback ends.
            RalsaLio.waveOutGetVolume(device, ref oldVolume);
            UInt32 NewVolume;
            // Multiplying by 0x11111111 repeats the level in every hex digit, so both 16-bit
            // halves get the same value; for example 8 gives 0x88888888 and 15 gives 0xFFFFFFFF.
            NewVolume = 0x11111111u * NCProp.alarmVolume;
            RalsaLio.waveOutSetVolume(device, NewVolume);
            RalsaLio.PlaySound(NCProp.wavFile, 0, 0);
            RalsaLio.waveOutSetVolume(device, oldVolume);
            RalsaLio.waveOutClose(device);
            button1.Enabled = true;
        }

        private void volumeCombo_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            // Every item is a number from 1 to 15, so the conversion to byte succeeds for any
            // selected item.
            NCProp.alarmVolume = Convert.ToByte(volumeCombo.SelectedItem.ToString());
        }
    }
    #pragma warning restore 0169
}
