/*
 * Shows a digital clock on a Windows CE form whose changing digits roll through animation frames,
 * and rings an alarm whose settings come from an XML file. A one-second timer calls getTime, which
 * splits the current time into six one-character strings and checks the alarm, then compares them
 * with the previous tick's copies to find the leftmost changed place. A 90 ms timer then redraws
 * from that place rightward through the DrawH1 to DrawS2 chain, where DrawDigit picks a frame from
 * the shared animateStep. During the alarm minute a third timer plays the sound once a second, up
 * to 60 times, with the volume raised. CeRunAppAtTime is kept pointed at the next alarm time so
 * the system can start the program again.
 */
using System;
using System.IO;
using System.Xml;
using System.Reflection;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.Runtime.InteropServices; 

namespace RalsaLio
{
    public partial class RalsaLio : System.Windows.Forms.Form
    {
		#region Variables

		/// <summary>
		/// Each dN holds the still image of digit N. dN_1 to dN_5 are the frames of the roll from N
		/// up to N+1, which DrawDigit shows while a place turns into N+1, so d0_1 to d0_5 are drawn
		/// while a place becomes 1.
		/// </summary>
		private Bitmap d0			= null;
		private Bitmap d0_1			= null;
		private Bitmap d0_2			= null;
		private Bitmap d0_3			= null;
		private Bitmap d0_4			= null;
		private Bitmap d0_5			= null;

		private Bitmap d1			= null;
		private Bitmap d1_1			= null;
		private Bitmap d1_2			= null;
		private Bitmap d1_3			= null;
		private Bitmap d1_4			= null;
		private Bitmap d1_5			= null;

		/// <summary>
		/// Only two roll frames exist for 2 to 3. For steps 3 to 5, DrawDigit falls back to the
		/// still 3, so this roll reaches its end image sooner.
		/// </summary>
		private Bitmap d2			= null;
		private Bitmap d2_1			= null;
		private Bitmap d2_2			= null;

		private Bitmap d3			= null;
		private Bitmap d3_1			= null;
		private Bitmap d3_2			= null;
		private Bitmap d3_3			= null;
		private Bitmap d3_4			= null;
		private Bitmap d3_5			= null;

		private Bitmap d4			= null;
		private Bitmap d4_1			= null;
		private Bitmap d4_2			= null;
		private Bitmap d4_3			= null;
		private Bitmap d4_4			= null;
		private Bitmap d4_5			= null;

		private Bitmap d5			= null;
		private Bitmap d5_1			= null;
		private Bitmap d5_2			= null;
		/// <summary>
		/// d5_1 and d5_2 are the 5 to 6 frames. d5_01 and d5_02 are used instead when the tens of
		/// minutes or seconds go from 5 to 0.
		/// </summary>
		private Bitmap d5_01		= null;
		private Bitmap d5_02		= null;

		private Bitmap d6			= null;
		private Bitmap d6_1			= null;
		private Bitmap d6_2			= null;
		private Bitmap d6_3			= null;
		private Bitmap d6_4			= null;
		private Bitmap d6_5			= null;

		private Bitmap d7			= null;
		private Bitmap d7_1			= null;
		private Bitmap d7_2			= null;
		private Bitmap d7_3			= null;
		private Bitmap d7_4			= null;
		private Bitmap d7_5			= null;

		/// <summary>
		/// d8_1 and d8_2 roll 8 to 9. d9_1 and d9_2 are used only when M2 or S2 wraps from 9 to 0.
		/// </summary>
		private Bitmap d8			= null;
		private Bitmap d8_1			= null;
		private Bitmap d8_2			= null;

		/// <summary>
		/// Holds the whole face background. Each digit cell copies its own patch of it before
		/// drawing, so a digit's transparent pixels show the matching background.
		/// </summary>
		private Bitmap backgr		= null;

		private Timer secondTimer;

		private Bitmap d9			= null;
		private Bitmap d9_1			= null;
		private Bitmap d9_2			= null;

		/// <summary>
		/// Holds the 16x16 alarm icons drawn at dstRectIcon. Their top-left pixel colour is treated
		/// as transparent.
		/// </summary>
		private Bitmap alarm_on		= null;
		private Bitmap alarm_off	= null;

		private SolidBrush yBrush; 
		private SolidBrush bBrush;
		private SolidBrush gBrush;

		private Font DrawFont;

		private RectangleF Rect;
		private RectangleF dateRect;
		private RectangleF dayRect; 
		private RectangleF alarmTextRect; 
		private RectangleF alarmTimeRect; 
		private RectangleF alarmModeRect; 
		private Rectangle VRect1;

		private Rectangle dotRec1;
		private Rectangle dotRec2;

		/// <summary>
		/// bmp is the off-screen buffer the size of the 240x275 client area, and SwitchFullscreen
		/// also uses its size to restore the window. bmpDigit (60x100, hours and minutes) and
		/// bmpDigitSmall (45x75, seconds) are scratch cells reused by every Draw call.
		/// </summary>
		private Bitmap bmp;
		private Bitmap bmpDigit;
		private Bitmap bmpDigitSmall;

		private string curDate;
		private string curDay;

		private ToolBar toolBar;
		private ImageList iconList;

		private Icon exit;
		private Icon help;
		private Icon alarm;

		private ToolBarButton toolBarButton1;
		private ToolBarButton exitButton;
		private ToolBarButton helpButton;
		private ToolBarButton alarmButton;

		private bool fullScreen;

		/// <summary>
		/// tH1 to tS2 hold the current digits as one-character strings, written only by getTime.
		/// </summary>
		private string tH1;
		private string tH2;

		private string tM1;
		private string tM2;

		private string tS1;
		private string tS2;

		/// <summary>
		/// otH1 to otS2 hold the digits shown on the previous tick, copied by eqTime.
		/// </summary>
		private string otH1;
		private string otH2;

		private string otM1;
		private string otM2;

		private string otS1;
		private string otS2;

		private Rectangle rect60x100;
		private Rectangle rect45x75;

		/// <summary>
		/// invRect is the bottom strip holding the alarm icon and texts. It is invalidated alone
		/// when the alarm state changes, so the digits are not repainted for that.
		/// </summary>
		private Rectangle dstRectIcon;
		private Rectangle invRect;

		/// <summary>
		/// animateStep is 0 when no roll is running and 1 to 5 during one. startDigit names the
		/// leftmost place that changed and is one of H1, H2, M1, M2, S1 or S2.
		/// </summary>
		private Timer	animateTimer;
		private int		animateStep;
		private string	startDigit;

		/// <summary>
		/// The loaded document is kept so SaveProperties can rewrite the same nodes and save them
		/// back to datFile.
		/// </summary>
		private XmlDocument propertyDoc;
		private NCProperties NCProp;
		private string datFile;

		/// <summary>
		/// alarmActive is true while the alarm rings, and alarmCount is the number of plays still
		/// to come. offAlarmPressed stops getTime from restarting the ringing in the same minute
		/// after the button was pressed.
		/// </summary>
		private bool alarmActive;
		private int alarmCount;
		private bool offAlarmPressed;

		private Timer	alarmTimer;
		private string curDirPath;

		private System.Windows.Forms.Button offAlarm;
		/// <summary>
		/// newAlarmSet makes the once or daily handling in getTime run a single time per alarm
		/// minute. oldVolume keeps the volume read before ringing, so SoundOff can restore it.
		/// </summary>
		private bool newAlarmSet;
		private uint oldVolume;
		private uint newVolume;

		/// <summary>
		/// hWaveOut is the waveOut handle opened by SoundOn, and soundOn records whether it is
		/// open, so opens and closes stay paired.
		/// </summary>
		private byte[] format;
		private IntPtr hWaveOut;
		private bool soundOn;

		/// <summary>
		/// One ImageAttributes object is shared by all drawing. Every draw sets or clears its
		/// colour key first, because a key left over from an earlier draw would otherwise apply.
		/// </summary>
		private ImageAttributes ia;

		#endregion
		#region Externs

		/// <summary>
		/// With flags 0 the call returns only after the sound has finished, so alarmTimer_Tick
		/// blocks the UI thread for the length of the file.
		/// </summary>
		[DllImport("coredll.dll")]
        public static extern int PlaySound(
			string lpszName, 
			int hModule, 
			int dwFlags);
		  
		/// <summary>
		/// Asks the system to start the named program at the time given in a 16-byte SYSTEMTIME. A
		/// null time cancels a pending start, and false means the request failed.
		/// </summary>
		[DllImport("coredll.dll", SetLastError = true)]
        static extern bool CeRunAppAtTime(string pwszAppName, byte[] lpTime);
		
		/// <summary>
		/// Fills a 16-byte SYSTEMTIME with the current UTC time.
		/// </summary>
		[DllImport("coredll.dll")]
		static extern void GetSystemTime(byte[] lpTime);

		[DllImport("coredll.dll")]
		static extern void DevicePowerNotify(string devName, byte state, int flag);

		/// <summary>
		/// In the volume DWORD, the low word is the left channel and the high word the right, each
		/// from 0 to 0xFFFF.
		/// </summary>
		[DllImport("coredll.dll")]
		public static extern int waveOutSetVolume(IntPtr ptr, uint dwVolume);

		[DllImport("coredll.dll")]
		public static extern int waveOutGetVolume(IntPtr ptr, ref uint dwVolume);

		[DllImport("coredll.dll")]
		public static extern void waveOutOpen(out IntPtr ptr, int a, byte[]format, IntPtr ptr1, int b,int c);

		[DllImport("coredll.dll")]
		public static extern void waveOutClose(IntPtr ptr);

 		#endregion
	#region Implementation

		protected override void Dispose( bool disposing ) {
			base.Dispose( disposing );
		} // Dispose()

		/// <summary>
		/// A new toolbar is built on each call because removeToolBar discards the old one. The
		/// button order is what toolBar_ButtonClick switches on: 0 separator, 1 exit, 2 alarm
		/// settings, 3 about.
		/// </summary>
		private void addToolBar() {
			this.toolBarButton1	= new ToolBarButton();
			this.exitButton		= new ToolBarButton();
			this.toolBar		= new ToolBar();
			this.helpButton		= new ToolBarButton();
			this.alarmButton	= new ToolBarButton();

			this.toolBar.Buttons.Add(this.toolBarButton1);
			this.toolBar.Buttons.Add(this.exitButton);
			this.toolBar.Buttons.Add(this.alarmButton);
			this.toolBar.Buttons.Add(this.helpButton);
			this.toolBar.ImageList = this.iconList;
			this.toolBar.ButtonClick += new ToolBarButtonClickEventHandler(toolBar_ButtonClick);
			this.toolBarButton1.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
			// These image indices follow the order OnLoad adds icons to iconList (exit 0, help 1,
			// alarm 2), so iconList must be filled before this runs.
			this.toolBar.Buttons[1].ImageIndex = 0;
			this.toolBar.Buttons[2].ImageIndex = 2;
			this.toolBar.Buttons[3].ImageIndex = 1;

			this.Controls.Add(this.toolBar);

		} // addToolBar()

		private void removeToolBar() {
			// Removing a newly made delegate works because delegate removal matches by target and
			// method, so this detaches the handler added in addToolBar.
			this.toolBar.ButtonClick -= new System.Windows.Forms.ToolBarButtonClickEventHandler(this.toolBar_ButtonClick);
			this.Controls.Remove(this.toolBar);
			this.toolBar = null;
		}

		/// <summary>
		/// Only the fixed layout and buffers are set up here. Images, settings and timers start in
		/// OnLoad.
		/// </summary>
		public RalsaLio()
		{
			InitializeComponent();

			// 240x275 is the size the background, digit positions and text rectangles are laid out
			// for.
			this.ClientSize		= new Size(240, 275);
			this.FormBorderStyle= FormBorderStyle.FixedSingle;
			// Off Alarm keeps the system colour rather than taking the face's black.
			this.offAlarm.BackColor	= SystemColors.Control;

			// The settings file and the built-in sound are kept in the program folder.
			curDirPath	= Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName);
			// LoadProperties reads this file in OnLoad, and XmlDocument.Load throws if it is
			// missing.
			datFile		= curDirPath + "\\RalsaLio.xml";

			yBrush		= new SolidBrush(Color.Yellow);
			DrawFont	= new Font("Microsoft Sans Serif", 10F, FontStyle.Bold);

			// Date and weekday sit between the toolbar and the hour digits, the alarm icon and its
			// texts on one line under the seconds.
			dateRect	= new RectangleF(5, 38, 120, 22);
			dayRect		= new RectangleF(130, 38, 105, 22);
			dstRectIcon	= new Rectangle(6, 252, 16, 16);
			alarmTextRect	= new RectangleF(26, 250, 80, 22);
			alarmTimeRect	= new RectangleF(106, 250, 50, 22);
			alarmModeRect	= new RectangleF(156, 250, 84, 22);
			invRect		= new Rectangle(0, 248, 240, 26);

			// The buffer takes its size from ClientSize, so it must be created after ClientSize is
			// set above.
			bmp				= new Bitmap(this.ClientSize.Width, this.ClientSize.Height);
			bmpDigit		= new Bitmap(60, 100);
			bmpDigitSmall	= new Bitmap(45, 75);
			rect60x100		= new Rectangle(0, 0, 60, 100);
			rect45x75		= new Rectangle(0, 0, 45, 75);

			ia		= new ImageAttributes();
			format	= new byte[18];
		}

		/// <summary>
		/// None of the timers is started here. OnLoad enables secondTimer, OnSecondTick enables
		/// animateTimer, and getTime enables alarmTimer.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(RalsaLio));
			this.secondTimer = new System.Windows.Forms.Timer();
			this.iconList = new System.Windows.Forms.ImageList();
			this.animateTimer = new System.Windows.Forms.Timer();
			this.alarmTimer = new System.Windows.Forms.Timer();
			offAlarm = new System.Windows.Forms.Button();
			// 
			// secondTimer
			// 
			this.secondTimer.Interval = 1000;
			this.secondTimer.Tick += new System.EventHandler(this.OnSecondTick);
			// 
			// iconList
			// 
			this.iconList.ImageSize = new System.Drawing.Size(16, 16);

			// 
			// animateTimer
			// 
			this.animateTimer.Interval = 90;
			this.animateTimer.Tick += new System.EventHandler(this.animateTimer_Tick);

			// 
			// alarmTimer
			// 

			this.alarmTimer.Interval = 1000;
			this.alarmTimer.Tick += new System.EventHandler(this.alarmTimer_Tick);

			this.offAlarm.Enabled = false;
			this.offAlarm.Font = new System.Drawing.Font("Microsoft Sans Serif", 20F, System.Drawing.FontStyle.Bold);
			this.offAlarm.Location = new System.Drawing.Point(16, 160);
			this.offAlarm.Size = new System.Drawing.Size(208, 96);
			this.offAlarm.Text = "Off Alarm";
			this.offAlarm.Visible = false;
			this.offAlarm.Click += new System.EventHandler(this.offAlarm_Click);

			this.Controls.Add(this.offAlarm);
			// 
			// RalsaLio
			// 
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Text = "RalsaLio";
			this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnMouseDown);
			this.Closing += new System.ComponentModel.CancelEventHandler(this.OnClose);
			this.Load += new System.EventHandler(this.OnLoad);

		}

		/// <summary>
		/// Entry point: runs the form's message loop until Application.Exit or the form closes.
		/// </summary>
		static void Main()
		{
			Application.Run(new RalsaLio());
		}
		
		/// <summary>
		/// The order here matters: resources first, then settings, then the toolbar, the time and
		/// the timers, because each later step reads what an earlier one set.
		/// </summary>
		private void OnLoad(object sender, System.EventArgs e)
		{
			Video.PowerOn();
			this.BackColor = Color.Black;

			// Each image and icon is read from an embedded resource by its manifest name, and the
			// stream is closed once the object is built.
			Assembly assem = Assembly.GetExecutingAssembly();
			Stream stream = assem.GetManifestResourceStream("RalsaLio.alarm_on.gif");
			alarm_on = new Bitmap(stream);
			stream.Close();

			stream = assem.GetManifestResourceStream("RalsaLio.alarm_off.gif");
			alarm_off = new Bitmap(stream);
			stream.Close();

			stream = assem.GetManifestResourceStream("RalsaLio.exit.ico");
			exit	= new Icon(stream);
			stream.Close();

			stream = assem.GetManifestResourceStream("RalsaLio.help.ico");
			help	= new Icon(stream);
			stream.Close();

			stream = assem.GetManifestResourceStream("RalsaLio.properties.ico");
			alarm	= new Icon(stream);
			stream.Close();

			stream = assem.GetManifestResourceStream("RalsaLio.back05.gif");
			backgr = new Bitmap(stream);
			stream.Close();

			stream		= assem.GetManifestResourceStream("RalsaLio.Resources.0.gif");
			d0			= new Bitmap(stream);
			stream.Close();

			stream		= assem.GetManifestResourceStream("RalsaLio.Resources.0_1.gif");
			d0_1		= new Bitmap(stream);
			stream.Close();

			stream		= assem.GetManifestResourceStream("RalsaLio.Resources.0_2.gif");
			d0_2		= new Bitmap(stream);
			stream.Close();

			stream		= assem.GetManifestResourceStream("RalsaLio.Resources.0_3.gif");
			d0_3		= new Bitmap(stream);
			stream.Close();

			stream		= assem.GetManifestResourceStream("RalsaLio.Resources.0_4.gif");
			d0_4		= new Bitmap(stream);
			stream.Close();

			stream		= assem.GetManifestResourceStream("RalsaLio.Resources.0_5.gif");
			d0_5		= new Bitmap(stream);
			stream.Close();

			stream		= assem.GetManifestResourceStream("RalsaLio.Resources.1.gif");
			d1			= new Bitmap(stream);
			stream.Close();

			stream		= assem.GetManifestResourceStream("RalsaLio.Resources.1_1.gif");
			d1_1		= new Bitmap(stream);
			stream.Close();

			stream		= assem.GetManifestResourceStream("RalsaLio.Resources.1_2.gif");
			d1_2		= new Bitmap(stream);
			stream.Close();

			stream		= assem.GetManifestResourceStream("RalsaLio.Resources.1_3.gif");
			d1_3		= new Bitmap(stream);
			stream.Close();

			stream		= assem.GetManifestResourceStream("RalsaLio.Resources.1_4.gif");
			d1_4		= new Bitmap(stream);
			stream.Close();

			stream		= assem.GetManifestResourceStream("RalsaLio.Resources.1_5.gif");
			d1_5		= new Bitmap(stream);
			stream.Close();

			stream		= assem.GetManifestResourceStream("RalsaLio.Resources.2.gif");
			d2			= new Bitmap(stream);
			stream.Close();

			stream		= assem.GetManifestResourceStream("RalsaLio.Resources.2_1.gif");
			d2_1		= new Bitmap(stream);
			stream.Close();

			stream		= assem.GetManifestResourceStream("RalsaLio.Resources.2_2.gif");
			d2_2		= new Bitmap(stream);
			stream.Close();
			
			stream		= assem.GetManifestResourceStream("RalsaLio.Resources.3.gif");
			d3			= new Bitmap(stream);
			stream.Close();

			stream		= assem.GetManifestResourceStream("RalsaLio.Resources.3_1.gif");
			d3_1		= new Bitmap(stream);
			stream.Close();

			stream		= assem.GetManifestResourceStream("RalsaLio.Resources.3_2.gif");
			d3_2		= new Bitmap(stream);
			stream.Close();

			stream		= assem.GetManifestResourceStream("RalsaLio.Resources.3_3.gif");
			d3_3		= new Bitmap(stream);
			stream.Close();

			stream		= assem.GetManifestResourceStream("RalsaLio.Resources.3_4.gif");
			d3_4		= new Bitmap(stream);
			stream.Close();

			stream		= assem.GetManifestResourceStream("RalsaLio.Resources.3_5.gif");
			d3_5		= new Bitmap(stream);
			stream.Close();

			stream		= assem.GetManifestResourceStream("RalsaLio.Resources.4.gif");
			d4			= new Bitmap(stream);
			stream.Close();

			stream		= assem.GetManifestResourceStream("RalsaLio.Resources.4_1.gif");
			d4_1		= new Bitmap(stream);
			stream.Close();

			stream		= assem.GetManifestResourceStream("RalsaLio.Resources.4_2.gif");
			d4_2		= new Bitmap(stream);
			stream.Close();

			stream		= assem.GetManifestResourceStream("RalsaLio.Resources.4_3.gif");
			d4_3		= new Bitmap(stream);
			stream.Close();

			stream		= assem.GetManifestResourceStream("RalsaLio.Resources.4_4.gif");
			d4_4		= new Bitmap(stream);
			stream.Close();

			stream		= assem.GetManifestResourceStream("RalsaLio.Resources.4_5.gif");
			d4_5		= new Bitmap(stream);
			stream.Close();

			stream		= assem.GetManifestResourceStream("RalsaLio.Resources.5.gif");
			d5			= new Bitmap(stream);
			stream.Close();
			
			stream		= assem.GetManifestResourceStream("RalsaLio.Resources.5_01.gif");
			d5_01		= new Bitmap(stream);
			stream.Close();

			stream		= assem.GetManifestResourceStream("RalsaLio.Resources.5_02.gif");
			d5_02		= new Bitmap(stream);
			stream.Close();

			stream		= assem.GetManifestResourceStream("RalsaLio.Resources.5_1.gif");
			d5_1		= new Bitmap(stream);
			stream.Close();

			stream		= assem.GetManifestResourceStream("RalsaLio.Resources.5_2.gif");
			d5_2		= new Bitmap(stream);
			stream.Close();

			stream		= assem.GetManifestResourceStream("RalsaLio.Resources.6.gif");
			d6			= new Bitmap(stream);
			stream.Close();

			stream		= assem.GetManifestResourceStream("RalsaLio.Resources.6_1.gif");
			d6_1		= new Bitmap(stream);
			stream.Close();

			stream		= assem.GetManifestResourceStream("RalsaLio.Resources.6_2.gif");
			d6_2		= new Bitmap(stream);
			stream.Close();

			stream		= assem.GetManifestResourceStream("RalsaLio.Resources.6_3.gif");
			d6_3		= new Bitmap(stream);
			stream.Close();

			stream		= assem.GetManifestResourceStream("RalsaLio.Resources.6_4.gif");
			d6_4		= new Bitmap(stream);
			stream.Close();

			stream		= assem.GetManifestResourceStream("RalsaLio.Resources.6_5.gif");
			d6_5		= new Bitmap(stream);
			stream.Close();

			stream		= assem.GetManifestResourceStream("RalsaLio.Resources.7.gif");
			d7			= new Bitmap(stream);
			stream.Close();

			stream		= assem.GetManifestResourceStream("RalsaLio.Resources.7_1.gif");
			d7_1		= new Bitmap(stream);
			stream.Close();

			stream		= assem.GetManifestResourceStream("RalsaLio.Resources.7_2.gif");
			d7_2		= new Bitmap(stream);
			stream.Close();

			stream		= assem.GetManifestResourceStream("RalsaLio.Resources.7_3.gif");
			d7_3		= new Bitmap(stream);
			stream.Close();

			stream		= assem.GetManifestResourceStream("RalsaLio.Resources.7_4.gif");
			d7_4		= new Bitmap(stream);
			stream.Close();

			stream		= assem.GetManifestResourceStream("RalsaLio.Resources.7_5.gif");
			d7_5		= new Bitmap(stream);
			stream.Close();

			stream		= assem.GetManifestResourceStream("RalsaLio.Resources.8.gif");
			d8			= new Bitmap(stream);
			stream.Close();

			stream		= assem.GetManifestResourceStream("RalsaLio.Resources.8_1.gif");
			d8_1		= new Bitmap(stream);
			stream.Close();

			stream		= assem.GetManifestResourceStream("RalsaLio.Resources.8_2.gif");
			d8_2		= new Bitmap(stream);
			stream.Close();

			stream		= assem.GetManifestResourceStream("RalsaLio.Resources.9.gif");
			d9			= new Bitmap(stream);
			stream.Close();

			stream		= assem.GetManifestResourceStream("RalsaLio.Resources.9_1.gif");
			d9_1		= new Bitmap(stream);
			stream.Close();

			stream		= assem.GetManifestResourceStream("RalsaLio.Resources.9_2.gif");
			d9_2		= new Bitmap(stream);
			stream.Close();

			// Settings must be loaded before getTime and the paint code run, since both read
			// NCProp.
			LoadProperties();

			// This add order fixes the ImageIndex values used in addToolBar.
			this.iconList.Images.Add(exit);
			this.iconList.Images.Add(help);
			this.iconList.Images.Add(alarm);

			fullScreen = false;
			newAlarmSet = false;

			this.Menu = null;

			addToolBar();
			
			// The time is read and copied at once, so the first tick compares against the shown
			// time instead of rolling every place.
			getTime();
			eqTime();
			secondTimer.Enabled = true;
			// With step 0, the first paint draws still digits, and DrawDigit never reaches
			// startDigit, which is still null.
			animateStep = 0;

			// fullScreen was just set false, so a stored full-screen setting always switches the
			// form here.
			if (NCProp.fullscreen)
			{
				if (!fullScreen)
				{
					SwitchFullscreen();
				}
			}

			// Schedules or clears the next automatic start at launch, according to the saved alarm
			// state.
			RunAppAtAlarm();
		}

		/// <summary>
		/// Reads the clock, fills curDate, curDay and the six digit strings, and starts or stops
		/// the alarm handling. The alarm work depends on this running once a second.
		/// </summary>
		private void getTime()
		{
			string strH;
			string strM;
			string strS;

			DateTime dateTime;
			dateTime	= DateTime.Now;

			strH		= dateTime.Hour.ToString();
			strM		= dateTime.Minute.ToString();
			strS		= dateTime.Second.ToString();

			curDate		= dateTime.ToShortDateString();
			curDay		= dateTime.DayOfWeek.ToString();

			// The comparison uses the unpadded strings, so it must stay before the padding below.
			// With an alarm at 7:05 and the time 7:05, "7" equals "7"; after padding, "07" would
			// never match.
			if (NCProp.alarmTime.Hour.ToString() == strH)
			{
				if (NCProp.alarmTime.Minute.ToString() == strM && NCProp.alarmOn)
				{	
					// getTime runs about 60 times during the alarm minute. This flag lets the once
					// or daily step run only on the first of them.
					if (!newAlarmSet)
					{
						newAlarmSet = true;

						if (NCProp.alarmMode == 1)
						{
							#region Daily
							// Daily: at the alarm minute itself, RunAppAtAlarm finds the alarm
							// time not later than now and schedules the same time tomorrow.
							RunAppAtAlarm(); 
							#endregion
						}
						else
						{
							#region Once Only
							// Once: turning alarmOn off does not stop the ringing that starts
							// below in this same call. From the next second the minute test fails,
							// but alarmActive keeps alarmTimer running.
							NCProp.alarmOn = false;
							SaveProperties(); 
							this.Invalidate(invRect);
							#endregion
						}
					}
					
					// Ringing starts only if it is not already running and Off Alarm was not
					// pressed in this minute. alarmTimer_Tick then plays the sound up to 60 times.
					if (!offAlarmPressed)
					{ 
						if (!alarmActive)
						{
							alarmCount = 60;
							alarmActive = true;
							alarmTimer.Enabled = true;
							offAlarm.Enabled = true;
							offAlarm.Visible = true;
						}
					}
				}
				else
				{
					// Leaving the alarm minute, or having the alarm off, clears both flags so the
					// next matching minute triggers again.
					newAlarmSet = false;
					offAlarmPressed = false;
				}
			}
			else
			{
				newAlarmSet = false;
				offAlarmPressed = false;
			}


			// Padding makes every part two characters. At 9:05:07 the parts are "09", "05" and
			// "07", giving tH1 "0" and tH2 "9". Hours come from DateTime.Hour, so they run 0 to
			// 23.
			if (strH.Length < 2)
                strH = "0" + strH;

			if (strM.Length < 2)
				strM = "0" + strM;

			if (strS.Length < 2)
				strS = "0" + strS;

			tH1 = strH[0].ToString();
			tH2 = strH[1].ToString();

			tM1 = strM[0].ToString();
			tM2 = strM[1].ToString();

			tS1 = strS[0].ToString();
			tS2 = strS[1].ToString();
		}

		/// <summary>
		/// The shown time is copied into the old-value fields. OnSecondTick compares these copies
		/// on the next tick to find which digit changed.
		/// </summary>
		private void eqTime()
		{
			otH1 = tH1;
			otH2 = tH2;
			
			otM1 = tM1;
			otM2 = tM2;
			
			otS1 = tS1;
			otS2 = tS2;
		}

		/// <summary>
		/// Copies the background patch at (-5,65) into bmpDigit with no colour key, draws the digit
		/// over it, and puts the cell onto g at the same place. It then calls DrawH2, so calling
		/// DrawH1 redraws all six places left to right.
		/// </summary>
		private void DrawH1(ref Graphics g)
		{
			ia.ClearColorKey();
			Graphics vg;
			vg = Graphics.FromImage(this.bmpDigit);

			vg.DrawImage(
				this.backgr, 
				rect60x100, 
				-5, 65, 60, 100, 
				GraphicsUnit.Pixel, ia);

			this.DrawDigit(ref vg, rect60x100, tH1, "H1");
			g.DrawImage(
				this.bmpDigit, 
				-5, 65);

			vg.Dispose();
			this.DrawH2(ref g);
		}

		/// <summary>
		/// Same steps for the second hour place at (55,65), then passes on to the minutes.
		/// </summary>
		private void DrawH2(ref Graphics g)
		{
			ia.ClearColorKey();
			Graphics vg;
			vg = Graphics.FromImage(this.bmpDigit);

			vg.DrawImage(
				this.backgr, 
				rect60x100,
				55, 65, 60, 100, 
				GraphicsUnit.Pixel, ia);

			this.DrawDigit(ref vg, rect60x100, tH2, "H2");
			g.DrawImage(
				this.bmpDigit, 
				55, 65);

			vg.Dispose();
			this.DrawM1(ref g);
		}

		/// <summary>
		/// Minute tens cell at (125,65). It continues to DrawM2, so a roll starting here also
		/// redraws the places to its right.
		/// </summary>
		private void DrawM1(ref Graphics g)
		{
			ia.ClearColorKey();
			Graphics vg;
			vg = Graphics.FromImage(this.bmpDigit);

			vg.DrawImage(
				this.backgr, 
				rect60x100, 
				125, 65, 60, 100, 
				GraphicsUnit.Pixel, ia);

			this.DrawDigit(ref vg, rect60x100, tM1, "M1");
			g.DrawImage(
				this.bmpDigit, 
				125, 65);

			vg.Dispose();
			this.DrawM2(ref g);
		}

		/// <summary>
		/// Minute units cell at (185,65), the last full-size cell, then hands on to the seconds.
		/// </summary>
		private void DrawM2(ref Graphics g)
		{
			ia.ClearColorKey();
			Graphics vg;
			vg = Graphics.FromImage(this.bmpDigit);

			vg.DrawImage(
				this.backgr, 
				rect60x100,
				185, 65, 60, 100, 
				GraphicsUnit.Pixel, ia);

			this.DrawDigit(ref vg, rect60x100, tM2, "M2");

			g.DrawImage(
				this.bmpDigit, 
				185, 65);

			vg.Dispose();
			this.DrawS1(ref g);
		}

		/// <summary>
		/// Seconds use the 45x75 cell at (75,170). DrawDigit scales the 60x100 frame down into
		/// rect45x75.
		/// </summary>
		private void DrawS1(ref Graphics g)
		{
			ia.ClearColorKey();
			Graphics vg;
			vg = Graphics.FromImage(this.bmpDigitSmall);

			vg.DrawImage(
				this.backgr, 
				rect45x75, 
				75, 170, 45, 75,
				GraphicsUnit.Pixel, ia);

			this.DrawDigit(ref vg, rect45x75, tS1, "S1");
			g.DrawImage(
				this.bmpDigitSmall, 
				75, 170);

			vg.Dispose();
			this.DrawS2(ref g);
		}

		/// <summary>
		/// Chooses the image for one place and draws it keyed on its top-left pixel. The still
		/// image is used when animateStep is 0, the place is an hour, or the place lies left of
		/// startDigit. For these six names the string order is H1 &lt; H2 &lt; M1 &lt; M2 &lt; S1
		/// &lt; S2. With startDigit "M2", "M1" compares greater and stays still, while "S1"
		/// compares less and rolls. Otherwise step k draws frame k of the roll from the previous
		/// digit, and steps that have no frame fall through to default and draw the still image.
		/// </summary>
		private void DrawDigit(
			ref Graphics vg, 
			Rectangle dstRec,
			string digit,
			string digitType)
		{
			switch (digit)
			{
				case "0":
					if (animateStep == 0 || digitType == "H1" || digitType == "H2" || startDigit.CompareTo(digitType) > 0)
					{
						// The key range runs from the frame's corner colour to itself, so exactly
						// that colour becomes transparent and the background patch shows around
						// the digit.
						ia.SetColorKey(d0.GetPixel(0, 0),d0.GetPixel(0, 0));
						vg.DrawImage(
							this.d0, 
							dstRec, 
							0, 0, 60, 100,
							GraphicsUnit.Pixel, ia);
					}
					else
					{
						switch (animateStep)
						{
							// 0 is reached from 9 in the units places M2 and S2, and from 5 in the
							// tens places M1 and S1 (59 to 00). So the frame set depends on the
							// place. A 0 in the hours never gets here.
							case 1:
								if (digitType == "S2" || digitType == "M2")
								{
									ia.SetColorKey(d9_1.GetPixel(0, 0),d9_1.GetPixel(0, 0));
									vg.DrawImage(
										this.d9_1, 
										dstRec, 
										0, 0, 60, 100,
										GraphicsUnit.Pixel, ia);
								}
								else
								{
									ia.SetColorKey(d5_01.GetPixel(0, 0),d5_01.GetPixel(0, 0));
									vg.DrawImage(
										this.d5_01, 
										dstRec, 
										0, 0, 60, 100,
										GraphicsUnit.Pixel, ia);
								}
								break;
							case 2:
								if (digitType == "S2" || digitType == "M2")
								{
									ia.SetColorKey(d9_2.GetPixel(0, 0),d9_2.GetPixel(0, 0));
									vg.DrawImage(
										this.d9_2, 
										dstRec, 
										0, 0, 60, 100,
										GraphicsUnit.Pixel, ia);
								}
								else
								{
									ia.SetColorKey(d5_02.GetPixel(0, 0),d5_02.GetPixel(0, 0));
									vg.DrawImage(
										this.d5_02, 
										dstRec, 
										0, 0, 60, 100,
										GraphicsUnit.Pixel, ia);
								}
								break;
							default:
								ia.SetColorKey(d0.GetPixel(0, 0),d0.GetPixel(0, 0));
								vg.DrawImage(
									this.d0, 
									dstRec, 
									0, 0, 60, 100,
									GraphicsUnit.Pixel, ia);
								break;

						}
					}
					break;
				case "1":
					if (animateStep == 0 || digitType == "H1" || digitType == "H2" || startDigit.CompareTo(digitType) > 0)
					{
						ia.SetColorKey(d1.GetPixel(0, 0),d1.GetPixel(0, 0));
						vg.DrawImage(
							this.d1, 
							dstRec, 
							0, 0, 60, 100,
							GraphicsUnit.Pixel, ia);
					}
					else
					{
						switch (animateStep)
						{
							case 1:
								ia.SetColorKey(d0_1.GetPixel(0, 0),d0_1.GetPixel(0, 0));
								vg.DrawImage(
									this.d0_1, 
									dstRec, 
									0, 0, 60, 100,
									GraphicsUnit.Pixel, ia);
								break;
							case 2:
								ia.SetColorKey(d0_2.GetPixel(0, 0),d0_2.GetPixel(0, 0));
								vg.DrawImage(
									this.d0_2, 
									dstRec, 
									0, 0, 60, 100,
									GraphicsUnit.Pixel, ia);
								break;
							case 3:
								ia.SetColorKey(d0_3.GetPixel(0, 0),d0_3.GetPixel(0, 0));
								vg.DrawImage(
									this.d0_3, 
									dstRec, 
									0, 0, 60, 100,
									GraphicsUnit.Pixel, ia);
								break;
							case 4:
								ia.SetColorKey(d0_4.GetPixel(0, 0),d0_4.GetPixel(0, 0));
								vg.DrawImage(
									this.d0_4, 
									dstRec, 
									0, 0, 60, 100,
									GraphicsUnit.Pixel, ia);
								break;
							case 5:
								ia.SetColorKey(d0_5.GetPixel(0, 0),d0_5.GetPixel(0, 0));
								vg.DrawImage(
									this.d0_5, 
									dstRec, 
									0, 0, 60, 100,
									GraphicsUnit.Pixel, ia);
								break;
							default:
								ia.SetColorKey(d1.GetPixel(0, 0),d1.GetPixel(0, 0));
								vg.DrawImage(
									this.d1, 
									dstRec, 
									0, 0, 60, 100,
									GraphicsUnit.Pixel, ia);
								break;
						}
					}
					break;
				case "2":
					if (animateStep == 0 || digitType == "H1" || digitType == "H2" || startDigit.CompareTo(digitType) > 0)
					{
						ia.SetColorKey(d2.GetPixel(0, 0),d2.GetPixel(0, 0));
						vg.DrawImage(
							this.d2, 
							dstRec, 
							0, 0, 60, 100,
							GraphicsUnit.Pixel, ia);
					}
					else
					{
						switch (animateStep)
						{
							case 1:
								ia.SetColorKey(d1_1.GetPixel(0, 0),d1_1.GetPixel(0, 0));
								vg.DrawImage(
									this.d1_1, 
									dstRec, 
									0, 0, 60, 100,
									GraphicsUnit.Pixel,ia);
								break;
							case 2:
								ia.SetColorKey(d1_2.GetPixel(0, 0),d1_2.GetPixel(0, 0));
								vg.DrawImage(
									this.d1_2, 
									dstRec, 
									0, 0, 60, 100,
									GraphicsUnit.Pixel,ia);
								break;
							case 3:
								ia.SetColorKey(d1_3.GetPixel(0, 0),d1_3.GetPixel(0, 0));
								vg.DrawImage(
									this.d1_3, 
									dstRec, 
									0, 0, 60, 100,
									GraphicsUnit.Pixel,ia);
								break;
							case 4:
								ia.SetColorKey(d1_4.GetPixel(0, 0),d1_4.GetPixel(0, 0));
								vg.DrawImage(
									this.d1_4, 
									dstRec, 
									0, 0, 60, 100,
									GraphicsUnit.Pixel,ia);
								break;
							case 5:
								ia.SetColorKey(d1_5.GetPixel(0, 0),d1_5.GetPixel(0, 0));
								vg.DrawImage(
									this.d1_5, 
									dstRec, 
									0, 0, 60, 100,
									GraphicsUnit.Pixel,ia);
								break;
							default:
								ia.SetColorKey(d2.GetPixel(0, 0),d2.GetPixel(0, 0));
								vg.DrawImage(
									this.d2, 
									dstRec, 
									0, 0, 60, 100,
									GraphicsUnit.Pixel, ia);
								break;
						}
					}
					break;
				case "3":
					if (animateStep == 0 || digitType == "H1" || digitType == "H2" || startDigit.CompareTo(digitType) > 0)
					{
						ia.SetColorKey(d3.GetPixel(0, 0),d3.GetPixel(0, 0));
						vg.DrawImage(
							this.d3, 
							dstRec, 
							0, 0, 60, 100, 
							GraphicsUnit.Pixel, ia);
					}
					else
					{
						switch (animateStep)
						{
							case 1:
								ia.SetColorKey(d2_1.GetPixel(0, 0),d2_1.GetPixel(0, 0));
								vg.DrawImage(
									this.d2_1, 
									dstRec, 
									0, 0, 60, 100,
									GraphicsUnit.Pixel, ia);
								break;
							case 2:
								ia.SetColorKey(d2_2.GetPixel(0, 0),d2_2.GetPixel(0, 0));
								vg.DrawImage(
									this.d2_2, 
									dstRec, 
									0, 0, 60, 100,
									GraphicsUnit.Pixel, ia);
								break;
							default:
								ia.SetColorKey(d3.GetPixel(0, 0),d3.GetPixel(0, 0));
								vg.DrawImage(
									this.d3, 
									dstRec, 
									0, 0, 60, 100,
									GraphicsUnit.Pixel, ia);
								break;
						}
					}
					break;
				case "4":
					if (animateStep == 0 || digitType == "H1" || digitType == "H2" || startDigit.CompareTo(digitType) > 0)
					{
						ia.SetColorKey(d4.GetPixel(0, 0),d4.GetPixel(0, 0));
						vg.DrawImage(
							this.d4, 
							dstRec, 
							0, 0, 60, 100,
							GraphicsUnit.Pixel, ia);
					}
					else
					{
						switch (animateStep)
						{
							case 1:
								ia.SetColorKey(d3_1.GetPixel(0, 0),d3_1.GetPixel(0, 0));
								vg.DrawImage(
									this.d3_1, 
									dstRec, 
									0, 0, 60, 100,
									GraphicsUnit.Pixel,ia);
								break;
							case 2:
								ia.SetColorKey(d3_2.GetPixel(0, 0),d3_2.GetPixel(0, 0));
								vg.DrawImage(this.d3_2, dstRec, 0, 0, 60, 100, GraphicsUnit.Pixel, ia);
								break;
							case 3:
								ia.SetColorKey(d3_3.GetPixel(0, 0),d3_3.GetPixel(0, 0));
								vg.DrawImage(
									this.d3_3, 
									dstRec, 
									0, 0, 60, 100,
									GraphicsUnit.Pixel, ia);
								break;
							case 4:
								ia.SetColorKey(d3_4.GetPixel(0, 0),d3_4.GetPixel(0, 0));
								vg.DrawImage(
									this.d3_4, 
									dstRec, 
									0, 0, 60, 100,
									GraphicsUnit.Pixel,ia);
								break;
							case 5:
								ia.SetColorKey(d3_5.GetPixel(0, 0),d3_5.GetPixel(0, 0));
								vg.DrawImage(
									this.d3_5, 
									dstRec, 
									0, 0, 60, 100,
									GraphicsUnit.Pixel,ia);
								break;
							default:
								ia.SetColorKey(d4.GetPixel(0, 0),d4.GetPixel(0, 0));
								vg.DrawImage(
									this.d4, 
									dstRec, 
									0, 0, 60, 100,
									GraphicsUnit.Pixel,ia);
								break;
						}
					}
					break;
				case "5":
					if (animateStep == 0 || digitType == "H1" || digitType == "H2" || startDigit.CompareTo(digitType) > 0)
					{
						ia.SetColorKey(d5.GetPixel(0, 0),d5.GetPixel(0, 0));
						vg.DrawImage(this.d5, dstRec, 0, 0, 60, 100, GraphicsUnit.Pixel, ia);
					}
					else
					{
						switch (animateStep)
						{
							case 1:
								ia.SetColorKey(d4_1.GetPixel(0, 0),d4_1.GetPixel(0, 0));
								vg.DrawImage(this.d4_1, dstRec, 0, 0, 60, 100, GraphicsUnit.Pixel, ia);
								break;
							case 2:
								ia.SetColorKey(d4_2.GetPixel(0, 0),d4_2.GetPixel(0, 0));
								vg.DrawImage(this.d4_2, dstRec, 0, 0, 60, 100, GraphicsUnit.Pixel, ia);
								break;
							case 3:
								ia.SetColorKey(d4_3.GetPixel(0, 0),d4_3.GetPixel(0, 0));
								vg.DrawImage(this.d4_3, dstRec, 0, 0, 60, 100, GraphicsUnit.Pixel, ia);
								break;
							case 4:
								ia.SetColorKey(d4_4.GetPixel(0, 0),d4_4.GetPixel(0, 0));
								vg.DrawImage(this.d4_4, dstRec, 0, 0, 60, 100, GraphicsUnit.Pixel, ia);
								break;
							case 5:
								ia.SetColorKey(d4_5.GetPixel(0, 0),d4_5.GetPixel(0, 0));
								vg.DrawImage(this.d4_5, dstRec, 0, 0, 60, 100, GraphicsUnit.Pixel,ia);
								break;
							default:
								ia.SetColorKey(d5.GetPixel(0, 0),d5.GetPixel(0, 0));
								vg.DrawImage(this.d5, dstRec, 0, 0, 60, 100, GraphicsUnit.Pixel, ia);
								break;
						}
					}
					break;
				case "6":
					if (animateStep == 0 || digitType == "H1" || digitType == "H2" || startDigit.CompareTo(digitType) > 0)
					{
						ia.SetColorKey(d6.GetPixel(0, 0),d6.GetPixel(0, 0));
						vg.DrawImage(this.d6, dstRec, 0, 0, 60, 100, GraphicsUnit.Pixel, ia);
					}
					else
					{
						switch (animateStep)
						{
							case 1:
								ia.SetColorKey(d5_1.GetPixel(0, 0),d5_1.GetPixel(0, 0));
								vg.DrawImage(this.d5_1, dstRec, 0, 0, 60, 100, GraphicsUnit.Pixel,ia);
								break;
							case 2:
								ia.SetColorKey(d5_2.GetPixel(0, 0),d5_2.GetPixel(0, 0));
								vg.DrawImage(this.d5_2, dstRec, 0, 0, 60, 100, GraphicsUnit.Pixel,ia);
								break;
							default:
								ia.SetColorKey(d6.GetPixel(0, 0),d6.GetPixel(0, 0));
								vg.DrawImage(this.d6, dstRec, 0, 0, 60, 100, GraphicsUnit.Pixel,ia);
								break;
						}
					}
					break;
				case "7":
					if (animateStep == 0 || digitType == "H1" || digitType == "H2" || startDigit.CompareTo(digitType) > 0)
					{
						ia.SetColorKey(d7.GetPixel(0, 0),d7.GetPixel(0, 0));
						vg.DrawImage(this.d7, dstRec, 0, 0, 60, 100, GraphicsUnit.Pixel, ia);
					}
					else
					{
						switch (animateStep)
						{
							case 1:
								ia.SetColorKey(d6_1.GetPixel(0, 0),d6_1.GetPixel(0, 0));
								vg.DrawImage(this.d6_1, dstRec, 0, 0, 60, 100, GraphicsUnit.Pixel, ia);
								break;
							case 2:
								ia.SetColorKey(d6_2.GetPixel(0, 0),d6_2.GetPixel(0, 0));
								vg.DrawImage(this.d6_2, dstRec, 0, 0, 60, 100, GraphicsUnit.Pixel, ia);
								break;
							case 3:
								ia.SetColorKey(d6_3.GetPixel(0, 0),d6_3.GetPixel(0, 0));
								vg.DrawImage(this.d6_3, dstRec, 0, 0, 60, 100, GraphicsUnit.Pixel, ia);
								break;
							case 4:
								ia.SetColorKey(d6_4.GetPixel(0, 0),d6_4.GetPixel(0, 0));
								vg.DrawImage(this.d6_4, dstRec, 0, 0, 60, 100, GraphicsUnit.Pixel, ia);
								break;
							case 5:
								ia.SetColorKey(d6_5.GetPixel(0, 0),d6_5.GetPixel(0, 0));
								vg.DrawImage(this.d6_5, dstRec, 0, 0, 60, 100, GraphicsUnit.Pixel, ia);
								break;
							default:
								ia.SetColorKey(d7.GetPixel(0, 0),d7.GetPixel(0, 0));
								vg.DrawImage(this.d7, dstRec, 0, 0, 60, 100, GraphicsUnit.Pixel, ia);
								break;
						}

					}
					break;
				case "8":
					if (animateStep == 0 || digitType == "H1" || digitType == "H2" || startDigit.CompareTo(digitType) > 0)
					{
						ia.SetColorKey(d8.GetPixel(0, 0),d8.GetPixel(0, 0));
						vg.DrawImage(this.d8, dstRec, 0, 0, 60, 100, GraphicsUnit.Pixel, ia);
					}
					else
					{
						switch (animateStep)
						{
							case 1:
								ia.SetColorKey(d7_1.GetPixel(0, 0),d7_1.GetPixel(0, 0));
								vg.DrawImage(this.d7_1, dstRec, 0, 0, 60, 100, GraphicsUnit.Pixel, ia);
								break;
							case 2:
								ia.SetColorKey(d7_2.GetPixel(0, 0),d7_2.GetPixel(0, 0));
								vg.DrawImage(this.d7_2, dstRec, 0, 0, 60, 100, GraphicsUnit.Pixel, ia);
								break;
							case 3:
								ia.SetColorKey(d7_3.GetPixel(0, 0),d7_3.GetPixel(0, 0));
								vg.DrawImage(this.d7_3, dstRec, 0, 0, 60, 100, GraphicsUnit.Pixel, ia);
								break;
							case 4:
								ia.SetColorKey(d7_4.GetPixel(0, 0),d7_4.GetPixel(0, 0));
								vg.DrawImage(this.d7_4, dstRec, 0, 0, 60, 100, GraphicsUnit.Pixel, ia);
								break;
							case 5:
								ia.SetColorKey(d7_5.GetPixel(0, 0),d7_5.GetPixel(0, 0));
								vg.DrawImage(this.d7_5, dstRec, 0, 0, 60, 100, GraphicsUnit.Pixel, ia);
								break;
							default:
								ia.SetColorKey(d8.GetPixel(0, 0),d8.GetPixel(0, 0));
								vg.DrawImage(this.d8, dstRec, 0, 0, 60, 100, GraphicsUnit.Pixel, ia);
								break;
						}
					}
					break;
				case "9":
					if (animateStep == 0 || digitType == "H1" || digitType == "H2" || startDigit.CompareTo(digitType) > 0)
					{
						ia.SetColorKey(d9.GetPixel(0, 0),d9.GetPixel(0, 0));
						vg.DrawImage(this.d9, dstRec, 0, 0, 60, 100, GraphicsUnit.Pixel, ia);
					}
					else
					{
						switch (animateStep)
						{
							case 1:
								ia.SetColorKey(d8_1.GetPixel(0, 0),d8_1.GetPixel(0, 0));
								vg.DrawImage(this.d8_1, dstRec, 0, 0, 60, 100, GraphicsUnit.Pixel, ia);
								break;
							case 2:
								ia.SetColorKey(d8_2.GetPixel(0, 0),d8_2.GetPixel(0, 0));
								vg.DrawImage(this.d8_2, dstRec, 0, 0, 60, 100, GraphicsUnit.Pixel, ia);
								break;
							default:
								ia.SetColorKey(d9.GetPixel(0, 0),d9.GetPixel(0, 0));
								vg.DrawImage(this.d9, dstRec, 0, 0, 60, 100, GraphicsUnit.Pixel, ia);
								break;
						}
					}
					break;
			}
		}

		/// <summary>
		/// Seconds units cell at (120,170). It is the end of the chain and calls nothing further.
		/// </summary>
		private void DrawS2(ref Graphics g)
		{
			ia.ClearColorKey();
			Graphics vg;
			vg = Graphics.FromImage(this.bmpDigitSmall);

			vg.DrawImage(
				this.backgr, 
				rect45x75, 
				120, 170, 45, 75,
				GraphicsUnit.Pixel, ia);

			this.DrawDigit(ref vg, rect45x75, tS2, "S2");
			g.DrawImage(
				this.bmpDigitSmall, 
				120, 170);

			vg.Dispose();
		}

		/// <summary>
		/// This runs every second. It finds the leftmost digit that changed and starts the roll
		/// animation from that place.
		/// </summary>
		private void OnSecondTick(object sender, System.EventArgs e)
		{
			// eqTime at the end stores this tick's digits, so the next tick compares against them.
			// Worked example: 12:59:59 to 13:00:00 keeps H1 at "1" and changes H2, so startDigit
			// is "H2". The hours redraw still, while M1 to S2 roll.
			getTime();
			
			if (otH1 != tH1)
			{
				startDigit = "H1";
				animateTimer.Enabled = true;
			}
			else if (otH2 != tH2)
			{
				startDigit = "H2";
				animateTimer.Enabled = true;
			}
			else if (otM1 != tM1)
			{
				startDigit = "M1";
				animateTimer.Enabled = true;
			}
			else if (otM2 != tM2)
			{
				startDigit = "M2";
				animateTimer.Enabled = true;
			}
			else if (otS1 != tS1)
			{
				startDigit = "S1";
				animateTimer.Enabled = true;
			}
			else if (otS2 != tS2)
			{
				startDigit = "S2";
				animateTimer.Enabled = true;
			}

			eqTime();
		}

		/// <summary>
		/// The whole face is painted here. The background and all six digits are composed in bmp
		/// and copied in one DrawImage, then the date and alarm texts are drawn straight onto the
		/// screen.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs e)
		{
			base.OnPaintBackground (e);

			Graphics g;
			Graphics vg;

			g = e.Graphics;

			vg = Graphics.FromImage(this.bmp);
			// Draw background
			vg.DrawImage(this.backgr, 0, 0);
			// Draw digit..
			this.DrawH1(ref vg);
			g.DrawImage(this.bmp, 0, 0);
			vg.Dispose();

			// curDate and curDay are updated every second by getTime but reach the screen only
			// when a paint happens.
			if (NCProp.showDate)
			{
				g.DrawString(curDate, DrawFont, yBrush, dateRect);
				g.DrawString(curDay, DrawFont, yBrush, dayRect);
			}

			if (NCProp.showAlarm)
			{
				if (NCProp.alarmOn)
				{
					ia.SetColorKey(alarm_on.GetPixel(0, 0),alarm_on.GetPixel(0, 0));
					g.DrawImage(
						this.alarm_on, 
						dstRectIcon, 
						0, 0, 16, 16,
						GraphicsUnit.Pixel, ia);
					
					g.DrawString("Alarm On", DrawFont, yBrush, alarmTextRect);

					// Hour and minute are padded to two digits, so 6:05 shows as "06:05".
					string aT = NCProp.alarmTime.Hour.ToString();

					if (aT.Length < 2)
						aT = "0" + aT;

					string am = NCProp.alarmTime.Minute.ToString();

					if (am.Length < 2)
						am = "0" + am;

					g.DrawString(aT + ":" + am, DrawFont, yBrush, alarmTimeRect);

					if (NCProp.alarmMode == 0)
						g.DrawString("Once", DrawFont, yBrush, alarmModeRect);
					else
						g.DrawString("Every day", DrawFont, yBrush, alarmModeRect);
				}
				else
				{
					ia.SetColorKey(alarm_off.GetPixel(0, 0),alarm_off.GetPixel(0, 0));
					g.DrawImage(
						this.alarm_off, 
						dstRectIcon, 
						0, 0, 16, 16,
						GraphicsUnit.Pixel, ia);

					g.DrawString("Alarm Off",DrawFont, yBrush, alarmTextRect);
				}
			}
		}

		/// <summary>
		/// Draws only the background, through bmp, onto g, with no digits or text.
		/// </summary>
		private void DrawOnScreen(ref Graphics g)
		{
			Graphics vg;

			vg = Graphics.FromImage(this.bmp);
			// Draw background
			vg.DrawImage(this.backgr, 0, 0);
			g.DrawImage(this.bmp, 0, 0);
			vg.Dispose();
		}

		private void toolBar_ButtonClick(object sender, ToolBarButtonClickEventArgs e)
		{
			// The index is the button's position as added in addToolBar.
			switch (toolBar.Buttons.IndexOf(e.Button)) 
			{
				case 1:
					Application.Exit();
					break;
				case 2:

					// The dialog gets NCProp by reference. After it closes, the settings are saved
					// and the alarm rescheduled whether or not anything changed.
					alarmProperties ap = new alarmProperties(ref NCProp);
					ap.ShowDialog();
					ap.Dispose();

					SaveProperties();
					RunAppAtAlarm();
				break;
				case 3:
					About aboutDlg = new About();

					aboutDlg.ShowDialog();
					aboutDlg.Dispose();
					break;
			}
		}

		/// <summary>
		/// Reads the child elements that SaveProperties writes into a new NCProp.
		/// </summary>
		private void LoadProperties()
		{
			propertyDoc = new XmlDocument();
			propertyDoc.Load(datFile);
			NCProp = new NCProperties();

			foreach (XmlNode node in propertyDoc.DocumentElement.ChildNodes)
			{
				if (node.Name == "alarmmode")
					NCProp.alarmMode = Convert.ToByte(node.InnerText);

				if (node.Name == "alarmvolume")
					NCProp.alarmVolume = Convert.ToByte(node.InnerText);

				if (node.Name == "wavfile")
					NCProp.wavFile = node.InnerText;

				if (node.Name == "path2wav")
					NCProp.path2wav = node.InnerText;

				if (node.Name == "showdate")
					NCProp.showDate = node.InnerText == "true";

				if (node.Name == "showalarm")
					NCProp.showAlarm = node.InnerText == "true";

				if (node.Name == "fullscreen")
					NCProp.fullscreen = node.InnerText == "true";

				if (node.Name == "alarm")
					NCProp.alarmOn = node.InnerText == "on";

				if (node.Name == "time")
				{
					// Expects "HH:mm": "06:30" splits into "06" and "30". The date part is set to
					// 1/1/1 because only the hour and minute are used.
					string[] hm = node.InnerText.Split(':');
					NCProp.alarmTime = new DateTime(1, 1, 1, Convert.ToInt32(hm[0]), Convert.ToInt32(hm[1]), 0);
				}
			}
		}

		/// <summary>
		/// Only elements already in the loaded file are rewritten, and missing ones are not added.
		/// LoadProperties must have run first so that propertyDoc exists.
		/// </summary>
		private void SaveProperties()
		{
			XmlNode docElement = propertyDoc.DocumentElement;
			XmlNodeList nodes = docElement.ChildNodes;
	
			foreach (XmlNode node in nodes)
			{
				if (node.Name == "alarmmode")
					node.InnerText = NCProp.alarmMode.ToString();

				if (node.Name == "alarmvolume")
					node.InnerText = NCProp.alarmVolume.ToString();

				if (node.Name == "wavfile")
					node.InnerText = NCProp.wavFile;

				if (node.Name == "path2wav")
					node.InnerText = NCProp.path2wav;

				if (node.Name == "showdate")
				{
					if (NCProp.showDate)
						node.InnerText = "true";
					else
						node.InnerText = "false";
				}
                  
				if (node.Name == "showalarm")
				{
					if (NCProp.showAlarm)
						node.InnerText = "true";
					else
						node.InnerText = "false";
				}
			
				if (node.Name == "fullscreen")
				{
					if (NCProp.fullscreen)
						node.InnerText = "true";
					else
						node.InnerText = "false";
				}
			
				if (node.Name == "alarm")
				{
					if (NCProp.alarmOn)
						node.InnerText = "on";
					else
						node.InnerText = "off";
				}

				if (node.Name == "time")
				{
					string h,m;
					
					// Written back padded, so 7:05 is stored as "07:05", the form LoadProperties
					// splits.
					h = NCProp.alarmTime.Hour.ToString();

					if (h.Length < 2)
						h = "0" + h;

					m = NCProp.alarmTime.Minute .ToString();

					if (m.Length < 2)
						m = "0" + m;

					node.InnerText = h + ":" + m;
				}
			}

			propertyDoc.Save(datFile);
		}

		private void OnMouseDown(object sender, MouseEventArgs e)
		{
			// The strict comparisons make only the inside of the icon count: x 7 to 21 and y 253
			// to 267 for the 16x16 icon at (6,252). Any other tap, including the icon's edge,
			// toggles full screen.
			if (e.X > dstRectIcon.Left && e.X < dstRectIcon.Right && 
				e.Y > dstRectIcon.Top && e.Y < dstRectIcon.Bottom)
			{
				if (NCProp.alarmOn)
					NCProp.alarmOn = false;
				else
					NCProp.alarmOn = true;

				// The new state is saved, the scheduled start is set or cleared to match, and only
				// the alarm strip is repainted.
				SaveProperties();
				RunAppAtAlarm();
				this.Invalidate(invRect);
			}
			else
			{
				SwitchFullscreen();
			}
		}

		/// <summary>
		/// Toggles between a bordered 240x275 window with a toolbar and a borderless maximized
		/// face. fullScreen records which one is showing.
		/// </summary>
		private void SwitchFullscreen()
		{
			if (fullScreen)
			{
				this.WindowState 	= FormWindowState.Normal;
				this.FormBorderStyle= FormBorderStyle.FixedSingle;
				this.ControlBox		= true;
				// The border takes its room from the window, so the face's size is set again.
				this.ClientSize		= bmp.Size;
				fullScreen = false;
				addToolBar();
			}
			else
			{
				// The toolbar is detached before the border changes. When leaving full screen,
				// addToolBar builds a fresh one.
				removeToolBar();
				this.FormBorderStyle= FormBorderStyle.None;
				this.ControlBox		= false;
				this.Menu			= null;
				fullScreen = true;
				toolBar = null;
				this.WindowState 	= FormWindowState.Maximized;
			}
		}

		/// <summary>
		/// Draws one roll step directly on screen through CreateGraphics, not through bmp.
		/// </summary>
		private void animateTimer_Tick(object sender, System.EventArgs e)
		{
			Graphics vg;

			vg = this.CreateGraphics();
			
			// The step is raised before drawing, so ticks 1 to 5 draw frames 1 to 5. The sixth
			// tick resets to 0, stops the timer and draws the final still digits. At 90 ms a roll
			// takes about 540 ms and so ends before the next one-second tick.
			animateStep ++;
	        
			if (animateStep > 5)
			{
				animateStep = 0;
				animateTimer.Enabled = false;
			}

			// The chain starts at the changed place, and each Draw method redraws the places after
			// it.
			if (startDigit == "H1")
			{
				DrawH1(ref vg);
			}
			else if (startDigit == "H2")
			{
				DrawH2(ref vg);
			}
			else if (startDigit == "M1")
			{
				DrawM1(ref vg);
			}
			else if (startDigit == "M2")
			{
				DrawM2(ref vg);
			}
			else if (startDigit == "S1")
			{
				DrawS1(ref vg);
			}
			else if (startDigit == "S2")
			{
				DrawS2(ref vg);
			}

			vg.Dispose();
		}

		/// <summary>
		/// Each tick plays the sound once. When alarmCount reaches 0, after 60 plays, the next tick
		/// hides the button, stops the timer and restores the volume.
		/// </summary>
		private void alarmTimer_Tick(object sender, System.EventArgs e)
		{
			if (alarmCount <= 0)
			{
				offAlarm.Enabled = false;
				offAlarm.Visible = false;
				alarmTimer.Enabled = false;
				alarmActive = false;
				SoundOff();
			}
			else
			{
				SoundOn();
				// The timer is stopped during the blocking play and restarted after it, so the
				// next 1000 ms interval counts from the end of the sound.
				alarmTimer.Enabled = false;
				PlaySound(NCProp.wavFile, 0, 0);
				alarmCount --;
				alarmTimer.Enabled = true;
			}
		}

		/// <summary>
		/// Opens the wave device once per ringing, saves its current volume, and then raises it.
		/// </summary>
		private void SoundOn()
		{
			if (!soundOn)
			{ 
				soundOn = true;

				oldVolume = 0;
				
				waveOutOpen(out hWaveOut, 0, format, IntPtr.Zero, 0, 0);
				waveOutGetVolume(hWaveOut, ref oldVolume);

				// Multiplying by 0x11111111 repeats alarmVolume in every hex digit of both channel
				// words. A volume of 8 gives 0x88888888, and 15 gives 0xFFFFFFFF, the loudest.
				newVolume = 0x11111111u * NCProp.alarmVolume;
				waveOutSetVolume(hWaveOut, newVolume);
			}
		}

		/// <summary>
		/// Restores the saved volume and closes the handle. The soundOn guard makes later calls do
		/// nothing, for example OnClose when no alarm is ringing.
		/// </summary>
		private void SoundOff()
		{
			if (soundOn)
			{ 
				soundOn = false;
				waveOutSetVolume(hWaveOut, oldVolume);
				waveOutClose(hWaveOut);
			}
		}

		/// <summary>
		/// Sets or clears the system's scheduled start of this program to match NCProp.alarmOn.
		/// </summary>
		private void RunAppAtAlarm()
		{
			byte[] alarmTimeLocal;
			bool Ret;

			string AppName;

			Assembly assem = Assembly.GetExecutingAssembly();

			// The path of the running assembly, so the system starts this same program.
			AppName = assem.GetName().CodeBase;

			alarmTimeLocal	= new byte[16];
			GetSystemTime(alarmTimeLocal);

			// The buffer filled by GetSystemTime is used unchanged only by the Alarm Off branch.
			// Here it is zeroed and rebuilt.
			if (NCProp.alarmOn)
			{
      
        		for (int f = 0; f < 16; f++) alarmTimeLocal[f] = 0x00;
        
				ushort time;
        
				DateTime curTime	= new DateTime(DateTime.Now.Year, 
					DateTime.Now.Month, 
					DateTime.Now.Day, 
					DateTime.Now.Hour, 
					DateTime.Now.Minute, 0);

				DateTime alarmTime  = new DateTime(DateTime.Now.Year, 
					DateTime.Now.Month, 
					DateTime.Now.Day, 
					NCProp.alarmTime.Hour, 
					NCProp.alarmTime.Minute, 0);

				// An alarm time not later than the current minute moves to tomorrow. At 22:10 an
				// alarm of 06:30 is set for the next day, and at 06:30 itself it also moves a day
				// ahead.
				if (alarmTime <= curTime)
					alarmTime = alarmTime.AddDays(1); 

				// Each SYSTEMTIME field is a 16-bit little-endian word. The high byte goes to the
				// odd index and the byte cast keeps the low byte, so hour 18 gives [8]=18 and
				// [9]=0. DayOfWeek numbers Sunday as 0, as SYSTEMTIME does.
				time = (ushort) alarmTime.Year;
				alarmTimeLocal [ 1] = (byte)  ((time) >> 8);
				alarmTimeLocal [ 0] = (byte) ( (((time)) << 8)>>8);

				time = (ushort) alarmTime.Month;
				alarmTimeLocal [ 3] = (byte) ( (time) >> 8);
				alarmTimeLocal [ 2] = (byte) (  (((time)) << 8)>>8);

				time = (ushort) alarmTime.DayOfWeek;
				alarmTimeLocal [ 5] = (byte) ( (time) >> 8);
				alarmTimeLocal [ 4] = (byte) ( (((time)) << 8)>>8);

				time = (ushort) alarmTime.Day;
				alarmTimeLocal [ 7] = (byte) (  (time) >> 8);
				alarmTimeLocal [ 6] = (byte) ( (((time)) << 8)>>8);

				time = (ushort) alarmTime.Hour;
				alarmTimeLocal [ 9] = (byte) (  (time) >> 8);
				alarmTimeLocal [ 8] = (byte) ( (((time)) << 8)>>8);

				time = (ushort) alarmTime.Minute;
				alarmTimeLocal [11] = (byte) ( (time) >> 8);
				alarmTimeLocal [10] = (byte) ( (((time)) << 8)>>8);

				// Seconds and milliseconds are 0, so the start falls at the beginning of the alarm
				// minute.
				alarmTimeLocal [12] = 0;
				alarmTimeLocal [13] = 0;
				alarmTimeLocal [14] = 0;
				alarmTimeLocal [15] = 0;

				Ret = CeRunAppAtTime(AppName, alarmTimeLocal); 
				
				if (!Ret)
				{
					System.Windows.Forms.MessageBox.Show("Cannot Set Notification Handler (Alarm On)");
				}
			}
			else
			{
				// Alarm off: a start is first set with the buffer from GetSystemTime, then cleared
				// with a null time. Each failure is reported in its own message box.
				Ret = CeRunAppAtTime(AppName, alarmTimeLocal); 
	
				if (!Ret)
				{
					System.Windows.Forms.MessageBox.Show("Cannot Set Notification Handler (Alarm Off)");
				}

				alarmTimeLocal = null;
				Ret = CeRunAppAtTime(AppName, alarmTimeLocal); 

				if (!Ret)
				{
					System.Windows.Forms.MessageBox.Show("Cannot Clear Notification Handler (Alarm Off)");
				}
			}
		}

		/// <summary>
		/// offAlarmPressed stays set until the alarm minute ends, so getTime does not restart the
		/// ringing during the seconds that remain of that minute.
		/// </summary>
		private void offAlarm_Click(object sender, System.EventArgs e)
		{	
			offAlarm.Enabled = false;
			offAlarm.Visible = false;
			alarmTimer.Enabled = false;
			alarmActive = false;
			offAlarmPressed = true;
			SoundOff();
		}

		private void OnClose(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Closing reschedules, so a pending alarm can restart the application even after it
			// exits. A ringing alarm's volume is put back and its handle closed.
			RunAppAtAlarm();
			SoundOff();
		}

	#endregion
    }
}
